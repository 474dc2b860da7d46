/*
 * Component with no state, whose Start method does nothing.
 */
using UnityEngine;

public class NameBar : MonoBehaviour
{
    private void Start()
    {
    }
}

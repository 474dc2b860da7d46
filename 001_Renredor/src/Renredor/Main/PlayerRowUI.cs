/*
 * Unity component that holds a serialized player ID string for one row.
 */
using TMPro;
using UnityEngine;

namespace Renredor.Main
{
    public class PlayerRowUI : MonoBehaviour
    {
        [SerializeField]
        private string _playerId;
    }
}

/*
 * Shows a number as text on a TextMeshPro UI label in the given color.
 */
using TMPro;
using UnityEngine;

public class DamageText : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI damageTMP;

    public void SetText(float quantity, Color color)
    {
        damageTMP.text = quantity.ToString();
        damageTMP.color = color;
    }
}

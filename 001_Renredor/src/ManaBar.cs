/*
 * Mana bar built like HealthBar. SetMaxMana sets the range and fills the bar with the gradient's
 * end colour, and SetMana recolours the fill by the fraction left, so 15 of 60 evaluates the
 * gradient at 0.25.
 */
using UnityEngine;
using UnityEngine.UI;

public class ManaBar : MonoBehaviour
{
    public Slider slider;
    public Gradient gradient;
    public Image fill;

    public void SetMaxMana(int mana)
    {
        slider.maxValue = mana;
        slider.value = mana;

        fill.color = gradient.Evaluate(1f);
    }

    public void SetMana(int mana)
    {
        slider.value = mana;

        fill.color = gradient.Evaluate(slider.normalizedValue);
    }

    public void HideManaBar()
    {
        gameObject.SetActive(false);
    }
    
    public void ShowManaBar()
    {
        gameObject.SetActive(true);
    }
}

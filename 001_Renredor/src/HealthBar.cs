/*
 * Drives a UI Slider as a health bar and colours its fill from a Gradient by the fraction of
 * health left. SetMaxHealth sets the range and fills the bar; SetHealth then colours by
 * normalizedValue, so 30 of 120 gives 0.25.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthBar : MonoBehaviour
{
    [SerializeField] private Slider slider;
    [SerializeField] private Gradient gradient; 
    [SerializeField] private Image fill;

    public void SetMaxHealth(int maxHealth)
    {
        slider.maxValue = maxHealth;
        slider.value = maxHealth;
        
        fill.color = gradient.Evaluate(1f);
    }

    public void SetHealth(int health)
    {
        slider.value = health;
        fill.color = gradient.Evaluate(slider.normalizedValue);
    }

    public void HideHealthBar()
    {
        gameObject.SetActive(false);
    }
    
    public void ShowHealthBar()
    {
        gameObject.SetActive(true);
    }
}

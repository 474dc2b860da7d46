/*
 * Drives the player's HUD: health and mana bars with gradient-coloured fills, their value texts, a
 * stats panel of experience, level and speed, and several panels that are switched on and off.
 * Other code only stores values through the UpdatePlayer methods. Every frame, Update copies the
 * stored values into the sliders and texts, so a change appears on the next frame. It derives from
 * Singleton<UIManager>, so callers reach it through that shared instance.
 */
using Renredor.Client.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : Singleton<UIManager>
{

    //Barra de vida
    [Header("Health Bar UI")]
    public Slider healthSlider;
    public Gradient healthGradient;
    public Image healthFillImage;
    [SerializeField] private TextMeshProUGUI healthTMP;
    /// <summary>
    /// These values are serialized, so they show in the Inspector and can be set there.
    /// UpdatePlayerHealth overwrites them at runtime.
    /// </summary>
    [SerializeField] private float currentHealth;
    [SerializeField] private float maxHealth;

    //Barra de Mana
    [Header("Mana Bar UI")]
    public Slider manaSlider;
    public Gradient manaGradient;
    public Image manaFillImage;
    [SerializeField] private TextMeshProUGUI manaTMP;
    [SerializeField] private float currentMana;
    [SerializeField] private float maxMana;

    //Experience del jugador
    [Header("Experience Bar UI")]
    [SerializeField] private float currentExperience;
    [SerializeField] private float totalExperience;
    [SerializeField] private float level;
    [SerializeField] private float experienceRequiredForNextLevel;
    [SerializeField] private float speed;

    [Header("Stats")]
    [SerializeField] private TextMeshProUGUI statCurrentExperienceTMP;
    [SerializeField] private TextMeshProUGUI statTotalExperienceTMP;
    [SerializeField] private TextMeshProUGUI statLevelTMP;
    [SerializeField] private TextMeshProUGUI statExperienceRequiredNextLevelTMP;
    [SerializeField] private TextMeshProUGUI statSpeedTMP;

    [Header("Panels")]
    [SerializeField] private GameObject panelStats;
    [SerializeField] private GameObject panelInventary;
    [SerializeField] private GameObject panelSet;
    [SerializeField] private GameObject panelStore;
    [SerializeField] private GameObject panelDead;
    [SerializeField] private GameObject panelLogout;

    private void Update()
    {
        UpdateUIPlayer();
        UpdatePanelStats();
    }

    private void UpdateUIPlayer()
    {
        // A missing health reference also skips the mana bar, because the method returns before
        // reaching it.
        if (healthSlider == null || healthFillImage == null)
        {
            Debug.LogWarning($"healthSlider es null = {healthSlider}, || healthFillImage es null: {healthFillImage}");
            return;
        }
        if (manaSlider == null || manaFillImage == null)
        {
            Debug.LogWarning($"manaSlider es null = {manaSlider}, || manaFillImage es null: {manaFillImage}");
            return;
        }

        // maxValue is set before value so the new current value is not clamped to the old maximum.
        // For example, with an old maximum of 100, setting a value of 120 first would clamp it to
        // 100 before the maximum rose to 150.
        healthSlider.maxValue = maxHealth;
        healthSlider.value = currentHealth;
        // normalizedValue is the fill fraction. A current value of 50 against a maximum of 200
        // gives 0.25, and the gradient's colour at 0.25 tints the fill. If minValue and maxValue
        // are equal, the fraction is 0.
        healthFillImage.color = healthGradient.Evaluate(healthSlider.normalizedValue);

        manaSlider.maxValue = maxMana;
        manaSlider.value = currentMana;
        manaFillImage.color = manaGradient.Evaluate(manaSlider.normalizedValue);
    }

    private void UpdatePanelStats()
    {
        // Only healthTMP and manaTMP guard this method. If either is missing, the stats texts
        // below stop updating as well.
        if (healthTMP == null)
        {
            Debug.LogWarning($"healthTMP es null = {healthTMP}");
            return;
        } 
        if (manaTMP == null)
        {
            Debug.LogWarning($"manaTMP es null = {manaTMP}");
            return;
        }

       
        // Shows text such as "50/200". The floats format with the current culture, so fractional
        // values use that culture's decimal separator.
        healthTMP.text = string.Format("{0}/{1}", currentHealth, maxHealth);
        manaTMP.text = string.Format("{0}/{1}", currentMana, maxMana);

        statCurrentExperienceTMP.text = currentExperience.ToString();
        statTotalExperienceTMP.text = totalExperience.ToString();
        statLevelTMP.text = level.ToString();
        statExperienceRequiredNextLevelTMP.text = experienceRequiredForNextLevel.ToString();
        statSpeedTMP.text = speed.ToString();
    }


    public void UpdatePlayerHealth(float currentHealth, float maxHealth)
    {
        this.currentHealth = currentHealth;
        this.maxHealth = maxHealth;
    }

    public void UpdatePlayerMana(float currentMana, float maxMana)
    {
        this.currentMana = currentMana;
        this.maxMana = maxMana;
    }

    public void UpdatePlayerSpeed(float currentSpeed)
    {
        this.speed = currentSpeed;
    }


    /// <summary>
    /// Copies the four experience fields. Speed arrives separately through UpdatePlayerSpeed.
    /// </summary>
    public void UpdatePlayerExperience(Experience experience)
    {
        currentExperience = experience.CurrentExperience;
        totalExperience = experience.TotalExperience;
        level = experience.Level;
        experienceRequiredForNextLevel = experience.ExperienceRequiredForNextLevel;
    }

    /// <summary>
    /// Each parameterless OpenClosePanel method flips its panel: an active panel is hidden and an
    /// inactive one is shown.
    /// </summary>
    public void OpenClosePanelStats()
    {
        if (panelStats.activeSelf)
        {
            panelStats.SetActive(false);
        }
        else
        {
            panelStats.SetActive(true);
        }
    }

    public void OpenClosePanelInventary()
    {
        if (panelInventary.activeSelf)
        {
            panelInventary.SetActive(false);
        }
        else
        {
            panelInventary.SetActive(true);
        }
    }

    public void OpenClosePanelSet()
    {
        if (panelSet.activeSelf)
        {
            panelSet.SetActive(false);
        }
        else
        {
            panelSet.SetActive(true);
        }
    }

    public void OpenClosePanelStore()
    {
        if (panelStore.activeSelf)
        {
            panelStore.SetActive(false);
        }
        else
        {
            panelStore.SetActive(true);
        }
    }

    /// <summary>
    /// This overload sets the store panel to the given state instead of toggling it, so calling it
    /// twice with the same value leaves the panel unchanged.
    /// </summary>
    public void OpenClosePanelStore(bool status)
    {
        panelStore.SetActive(status);
    }
    public void OpenClosePanelLogout()
    {
        if (panelLogout.activeSelf)
        {
            panelLogout.SetActive(false);
        }
        else
        {
            panelLogout.SetActive(true);
        }
    }

    public void OpenClosePanelDead()
    {
        if (panelDead.activeSelf)
        {
            panelDead.SetActive(false);
        }
        else
        {
            panelDead.SetActive(true);
        }
    }
}

using UnityEngine;

/// <summary>
/// Controls the health of NPCs (enemies) in the game.
/// </summary>
public class NpcHealth : MonoBehaviour
{
    #region Fields and Properties

    [Header("Health")]
    [SerializeField]
    private int maxHealth;

    [SerializeField]
    private int currentHealth;

    public int CurrentHealth
    {
        get => currentHealth;
        private set => currentHealth = value;
    }

    public bool Death { get; private set; }
    public HealthBar healthBar;

    /// <summary>
    /// True only below max: with max 100 and current 100 it is false.
    /// </summary>
    public bool CanBeHealed => CurrentHealth < maxHealth;

    #endregion Fields and Properties

    #region Unity Methods

    /// <summary>
    /// Update is called every frame, if the MonoBehaviour is enabled.
    /// </summary>
    private void Update()
    {
    }

    #endregion Unity Methods

    #region Health Methods

    /// <summary>
    /// Updates the health bar of the NPC.
    /// </summary>
    /// <param name="currentHealth">The current health of the NPC.</param>
    /// <param name="maxHealth">The maximum health of the NPC.</param>
    public void UpdateNpcHealthAndPanelPlayerHealth(int currentHealth, int maxHealth)
    {
        // Only the current value reaches the bar; its maximum is set in SetHealth.
        healthBar.SetHealth(currentHealth);
    }

    #endregion Health Methods

    /// <summary>
    /// Sets the current and maximum health for the NPC.
    /// </summary>
    /// <param name="amountCurrent">The current health value to set.</param>
    /// <param name="amountMax">The maximum health value to set.</param>
    public void SetHealth(int amountCurrent, int amountMax)
    {
        currentHealth = amountCurrent;
        CurrentHealth = currentHealth;
        maxHealth = amountMax;

        // The bar's maximum is set before its current value.
        healthBar.SetMaxHealth(maxHealth);
        UpdateNpcHealthAndPanelPlayerHealth(currentHealth, maxHealth);
    }
}

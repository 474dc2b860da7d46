/*
 * Tracks a creature's hit points, mirrors them onto a HealthBar and raises EventCreatureDeath when
 * damage brings them to zero. SetHealth loads both current and maximum values and resets the bar's
 * range before showing the current value.
 */
using System;
using Networkshared.Packets.ServerClient;
using UnityEngine;

public class CreatureHealth : MonoBehaviour
{
    [Header("Health")]
    [SerializeField]
    private int maxHealth;
    [SerializeField]
    private int currentHealth;

    public HealthBar healthBar;

    public event Action<DamageSource> EventCreatureDeath;
    public int CurrentHealth { get => currentHealth; private set => currentHealth = value; }
    public bool Death { get; private set; }
    /// <summary>
    /// True only while health is below the maximum; for example 80 of 100 can be healed, but 100 of
    /// 100 cannot.
    /// </summary>
    public bool CanBeHealed => CurrentHealth < maxHealth;


    private void Update()
    {
    }

    /// <summary>
    /// Example: with 10 health and 15 damage, health drops to -5, is clamped to 0 and death is
    /// handled. A later call returns at the zero check, so the death event fires once. Zero or
    /// negative damage is ignored.
    /// </summary>
    public void TakeDamage(int damage, DamageSource source)
    {
        Debug.LogWarning($"restando: {damage} a {currentHealth}/{maxHealth}.");
        if (damage <= 0)
        {
            return;
        }

        if (currentHealth <= 0)
        {
            return;
        }

        currentHealth -= damage;

        if (currentHealth <= 0)
        {
            currentHealth = 0;
            HandleDeath(source);
        }
        else
        {
            DebugManager.Instance.ShowMessage($"Received {damage} damage.");
            Debug.Log($"Received {damage} damage.");            
        }
        // Runs in both branches, after any death handlers have finished.
        healthBar.SetHealth(currentHealth);
    }

    private void HandleDeath(DamageSource source)
    {
        Death = true;
        EventCreatureDeath?.Invoke(source);
    }

    public void UpdateCreatureHealthAndPanelPlayerHealth(int currentHealth, int maxHealth)
    {
        healthBar.SetHealth(currentHealth);
    }

    public void SetHealth(int amountCurrent, int amountMax)
    {
        currentHealth = amountCurrent;
        CurrentHealth = currentHealth;
        maxHealth = amountMax;
        healthBar.SetMaxHealth(maxHealth);
        UpdateCreatureHealthAndPanelPlayerHealth(currentHealth, maxHealth);
    }
}

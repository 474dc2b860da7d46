using System;
using Networkshared.Packets.ServerClient;
using Renredor.Client.PacketHandlers;
using UnityEngine;

/// <summary>
/// The player's counterpart of CreatureHealth and NpcHealth. Takes its character's health from the
/// server into its bar and, for the local player, into UIManager. Reaching 0 sets Death and raises
/// EventPlayerDeath once.
/// </summary>
public class CharacterHealth : MonoBehaviour
{
    [Header("Health")]
    [SerializeField] private int maxHealth;
    [SerializeField] private int currentHealth;

    public HealthBar healthBar;

    public event Action EventPlayerDeath;
    public int CurrentHealth { get => currentHealth; private set => currentHealth = value; }
    public int MaxHealth => maxHealth;
    public bool Death { get; private set; }
    public bool CanBeHealed => CurrentHealth < maxHealth;

    private PlayerId _playerId;

    private void Awake()
    {
        _playerId = GetComponent<PlayerId>();
        // Subscribed for the object's whole life: a dead character is disabled, yet keeps its
        // health up to date for a later restore.
        OnCharacterHealthHandler.OnHealth += OnHealth;
        OnDamageHandler.OnDamage += OnDamage;
    }

    private void OnDestroy()
    {
        OnCharacterHealthHandler.OnHealth -= OnHealth;
        OnDamageHandler.OnDamage -= OnDamage;
    }

    private bool IsMine(string characterId) => _playerId != null && characterId == _playerId.GetPlayerId();

    private bool IsLocalPlayer() => NetworkClient.Instance != null && IsMine(NetworkClient.Instance.LocalPlayerId);

    private void OnHealth(Net_OnCharacterHealth message)
    {
        if (IsMine(message.PlayerId)) SetHealth(message.Health.CurrentHealth, message.Health.MaxHealth);
    }

    private void OnDamage(Net_OnDamage message)
    {
        if (message.EntityType != EntityType.Character || !IsMine(message.PlayerId)) return;
        if (IsLocalPlayer()) DebugManager.Instance.ShowMessage($"Received {message.DamageAmount} damage.");
        SetHealth(message.Health.CurrentHealth, message.Health.MaxHealth);
    }

    /// <summary>The maximum goes to the bar first, as in CreatureHealth.SetHealth.</summary>
    public void SetHealth(int amountCurrent, int amountMax)
    {
        maxHealth = amountMax;
        CurrentHealth = Mathf.Max(0, amountCurrent);
        healthBar.SetMaxHealth(maxHealth);
        healthBar.SetHealth(currentHealth);
        if (IsLocalPlayer()) UIManager.Instance.UpdatePlayerHealth(currentHealth, maxHealth);
        if (currentHealth <= 0 && !Death) HandleDeath();
    }

    public void IncreaseHealth(int amount)
    {
        SetHealth(Mathf.Min(currentHealth + amount, maxHealth), maxHealth);
    }

    private void HandleDeath()
    {
        Death = true;
        if (IsLocalPlayer()) UIManager.Instance.OpenClosePanelDead();
        EventPlayerDeath?.Invoke();
    }

    /// <summary>Back to life at full health, with its bar shown again.</summary>
    public void RestoreCharacter()
    {
        Death = false;
        enabled = true;
        healthBar.ShowHealthBar();
        SetHealth(maxHealth, maxHealth);
    }
}

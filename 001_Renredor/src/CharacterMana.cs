/*
 * Listens from Awake to OnDestroy, so mana keeps updating while the component is disabled. Each
 * packet for this character overwrites both values and sets the bar's maximum before its current
 * value. The values reach UIManager only when the character is the local player.
 */
using Networkshared.Packets.ServerClient;
using Renredor.Client.PacketHandlers;
using UnityEngine;

/// <summary>
/// Takes its character's mana from the server into its bar and, for the local player, into
/// UIManager.
/// </summary>
public class CharacterMana : MonoBehaviour
{
    [Header("Mana")]
    [SerializeField] private int maxMana;
    [SerializeField] private int currentMana;

    public ManaBar manaBar;

    public int CurrentMana => currentMana;

    private PlayerId _playerId;

    private void Awake()
    {
        _playerId = GetComponent<PlayerId>();
        OnCharacterManaHandler.OnCharacterMana += OnMana;
    }

    private void OnDestroy()
    {
        OnCharacterManaHandler.OnCharacterMana -= OnMana;
    }

    private void OnMana(Net_OnCharacterMana message)
    {
        // The packet is dropped when there is no PlayerId component or the id belongs to another
        // character.
        if (_playerId == null || message.CharacterId != _playerId.GetPlayerId()) return;
        currentMana = message.Mana.CurrentMana;
        maxMana = message.Mana.MaxMana;
        manaBar.SetMaxMana(maxMana);
        manaBar.SetMana(currentMana);
        if (NetworkClient.Instance != null && message.CharacterId == NetworkClient.Instance.LocalPlayerId)
            UIManager.Instance.UpdatePlayerMana(currentMana, maxMana);
    }
}

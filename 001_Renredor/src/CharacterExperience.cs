/*
 * Subscribes to three static packet-handler events in Awake and drops them in OnDestroy, so it
 * keeps listening while the component is disabled. Each handler first checks IsLocal. Both
 * experience paths end in SetExperience, which stores the value and passes it to UIManager. The
 * failure path only shows the server's error text.
 */
using Networkshared.Packets.ServerClient;
using Renredor.Client.Data;
using Renredor.Client.PacketHandlers;
using UnityEngine;

/// <summary>
/// The local player's experience from the server (its experience packets and its "Experience"
/// attribute) into UIManager's stats; a refusal is shown as a message.
/// </summary>
public class CharacterExperience : MonoBehaviour
{
    public Experience Experience { get; private set; }

    private PlayerId _playerId;

    private void Awake()
    {
        _playerId = GetComponent<PlayerId>();
        OnExperienceHandler.OnExperience += OnExperience;
        OnCharacterAttributeHandler.OnCharacterAttribute += OnAttribute;
        OnExperienceFailHandler.OnExperienceFail += OnExperienceFail;
    }

    private void OnDestroy()
    {
        OnExperienceHandler.OnExperience -= OnExperience;
        OnCharacterAttributeHandler.OnCharacterAttribute -= OnAttribute;
        OnExperienceFailHandler.OnExperienceFail -= OnExperienceFail;
    }

    /// <summary>
    /// A message counts only when its id matches both this object's PlayerId and NetworkClient's
    /// LocalPlayerId. Packets for other characters, and any that arrive while
    /// NetworkClient.Instance is null, are ignored.
    /// </summary>
    private bool IsLocal(string characterId) =>
        _playerId != null && characterId == _playerId.GetPlayerId()
        && NetworkClient.Instance != null && characterId == NetworkClient.Instance.LocalPlayerId;

    private void OnExperience(Net_OnExperience message)
    {
        if (IsLocal(message.PlayerId)) SetExperience(message.Experience);
    }

    private void OnAttribute(Net_OnCharacterAttribute message)
    {
        // This packet carries other attributes too; only the "Experience" attribute is taken.
        if (message.Attribute == "Experience" && IsLocal(message.CharacterId)) SetExperience(message.Experience);
    }

    private void OnExperienceFail(Net_OnExperienceFail message)
    {
        if (IsLocal(message.PlayerId)) DebugManager.Instance.ShowMessage(message.ErrorMessage);
    }

    private void SetExperience(Experience experience)
    {
        Experience = experience;
        UIManager.Instance.UpdatePlayerExperience(experience);
    }
}

using System;
using System.Collections.Generic;
using Networkshared.Packets.ServerClient;
using Renredor.Client.PacketHandlers;
using UnityEngine;

/// <summary>
/// Keeps one player object per character the server reports, under the players' container. The
/// first movement of an unknown character spawns it; the local one (NetworkClient.LocalPlayerId) is
/// handed to the managers that wait for it, and the others glide, turn and animate as the server
/// says until it deletes them. Names come from the server's character list.
/// </summary>
public class PlayersManager : MonoBehaviour
{
    public static PlayersManager Instance { get; private set; }

    /// <summary>Raised with the local player's root once it exists.</summary>
    public static event Action<Transform> OnLocalPlayerReady;

    [SerializeField] private GameObject _playerPrefab;
    [SerializeField] private Transform _playersContainer;

    private readonly Dictionary<string, Character> _players = new Dictionary<string, Character>();
    private readonly Dictionary<string, string> _names = new Dictionary<string, string>();

    public Character LocalPlayer { get; private set; }

    private void Awake()
    {
        Instance = this;
        // Taken from the start: the server may report characters in the same frame this scene
        // wakes.
        OnMovementHandler.OnMovement += RefreshMovement;
        OnRotationHandler.OnRotation += RefreshRotation;
        OnAnimationHandler.OnCharacterAnimation += RefreshAnimation;
        OnDeleteSceneEntityHandler.OnDeleteSceneEntity += RefreshDelete;
        OnCharacterListHandler.OnCharacterList += RefreshNames;
    }

    private void OnDestroy()
    {
        OnMovementHandler.OnMovement -= RefreshMovement;
        OnRotationHandler.OnRotation -= RefreshRotation;
        OnAnimationHandler.OnCharacterAnimation -= RefreshAnimation;
        OnDeleteSceneEntityHandler.OnDeleteSceneEntity -= RefreshDelete;
        OnCharacterListHandler.OnCharacterList -= RefreshNames;
        if (Instance == this) Instance = null;
    }

    private static bool IsLocal(string characterId) =>
        NetworkClient.Instance != null && characterId == NetworkClient.Instance.LocalPlayerId;

    private Character Find(string characterId) =>
        characterId != null && _players.TryGetValue(characterId, out Character character) && character != null ? character : null;

    private void RefreshNames(Net_OnCharacterList message)
    {
        foreach (CharacterNetDto character in message.CharacterList)
        {
            _names[character.Id] = character.Name;
            Find(character.Id)?.CharacterName.SetName(character.Name);
        }
    }

    private void RefreshMovement(Net_OnMovement message)
    {
        if (message.EntityType != EntityType.Character) return;
        var position = new Vector3(message.Position.X, message.Position.Y, message.Position.Z);
        Character character = Find(message.PlayerId);
        if (character == null)
        {
            Spawn(message.PlayerId, position);
        }
        else if (character != LocalPlayer)
        {
            // The local player moves itself; the server corrects it with its own packet.
            character.PlayerMovement.SetNetworkPosition(position);
        }
    }

    private void RefreshRotation(Net_OnRotation message)
    {
        Character character = message.EntityType == EntityType.Character ? Find(message.PlayerId) : null;
        if (character == null || character == LocalPlayer) return;
        character.transform.rotation = Quaternion.Euler(message.Rotation.X, message.Rotation.Y, message.Rotation.Z);
    }

    private void RefreshAnimation(Net_OnAnimation message)
    {
        Character character = message.EntityType == EntityType.Character ? Find(message.Id) : null;
        if (character == null || character == LocalPlayer) return;
        if (Enum.TryParse(message.AnimationType, out AnimationType animationType))
            character.PlayerAnimator.SetAnimation(animationType);
        else
            Debug.LogWarning("Unknown animation type: " + message.AnimationType);
    }

    private void RefreshDelete(Net_OnDeleteSceneEntity message)
    {
        if (message.EntityType != EntityType.Character) return;
        Character character = Find(message.EntityId);
        _players.Remove(message.EntityId);
        if (character != null) Destroy(character.gameObject);
    }

    private void Spawn(string characterId, Vector3 position)
    {
        GameObject player = Instantiate(_playerPrefab, position, Quaternion.identity, _playersContainer);
        player.name = "Player " + characterId;
        player.GetComponent<PlayerId>().SetPlayerId(characterId);
        Character character = player.GetComponent<Character>();
        _players[characterId] = character;
        if (_names.TryGetValue(characterId, out string characterName)) character.CharacterName.SetName(characterName);
        if (!IsLocal(characterId))
        {
            // The vision box is the local player's: another player's would hide the local one's bars.
            player.transform.Find("VisionTrigger")?.gameObject.SetActive(false);
            return;
        }

        LocalPlayer = character;
        // Found, not through Singleton.Instance, which would make an empty manager when the
        // scene has none.
        if (ContainerManager.Instance != null) ContainerManager.Instance.SetPlayer(character);
        FindObjectOfType<EquipmentManager>()?.SetPlayer(character);
        FindObjectOfType<Inventory>()?.SetPlayer(character);
        FindObjectOfType<TargetManager>()?.SetPlayerReference(character.CharacterHealth);
        OnLocalPlayerReady?.Invoke(player.transform);
    }

    /// <summary>Another player's name and distance to the local player; false for anyone unknown.</summary>
    public bool TryGetPlayerNameAndDistance(string characterId, out string characterName, out float distance)
    {
        characterName = null;
        distance = float.PositiveInfinity;
        Character character = Find(characterId);
        if (character == null || character == LocalPlayer) return false;
        characterName = _names.TryGetValue(characterId, out string known) ? known : characterId;
        distance = LocalPlayer != null ? Vector3.Distance(LocalPlayer.transform.position, character.transform.position) : float.PositiveInfinity;
        return true;
    }
}

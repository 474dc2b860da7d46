/*
 * Keeps a client-side set of scene NPC objects, keyed by the server's NPC Id string, in step with
 * server messages. On Start it subscribes to static packet-handler events and asks the server for
 * the full NPC status. A status reply creates the NPCs not yet known, moves the known ones and
 * destroys any whose Id is missing from the list. A single create message adds or moves one NPC
 * and removes nothing. Movement, rotation and animation packets are applied only when they are
 * tagged as NPC entities, and only to Ids already in the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Networkshared.Packets.ClientServer;
using Networkshared.Packets.ServerClient;
using UnityEngine;
using Renredor.Client.PacketHandlers;
using LiteNetLib;

public class SceneNpcManager : MonoBehaviour
{
    /// <summary>
    /// Maps each server NPC Id to the NpcId component on its spawned root. Every handler looks NPCs
    /// up here, and only CreateNpcInstance adds entries.
    /// </summary>
    [SerializeField] private Dictionary<string, NpcId> _sceneNpcInstances = new Dictionary<string, NpcId>();
    [SerializeField] private GameObject _sceneNpcsContainer;
    [SerializeField] private GameObject _sceneNpcPrefab;
    /// <summary>
    /// CreateNpcInstance takes the element at index 1 of either gender array, so each array needs
    /// at least two entries.
    /// </summary>
    [SerializeField] private GameObject[] maleNpcPrefabs;
    [SerializeField] private GameObject[] femaleNpcPrefabs;

    private void Start()
    {
        // The status handler is attached before the request goes out, so the reply has a listener
        // when it is dispatched.
        OnSceneNpcStatusRequestHandler.OnSceneNpcStatus += RefreshNpc;
        RequestNpcStatus();

        OnMovementHandler.OnMovement += RefreshMovement;
        OnRotationHandler.OnRotation += RefreshRotation;
        OnAnimationHandler.OnCharacterAnimation += RefreshAnimation;
        OnCreateSceneNpcHandler.OnCreateSceneNpc += RefreshSceneNpc;
    }

    private void RequestNpcStatus()
    {
        // Uses reliable ordered delivery. The reply comes back through OnSceneNpcStatus and is
        // handled by RefreshNpc.
        NetworkClient.Instance.SendServer(new Net_SceneNpcStatusRequest(), DeliveryMethod.ReliableOrdered);
    }


    private void OnDestroy()
    {
        // The handler events are static, so each subscription made in Start is removed here.
        // Otherwise they would keep calling into this destroyed component.
        OnSceneNpcStatusRequestHandler.OnSceneNpcStatus -= RefreshNpc;
        OnMovementHandler.OnMovement -= RefreshMovement;
        OnRotationHandler.OnRotation -= RefreshRotation;
        OnAnimationHandler.OnCharacterAnimation -= RefreshAnimation;
        OnCreateSceneNpcHandler.OnCreateSceneNpc -= RefreshSceneNpc;
    }

    /// <summary>
    /// Handles one NPC: it moves the NPC if its Id is known and creates it otherwise. Unlike
    /// RefreshNpc, it never removes other NPCs.
    /// </summary>
    private void RefreshSceneNpc(Net_OnCreateSceneNpc message)
    {
        Debug.LogWarning("Net_OnCreateSceneNpc: " + message.SceneNpc.ToString());
        Debug.LogWarning(
            $"npc: {message.SceneNpc.Id}, NpcId: {message.SceneNpc.NpcId}, npc.Name: {message.SceneNpc.Npc.Name}, Health: {message.SceneNpc.Npc.Health.CurrentHealth} / {message.SceneNpc.Npc.Health.MaxHealth} " +
            $"x: {message.SceneNpc.Position.X}, y: {message.SceneNpc.Position.Y}, z: {message.SceneNpc.Position.Z}, Rx: {message.SceneNpc.Rotation.X}, Ry: {message.SceneNpc.Rotation.Y}, Rz: {message.SceneNpc.Rotation.Z}"
        );

        if (_sceneNpcInstances.ContainsKey(message.SceneNpc.Id))
        {
            UpdateNpcInstance(message.SceneNpc);
        }
        else
        {
            CreateNpcInstance(message.SceneNpc);
        }
    }

    /// <summary>
    /// Treats the status list as the complete set. After each listed NPC is created or moved, any
    /// tracked NPC whose Id the list lacks is destroyed, so an empty list clears every tracked NPC.
    /// </summary>
    private void RefreshNpc(Net_OnSceneNpcStatus message)
    {
        Debug.Log("SceneNpcStatus Length: " + message.SceneNpcList.Length.ToString());
        foreach (SceneNpcNetDto message_npc in message.SceneNpcList)
        {
            if (_sceneNpcInstances.ContainsKey(message_npc.Id))
            {
                UpdateNpcInstance(message_npc);
            }
            else
            {
                CreateNpcInstance(message_npc);
            }
        }

        RemoveNpcInstancesNotInMessage(message);
    }

    /// <summary>
    /// Only the position is refreshed; the rotation, name, health and animation in the same DTO are
    /// left unchanged. Callers check ContainsKey first, because the indexer throws
    /// KeyNotFoundException for an unknown Id.
    /// </summary>
    private void UpdateNpcInstance(SceneNpcNetDto npc)
    {
        Debug.Log("npc new Position: " + npc.Position.X.ToString() + npc.Position.Y.ToString() + npc.Position.Z.ToString());
        _sceneNpcInstances[npc.Id].transform.position = new Vector3(npc.Position.X, npc.Position.Y, npc.Position.Z);
    }

    private void CreateNpcInstance(SceneNpcNetDto npc)
    {
        Vector3 npcPosition = new Vector3(npc.Position.X, npc.Position.Y, npc.Position.Z);
        // Only the Y angle is used, so a spawned NPC starts upright and facing its yaw. Later
        // rotation packets apply all three angles.
        Quaternion npcRotation = Quaternion.Euler(0, npc.Rotation.Y, 0);

        GameObject npcInstance = Instantiate(_sceneNpcPrefab, npcPosition, npcRotation);
        NpcId npcId = npcInstance?.GetComponent<NpcId>();

        npcId.transform.parent = _sceneNpcsContainer.transform;

        if (npcId == null)
        {
            Debug.LogError("No se pudo instanciar el prefab del Npc.");
            return;
        }

        // The model is placed under a child named ModelContainer. A gender other than the four
        // spellings checked below gets no model.
        GameObject modelContainer = npcId?.transform.Find("ModelContainer").gameObject;
        if (npc.Npc.Gender == "male" || npc.Npc.Gender == "Male")
        {
            Instantiate(maleNpcPrefabs[1], modelContainer.transform);
        }
        else if (npc.Npc.Gender == "female" || npc.Npc.Gender == "Female")
        {
            Instantiate(femaleNpcPrefabs[1], modelContainer.transform);
        }

        NpcId _npcId = npcId?.GetComponent<NpcId>();
        if (_npcId == null)
        {
            Debug.LogError("No se pudo encontrar el componente NpcId en la instancia del npc.");
            return;
        }

        _npcId.SetNpcId(npc.Id);



        NpcName npcName = npcId?.GetComponent<NpcName>();
        if (npcName == null)
        {
            Debug.LogError("No se pudo encontrar el componente NpcName en la instancia del Npc.");
            return;
        }

        npcName.SetName(npc.Npc.Name);

        NpcHealth npcHealth = npcId?.GetComponent<NpcHealth>();
        if (npcHealth == null)
        {
            Debug.LogError("No se pudo encontrar el componente Health en la instancia del Npc");
            return;
        }

        npcHealth.SetHealth(npc.Npc.Health.CurrentHealth, npc.Npc.Health.MaxHealth);

        NpcAnimator npcAnimator = npcId?.GetComponent<NpcAnimator>();
        if (npcAnimator == null)
        {
            Debug.LogWarning("Unknown animation type: " + npc.AnimationType.ToString());
            return;
        }

        npcAnimator.SetAnimation(npc.AnimationType);

        // The NPC is registered only after every component step above has succeeded.
        _sceneNpcInstances[npc.Id] = npcId;
    }

    private void RemoveNpcInstancesNotInMessage(Net_OnSceneNpcStatus message)
    {
        // Ids are gathered first and removed after the loop, because removing from a Dictionary
        // while enumerating its Keys throws InvalidOperationException.
        List<string> npcToRemove = new List<string>();
        foreach (string npcname in _sceneNpcInstances.Keys)
        {
            // Any scans the whole list for each tracked Id, so the cost grows with tracked count
            // times listed count.
            bool npcExistInMensaje = message.SceneNpcList.Any(n => n.Id == npcname);
            if (!npcExistInMensaje)
            {
                Debug.Log("***Destroying npc instance for name: " + npcname);
                Destroy(_sceneNpcInstances[npcname].gameObject);
                npcToRemove.Add(npcname);
            }
        }

        foreach (string npcname in npcToRemove)
        {
            Debug.Log("***Removing player instance for username: " + npcname);
            _sceneNpcInstances.Remove(npcname);
        }
    }

    private void RefreshMovement(Net_OnMovement message)
    {
        if (message.EntityType != EntityType.Npc)
        {
            return;
        }

        // Movement packets carry the NPC Id in PlayerId. For an unknown Id the out value stays
        // null and the packet is dropped silently.
        _sceneNpcInstances.TryGetValue(message.PlayerId, out NpcId instancePlayer);

        if (instancePlayer == null)
        {
            return;
        }

        instancePlayer.transform.position = new Vector3(
            message.Position.X,
            message.Position.Y,
            message.Position.Z
        );
    }

    private void RefreshRotation(Net_OnRotation message)
    {
        if (message.EntityType != EntityType.Npc)
        {
            return;
        }

        // The NPC Id is read from PlayerId, as for movement. An unknown Id only logs a warning.
        _sceneNpcInstances.TryGetValue(message.PlayerId, out NpcId instancePlayer);

        if (instancePlayer == null)
        {
            Debug.LogWarning("El SceneNpcManager para el Npc con ID: " + message.PlayerId + " ha sido destruido o aun no creado.");
            return;
        }

        instancePlayer.transform.rotation = Quaternion.Euler(
            message.Rotation.X,
            message.Rotation.Y,
            message.Rotation.Z
        );
    }

    private void RefreshAnimation(Net_OnAnimation message)
    {
        if (message.EntityType != EntityType.Npc)
        {
            return;
        }

        // Animation packets carry the NPC Id in Id rather than PlayerId.
        _sceneNpcInstances.TryGetValue(message.Id, out NpcId instancePlayer);

        if (instancePlayer == null)
        {
            Debug.LogWarning("El SceneNpcManager para el Npc con ID: " + message.Id + " ha sido destruido o aun no creado.");
            return;
        }

        NpcAnimator npcAnimator = instancePlayer?.GetComponent<NpcAnimator>();

        if (npcAnimator == null)
        {
            return;
        }

        AnimationType newNpcAnimator;
        // The animation arrives as a string. Enum.TryParse accepts an AnimationType member name or
        // a numeric string, and any other value only logs a warning.
        if (Enum.TryParse(message.AnimationType, out newNpcAnimator))
        {
            npcAnimator.SetAnimation(newNpcAnimator);
        }
        else
        {
            Debug.LogWarning("Unknown animation type: " + message.AnimationType);
        }
    }
}

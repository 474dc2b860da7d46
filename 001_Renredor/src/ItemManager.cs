/*
 * Keeps the scene's world items in step with the item list sent by the server. Start subscribes to
 * item-status messages and sends one reliable ordered request; each reply is then handled as a
 * full snapshot. Ids already stored get their position moved, new ids get a prefab instance under
 * the items container, and every stored id absent from the reply is destroyed and dropped. The
 * dictionary maps each server item id to the ItemId component of its instance.
 */
using System.Collections.Generic;
using System.Linq;
using Renredor.Client.PacketHandlers;
using LiteNetLib;
using Networkshared.Packets.ServerClient;
using UnityEngine;

public class ItemManager : MonoBehaviour
{
  

    /// <summary>
    /// Unity does not serialize Dictionary fields, so this map lives only at runtime and starts
    /// empty.
    /// </summary>
    [SerializeField] private Dictionary<string, ItemId> _itemInstances = new Dictionary<string, ItemId>();

    [SerializeField] private GameObject _itemsContainer;

    [SerializeField] private GameObject _itemPrefab;


    private void Start()
    {
        OnItemStatusHandler.OnItemStatus += RefreshItem;
        RequestItemStatus();
    }

    private void RefreshItem(Net_OnItemStatus message)
    {      
        Debug.Log("ItemStatus Length: " + message.ItemList.Length);

        // If one id appears twice in a message, the second entry only moves the instance the first
        // entry just created.
        foreach (var item in message.ItemList)
        {

            Debug.Log("item: " + item.Id);

            if (_itemInstances.ContainsKey(item.Id))
            {
                UpdateItemInstance(item);
            }
            else
            {
                CreateItemInstance(item);
            }
        }

        RemoveItemInstancesNotInMessage(message);

    }

    private void CreateItemInstance(ItemNetDto item)
    {
        Vector3 itemPosition = new Vector3(item.Position.X, item.Position.Y, item.Position.Z);
        // Rotation is fixed at 90 degrees about Y; only the position comes from the server data.
        Quaternion itemRotation = Quaternion.Euler(0f, 90f, 0f);

        // The prefab must carry ItemId on its root for the instance to be tracked.
        var itemInstance = Instantiate(_itemPrefab, itemPosition, itemRotation)?.GetComponent<ItemId>();

        if (itemInstance == null)
        {
            Debug.LogError("No se pudo instanciar el prefab del jugador.");
            return;
        }
        // Setting parent keeps the world position just given to Instantiate.
        itemInstance.transform.parent = _itemsContainer.transform;

        var itemIdComponent = itemInstance?.GetComponent<ItemId>();       

        if (itemIdComponent == null)
        {
            Debug.LogError("No se pudo encontrar el componente itemId en la instancia del item.");
            return;
        }

        itemIdComponent.SetItemId(item.Id);
        // Keyed by server id so later snapshots find this same instance.
        _itemInstances[item.Id] = itemInstance;
    }

    private void UpdateItemInstance(ItemNetDto item)
    {
        if (_itemInstances.ContainsKey(item.Id))
        {
            var itemInstance = _itemInstances[item.Id];
            // Unity's null check is also true for destroyed objects; such an entry is removed and
            // only comes back as a new instance on a later message, since this loop has already
            // passed it.
            if (itemInstance != null)
            {              
                itemInstance.transform.position = new Vector3(item.Position.X, item.Position.Y, item.Position.Z);
                Debug.Log($"Actualizando posición de {item.Name} a ({item.Position.X}, {item.Position.Y}, {item.Position.Z})");
            }
            else
            {
                _itemInstances.Remove(item.Id);
                Debug.LogWarning("Se intentó actualizar un objeto " + item.Name + " que ya no existe en la escena. Objeto eliminado del diccionario local.");
            }
        }
        else
        {
            Debug.LogWarning("Intento de actualizar un objeto " + item.Name + " que no está en la lista de instancias locales.");
        }
    }

    private void RemoveItemInstancesNotInMessage(Net_OnItemStatus message)
    {
        // Keys are collected first because removing from a dictionary while enumerating its keys
        // throws.
        List<string> itemNamesToRemove = new List<string>();
        foreach (var itemName in _itemInstances.Keys)
        {
            // Any scans the whole message list for each stored key, so the cost grows as stored
            // count times list length.
            if (!message.ItemList.Any(i => i.Id == itemName))
            {
                Debug.Log("***Destroying item instance for item name: " + itemName);
                // An instance already destroyed here has only its key left to remove.
                if (_itemInstances[itemName] != null)
                    Destroy(_itemInstances[itemName].gameObject);
                itemNamesToRemove.Add(itemName);
            }
        }

        foreach (var itemName in itemNamesToRemove)
        {
            Debug.Log("***Removing item instance for item name: " + itemName);
            _itemInstances.Remove(itemName);
        }

        Debug.Log("***RemoveItemInstancesNotInMessage END");
    }

    private void RequestItemStatus()
    {
        // The only request made here; RefreshItem runs on every OnItemStatus event afterward,
        // requested or not.
        NetworkClient.Instance.SendServer(new Networkshared.Packets.ClientServer.Net_ItemStatusRequest(), DeliveryMethod.ReliableOrdered);
    }

    private void OnDestroy() 
    {
        // Unsubscribing stops the static event from calling into a destroyed manager.
        OnItemStatusHandler.OnItemStatus -= RefreshItem;
    }
}

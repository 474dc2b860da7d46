/*
 * A world pickup that shows an interaction panel while the local player's character is inside its
 * trigger. When a pickup is requested, it decides from the current equipment where the item should
 * go before asking the server for it. Equipment goes to its own slot when that slot is empty or
 * holds a stack of the same ID, otherwise into the equipped backpack when it has room; any other
 * item needs a backpack with room. The request pairs the scene object's id from ItemId with the
 * asset's ItemCode and leaves slot indices to the server. Nothing in the local inventory or the
 * scene changes here.
 */
using System.Collections.Generic;
using LiteNetLib;
using Networkshared.Packets.ClientServer;
using UnityEngine;

/// <summary>
/// Handles interactions with items in the world, enabling pickup functionality.
/// </summary>
public class ItemToAdd : MonoBehaviour
{
    [Header("Configuration")]
    [SerializeField] private Item inventoryItem; // Ítem a botar en el contenedor que colisione.
    [SerializeField] private int quantityToAdd; // Clic en el mundo + cantidad a añadir al inventario.
    public int QuantityToAdd
    {
        get => quantityToAdd;
        set => quantityToAdd = value;
    }
    public Item InventoryItem
    {
        get => inventoryItem;
        set => inventoryItem = value;
    }

    [Header("UI")]
    [SerializeField] private GameObject interactionPanel;

    // HashSet para almacenar los IDs de los colliders (evita duplicados).
    private HashSet<int> collidersInTrigger = new HashSet<int>();

    /// <summary>
    /// Every Character-tagged collider needs a PlayerId on itself or a parent, and only the local
    /// player's character counts, so remote players never open this client's panel.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Character"))
        {
            var id = other.GetComponentInParent<PlayerId>().GetPlayerId();
            int otherID = other.GetInstanceID();
            if (id != NetworkClient.Instance.LocalPlayerId) return;

            // Keyed by collider instance id, so a character with several colliders counts each
            // one.
            collidersInTrigger.Add(otherID);
            interactionPanel.SetActive(true);

            // Calcular la posición del panel sobre el ítem.
            var panelPosition = transform.position + Vector3.up * 0.9f;
            interactionPanel.transform.position = panelPosition;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Character"))
        {
            var id = other.GetComponentInParent<PlayerId>().GetPlayerId();
            int otherID = other.GetInstanceID();
            if (id != NetworkClient.Instance.LocalPlayerId) return;

            collidersInTrigger.Remove(otherID);

            // Hides only when the last tracked collider leaves; with two inside and one exiting,
            // the count is 1 and the panel stays.
            if (collidersInTrigger.Count == 0)
            {
                interactionPanel.SetActive(false);
            }
        }
    }

    public void PickUpAndAddToInventory()
    {
        if (inventoryItem == null)
        {
            Debug.LogError("ERROR: Has Intentando recoger un ítem nulo.");
            return;
        }

        // Through Unity's object bool conversion this is true only for an EquipmentItem that has
        // not been destroyed.
        if (inventoryItem as EquipmentItem)
        {
            Debug.Log("ItemToAdd - inventoryItem as EquipmentItem");
            var equipmentItem = (EquipmentItem) inventoryItem;
            if (equipmentItem == null)
            {
                Debug.LogError($"Item equipmentItem: {equipmentItem}, es nulo.");
                return;
            }
            
            // The slot enum value is used as the index into the equipment array.
            var itemSameId = EquipmentManager.Instance.currentEquipment[(int)equipmentItem.EquipmentSlot];

            var maxPerStack = ContainerManager.MaxPerStack(inventoryItem);
             
            // Stacking case: the same ID is equipped in that slot and the item stacks. With
            // maxPerStack 10, an equipped Quantity of 4 sends the request at once, while a
            // Quantity of 10 first needs a backpack with room for one unit.
            if (itemSameId != null && itemSameId.ID == inventoryItem.ID 
            && maxPerStack > 1)
            {
                if (itemSameId.Quantity >= maxPerStack)
                {
                    // Fails when the backpack slot is empty or holds something other than a
                    // ContainerItem, and binds backpackItem for the space check.
                    if (EquipmentManager.Instance.currentEquipment[(int)EquipmentSlot.Backpack] is not ContainerItem backpackItem)
                    {
                        var message = $"You already carry {itemSameId.Quantity} {inventoryItem.Name}, the maximum, and you have no backpack to store more.";
                        Debug.LogWarning(message);
                        DebugManager.Instance.ShowMessage(message);
                        return;
                    }

                    // A full backpack ends here without a message.
                    if (!ContainerManager.Instance.HasSpaceForItem(backpackItem.ID, inventoryItem, 1)) return;
                }

                // Sent with an empty container id and the equip action in both the room-left and
                // full-stack cases.
                PickUpAndAddToInventory(inventoryItem.ID, QuantityToAdd, "", ActionType.PickUpAndEquipItem);
                return;
            }

            // Liberar back part: si ya he equipado un ítem, no puedo recoger otro igual.
            if (EquipmentManager.Instance.currentEquipment[(int)equipmentItem.EquipmentSlot] != null 
            && EquipmentManager.Instance.currentEquipment[(int)EquipmentSlot.Backpack] == null) 
            {
                var message = $"You already have {EquipmentManager.Instance.currentEquipment[(int)equipmentItem.EquipmentSlot]?.Name} equipped and no backpack to store {inventoryItem?.Name}.";
                Debug.LogWarning(message);
                DebugManager.Instance.ShowMessage(message);
                return;
            }
            // Liberar back pack: si ya he equipado un ítem, no puedo recoger otro igual.
            if (EquipmentManager.Instance.currentEquipment[(int)equipmentItem.EquipmentSlot] != null 
            && EquipmentManager.Instance.currentEquipment[(int)EquipmentSlot.Backpack] != null) 
            {
                Debug.LogWarning($"Se supone que tiene bp: {EquipmentManager.Instance.currentEquipment[(int)EquipmentSlot.Backpack]}, id: {EquipmentManager.Instance.currentEquipment[(int)EquipmentSlot.Backpack].ID}, name: {EquipmentManager.Instance.currentEquipment[(int)EquipmentSlot.Backpack]}.");

                var backpackId = EquipmentManager.Instance.currentEquipment[(int)EquipmentSlot.Backpack].ID;
                var backpackName = EquipmentManager.Instance.currentEquipment[(int)EquipmentSlot.Backpack].Name;
            
                if (inventoryItem is ContainerItem) 
                {
                    var message = $"You are already wearing {backpackName}. Drop it to pick up this one.";
                    Debug.LogWarning(message);
                    DebugManager.Instance.ShowMessage(message);
                    return;
                }
                
                // Room is checked for one unit, whatever QuantityToAdd is.
                if (ContainerManager.Instance.HasSpaceForItem(backpackId, inventoryItem, 1))
                {
                    Debug.LogWarning("Se supone que tiene espacio disponible.");
                    // Muevo al container que equipado.
                    PickUpAndAddToInventory(inventoryItem.ID, QuantityToAdd, backpackId, ActionType.PickUpAtOwnerContainer);
                    return;
                }
                else
                {
                    var message = $"Your backpack is full: you can't pick up {inventoryItem?.Name}.";
                    Debug.Log(message);
                    DebugManager.Instance.ShowMessage(message);
                    return;
                }
            }
            
            // Reached only when the item's slot is empty, so the item is requested straight into
            // that slot.
            Debug.Log($"Solicitamos equipar el EquipmentItem: {inventoryItem?.Name} porque el slot [{(int)equipmentItem.EquipmentSlot}]: {equipmentItem.EquipmentSlot} esta disponible.");
            PickUpAndAddToInventory(inventoryItem.ID, QuantityToAdd, "", ActionType.PickUpAndEquipItem);
        }
        else
        {
            // Recoger los no-equipamiento en el back pack
            if (EquipmentManager.Instance.currentEquipment[(int)EquipmentSlot.Backpack] == null) 
            {
                var message = $"You need a backpack to pick up {inventoryItem?.Name}.";
                Debug.LogWarning(message);
                DebugManager.Instance.ShowMessage(message);
                return;
            }

            Debug.LogWarning($"Se supone que tiene bp: {EquipmentManager.Instance.currentEquipment[(int)EquipmentSlot.Backpack]}, id: {EquipmentManager.Instance.currentEquipment[(int)EquipmentSlot.Backpack].ID}, name: {EquipmentManager.Instance.currentEquipment[(int)EquipmentSlot.Backpack]}.");

            var backpackId = EquipmentManager.Instance.currentEquipment[(int)EquipmentSlot.Backpack].ID;
            var backpackName = EquipmentManager.Instance.currentEquipment[(int)EquipmentSlot.Backpack].Name;

            // With no room this returns without sending a request or showing a message.
            if (ContainerManager.Instance.HasSpaceForItem(backpackId, inventoryItem, 1))
            {
                // Recoger los no-equipamiento en el back pack
                PickUpAndAddToInventory(inventoryItem.ID, QuantityToAdd, backpackId, ActionType.PickUpAtOwnerContainer);
            }

        }
    }
    private void PickUpAndAddToInventory(string itemId, int quantity, string containerItemId, ActionType actionType)
    {
        // An ItemId on this same GameObject is required; without one nothing is sent.
        var sceneItemId = GetComponent<ItemId>();
        if (sceneItemId  == null)
        {
            Debug.LogWarning($"No se ha encontrado la clase SceneItemId: {sceneItemId}");          
            return;
        }

        Debug.LogWarning($"ItemToAdd PickUpAndAddToInventory, itemId: {itemId}, " +
        $"quantity: {quantity}, " +
        $"containerItemId: {containerItemId}. " +
        $"actionType: {actionType}. " +
        $"sceneItemId.GetItemId(: {sceneItemId.GetItemId()}, inventoryItem.ItemCode: {inventoryItem.ItemCode}.");

        var pickUpRequest = new Net_ItemPickUpRequest
        {
            itemId = sceneItemId.GetItemId(),
            itemCode = inventoryItem.ItemCode,
            quantity = quantity,
            containerItemId = containerItemId,
            ActionType = actionType,
            CurrentItemSlotIndex = -1,  // Se calculará en el servidor.
            NewItemSlotIndex = -1       // Se calculará en el servidor.
        };

        // Enviar el mensaje al servidor sin registrar callback ni esperar respuesta
        NetworkClient.Instance.SendServer(pickUpRequest, DeliveryMethod.ReliableOrdered);
    }
}

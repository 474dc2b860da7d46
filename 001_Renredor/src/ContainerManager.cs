/*
 * Keeps the client's local copy of every open container (backpack): a dictionary from container
 * item ID to an array of slots, where a null entry is an empty slot. Server replies arrive through
 * the static events of OnItemPickUpHandler and OnContainerContentHandler. RefreshItemPickUp and
 * RefreshContainerContent then update that dictionary and ask ContainerManagerUI to redraw the
 * affected container. Clicks on slots come in through InventorySlot.EventSlotInteraction and go to
 * the use, equip, unequip and drop handlers. Use, equip, drop and move only check the slot locally
 * and send a Net_ItemPickUpRequest, so their slot changes appear only when the server's reply is
 * processed. The static stacking helpers answer capacity questions from the same dictionary.
 */
using System;
using System.Collections.Generic;
using Renredor.Client;
using Renredor.Client.PacketHandlers;
using LiteNetLib;
using Networkshared;
using Networkshared.Packets;
using Networkshared.Packets.ClientServer;
using Networkshared.Packets.ServerClient;
using UnityEngine;

/// <summary>
/// Works as a scene singleton: Awake publishes the first instance in Instance, and every other copy
/// destroys its whole GameObject.
/// </summary>
public class ContainerManager : MonoBehaviour
{
    /// <summary>
    /// Set in the inspector or replaced through SetPlayer. In the shown code it is read only to
    /// restore health when a Use reply carries a health potion.
    /// </summary>
    [SerializeField]
    private Character character;
    /// <summary>
    /// Each value is the live slot array for one container. CreateContainerForItem stores the
    /// ContainerItem.Items array itself rather than a copy, so writes through either reference are
    /// seen by both.
    /// </summary>
    private Dictionary<string, Item[]> containerSlots = new Dictionary<string, Item[]>();
    public static ContainerManager Instance { get; private set; }
    public Character Character
    {
        get
        {
            return character;
        }
    }
    /// <summary>
    /// Returns the live dictionary, not a copy, so callers can add, remove or overwrite containers
    /// without going through the checks in this class.
    /// </summary>
    public Dictionary<string, Item[]> ContainerSlots
    {
        get
        {
            return containerSlots;
        }
    }

    /// <summary>
    /// Raised only by CreateContainerForItem when a container is first registered, with its ID,
    /// name and SlotQuantity, so listeners can build a panel of that size.
    /// </summary>
    public event OnContainerItemChanged onContainerItemChangedCallback; // Evento que se llama cuando el ítem del contenedor cambia.
    public delegate void OnContainerItemChanged(string itemId, string itemName, int slots);



    /// <summary>
    /// A second manager is not kept alongside the first; the duplicate's GameObject is destroyed
    /// and Instance still points to the original.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
        {
            Destroy(this.gameObject);
        }

    }
    /// <summary>
    /// The network handler events are static, so these subscriptions outlive this object unless
    /// they are removed in OnDestroy.
    /// </summary>
    private void Start()
    {
        OnItemPickUpHandler.OnItemPickUp += RefreshItemPickUp;
        OnContainerContentHandler.OnContainerContent += RefreshContainerContent;
    }

    /// <summary>
    /// Unsubscribes the same two handlers that Start added. Without this, a destroyed manager would
    /// still receive pick-up and container-content messages.
    /// </summary>
    private void OnDestroy()
    {
        OnItemPickUpHandler.OnItemPickUp -= RefreshItemPickUp;
        OnContainerContentHandler.OnContainerContent -= RefreshContainerContent;
    }

    /// <summary>
    /// Applies a full content snapshot from the server to a container that is already registered.
    /// This handler never creates containers; that happens through CreateContainerForItem.
    /// </summary>
    private void RefreshContainerContent(Net_OnContainerContent message)
    {
        ContainerItem container = message.Container;

        // Caso patológico: o llega sin ID, o del servidor remoto el evento de "abrir el
        // contenedor" todavía no procesó esta mochila cuando llega su contenido. Sin
        // esta comprobación podía terminar en `ContainerSlots[null] = ...` o aplicar el
        // contenido a un slot que todavía no existe.
        if (container == null || string.IsNullOrEmpty(container.ID)
            || !containerSlots.ContainsKey(container.ID))
        {
            Debug.LogWarning($"Llegó el contenido de la mochila {container?.ID}, pero aquí no está creada. No se pinta.");
            return;
        }

        // At this point the entry is known to exist, but its value can still be null, for example
        // when the container was registered from an item whose Items was null.
        Item[] currentSlots = containerSlots[container.ID];
        // A message with no item list is treated as zero items. If the current array is not empty,
        // the length check below replaces the entry with an empty array, and the container then
        // shows no slots.
        Item[] items = container.Items ?? Array.Empty<Item>();

        // When the sizes match, the items are copied into the existing array, so other holders of
        // that array see the new contents. Example: 12 current slots and 12 received items are
        // copied one by one. If 16 items are received, the dictionary entry is replaced and the
        // old array keeps its stale contents.
        if (currentSlots != null && currentSlots.Length == items.Length)
        {
            // Mutar el array existente preserva sus referencias
            for (int i = 0; i < currentSlots.Length; i++)
            {
                currentSlots[i] = items[i];
            }
        }
        else
        {
            // Si el array está vacío o el tamaño no coincide, reemplazar la entrada
            containerSlots[container.ID] = items;
        }

        // Actualizar UI del contenedor en el cliente con los ítems completos
        ContainerManagerUI.Instance.UpdateContainerUI(container.ID);
    }
    /// <summary>
    /// Handles the server's answer to any item request. The same handler receives messages for
    /// every character, so only the local player's replies change this container state.
    /// </summary>
    private void RefreshItemPickUp(Net_OnItemPickUp message)
    {
        Debug.Log($"SceneItemId: {message.SceneItemId} ItemId {message.ItemId} Quantity: {message.Quantity}, Position: ({message.Position.X}, {message.Position.Y}, {message.Position.Z}), Action: {message.ActionType}, Item Name: {message.Item?.Name}, Item quantity: {message.Item?.Quantity}, NewItemSlotIndex: {message.NewItemSlotIndex}.");
        // Replies about other characters are ignored here.
        if (message.CharacterId != NetworkClient.Instance.LocalPlayerId)//Si el peticionario es otro
        {
            Debug.Log($"RefreshItemPickUp NO Equipamos porque el peticionario es otro: {message.CharacterId}.");
            return;
        }
        // Builds a fresh copy of the item with its concrete type. The subclasses are tested before
        // EquipmentItem because each of them is also an EquipmentItem, so testing EquipmentItem
        // first would flatten boots, weapons and containers into plain equipment.
        EquipmentItem equipmentItem;
        // These hold the original message objects, not the copies, and the Equip case below passes
        // them to EquipmentManager.
        WeaponItem weaponItem = null;
        BootsItem bootsItem = null;
        ContainerItem containerItem = null;
        if (message.Item is BootsItem bootsItem1)
        {
            Debug.Log("BootsItem.");
            equipmentItem = new BootsItem
            {
                ID = bootsItem1.ID,
                ItemCode = bootsItem1.ItemCode,
                Name = bootsItem1.Name,
                Icon = bootsItem1.Icon,
                Description = bootsItem1.Description,
                Consumable = bootsItem1.Consumable,
                Acumulable = bootsItem1.Acumulable,
                MaxAcumulable = bootsItem1.MaxAcumulable,
                Quantity = bootsItem1.Quantity,
                ArmorModifier = bootsItem1.ArmorModifier,
                DamageModifier = bootsItem1.DamageModifier,
                EquipmentSlot = bootsItem1.EquipmentSlot,
                Speed = bootsItem1.Speed,
            };
            bootsItem = bootsItem1;
        }
        else if (message.Item is WeaponItem weaponItem1)
        {
            Debug.Log("WeaponItem.");
            equipmentItem = new WeaponItem
            {
                ID = weaponItem1.ID,
                ItemCode = weaponItem1.ItemCode,
                Name = weaponItem1.Name,
                Icon = weaponItem1.Icon,
                Description = weaponItem1.Description,
                Consumable = weaponItem1.Consumable,
                Acumulable = weaponItem1.Acumulable,
                MaxAcumulable = weaponItem1.MaxAcumulable,
                Quantity = weaponItem1.Quantity,
                ArmorModifier = weaponItem1.ArmorModifier,
                DamageModifier = weaponItem1.DamageModifier,
                EquipmentSlot = weaponItem1.EquipmentSlot,
                Damage = weaponItem1.Damage,
                WeaponType = weaponItem1.WeaponType,
                ProjectilePrefab = weaponItem1.ProjectilePrefab,
                ManaRequired = weaponItem1.ManaRequired,
                Range = weaponItem1.Range
            };
            weaponItem = weaponItem1;
        }
        else if (message.Item is ContainerItem containerItem1)
        {
            Debug.Log("containerItem.");
            // The as-casts re-read the same object as containerItem1, so they are not null here.
            // When the message carries no Items, a new array of SlotQuantity null entries is
            // created. Example: SlotQuantity 8 with Items null gives 8 empty slots. Otherwise the
            // copy shares the message's Items array.
            equipmentItem = new ContainerItem
            {
                ID = containerItem1.ID,
                ItemCode = containerItem1.ItemCode,
                Name = containerItem1.Name,
                Icon = containerItem1.Icon,
                Description = containerItem1.Description,
                Consumable = containerItem1.Consumable,
                Acumulable = containerItem1.Acumulable,
                MaxAcumulable = containerItem1.MaxAcumulable,
                Quantity = containerItem1.Quantity,
                ArmorModifier = containerItem1.ArmorModifier,
                DamageModifier = containerItem1.DamageModifier,
                EquipmentSlot = containerItem1.EquipmentSlot,
                SlotQuantity = (message.Item as ContainerItem)?.SlotQuantity ?? -1,
                Items = (message.Item as ContainerItem)?.Items ?? new Item[containerItem1.SlotQuantity],
            };
            containerItem = containerItem1;
        }
        else if (message.Item is EquipmentItem equipmentItem1)
        {
            Debug.Log("equipmentItem.");
            equipmentItem = new EquipmentItem
            {
                ID = equipmentItem1.ID,
                ItemCode = equipmentItem1.ItemCode,
                Name = equipmentItem1.Name,
                Icon = equipmentItem1.Icon,
                Description = equipmentItem1.Description,
                Consumable = equipmentItem1.Consumable,
                Acumulable = equipmentItem1.Acumulable,
                MaxAcumulable = equipmentItem1.MaxAcumulable,
                Quantity = equipmentItem1.Quantity,
                ArmorModifier = equipmentItem1.ArmorModifier,
                DamageModifier = equipmentItem1.DamageModifier,
                EquipmentSlot = equipmentItem1.EquipmentSlot,
            };
        }
        else
        {
            // Used when the item is null or not equipment at all. Only the Equip branch without a
            // weapon or boots reads this placeholder.
            equipmentItem = new EquipmentItem();
            Debug.Log("new equipmentItem.");
        }
        // The action echoes what the local request asked for, and each case applies that result to
        // the local copy.
        switch (message.ActionType)
        {
            case ActionType.Use:
                Debug.Log($"ContainerManager Action UseItem NewItemSlotIndex: {message.NewItemSlotIndex}, containerItem: {message.SceneItemId}");
                // Here NewItemSlotIndex is the slot and SceneItemId is the container ID. The
                // server's remaining quantity is what gets applied, not a local count.
                UseItemResponse(message.NewItemSlotIndex, message.SceneItemId, message.Item.Quantity);
                if (message.Item is HealthPotionItem healthPotion)
                {
                    Character.CharacterHealth.IncreaseHealth(healthPotion.HealthAmount);
                    Singleton<DebugManager>.Instance.ShowMessage(string.Format("Used {0}. Restored {1} health.", message.Item.Name, healthPotion.HealthAmount));
                }
                break;
            // Weapons and boots use their own EquipmentManager calls. All other equipment goes
            // through EquipResponse with the copied item.
            case ActionType.Equip:
                Debug.Log("ContainerManager Action Equip");
                if (weaponItem != null)
                {
                    Debug.Log($"ContainerManager Action Equip weaponItem1: {weaponItem}");
                    Singleton<EquipmentManager>.Instance.EquipWeapon(weaponItem);
                }
                else if (bootsItem != null)
                {
                    Debug.Log($"ContainerManager Action Equip bootsItem1: {bootsItem}");
                    Singleton<EquipmentManager>.Instance.EquipBoots(bootsItem);
                }
                else
                {
                    Debug.Log($"ContainerManager Action Equip ELSE");
                    Singleton<EquipmentManager>.Instance.EquipResponse(equipmentItem);
                }
                string containerItemId = message.ItemId;
                int index = message.NewItemSlotIndex;
                // The indexer throws KeyNotFoundException if the container from message.ItemId is
                // not in the dictionary. The slot at index is then cleared without checking its
                // range.
                var containterSlot = containerSlots[containerItemId];
                Debug.Log($"Item {containterSlot[index].Name}, quantity: {containterSlot[index]?.Quantity}, removido en slot {index} del contenedor {containerItemId}.");
                containterSlot[index] = null;
                ContainerManagerUI.Instance.UpdateContainerUI(containerItemId);
                break;
            case ActionType.Unequip:
                Debug.Log("ContainerManager Action Unequip - No tiene nada que ver porque la backpack no desequipa item en su caso Dropea.");
                break;
            // A non-negative slot index means one item left the container. A negative index means
            // the container itself was dropped, so its whole entry and panel are removed.
            case ActionType.Drop:
                Debug.Log($"ContainerManager Action Drop containerItemId: {message.ItemId}, NewItemSlotIndex: {message.NewItemSlotIndex}");
                if (message.NewItemSlotIndex >= 0)
                    RemoveItem(message.ItemId, message.Item, message.NewItemSlotIndex);
                else
                    RemoveContainer(message.ItemId);
                break;
            // Only logged. Nothing in the local slots is changed by this case.
            case ActionType.Move:
                Debug.Log($"ContainerManager Action Move containerItemId: {message.ItemId}, de la casilla {message.CurrentItemSlotIndex} a la {message.NewItemSlotIndex}");
                break;
            // Registers the freshly picked-up container from the copy built above and opens its
            // panel, because open defaults to true.
            case ActionType.PickUpAndEquipItem:
                Debug.Log($"ContainerManager Action PickUpAndEquipItem containerItem1 Length: {containerItem?.Items?.Length}");
                if (containerItem != null)
                {
                    Instance.CreateContainerForItem((ContainerItem)equipmentItem);
                }
                break;
            case ActionType.PickUpAtOwnerContainer:
                Debug.Log("ContainerManager Action PickUpAtOwnerContainer");
                break;
            case ActionType.None:
            case ActionType.Inspect:
            case ActionType.PickUp:
            default:
                break;
        }
    }
    // Método para eliminar un contenedor
    public void RemoveContainer(string containerItemId)
    {

        // A null, empty or unknown ID is only a warning. Otherwise the entry is removed before the
        // UI is told to remove its panel.
        if (string.IsNullOrEmpty(containerItemId) || !containerSlots.ContainsKey(containerItemId))
        {
            Debug.LogWarning($"El contenedor con ID {containerItemId} no existe. No hay nada que quitar.");
            return;
        }
        containerSlots.Remove(containerItemId);
        ContainerManagerUI.Instance.RemoveContainer(containerItemId);
    }

    /// <summary>
    /// If the ID is already registered, the existing slot array is kept as it is. With open=false
    /// the method returns silently; otherwise it only shows the existing panel.
    /// </summary>
    public void CreateContainerForItem(ContainerItem containerItem, bool open = true)
    {
        // Verificar si ya existe un contenedor para el ítem
        if (containerSlots.ContainsKey(containerItem.ID))
        {
            if (!open)
            {
                return;
            }
            Debug.LogWarning($"El ítem con ID {containerItem.ID} ya tiene un contenedor. Por lo tanto solo lo activamos para que sea visible");
            ContainerManagerUI.Instance.OpenClosePanelContainer(containerItem.ID, true);
            return;
        }

        // Crear un nuevo contenedor para el ítem
        containerSlots[containerItem.ID] = containerItem.Items;
        Debug.Log($"Creando contenedor para ítem ID: {containerItem.ID}, Slots: {containerItem.SlotQuantity}");

        // Disparar el evento para actualizar la UI
        onContainerItemChangedCallback?.Invoke(containerItem.ID, containerItem.Name, containerItem.SlotQuantity);

        // Mantener el panel cerrado si no se pidió abrirlo
        if (!open)
        {

            // Runs after the event, so whatever the listeners set up for this ID is closed again
            // and a container registered in the background stays hidden.
            ContainerManagerUI.Instance.OpenClosePanelContainer(containerItem.ID, false);
        }
    }

    /// <summary>
    /// Clears one slot locally after the server has confirmed a drop. A missing container, an index
    /// out of range or an already empty slot only logs a warning and leaves the UI untouched.
    /// </summary>
    public void RemoveItem(string containerItemId, Item item, int slotIndex)
    {
        if (!containerSlots.ContainsKey(containerItemId))
        {
            Debug.LogWarning($"El contenedor con ID {containerItemId} no existe. No se puede remover el ítem.");
            return;
        }

        var containerSlot = containerSlots[containerItemId];
        // Verificar que el índice esté dentro de los límites
        if (slotIndex < 0 || slotIndex >= containerSlot.Length)
        {
            Debug.LogWarning($"Índice {slotIndex} fuera de rango en el contenedor {containerItemId}.");
            return;
        }
        if (containerSlot[slotIndex] != null)
        {
            Debug.Log($"Item {containerSlot[slotIndex].Name} removido en slot {slotIndex} del contenedor {containerItemId}.");
            containerSlot[slotIndex] = null;
            ContainerManagerUI.Instance.UpdateContainerUI(containerItemId);
        }
        else
        {
            Debug.LogWarning($"No hay ítem en el slot {slotIndex} del contenedor {containerItemId}.");
        }
    }
    /// <summary>
    /// Checks the container, the index and the slot contents, then lets item.Use() decide whether a
    /// request is sent. The slot itself is only changed later, by UseItemResponse, once the reply
    /// arrives.
    /// </summary>
    private void UseItem(string containerItemId, int slotIndex)
    {
        if (!containerSlots.ContainsKey(containerItemId))
        {
            Debug.LogWarning($"El contenedor con ID {containerItemId} no existe. No se puede remover el ítem.");
            return;
        }

        var containterSlot = containerSlots[containerItemId];

        // Verificar que el índice esté dentro de los límites
        if (slotIndex < 0 || slotIndex >= containterSlot.Length)
        {
            Debug.LogWarning($"Índice {slotIndex} fuera de rango en el contenedor {containerItemId}.");
            return;
        }
        var item = containterSlot[slotIndex];


        if (item == null)
        {
            Debug.LogWarning($"No hay ítem en el slot {slotIndex} del contenedor {containerItemId}.");
            Singleton<DebugManager>.Instance.ShowMessage("Cannot use item. Slot is empty.");
            return;
        }

        if (item.Use())
        {
            // The slot is sent as the current index and -1 as the new index. The reply comes back
            // through the Use case of RefreshItemPickUp.
            PickUpAndAddToInventory(item.ID, item.ItemCode, item.Quantity, slotIndex, ActionType.Use, -1, containerItemId);
        }
    }
    /// <summary>
    /// Expects the container to exist and the slot to hold an item; otherwise the dictionary
    /// indexer or the Quantity access throws. Example: 3 potions locally and 2 received shows 2; 0
    /// received clears the slot.
    /// </summary>
    private void UseItemResponse(int slotIndex, string containerItemId, int itemQuantity)
    {
        var containterSlot = containerSlots[containerItemId];
        Debug.Log($"Item {containterSlot[slotIndex].Name}, quantity local: {containterSlot[slotIndex]?.Quantity}, quantity received: {itemQuantity} removido en slot {slotIndex} del contenedor {containerItemId}.");

        containterSlot[slotIndex].Quantity = itemQuantity;
        if (itemQuantity <= 0)
            containterSlot[slotIndex] = null;
        ContainerManagerUI.Instance.UpdateContainerUI(containerItemId);
    }
    /// <summary>
    /// Builds and sends the request for the use, drop and move paths. LiteNetLib's ReliableOrdered
    /// delivery resends lost packets and delivers them in send order.
    /// </summary>
    private void PickUpAndAddToInventory(string itemId, string itemCode, int quantity, int currentItemSlotIndex, ActionType actionType, int newItemSlotIndex, string containerItemId)
    {
        Debug.LogError($"ItemToAdd PickUpAndAddToInventory, itemId: {itemId}, itemCode: {itemCode}, " +
            $"quantity: {quantity}, " +
            $"currentItemSlotIndex: {currentItemSlotIndex}, " +
            $"actionType: {actionType}, " +
            $"newItemSlotIndex: {newItemSlotIndex}, " +
            $"containerItemId: {containerItemId}.");
        Net_ItemPickUpRequest packet = new Net_ItemPickUpRequest
        {
            itemId = itemId,
            itemCode = itemCode,
            quantity = quantity,
            containerItemId = containerItemId,
            ActionType = actionType,
            CurrentItemSlotIndex = currentItemSlotIndex,
            NewItemSlotIndex = newItemSlotIndex,
        };
        NetworkClient.Instance.SendServer(packet, DeliveryMethod.ReliableOrdered);
    }
    /// <summary>
    /// Indexes the dictionary directly, so an unknown container ID throws. The slot index is also
    /// not range-checked before it is read.
    /// </summary>
    private void EquipItem(string containerItemId, int slotIndex)
    {
        Debug.Log($"Equipando Item Container: {containerItemId}, slotIndex: {slotIndex}.");
        var containterSlot = containerSlots[containerItemId];
        if (containterSlot[slotIndex] == null)
        {
            Debug.LogWarning($"No hay ítem en el slot {slotIndex} del contenedor {containerItemId}.");
            Singleton<DebugManager>.Instance.ShowMessage("Cannot equip item. Slot is empty.");
            return;
        }
        EquipmentItem newEquipmentInInventory = null;
        int newEquipmentSlotIndex = -1;
        if (containterSlot[slotIndex] is EquipmentItem equipmentItem)
        {
            // EquipmentSlot is cast to its integer value, which indexes
            // EquipmentManager.currentEquipment. Items that are not equipment keep -1, so no
            // equipped item is looked up for them.
            newEquipmentSlotIndex = (int?)equipmentItem?.EquipmentSlot ?? -1;
            Debug.Log($"slotIndex equipmentItem: {newEquipmentSlotIndex}");
            newEquipmentInInventory = equipmentItem;
        }
        var currentEquipment = newEquipmentSlotIndex >= 0 ? Singleton<EquipmentManager>.Instance.currentEquipment[newEquipmentSlotIndex] : null;
        // Counts as stacking only when the equipped item has the same ID as the new one and the
        // item can stack above 1.
        bool stacksTogether = currentEquipment != null && newEquipmentInInventory != null
                              && currentEquipment.ID == newEquipmentInInventory.ID
                                  && ContainerManager.MaxPerStack(newEquipmentInInventory) > 1;
        // Un ítem del contenedor nunca "reemplaza" el equipo que ya llevas puesto:
        // hay que quitárselo antes.
        if (stacksTogether && Mathf.Max(currentEquipment.Quantity, 1) >= ContainerManager.MaxPerStack(newEquipmentInInventory))
        {
            string msg = $"You already carry {currentEquipment.Quantity} {currentEquipment.Name}, the maximum.";
            Debug.LogWarning(msg);
            Singleton<DebugManager>.Instance.ShowMessage(msg);
            return;
        }
        // An occupied equipment slot holding a different item blocks the equip. The player has to
        // unequip that item first.
        if (!stacksTogether && currentEquipment != null && newEquipmentInInventory != null)
        {
            string msg = $"You already have {Singleton<EquipmentManager>.Instance.currentEquipment[newEquipmentSlotIndex].Name} equipped. Unequip it first.";
            Debug.LogError(msg);
            Singleton<DebugManager>.Instance.ShowMessage(msg);
            return;
        }

        // Equipar un nuevo ítem
        newEquipmentInInventory = null;
        // The slot is not cleared here; the Equip case of RefreshItemPickUp clears it when the
        // server answers.
        EquipItemAndRemoveAtContainer(containterSlot[slotIndex].ID, containterSlot[slotIndex].ItemCode, containterSlot[slotIndex].Quantity, containerItemId, ActionType.Equip, slotIndex);
    }

    /// <summary>
    /// Sends an Equip request with the container slot as the current index and -1 as the new index.
    /// </summary>
    private void EquipItemAndRemoveAtContainer(string itemId, string itemCode, int quantity, string containerItemId, ActionType actionType, int slotIndex)
    {
        Debug.LogError($"ItemToAdd PickUpAndAddToInventory, itemId: {itemId}, itemCode: {itemCode}, " +
            $"quantity: {quantity}, " +
            $"containerItemId: {containerItemId}, " +
            $"actionType: {actionType}, " +
            $"slotIndex: {slotIndex}.");
        Net_ItemPickUpRequest packet = new Net_ItemPickUpRequest
        {
            itemId = itemId,
            itemCode = itemCode,
            quantity = quantity,
            containerItemId = containerItemId,
            ActionType = actionType,
            CurrentItemSlotIndex = slotIndex,
            NewItemSlotIndex = -1,
        };
        NetworkClient.Instance.SendServer(packet, DeliveryMethod.ReliableOrdered);
    }
    /// <summary>
    /// A missing container, an index out of range and an empty slot all stop the drop before any
    /// request is sent.
    /// </summary>
    private void DropItem(string containerItemId, int slotIndex)
    {
        if (string.IsNullOrEmpty(containerItemId) || !containerSlots.ContainsKey(containerItemId))
        {
            Debug.LogWarning($"El contenedor con ID {containerItemId} no existe. No se puede soltar el item.");
            return;
        }
        var containterSlot = containerSlots[containerItemId];
        // Verificar que el índice esté dentro de los límites
        if (slotIndex < 0 || slotIndex >= containterSlot.Length || containterSlot[slotIndex] == null)
        {
            Debug.LogWarning($"No hay item que soltar en el slot {slotIndex} del contenedor {containerItemId}.");
            Singleton<DebugManager>.Instance.ShowMessage("Cannot drop item. Slot is empty.");
            return;
        }
        // The slot is cleared later, when the Drop reply reaches RemoveItem through
        // RefreshItemPickUp.
        PickUpAndAddToInventory(containterSlot[slotIndex].ID, containterSlot[slotIndex].ItemCode, containterSlot[slotIndex].Quantity, slotIndex, ActionType.Drop, -1, containerItemId);

    }
    /// <summary>
    /// Reordena el inventario del contenedor por arrastre: el slot `fromIndex` pasa
    /// a `toIndex`. El servidor replica el cambio al resto de jugadores.
    /// </summary>
    public void MoveItem(string containerItemId, int fromIndex, int toIndex)
    {
        if (string.IsNullOrEmpty(containerItemId) || !containerSlots.ContainsKey(containerItemId))
        {
            Debug.LogWarning($"El contenedor con ID {containerItemId} no existe. No se puede mover el item.");
            return;
        }

        // Solo se puede reordenar lo que se lleva puesto.
        EquipmentItem equippedBackpack = Singleton<EquipmentManager>.Instance.currentEquipment[2];
        // The check compares against currentEquipment[2]. A move in any container whose ID differs
        // from the item there is refused with a message.
        if (equippedBackpack == null || equippedBackpack.ID != containerItemId)
        {
            Singleton<DebugManager>.Instance.ShowMessage("You can only move items inside the backpack you are wearing.");
            return;
        }

        var containterSlot = containerSlots[containerItemId];
        // Moving an item to its own slot, or from or to an index outside the array, is rejected
        // with a log entry only.
        if (fromIndex < 0 || fromIndex >= containterSlot.Length || toIndex < 0 || toIndex >= containterSlot.Length || fromIndex == toIndex)
        {
            Debug.LogWarning($"No se puede mover del slot {fromIndex} al {toIndex} en el contenedor {containerItemId}.");
            return;
        }
        if (containterSlot[fromIndex] == null)
        {
            Singleton<DebugManager>.Instance.ShowMessage("There is nothing to move in that slot.");
            return;
        }

        // Un apilable que ya está al máximo no puede fusionarse: evita un movimiento sin efecto.
        Item dest = containterSlot[toIndex];
        int maxPerStack = ContainerManager.MaxPerStack(containterSlot[fromIndex]);
        // Example: with a maximum of 10, moving onto a same-ID stack of 10 is refused. Onto a
        // stack of 7 the request is still sent, and nothing changes locally until the server
        // replies.
        if (dest != null && dest.ID == containterSlot[fromIndex].ID && maxPerStack > 1 && dest.Quantity >= maxPerStack)
        {
            Singleton<DebugManager>.Instance.ShowMessage($"That stack of {dest.Name} is already full ({maxPerStack}).");
            return;
        }

        PickUpAndAddToInventory(containterSlot[fromIndex].ID, containterSlot[fromIndex].ItemCode, containterSlot[fromIndex].Quantity,
            fromIndex, ActionType.Move, toIndex, containerItemId);
    }
    /// <summary>
    /// Unlike the other slot actions, this one sends no request. If Unequip() returns true, the
    /// slot is cleared and redrawn locally.
    /// </summary>
    private void UnequipItem(string containerItemId, int slotIndex)
    {
        Debug.Log($"Unequiping Item Container: {containerItemId}, slotIndex: {slotIndex}.");

        if (string.IsNullOrEmpty(containerItemId) || !containerSlots.ContainsKey(containerItemId))
        {
            Debug.LogWarning($"El contenedor con ID {containerItemId} no existe. No se puede desequipar el item.");
            return;
        }
        var containterSlot = containerSlots[containerItemId];
        if (slotIndex < 0 || slotIndex >= containterSlot.Length || containterSlot[slotIndex] == null)
        {
            Debug.LogWarning($"No hay item que desequipar en el slot {slotIndex} del contenedor {containerItemId}.");
            return;
        }
        if (containterSlot[slotIndex].Unequip())
        {
            Debug.Log($"Item {containterSlot[slotIndex].Name}, quantity: {containterSlot[slotIndex]?.Quantity}, removido en slot {slotIndex} del contenedor {containerItemId}.");
            containterSlot[slotIndex] = null;
            ContainerManagerUI.Instance.UpdateContainerUI(containerItemId);
        }

    }
    /// <summary>
    /// An unknown ID returns an empty array. A known ID returns the live slot array itself, which
    /// can be null.
    /// </summary>
    public Item[] GetItemsInContainer(string itemId)
    {
        if (!containerSlots.ContainsKey(itemId))
        {
            return Array.Empty<Item>();
        }

        return containerSlots[itemId];
    }

    /// <summary>
    /// Cuántos ejemplares de este ítem caben en una casilla (1 si no se acumula).
    /// </summary>
    public static int MaxPerStack(Item item)
    {
        if (item == null || !item.Acumulable || item is ContainerItem)
            return 1; // Los contenedores nunca se acumulan: ocupan una casilla cada uno.
        // A MaxAcumulable of 0 or below is raised to 1. Example: MaxAcumulable 0 gives 1,
        // MaxAcumulable 10 gives 10.
        return Mathf.Max(item.MaxAcumulable, 1);
    }

    /// <summary>
    /// Ejemplares de un ítem que todavía "caben" en la mochila: las casillas vacías
    /// (cada una ofrece un stack completo) más el hueco libre hasta el máximo dentro
    /// de las casillas que ya contienen este mismo ítem.
    /// </summary>
    public int GetRoomForItem(string containerItemId, Item item)
    {
        // A null item, a missing or unknown ID, or a container whose slot array is null all report
        // zero room.
        if (item == null || string.IsNullOrEmpty(containerItemId)
            || !containerSlots.ContainsKey(containerItemId) || containerSlots[containerItemId] == null)
            return 0;

        int maxPerStack = MaxPerStack(item);
        int room = 0;
        // Each empty slot adds a full stack. Each same-ID stack adds its free space, counting a
        // quantity of 0 as 1. Example: with a maximum of 10, slots [empty, same item x7, other
        // item, empty] give 10 + 3 + 0 + 10 = 23.
        foreach (Item slotItem in containerSlots[containerItemId])
        {
            if (slotItem == null)
                room += maxPerStack;
            else if (maxPerStack > 1 && slotItem.ID == item.ID)
                room += Mathf.Max(maxPerStack - Mathf.Max(slotItem.Quantity, 1), 0);
        }
        return room;
    }

    /// <summary>
    /// Once the container exists, any quantity of 0 or less passes, because the room is never
    /// negative. Failure shows the player a message as well as logging it.
    /// </summary>
    public bool HasSpaceForItem(string containerItemId, Item item, int quantity)
    {
        if (!containerSlots.ContainsKey(containerItemId))
        {
            Debug.LogWarning($"El contenedor con ID {containerItemId} no existe.");
            Singleton<DebugManager>.Instance.ShowMessage("Backpack not found.");
            return false;
        }

        int room = GetRoomForItem(containerItemId, item);
        if (room >= quantity)
        {
            Debug.Log($"Caben {room} unidades de {item?.Name} en el contenedor {containerItemId}; hacen falta {quantity}.");
            return true;
        }

        // No espacio — no agregar
        string msg = "Not enough space in your backpack.";
        Debug.Log(msg);
        Singleton<DebugManager>.Instance.ShowMessage(msg);
        return false;
    }

    /// <summary>
    /// Unlike GetRoomForItem, this method never splits the quantity across stacks. Example: two
    /// same-ID stacks of 8 with a maximum of 10 and no empty slot give 4 units of room, yet asking
    /// for 3 returns -1.
    /// </summary>
    public int GetSlotIndexForItem(string containerItemId, Item item, int quantity)
    {
        if (!containerSlots.ContainsKey(containerItemId))
        {
            Debug.LogWarning($"El contenedor con ID {containerItemId} no existe.");
            Singleton<DebugManager>.Instance.ShowMessage("Backpack not found.");
            return -1;
        }

        var container = containerSlots[containerItemId] ?? Array.Empty<Item>();
        int maxPerStack = MaxPerStack(item);

        // Apilable: primero se rellena el montón del mismo ítem si cabe entero;
        // si no, se abre un montón nuevo en la primera casilla vacía.
        if (item != null && maxPerStack > 1)
        {
            // Takes the first stack with the same ID that can hold the whole quantity. Example:
            // with a maximum of 10 and a stack of 7 at index 1, asking for 3 returns 1; asking for
            // 4 falls through to the empty-slot search.
            for (int i = 0; i < container.Length; i++)
            {
                if (container[i] != null && container[i].ID == item.ID
                    && Mathf.Max(container[i].Quantity, 1) + quantity <= maxPerStack)
                {
                    Debug.Log($"GetSlotIndexForItem: {item.Name} se junta con el montón del índice [{i}].");
                    return i;
                }
            }
        }

        // Non-stackable items, and stackable ones that fit in no stack, go to the lowest-index
        // empty slot.
        for (int i = 0; i < container.Length; i++)
        {
            if (container[i] == null)
            {
                Debug.Log($"GetSlotIndexForItem Espacio disponible en el índice [{i}] slot vacío.");
                return i; // Devuelve la primera casilla vacía (la más a la izquierda)
            }
        }
        // No espacio: ninguna casilla vacía ni montón con hueco para esta cantidad
        string msg = $"Not enough space: {item?.Name} needs an empty slot or a stack with room for {quantity}.";
        Debug.Log(msg);
        Singleton<DebugManager>.Instance.ShowMessage(msg);
        return -1;
    }

    /// <summary>
    /// Takes one unit off the slot and redraws only that slot. At zero the slot is cleared and
    /// drawn empty. The container must exist and the slot must hold an item, or the indexer or the
    /// Quantity access throws.
    /// </summary>
    private void DeleteItem(string containerItemId, int index)
    {
        var containerSlot = containerSlots[containerItemId];
        containerSlot[index].Quantity--;


        if (containerSlot[index].Quantity <= 0)
        {
            containerSlot[index].Quantity = 0;
            containerSlot[index] = null;
            ContainerManagerUI.Instance.DrawItemInventory(containerItemId, null, 0, index);
            return;
        }
        ContainerManagerUI.Instance.DrawItemInventory(containerItemId, containerSlot[index], containerSlot[index].Quantity, index);
    }

    /// <summary>
    /// Forwards a slot click to the matching handler. Remove and any other interaction type are
    /// ignored.
    /// </summary>
    private void SlotInteractionResponse(string containerItemId, InteractionType interactionType, int index)
    {
        switch (interactionType)
        {
            case InteractionType.Use:
                Debug.Log("Usando Item Container Manager.");
                UseItem(containerItemId, index);
                break;
            case InteractionType.Equip:
                Debug.Log("Equipando Item Container Manager.");
                EquipItem(containerItemId, index);
                break;
            case InteractionType.Unequip:
                Debug.Log("Unequping Item Container Manager.");
                UnequipItem(containerItemId, index);
                break;
            case InteractionType.Drop:
                Debug.Log("Dropping Item Container Manager.");
                DropItem(containerItemId, index);
                break;
            case InteractionType.Remove:
            default:
                break;
        }
    }
    /// <summary>
    /// The slot event is static and carries the container ID, so this single manager receives
    /// interactions from every container panel while it is enabled.
    /// </summary>
    private void OnEnable()
    {
        InventorySlot.EventSlotInteraction += SlotInteractionResponse;
    }
    /// <summary>
    /// Pairs with OnEnable, so a disabled manager stops reacting to slot clicks.
    /// </summary>
    private void OnDisable()
    {
        InventorySlot.EventSlotInteraction -= SlotInteractionResponse;
    }

    /// <summary>
    /// Replaces the character whose health a Use reply restores.
    /// </summary>
    public void SetPlayer(Character character)
    {
        this.character = character;
    }
}

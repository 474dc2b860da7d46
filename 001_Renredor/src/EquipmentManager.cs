/*
 * Keeps the local player's equipped items in an array indexed by EquipmentSlot, sends equip,
 * unequip and drop requests to the server, and applies the server's replies. Equip, Unequip and
 * DropEquipped change nothing locally; they only build a Net_ItemPickUpRequest through
 * PickUpAndAddToInventory. The server's Net_OnItemPickUp arrives in RefreshItemPickUp. That method
 * copies the item into a new object of its concrete type and, by ActionType, updates
 * currentEquipment, raises onEquipmentChanged and applies boots speed or the weapon to the
 * Character. Start must run before any message arrives, because it allocates the array that every
 * other method indexes.
 */
using System;
using Renredor.Client;
using Renredor.Client.PacketHandlers;
using Networkshared.Packets.ClientServer;
using Networkshared.Packets.ServerClient;
using UnityEngine;

public class EquipmentManager : Singleton<EquipmentManager>
{
    #region VARIABLES
    
    /// <summary>
    /// May stay null until SetPlayer is called; EquipBoots and EquipWeapon then skip applying
    /// effects, and SetPlayer applies them later.
    /// </summary>
    [SerializeField] Character character;
    public Character Character => character;
    
    /// <summary>
    /// These hold the item objects taken from the server message, not the copies built in
    /// RefreshItemPickUp; UnequipBoots and UnequipWeapon reset them to null.
    /// </summary>
    public BootsItem BootsEquipped { get; set; }
    public WeaponItem WeaponEquipped { get; set; }

    #endregion
    
    void Start()
    {
        // The array has one entry per name in EquipmentSlot, and every lookup casts an
        // EquipmentSlot to int, so enum values are expected to run from 0 to count minus 1.
        var numSlots = Enum.GetNames(typeof(EquipmentSlot)).Length;
        currentEquipment = new EquipmentItem[numSlots];
        
        // The event is reached through the handler type, so it is static; OnDestroy removes this
        // handler so the event stops calling a destroyed manager.
        OnItemPickUpHandler.OnItemPickUp += RefreshItemPickUp;
    }

    private void OnDestroy()
    {
        OnItemPickUpHandler.OnItemPickUp -= RefreshItemPickUp;
    }

    private void RefreshItemPickUp(Net_OnItemPickUp message)
    {
        // Only messages about the local player change equipment; pick-ups by other characters are
        // logged and dropped.
        if (message.CharacterId != NetworkClient.Instance.LocalPlayerId)
        {
            Debug.Log($"RefreshItemPickUp NO Equipamos porque el peticionario es otro: {message.CharacterId}.");
            return;
        }

        Debug.Log($"SceneItemId: {message.SceneItemId} ItemId {message.ItemId} Quantity: {message.Quantity}, " +
                  $"Position: ({message.Position.X}, {message.Position.Y}, {message.Position.Z}), Action: {message.ActionType}, Item Name: {message.Item?.Name}, NewItemSlotIndex: {message.NewItemSlotIndex}.");
        
        // With no item there is no slot to resolve, so the whole message is ignored.
        if (message.Item == null)
        {
            Debug.LogError($"ERROR: EquipmentManager Item == null, no se puede continuar: {message.Item}.");
            return;
        }
        
        // item gets a fresh object of the message item's concrete type, and that object is what
        // gets stored for plain and container equipment. Boots and weapons get the same kind of
        // copy, but weaponItem and bootsItem also keep the original message object for EquipWeapon
        // and EquipBoots.
        EquipmentItem item;

        WeaponItem weaponItem = null;
        BootsItem bootsItem = null;

        // BootsItem, WeaponItem and ContainerItem are assignable to EquipmentItem, so they must be
        // tested before the EquipmentItem branch, which would otherwise catch them first.
        if (message.Item is BootsItem bootsItemTemp)
        {
            Debug.Log($"BootsItem.");
            item = new BootsItem
            {
                ID = bootsItemTemp.ID,
                ItemCode = bootsItemTemp.ItemCode,
                Name = bootsItemTemp.Name,
                Icon = bootsItemTemp.Icon,
                Description = bootsItemTemp.Description,
                Consumable = bootsItemTemp.Consumable,
                Acumulable = bootsItemTemp.Acumulable,
                MaxAcumulable = bootsItemTemp.MaxAcumulable,
                Quantity = bootsItemTemp.Quantity,
                ArmorModifier = bootsItemTemp.ArmorModifier,
                DamageModifier = bootsItemTemp.DamageModifier,
                EquipmentSlot = bootsItemTemp.EquipmentSlot,
                Speed = bootsItemTemp.Speed
            };
            bootsItem = bootsItemTemp;
        }
        else if (message.Item is WeaponItem weaponItemTemp)
        {
            Debug.Log($"WeaponItem.");
            item = new WeaponItem
            {
                ID = weaponItemTemp.ID,
                ItemCode = weaponItemTemp.ItemCode,
                Name = weaponItemTemp.Name,
                Icon = weaponItemTemp.Icon,
                Description = weaponItemTemp.Description,
                Consumable = weaponItemTemp.Consumable,
                Acumulable = weaponItemTemp.Acumulable,
                MaxAcumulable = weaponItemTemp.MaxAcumulable,
                Quantity = weaponItemTemp.Quantity,
                ArmorModifier = weaponItemTemp.ArmorModifier,
                DamageModifier = weaponItemTemp.DamageModifier,
                EquipmentSlot = weaponItemTemp.EquipmentSlot,
                Damage = weaponItemTemp.Damage,
                WeaponType = weaponItemTemp.WeaponType,
                ProjectilePrefab = weaponItemTemp.ProjectilePrefab,
                ManaRequired = weaponItemTemp.ManaRequired,
                Range = weaponItemTemp.Range
            };
            weaponItem = weaponItemTemp;
        }
        else if (message.Item is ContainerItem containterItemTemp)
        {
            Debug.Log($"containerItem.");
            // In this branch message.Item is a ContainerItem, so the null fallbacks only matter
            // for Items. That property shares the message's array reference; when it is null, a
            // new array of SlotQuantity null entries is made, for example 8 entries for
            // SlotQuantity 8.
            item = new ContainerItem()
            {
                ID = containterItemTemp.ID,
                ItemCode = containterItemTemp.ItemCode,
                Name = containterItemTemp.Name,
                Icon = containterItemTemp.Icon,
                Description = containterItemTemp.Description,
                Consumable = containterItemTemp.Consumable,
                Acumulable = containterItemTemp.Acumulable,
                MaxAcumulable = containterItemTemp.MaxAcumulable,
                Quantity = containterItemTemp.Quantity,
                ArmorModifier = containterItemTemp.ArmorModifier,
                DamageModifier = containterItemTemp.DamageModifier,
                EquipmentSlot = containterItemTemp.EquipmentSlot,
                SlotQuantity = (message.Item as ContainerItem)?.SlotQuantity ?? -1,
                Items = (message.Item as ContainerItem)?.Items ?? new Item[containterItemTemp.SlotQuantity]
            };
        }
        else if (message.Item is EquipmentItem equipmentItemTemp)
        {
            Debug.Log($"equipmentItem.");
            item = new EquipmentItem
            {
                ID = equipmentItemTemp.ID,
                ItemCode = equipmentItemTemp.ItemCode,
                Name = equipmentItemTemp.Name,
                Icon = equipmentItemTemp.Icon,
                Description = equipmentItemTemp.Description,
                Consumable = equipmentItemTemp.Consumable,
                Acumulable = equipmentItemTemp.Acumulable,
                MaxAcumulable = equipmentItemTemp.MaxAcumulable,
                Quantity = equipmentItemTemp.Quantity,
                ArmorModifier = equipmentItemTemp.ArmorModifier,
                DamageModifier = equipmentItemTemp.DamageModifier,
                EquipmentSlot = equipmentItemTemp.EquipmentSlot
            };
        }
        else
        {
            // An item of any other type becomes a blank EquipmentItem; its EquipmentSlot keeps the
            // default enum value, so later cases use slot index 0.
            item = new EquipmentItem();
            Debug.Log($"new equipmentItem.");
        }

        
        switch (message.ActionType)
        {
            // The copy is stored first through EquipResponse; for a weapon or boots, EquipWeapon
            // or EquipBoots then overwrites the slot with the message object and applies it to the
            // character. onEquipmentChanged therefore fires twice for those types.
            case ActionType.PickUpAndEquipItem:
            {
                Debug.Log($"EquipmentManager Action != PickUpAndEquipItem: {message.ActionType}.");
                EquipResponse(item);

                if (weaponItem != null)
                {
                    Singleton<EquipmentManager>.Instance.EquipWeapon(weaponItem);
                }

                if (bootsItem != null)
                {
                    Singleton<EquipmentManager>.Instance.EquipBoots(bootsItem);
                }
            }
                break;
            case ActionType.PickUpAtOwnerContainer:
                Debug.Log($"EquipmentManager Action PickUpAtOwnerContainer");
                break;
            
            case ActionType.Use:
                Debug.Log($"Action Use, no tiene nada que ver con Equipment ahora mismo.");
                break;
            // Weapons and boots return after their own equip method; any other equipment only goes
            // through EquipResponse, which stores it without touching the character.
            case ActionType.Equip:
                Debug.Log($"EquipmentManager Action Equip");
                
                if (weaponItem != null)
                {
                    Singleton<EquipmentManager>.Instance.EquipWeapon(weaponItem);
                    return;
                }

                if (bootsItem != null)
                {
                    Singleton<EquipmentManager>.Instance.EquipBoots(bootsItem);
                    return;
                }

                EquipResponse(item);
                break;
            case ActionType.Unequip:
            {
                Debug.Log($"EquipmentManager Action Unequip");
                // The slot comes from the message's item, and the event is raised with the old
                // content before the slot is emptied. Handlers therefore still see the item in
                // currentEquipment.
                var slotIndex = (int)item.EquipmentSlot;
                EquipmentItem oldItem = null;
                oldItem = currentEquipment[slotIndex];

                onEquipmentChanged?.Invoke(null, oldItem);
                currentEquipment[slotIndex] = null;

                // The switch tests the runtime type of what was in the slot, so only boots undo
                // the speed bonus and only weapons detach from CharacterAttack.
                switch (oldItem)
                {
                    case BootsItem:
                        UnequipBoots();
                        break;
                    case WeaponItem :
                        UnequipWeapon();
                        break;
                }
                
                // A quantity of 0 or less counts as 1, so the text reads "Stored Sword in your
                // backpack."; a quantity of 5 reads "Stored 5 Sword in your backpack."
                int quantityUnequipped = Mathf.Max(item.Quantity, 1);
                Singleton<DebugManager>.Instance.ShowMessage(quantityUnequipped > 1
                    ? $"Stored {quantityUnequipped} {item.Name} in your backpack."
                    : $"Stored {item.Name} in your backpack.");
            }
                break;
            case ActionType.Drop:
            {
                Debug.Log($"EquipmentManager Action Drop");
                
                // A non-negative NewItemSlotIndex ends the Drop here with no change to equipment;
                // only a negative index goes on to clear the slot.
                if (message.NewItemSlotIndex  >= 0)
                {
                    return;
                }
                
                var slotIndex = (int)item.EquipmentSlot;
                
                EquipmentItem oldItem = currentEquipment[slotIndex];
                // An empty slot raises no event, so a repeated Drop for the same slot is a no-op.
                if (oldItem == null)
                {
                    return;
                }

                currentEquipment[slotIndex] = null;
                onEquipmentChanged?.Invoke(null, oldItem);
            }
                break;
            case ActionType.DropEquipped:
                Debug.Log($"EquipmentManager Action DropEquipped");
                #region DropEquippedItem
                

                var index = (int)item.EquipmentSlot;

                EquipmentItem oldItemValue = currentEquipment[index];

                // Nothing happens when the slot is already empty. Otherwise the event is raised
                // first, then the slot is cleared, then boots or weapon effects are removed, in
                // the same order as Unequip.
                if (oldItemValue != null)
                {
                    onEquipmentChanged?.Invoke(null, oldItemValue);

                    currentEquipment[index] = null;


                    switch (oldItemValue)
                    {
                        case BootsItem:
                            UnequipBoots();
                            break;
                        case WeaponItem _:
                            UnequipWeapon();
                            break;
                    }
                }

                break;
            #endregion
            // These actions need no change to equipment, so they fall through without touching
            // state.
            case ActionType.None:
                break;
            case ActionType.Inspect:
                break;
            case ActionType.PickUp:
                break;
            case ActionType.Move:
                break;
            default:
                break;
        }
    }
    
    /// <summary>
    /// newItem is null when a slot is emptied and oldItem is null when the slot was empty. Every
    /// caller invokes the delegate before writing currentEquipment, so handlers see the previous
    /// array contents.
    /// </summary>
    public delegate void OnEquipmentChanged(EquipmentItem newItem, EquipmentItem oldItem);
    public OnEquipmentChanged onEquipmentChanged;

    /// <summary>
    /// A null entry means the slot is empty; the index is (int)EquipmentSlot.
    /// </summary>
    public EquipmentItem[] currentEquipment;

    /// <summary>
    /// Applies an equip the server has confirmed, replacing whatever the slot held. It sends
    /// nothing and does not touch the Character, so weapon and boots effects need EquipWeapon or
    /// EquipBoots.
    /// </summary>
    public void EquipResponse(EquipmentItem newItem)
    {
        var slotIndex = (int)newItem.EquipmentSlot;

        EquipmentItem oldItem = null;

        if (currentEquipment[slotIndex] != null)
        {
            oldItem = currentEquipment[slotIndex];
            Debug.LogError($"EquipmentManager Equip oldItem: {oldItem?.Name} vs newItem: {newItem?.Name}.");
        }
        
        onEquipmentChanged?.Invoke(newItem, oldItem);

        currentEquipment[slotIndex] = newItem;
    }

    /// <summary>
    /// Nothing local changes here; the request carries the item's slot as the current index, -1 as
    /// the new index, and the backpack's ID, or null with no backpack. The slot fills only when the
    /// server answers with ActionType.Equip.
    /// </summary>
    public void Equip(EquipmentItem newItem)
    {
        var slotIndex = (int)newItem.EquipmentSlot;

        EquipmentItem oldItem = null;

        if (currentEquipment[slotIndex] != null)
        {
            oldItem = currentEquipment[slotIndex];
            Debug.LogError($"EquipmentManager Equip oldItem: {oldItem?.Name} vs newItem: {newItem?.Name}.");
        }

        ContainerItem containerItem = (ContainerItem)currentEquipment[(int)EquipmentSlot.Backpack];
        PickUpAndAddToInventory(newItem.ID, newItem.ItemCode,  newItem.Quantity, slotIndex,
            ActionType.Equip, -1, containerItem?.ID);
    }
    
    public void Unequip(int slotIndex)
    {
        Debug.Log($"    Slot Unequip 3 slotIndex: {slotIndex}.");
        if (currentEquipment[slotIndex] != null)
        {
            EquipmentItem oldItem = currentEquipment[slotIndex];

            // Unequipping the backpack itself is sent as a Drop, with its own ID as the container,
            // so it does not need room in another container.
            if (slotIndex == (int)EquipmentSlot.Backpack)
            {
                PickUpAndAddToInventory(oldItem.ID, oldItem.ItemCode,  oldItem.Quantity, slotIndex,
                    ActionType.Drop, -1, oldItem.ID);
                return;
            }
            
            ContainerItem containerItem = (ContainerItem)currentEquipment[(int)EquipmentSlot.Backpack];
            Debug.LogError($"EquipmentManager Unequip containerItem: {containerItem?.Name}, oldItem: {oldItem?.Name}, " +
                           $"Quantity: {oldItem?.Quantity}.");

            // Every other slot needs an equipped backpack with an Items array; if not, the player
            // gets a message and no request is sent.
            if (containerItem == null)
            {
                var message = $"You can't unequip {oldItem.Name}: you have no backpack.";
                Debug.LogError(message);
                Singleton<DebugManager>.Instance.ShowMessage(message);
                return;
            }

            if (containerItem?.Items == null)
            {
                Debug.LogError("EquipmentManager Unequip containerItem Items == null, no se puede desequipar este Item.");
                return;
            }
            
            Debug.LogError($"EquipmentManager Unequip " + $"containerItem Length: {containerItem?.Items?.Length}, " +
                               $"containerItem Quantity: {containerItem?.Quantity}.");
            
            int quantityUnequip = Mathf.Max(oldItem.Quantity, 1);
            // For stackable items, total room must cover the whole quantity before a slot for one
            // unit is looked up. For example, 3 arrows with room 5 pass, and room 2 gives -1.
            // Non-stackable items ask for a slot that fits the full quantity.
            int slotIndex1 = ContainerManager.MaxPerStack(oldItem) > 1 
                ? (ContainerManager.Instance.GetRoomForItem(containerItem.ID, oldItem) >= quantityUnequip 
                    ? ContainerManager.Instance.GetSlotIndexForItem(containerItem.ID, oldItem, 1) : -1)
                : ContainerManager.Instance.GetSlotIndexForItem(containerItem.ID, oldItem, quantityUnequip);
            
            if (slotIndex1 < 0)
            {
                var message = $"You can't unequip {oldItem.Name}: your backpack is full.";
                Debug.LogWarning(message);
                Singleton<DebugManager>.Instance.ShowMessage(message);
                return;
            }

            // The request sends both the equipment slot and the chosen backpack slot; the local
            // slot is cleared only when the server's Unequip reply arrives.
            PickUpAndAddToInventory(oldItem.ID, oldItem.ItemCode,  oldItem.Quantity, slotIndex, 
                ActionType.Unequip, slotIndex1, containerItem.ID);
        }
    }
    
    /// <summary>
    /// Out-of-range indexes and empty slots only log a warning. The backpack slot goes through
    /// Unequip, which sends a Drop. Other slots send DropEquipped with -1 as the new index and the
    /// backpack ID, which may be null.
    /// </summary>
    public void DropEquipped(int slotIndex)
    {
        if (currentEquipment == null || slotIndex < 0 || slotIndex >= currentEquipment.Length || 
            currentEquipment[slotIndex] == null)
        {
            Debug.LogWarning($"No hay nada equipado en la casilla {slotIndex} que soltar.");
            return;
        }
        
        if (slotIndex == (int)EquipmentSlot.Backpack)
        {
            Unequip(slotIndex);
            return;
        }
        
        EquipmentItem oldItem = currentEquipment[slotIndex];
        
        ContainerItem containerItem = currentEquipment[(int)EquipmentSlot.Backpack] as ContainerItem;
        
        PickUpAndAddToInventory(oldItem.ID, oldItem.ItemCode,  oldItem.Quantity, slotIndex, 
            ActionType.DropEquipped, -1, containerItem?.ID);
    }

    /// <summary>
    /// All requests go out ReliableOrdered through LiteNetLib, so they arrive at the server in the
    /// order they were sent and are not lost.
    /// </summary>
    void PickUpAndAddToInventory(string itemId, string itemCode, int quantity, int currentItemSlotIndex, 
        ActionType actionType, int newItemSlotIndex, string containerItemId)
    {
        Debug.LogError($"ItemToAdd PickUpAndAddToInventory, itemId: {itemId}, itemCode: {itemCode}, " +
                       $"quantity: {quantity}, " +
                       $"currentItemSlotIndex: {currentItemSlotIndex}, " +
                       $"actionType: {actionType}, " +
                       $"newItemSlotIndex: {newItemSlotIndex}, " +
                       $"containerItemId: {containerItemId}.");

        Net_ItemPickUpRequest message = new Net_ItemPickUpRequest()
        {
            itemId = itemId,
            itemCode = itemCode,
            quantity = quantity,
            containerItemId = containerItemId,
            ActionType = actionType,
            CurrentItemSlotIndex = currentItemSlotIndex,
            NewItemSlotIndex = newItemSlotIndex
        };
        
        NetworkClient.Instance.SendServer(message, LiteNetLib.DeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// BootsEquipped is set before anything else, because ApplyBootsToCharacter reads it.
    /// </summary>
    public void EquipBoots(BootsItem itemBoots)
    {
        BootsEquipped = itemBoots;
        
        var slotIndex = (int)itemBoots.EquipmentSlot;
        
        EquipmentItem oldItem = null;

        if (currentEquipment[slotIndex] != null)
        {
            oldItem = currentEquipment[slotIndex];
        }
        
        onEquipmentChanged?.Invoke(itemBoots, oldItem);
        
        currentEquipment[slotIndex] = itemBoots;
        
        Debug.LogError($"EquipBoots(BootsItem itemBoots): {itemBoots.Name}.");
        
        // Without a character the speed bonus is deferred; SetPlayer applies it once a character
        // is set.
        if (character != null)
        {
            ApplyBootsToCharacter();
        }
    }

    /// <summary>
    /// The earlier bonus is removed before the new one is added, so swapping boots never stacks
    /// speed. For example, with old boots at 2 and new boots at 3, speed drops by 2, then rises by
    /// 3, and bootsSpeedApplied becomes 3. BootsEquipped must be non-null here.
    /// </summary>
    void ApplyBootsToCharacter()
    {
        Character.CharacterAttack.EquipBoots(BootsEquipped);

        if (bootsSpeedApplied != 0)
        {
            character.PlayerMovement.DecreaseSpeed(bootsSpeedApplied);
        }

        character.PlayerMovement.IncreaseSpeed(BootsEquipped.Speed);
        bootsSpeedApplied = BootsEquipped.Speed;
    }

    /// <summary>
    /// Returns early when no boots are tracked; otherwise it removes exactly the speed that was
    /// added and resets the record to 0.
    /// </summary>
    public void UnequipBoots()
    {
        if (BootsEquipped == null)
        {
            return;
        }

        BootsEquipped = null;
        
        Character.CharacterAttack.UnequipBoots();
        
        character.PlayerMovement.DecreaseSpeed(bootsSpeedApplied);
        bootsSpeedApplied = 0;
    }
    
    /// <summary>
    /// Like EquipBoots: the event fires with the previous slot content before the slot is
    /// overwritten, and CharacterAttack gets the weapon only when a character is set.
    /// </summary>
    public void EquipWeapon(WeaponItem itemWeapon)
    {
        WeaponEquipped = itemWeapon;
        
        var slotIndex = (int)itemWeapon.EquipmentSlot;
        
        EquipmentItem oldItem = null;

        if (currentEquipment[slotIndex] != null)
        {
            oldItem = currentEquipment[slotIndex];
        }
        
        onEquipmentChanged?.Invoke(itemWeapon, oldItem);

        currentEquipment[slotIndex] = itemWeapon;
        
        Debug.LogError($"EquipWeapon(WeaponItem itemWeapon): {itemWeapon.Name}.");
        
        if (character != null)
        {
            Character.CharacterAttack.EquipWeapon(itemWeapon);
        }
    }

    /// <summary>
    /// Only clears the tracked weapon and CharacterAttack's reference; currentEquipment is left to
    /// the caller.
    /// </summary>
    public void UnequipWeapon()
    {
        if (WeaponEquipped == null)
        {
            return;
        }
        
        WeaponEquipped = null;
        
        Character.CharacterAttack.UnequipWeapon();
    }
    
    /// <summary>
    /// Slots are visited in index order, and each occupied slot sends its own request through
    /// Unequip's checks; empty slots send nothing.
    /// </summary>
    public void UnequipAll()
    {
        for (var i = 0; i < currentEquipment.Length; i++)
        {
            Unequip(i);
        }
    }

    /// <summary>
    /// Only logs the item; no equipment state changes.
    /// </summary>
    public void RemoveItem(Item item)
    {
        Debug.LogWarning($"RemoveItem: {item?.Name}");
    }
    
    void Update()
    {
    }

    /// <summary>
    /// Speed currently added to PlayerMovement by boots, or 0 when none; it lets a swap or unequip
    /// subtract exactly what was added.
    /// </summary>
    private int bootsSpeedApplied;
    
    /// <summary>
    /// The counter is reset because a new character has no boots bonus yet. Tracked boots and
    /// weapon are then applied again, so equipment survives a change of character.
    /// </summary>
    public void SetPlayer(Character character)
    {
        this.character = character;
        bootsSpeedApplied = 0;
        
        if (BootsEquipped != null)
        {
            ApplyBootsToCharacter();
        }

        if (WeaponEquipped != null)
        {
            Character.CharacterAttack.EquipWeapon(WeaponEquipped);
        }
    }
}

/*
 * Keeps the client's copies of items lying in the scene in step with the server, keyed by the
 * server's scene item id. It asks for a full item snapshot on start and reconciles it: known ids
 * are moved, new ids are built from a type-specific ScriptableObject plus a model prefab inside a
 * shell prefab, and ids absent from the snapshot are destroyed. Pick-up and drop events then
 * change one entry at a time, and delete events remove one. The shared state is the _itemInstances
 * map, which every handler reads and writes. Each event path can leave a destroyed instance under
 * its key, so every reader checks for null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renredor.Client;
using Renredor.Client.PacketHandlers;
using LiteNetLib;
using Networkshared.Packets.ClientServer;
using Networkshared.Packets.ServerClient;
using UnityEngine;

public class SceneItemManager : MonoBehaviour
{
    /// <summary>
    /// Parent transform that every spawned scene item is attached to.
    /// </summary>
    [SerializeField] private GameObject _sceneItemsContainer;
    /// <summary>
    /// Shell prefab for every scene item; it must carry ItemId and ItemToAdd components and a
    /// direct child named "ModelContainer" for the visual model.
    /// </summary>
    [SerializeField] private GameObject _sceneItemPrefab;
    /// <summary>
    /// Model prefabs for potions, matched by GameObject name against an item code.
    /// </summary>
    [SerializeField] private List<GameObject> _sceneItemPotionsPrefabs;
    /// <summary>
    /// Model prefabs for every non-potion item (swords, weapons, boots, containers, equipment),
    /// matched by GameObject name against an item code or item name.
    /// </summary>
    [SerializeField] private List<GameObject> _sceneItemSwordsPrefabs;
    /// <summary>
    /// Map from server scene item id to its spawned ItemId component; an entry can outlive its
    /// GameObject and then compares equal to null under Unity's overloaded equality.
    /// </summary>
    [SerializeField] private Dictionary<string, ItemId> _itemInstances = new Dictionary<string, ItemId>();

    /// <summary>
    /// Maximum distance, in world units, at which another player's pick-up or drop is announced to
    /// the local player.
    /// </summary>
    [SerializeField] private float _otherPlayerNoticeDistance = 5f;

    void Start()
    {
        // Handlers are attached before the status request goes out, so the reply already has a
        // listener.
        OnSceneItemStatusHandler.OnSceneItemStatus += RefreshSceneItem;
        OnItemPickUpHandler.OnItemPickUp += RefreshItemPickUp;

        RequestSceneItemStatus();

        OnDeleteSceneEntityHandler.OnDeleteSceneEntity += RefreshDeleteSceneCreature;
    }

    /// <summary>
    /// Handles a full snapshot: every listed id is either repositioned or created, then every
    /// tracked id not in the list is dropped, so afterwards the map holds exactly the ids in the
    /// snapshot that could be built.
    /// </summary>
    private void RefreshSceneItem(Net_OnSceneItemStatus message)
    {
        Debug.Log("SceneItemStatus Length: " + message.ItemList.Length);
        foreach (SceneItemNetDto item in message.ItemList)
        {
            Debug.Log($"SceneItemId: {item.Id} ItemId {item.ItemId} Quantity: {item.Quantity}, Position: ({item.Position.X}, {item.Position.Y}, {item.Position.Z}), " +
                      $"Item Details: Id: {item.Item.ID}, ItemCode: {item.Item.ItemCode}, Name: {item.Item.Name}, Description: {item.Item.Description}, Quantity: {item.Item.Quantity}");

            // Si item.Id ya existe en la escena, entonces actualizamos su posición;
            // de lo contrario, lo creamos.
            if (_itemInstances.ContainsKey(item.Id))
            {
                UpdateItemInstance(item);
            }
            else
            {
                CreateItemInstance(item);
            }

        }

        // Runs after the loop, so items created above are already in the map and, being in the
        // message, are kept.
        RemoveItemInstancesNotInMessage(message);

    }

    /// <summary>
    /// Builds a plain Item copy of the DTO's item fields; CreateItemInstance uses it only to choose
    /// the branch by ItemCode and for logging, while the object actually handed to the scene is
    /// built per branch.
    /// </summary>
    private Item CreateItemData(SceneItemNetDto item)
    {
        Item itemData = ScriptableObject.CreateInstance<Item>();
        itemData.ID = item.Item.ID;
        itemData.ItemCode = item.Item.ItemCode;
        itemData.Name = item.Item.Name;
        itemData.Icon = item.Item?.Icon;
        itemData.Description = item.Item.Description;
        itemData.Consumable = item.Item.Consumable;
        itemData.Acumulable = item.Item.Acumulable;
        itemData.MaxAcumulable = item.Item.MaxAcumulable;
        return itemData;
    }
    
    /// <summary>
    /// Linear search returning the first prefab whose name equals the key exactly (case-sensitive),
    /// or null when none matches; a null result makes CreateItemInstance abort.
    /// </summary>
    private GameObject FindPrefabInList(List<GameObject> prefabList, string itemCode)
    {
        foreach (GameObject prefab in prefabList)
        {
            if (prefab.name == itemCode)
            {
                return prefab;
            }
        }

        return null;
    }

    /// <summary>
    /// Logging only: prints each prefab's name and, when present, its ItemToAdd quantity and item
    /// code; prefabs without ItemToAdd print empty values.
    /// </summary>
    private void ShowPrefab(List<GameObject> prefabList)
    {
        foreach (GameObject prefab in prefabList)
        {
            ItemToAdd itemToAdd = prefab.GetComponent<ItemToAdd>();

            Debug.Log($"prefab name: {prefab?.name}, QuantityToAdd: {itemToAdd?.QuantityToAdd}, ItemCode: {itemToAdd?.InventoryItem?.ItemCode}.");
        }
    }

    /// <summary>
    /// Spawns one scene item from a snapshot or drop DTO. The item code selects the
    /// ScriptableObject subtype to build and which prefab list and key to search. The shell prefab
    /// is placed at the DTO position, the model is nested inside it, and the id, quantity and built
    /// item are stored on its components. The entry is added to _itemInstances only once every step
    /// succeeds.
    /// </summary>
    private void CreateItemInstance(SceneItemNetDto item)
    {
        Item itemData = CreateItemData(item);

        Debug.LogWarning($"Create Item ScriptableObject itemData Id: {itemData?.ID}, Quantity: {item.Quantity}, Item.Quantity: {item.Item.Quantity}, " +
                  $"Item.Icon: {item.Item?.Icon?.name}, itemDataicon: {itemData?.Icon?.name}, " +
                  $"Name: {itemData.Name}, Icon: {itemData.Icon} " +
                  $"Description: {itemData.Description}, Consumable: {itemData.Consumable}, " +
                  $"Acumulable: {itemData.Acumulable}, MaxAcumulable: {itemData.MaxAcumulable}, " +
                  $"Description: {itemData.Description}");
        
        Debug.LogWarning($"Create Item ScriptableObject itemData Id: {itemData?.ID}, Quantity: {item.Quantity}, Item.Quantity: {item.Item.Quantity}, " +
                  $"Item.Icon: {item.Item?.Icon}, Item.Icon name: {item.Item?.Icon?.name}, itemDataicon: {itemData?.Icon?.name}, " +
                  $"Name: {itemData.Name}, Icon: {itemData.Icon} " +
                  $"Description: {itemData.Description}, Consumable: {itemData.Consumable}, " +
                  $"Acumulable: {itemData.Acumulable}, MaxAcumulable: {itemData.MaxAcumulable}, " +
                  $"Description: {itemData.Description}");
        
        GameObject itemPrefab = null;
        Item itemScripatbleObject = null;

        Debug.Log("itemData.ItemCode: " + itemData.ItemCode + " == " +
                  " item.Item.ItemCode: " + item.Item.ItemCode);
        
        // Branches pick the subtype by item code; fields missing from the server object fall back
        // to -1, 99 or a default slot when item.Item is not of the matching subtype.
        switch (itemData.ItemCode)
        {
            case "HealthPotion":
            case "Potion":

                HealthPotionItem healthPotionItem = ScriptableObject.CreateInstance<HealthPotionItem>();
                healthPotionItem.ID = item.Item.ID;
                healthPotionItem.ItemCode = item.Item.ItemCode;
                healthPotionItem.Name = item.Item.Name;
                healthPotionItem.Description = item.Item.Description;
                // Resources.Load looks the sprite up by the name of the icon object carried in the
                // DTO, so item.Item.Icon must not be null here.
                healthPotionItem.Icon = Resources.Load<Sprite>(item.Item.Icon.name); //Carga desde archivo procesado en la carpeta de builds
                healthPotionItem.Description = item.Item.Description;
                healthPotionItem.Consumable = item.Item.Consumable;
                healthPotionItem.Acumulable = item.Item.Acumulable;
                healthPotionItem.MaxAcumulable = item.Item.MaxAcumulable;
                // When the server's item is not a HealthPotionItem the cast yields null and the
                // heal amount becomes 99.
                healthPotionItem.HealthAmount = (item.Item as HealthPotionItem)?.HealthAmount ?? 99;

                itemScripatbleObject = healthPotionItem;
                
                Debug.Log($"HealthPotionItem Amount: {healthPotionItem.HealthAmount}");

                // Potions are matched by item code, so a "HealthPotion" item needs a potion prefab
                // named exactly "HealthPotion".
                itemPrefab = FindPrefabInList(_sceneItemPotionsPrefabs, item.Item.ItemCode);
                Debug.Log($"Potion item.Item.ItemCode: {item.Item.ItemCode}");
                ShowPrefab(_sceneItemPotionsPrefabs);


                break;

            case "ManaPotion":

                ManaPotionItem manaPotionItem = ScriptableObject.CreateInstance<ManaPotionItem>();
                manaPotionItem.ID = item.Item.ID;
                manaPotionItem.ItemCode = item.Item.ItemCode;
                manaPotionItem.Name = item.Item.Name;
                manaPotionItem.Description = item.Item.Description;
                manaPotionItem.Icon = Resources.Load<Sprite>(item.Item.Icon.name); //Carga desde archivo procesado en la carpeta de builds
                manaPotionItem.Description = item.Item.Description;
                manaPotionItem.Consumable = item.Item.Consumable;
                manaPotionItem.Acumulable = item.Item.Acumulable;
                manaPotionItem.MaxAcumulable = item.Item.MaxAcumulable;
                // Same fallback as the health potion: 99 when the server item is not a
                // ManaPotionItem.
                manaPotionItem.ManaAmount = (item.Item as ManaPotionItem)?.ManaAmount ?? 99;

                itemScripatbleObject = manaPotionItem;

                Debug.Log($"ManaPotionItem Amount: {manaPotionItem.ManaAmount}");

                itemPrefab = FindPrefabInList(_sceneItemPotionsPrefabs, item.Item.ItemCode);
                Debug.Log($"Potion item.Item.ItemCode: {item.Item.ItemCode}");
                ShowPrefab(_sceneItemPotionsPrefabs);

                break;

            case "Sword":

                EquipmentItem equipmentItem = ScriptableObject.CreateInstance<EquipmentItem>();
                equipmentItem.ID = item.Item.ID;
                equipmentItem.ItemCode = item.Item.ItemCode;
                equipmentItem.Name = item.Item.Name;
                equipmentItem.Description = item.Item.Description;
                equipmentItem.Icon = Resources.Load<Sprite>(item.Item.Icon.name); //Carga desde archivo procesado en la carpeta de builds
                equipmentItem.Description = item.Item.Description;
                equipmentItem.Consumable = item.Item.Consumable;
                equipmentItem.Acumulable = item.Item.Acumulable;
                equipmentItem.MaxAcumulable = item.Item.MaxAcumulable;
                // The "Sword" code gets fixed modifiers of 10 armor and 20 damage rather than
                // values from the server item.
                equipmentItem.ArmorModifier = 10;
                equipmentItem.DamageModifier = 20;

                itemScripatbleObject = equipmentItem;

                itemPrefab = FindPrefabInList(_sceneItemSwordsPrefabs, item.Item.ItemCode);
                Debug.LogWarning($"Sword ItemCode: {item.Item.ItemCode}.");
                ShowPrefab(_sceneItemSwordsPrefabs);

                break;

            case "Weapon":
            case "WoodenSword":
            case "WoodenAxe":

                Debug.LogWarning($"------Weapon item.Item.ItemCode: {item.Item.ItemCode}");
                WeaponItem weaponItem = ScriptableObject.CreateInstance<WeaponItem>();
                weaponItem.ID = item.Item.ID;
                weaponItem.ItemCode = item.Item.ItemCode;
                weaponItem.Name = item.Item.Name;
                weaponItem.Description = item.Item.Description;
                weaponItem.Icon = Resources.Load<Sprite>(item.Item.Icon.name); //Carga desde archivo procesado en la carpeta de builds
                weaponItem.Description = item.Item.Description;
                weaponItem.Consumable = item.Item.Consumable;
                weaponItem.Acumulable = item.Item.Acumulable;
                weaponItem.MaxAcumulable = item.Item.MaxAcumulable;

                // Each weapon stat is copied from the server object when it is a WeaponItem,
                // otherwise -1 (or the default slot and default WeaponType).
                weaponItem.ArmorModifier = (item.Item as WeaponItem)?.ArmorModifier ?? -1;
                weaponItem.DamageModifier = (item.Item as WeaponItem)?.DamageModifier ?? -1;
                weaponItem.EquipmentSlot = (item.Item as WeaponItem)?.EquipmentSlot ?? WeaponItem.DefaultEquipmentSlot;

                weaponItem.Damage = (item.Item as WeaponItem)?.Damage ?? -1;
                weaponItem.WeaponType = (item.Item as WeaponItem)?.WeaponType ?? default(WeaponType);
                // The projectile prefab is loaded from Resources by the name of the server item's
                // projectile object.
                weaponItem.ProjectilePrefab = Resources.Load<Projectile>((item.Item as WeaponItem)?.ProjectilePrefab?.name); //Carga desde archivo procesado en la carpeta de builds
                weaponItem.ManaRequired = (item.Item as WeaponItem)?.ManaRequired ?? -1;
                weaponItem.Range = (item.Item as WeaponItem)?.Range ?? -1f;

                itemScripatbleObject = weaponItem;

                // Weapons are matched by item Name, not ItemCode, so the prefab in the swords list
                // must be named after the display name.
                itemPrefab = FindPrefabInList(_sceneItemSwordsPrefabs, item.Item.Name);

                Debug.LogWarning($"Weapon weaponItem: {weaponItem.ItemCode}, EquipmentSlot: {weaponItem.EquipmentSlot}, ArmorModifier: {weaponItem.ArmorModifier}, " +
                                    $"DamageModifier: {weaponItem.DamageModifier}, " +
                                    $"Damage: {weaponItem.Damage}, WeaponType: {weaponItem.WeaponType.ToString()} ProjectilePrefab: {weaponItem.ProjectilePrefab}, " +
                                    $"ManaRequired: {weaponItem.ManaRequired}, Range: {weaponItem.Range}.");

                ShowPrefab(_sceneItemSwordsPrefabs);

                break;

            case "Boot":
            case "LeatherBoots":

                BootsItem bootItem = ScriptableObject.CreateInstance<BootsItem>();
                bootItem.ID = item.Item.ID;
                bootItem.ItemCode = item.Item.ItemCode;
                bootItem.Name = item.Item.Name;
                bootItem.Description = item.Item.Description;
                bootItem.Icon = Resources.Load<Sprite>(item.Item.Icon.name); //Carga desde archivo procesado en la carpeta de builds
                bootItem.Description = item.Item.Description;
                bootItem.Consumable = item.Item.Consumable;
                bootItem.Acumulable = item.Item.Acumulable;
                bootItem.MaxAcumulable = item.Item.MaxAcumulable;
                // Armor, slot and speed come from a BootsItem cast; the damage modifier comes from
                // an EquipmentItem cast.
                bootItem.ArmorModifier = (item.Item as BootsItem)?.ArmorModifier ?? -1;
                bootItem.DamageModifier = (item.Item as EquipmentItem)?.DamageModifier ?? -1;
                bootItem.EquipmentSlot = (item.Item as BootsItem)?.EquipmentSlot ?? BootsItem.DefaultEquipmentSlot;

                bootItem.Speed = (item.Item as BootsItem)?.Speed ?? -1;

                itemScripatbleObject = bootItem;
                // Boots are matched by item code in the swords list.
                itemPrefab = FindPrefabInList(_sceneItemSwordsPrefabs, item.Item.ItemCode);

                Debug.LogWarning($"Boot bootItem Aft: {bootItem.ItemCode}, EquipmentSlot: {bootItem.EquipmentSlot}, ArmorModifier: {bootItem.ArmorModifier}, " +
                                    $"DamageModifier: {bootItem.DamageModifier}, Speed: {bootItem.Speed}.");

                ShowPrefab(_sceneItemSwordsPrefabs);

                break;

            case "Container":

                ContainerItem containerItem = ScriptableObject.CreateInstance<ContainerItem>();
                containerItem.ID = item.Item.ID;
                containerItem.ItemCode = item.Item.ItemCode;
                containerItem.Name = item.Item.Name;
                containerItem.Description = item.Item.Description;
                containerItem.Icon = Resources.Load<Sprite>(item.Item.Icon.name); //Carga desde archivo procesado en la carpeta de builds
                containerItem.Description = item.Item.Description;
                containerItem.Consumable = item.Item.Consumable;
                containerItem.Acumulable = item.Item.Acumulable;
                containerItem.MaxAcumulable = item.Item.MaxAcumulable;
                containerItem.ArmorModifier = (item.Item as ContainerItem)?.ArmorModifier ?? -1;
                containerItem.DamageModifier = (item.Item as ContainerItem)?.DamageModifier ?? -1;
                containerItem.EquipmentSlot = (item.Item as ContainerItem)?.EquipmentSlot ?? ContainerItem.DefaultEquipmentSlot;

                // Slot count is -1 when the server item is not a ContainerItem; the array below is
                // then sized 0.
                containerItem.SlotQuantity = (item.Item as ContainerItem)?.SlotQuantity ?? -1;
                // When the server item has no slot array, an empty one sized to SlotQuantity is
                // made (none when SlotQuantity is the -1 of a server item that is no container).
                containerItem.Items = (item.Item as ContainerItem)?.Items ?? new Item[Mathf.Max(containerItem.SlotQuantity, 0)];

                itemScripatbleObject = containerItem;

                itemPrefab = FindPrefabInList(_sceneItemSwordsPrefabs, item.Item.ItemCode);

                Debug.LogWarning($"containerItem Aft: {containerItem.ItemCode}, EquipmentSlot: {containerItem.EquipmentSlot}, ArmorModifier: {containerItem.ArmorModifier}, " +
                                    $"DamageModifier: {containerItem.DamageModifier}, SlotQuiantity: {containerItem.SlotQuantity}, SlotItemsSize: {containerItem.Items.Length}, [2]: {containerItem.Items.ElementAtOrDefault(2)?.Name}.");

                // Logs every slot of the container, null slots printing an empty name.
                for (int i = 0; i < containerItem.Items.Length; i++)
                {
                    Debug.LogWarning($"containerItem A containerItem [{i}]: {containerItem.Items[i]?.Name}.");
                }

                ShowPrefab(_sceneItemSwordsPrefabs);

                break;

            // All of these codes, including "Backpack" and "Coin", become a plain EquipmentItem
            // with modifiers and slot taken from an EquipmentItem cast, or -1 and the default
            // slot.
            case "Equipment":
            case "LeatherHelmet":
            case "LeatherArmor":
            case "LeatherLegs":
            case "WoodenShield":
            case "Backpack":
            case "Coin":
                EquipmentItem equipmentItem2 = ScriptableObject.CreateInstance<EquipmentItem>();
                equipmentItem2.ID = item.Item.ID;
                equipmentItem2.ItemCode = item.Item.ItemCode;
                equipmentItem2.Name = item.Item.Name;
                equipmentItem2.Description = item.Item.Description;
                equipmentItem2.Icon = Resources.Load<Sprite>(item.Item.Icon.name); //Carga desde archivo procesado en la carpeta de builds
                equipmentItem2.Description = item.Item.Description;
                equipmentItem2.Consumable = item.Item.Consumable;
                equipmentItem2.Acumulable = item.Item.Acumulable;
                equipmentItem2.MaxAcumulable = item.Item.MaxAcumulable;
                equipmentItem2.ArmorModifier = (item.Item as EquipmentItem)?.ArmorModifier ?? -1;
                equipmentItem2.DamageModifier = (item.Item as EquipmentItem)?.DamageModifier ?? -1;
                equipmentItem2.EquipmentSlot = (item.Item as EquipmentItem)?.EquipmentSlot ?? EquipmentItem.DefaultEquipmentSlot;

                itemScripatbleObject = equipmentItem2;

                // Equipment, like weapons, is matched by item Name in the swords list.
                itemPrefab = FindPrefabInList(_sceneItemSwordsPrefabs, item.Item.Name);

                Debug.LogWarning($"Equipment equipmentItem Aft: {equipmentItem2.ItemCode}, EquipmentSlot: {equipmentItem2.EquipmentSlot}, ArmorModifier: {equipmentItem2.ArmorModifier}, DamageModifier: {equipmentItem2.DamageModifier}.");

                ShowPrefab(_sceneItemSwordsPrefabs);

                break;

            // Unknown codes build nothing, leave itemPrefab null and so end at the check below
            // without spawning.
            default:

                Debug.Log("default item.Item.ItemCode: " + item.Item.ItemCode);
                ShowPrefab(_sceneItemPotionsPrefabs);

                break;
        }

        // Both the shell and the model prefab are required; with either missing nothing is spawned
        // or tracked, and a later snapshot will try again for the same id.
        if (_sceneItemPrefab == null || itemPrefab == null)
        {
            Debug.LogError("Prefab not found for item code: " + item.Item.ItemCode);
            return;
        }

        Vector3 position;
        // Datos específicos del nuevo item
        position = new Vector3(item.Position.X, item.Position.Y, item.Position.Z);

        // Items from snapshots and drops are spawned with no rotation.
        Quaternion rotation = Quaternion.Euler(0f, 0f, 0f);

        ItemId itemInstance = Instantiate(_sceneItemPrefab, position, rotation)?.GetComponent<ItemId>();

        if (itemInstance == null)
        {
            Debug.LogError("No se pudo instanciar el prefab del item.");
            return;
        }

        // Reparenting after Instantiate keeps the world position just set.
        itemInstance.transform.parent = _sceneItemsContainer.transform;

        // transform.Find with a plain name searches direct children only; the shell prefab must
        // have a child named "ModelContainer" or this line throws.
        GameObject modelContainer = itemInstance?.transform.Find("ModelContainer").gameObject;

        // The model is nested under ModelContainer, so moving the shell later moves the model with
        // it.
        Instantiate(itemPrefab, modelContainer.transform);

        // Stores the server scene item id on the instance so it can be matched against later
        // messages.
        itemInstance.SetItemId(item.Id);

        // Establecer la cantidad de items si el componente ItemToAdd está adjunto
        ItemToAdd itemToAdd = itemInstance.GetComponent<ItemToAdd>();
        // Without ItemToAdd the spawned shell stays in the scene but is not added to the map.
        if (itemToAdd == null)
        {
            Debug.LogError("Component ItemToAdd is missing.");
            return;
        }

        // Quantity lying on the floor; NotifyOtherPlayerAction and UpdateSceneItemInstance read
        // and overwrite this value.
        itemToAdd.QuantityToAdd = item.Quantity;
        itemToAdd.InventoryItem = itemScripatbleObject; // Inicializar InventoryItem

        // Indexer assignment, so a repeated id overwrites the previous entry rather than throwing.
        _itemInstances[item.Id] = itemInstance;

    }


    /// <summary>
    /// Snapshot path for known ids: only the position changes, and the floor quantity keeps
    /// whatever creation or pick-up events set. A tracked entry whose object was destroyed is
    /// removed here, and that id is not recreated until the next snapshot.
    /// </summary>
    private void UpdateItemInstance(SceneItemNetDto sceneItem)
    {
        Debug.LogWarning("UpdateItemInstance: " + sceneItem.Id);
        if (_itemInstances.ContainsKey(sceneItem.Id))
        {
            // Actualizar la posición del prefab de la instancia existente
            ItemId itemInstance = _itemInstances[sceneItem.Id];
            if (itemInstance != null)
            {
                // Actualizar la posición del prefab de la instancia existente
                itemInstance.transform.position = new Vector3(sceneItem.Position.X, sceneItem.Position.Y, sceneItem.Position.Z);

                // Imprimir un mensaje de registro indicando que se ha actualizado la posición
                Debug.Log($"Actualizando posición de {sceneItem.Item.Name} a ({sceneItem.Position.X}, {sceneItem.Position.Y}, {sceneItem.Position.Z})");
            }
            else
            {
                // Si el objeto ya no existe en la escena, eliminarlo del diccionario
                _itemInstances.Remove(sceneItem.Id);

                // Imprimir un mensaje de registro indicando que el objeto ya no existe en la escena
                Debug.LogWarning($"Se intentó actualizar un objeto {sceneItem.Item.Name} que ya no existe en la escena. Objeto eliminado del diccionario local.");
            }
        }
        else
        {
            // Imprimir un mensaje de registro indicando que se ha intentado actualizar un objeto que no está en la lista local
            Debug.LogWarning($"Intento de actualizar un objeto {sceneItem.Item.Name} que no está en la lista de instancias locales.");
        }
    }

    /// <summary>
    /// Destroys and forgets every tracked id that the snapshot does not list; each check scans the
    /// whole message, so cost grows with tracked items times listed items.
    /// </summary>
    private void RemoveItemInstancesNotInMessage(Net_OnSceneItemStatus message)
    {
        // Keys are collected first and removed after the loop, because removing from a Dictionary
        // while enumerating its Keys throws InvalidOperationException.
        List<string> itemsToRemove = new List<string>();

        foreach (string itemName in _itemInstances.Keys)
        {
            if (!message.ItemList.Any(i => i.Id == itemName))
            {
                Debug.Log("***Destroying item instance for item name: " + itemName);
                // An instance already destroyed (a stack picked up to the end) has only its key
                // left to remove.
                if (_itemInstances[itemName] != null)
                    Destroy(_itemInstances[itemName].gameObject);
                itemsToRemove.Add(itemName);
            }
        }

        foreach (string itemName in itemsToRemove)
        {
            Debug.Log("***Removing item instance for item name: " + itemName);
            _itemInstances.Remove(itemName);
        }

        Debug.Log("***RemoveItemInstancesNotInMessage END");
    }

    private void RequestSceneItemStatus()
    {
        // Asks the server for the full list of scene items; LiteNetLib's ReliableOrdered delivery
        // resends until received and keeps order with other reliable-ordered packets.
        NetworkClient.Instance.SendServer(new Net_SceneItemStatusRequest(), DeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// Detaches from the handlers' events so they no longer call into this destroyed component.
    /// </summary>
    void OnDestroy()
    {
        OnSceneItemStatusHandler.OnSceneItemStatus -= RefreshSceneItem;
        OnItemPickUpHandler.OnItemPickUp -= RefreshItemPickUp;
        OnDeleteSceneEntityHandler.OnDeleteSceneEntity -= RefreshDeleteSceneCreature;
    }

    /// <summary>
    /// Handles one item action event. The notice goes out first, so it reads the floor quantity
    /// before any update below. Use, Equip, Unequip and Move leave the scene alone, and drops spawn
    /// a new floor item. PickUpAtOwnerContainer, and any action type not listed in the switch,
    /// reach the update-or-create step.
    /// </summary>
    private void RefreshItemPickUp(Net_OnItemPickUp sceneItem)
    {
        Debug.Log("START RefreshItemPickUp");
        Debug.Log($"SceneItemId: {sceneItem.SceneItemId} ItemId {sceneItem.ItemId} Quantity: {sceneItem.Quantity}, Position: ({sceneItem.Position.X}, {sceneItem.Position.Y}, {sceneItem.Position.Z}), ActionType: {sceneItem.ActionType}, Item.Name: {sceneItem.Item.Name}.");

        // Must run before UpdateSceneItemInstance, because the picked-up amount is derived from
        // the floor quantity before it is overwritten.
        NotifyOtherPlayerAction(sceneItem);

        switch (sceneItem.ActionType)
        {
            
            case ActionType.Use:
                Debug.Log($"Action Use, no tiene nada que ver con la escena ahora mismo.");
                return;
                
            case ActionType.Equip:
                Debug.Log($"Action Equip, no tiene nada que ver con la escena ahora mismo.");
                return;
                
            case ActionType.Unequip:
                Debug.Log($"Action Unequip, no tiene nada que ver con la escena ahora mismo, en un futuro si para spawnear el item pero en DROP.");
                return;
                
            case ActionType.Drop:
            case ActionType.DropEquipped:
                // Drops go through the full creation path so the dropped item gets its model,
                // quantity and item data.
                CreateDroppedItemInstance(sceneItem);
                return;
                
            case ActionType.Move:
                return;
                
            case ActionType.PickUpAtOwnerContainer:
                Debug.Log($"Action PickUpAtOwnerContainer, item: sceneQuantity: {sceneItem.Quantity}, {sceneItem.Item.Name}, quantity: {sceneItem.Item.Quantity}.");
                break;
        }
        Debug.Log($"Action PickUpAtOwnerContainer, sceneQuantity: {sceneItem.Quantity}, item: {sceneItem.Item.Name}, quantity: {sceneItem.Item.Quantity}. Fuera del Switch.");

        // A known id gets its position and remaining quantity updated; an unknown id gets a bare
        // shell created under that id.
        if (_itemInstances.ContainsKey(sceneItem.SceneItemId))
        {
            Debug.Log($"Action PickUpAtOwnerContainer, sceneQuantity: {sceneItem.Quantity}, item: {sceneItem.Item.Name}, quantity: {sceneItem.Item.Quantity}. Update.");
            UpdateSceneItemInstance(sceneItem);
        }
        else
        {
            Debug.Log($"Action PickUpAtOwnerContainer, sceneQuantity: {sceneItem.Quantity}, item: {sceneItem.Item.Name}, quantity: {sceneItem.Item.Quantity}. Create.");
            CreateSceneItemInstance(sceneItem);
        }

        Debug.Log($"\nEND.");
    }

    /// <summary>
    /// Turns a drop event into a snapshot DTO and reuses CreateItemInstance; an id already tracked,
    /// even with a destroyed object, is skipped.
    /// </summary>
    private void CreateDroppedItemInstance(Net_OnItemPickUp message)
    {
        if (_itemInstances.ContainsKey(message.SceneItemId))
        {
            Debug.LogWarning($"El item soltado {message.SceneItemId} ya existe en la escena.");
            return;
        }

        SceneItemNetDto sceneItem = new SceneItemNetDto
        {
            Id = message.SceneItemId,
            ItemId = message.ItemId,
            Quantity = message.Quantity,
            Position = message.Position,
            Item = message.Item
        };

        CreateItemInstance(sceneItem);
    }

    /// <summary>
    /// Shows a short notice when another player near the local player picks up or drops a named
    /// item. The local player's own actions are ignored, as are events without an item name and
    /// action types other than pick-up and drop.
    /// </summary>
    private void NotifyOtherPlayerAction(Net_OnItemPickUp message)
    {
        if (message.CharacterId == NetworkClient.Instance.LocalPlayerId
            || message.Item == null || string.IsNullOrEmpty(message.Item.Name))
            return;

        string verb;
        int quantity;
        switch (message.ActionType)
        {
            // El pickup real ya desaparece el floor-copy con el mismo evento, por lo que
            // la cantidad visible en el suelo antes del echo identifica cantidad/stack.
            case ActionType.PickUpAtOwnerContainer:
            case ActionType.PickUpAndEquipItem:
                verb = "picked up";
                // Event quantity is what remains on the floor, so with 5 on the floor and 2
                // remaining, 3 were picked up; an untracked id gives 0 - 2 = -2 and no notice.
                quantity = QuantityOnFloor(message.SceneItemId) - message.Quantity;
                break;

            case ActionType.Drop:
            case ActionType.DropEquipped:
                verb = "dropped";
                // A drop reporting 0 or a negative quantity is still announced as one item.
                quantity = Mathf.Max(message.Quantity, 1);
                break;

            default:
                return;
        }

        // No notice when the amount is not positive, when the player manager cannot report the
        // character's name and distance, or when the character is farther than
        // _otherPlayerNoticeDistance.
        if (quantity <= 0
            || !PlayersManager.Instance.TryGetPlayerNameAndDistance(message.CharacterId, out string characterName, out float distance)
            || distance > _otherPlayerNoticeDistance)
        {
            return;
        }

        Singleton<DebugManager>.Instance.ShowLowPriorityMessage(
            OtherPlayerNotice(characterName, verb, message.Item.Name, quantity));
    }

    /// <summary>
    /// Returns the quantity stored on a tracked, still-alive instance, or 0 for an empty id, an
    /// untracked id, a destroyed instance or a missing ItemToAdd.
    /// </summary>
    private int QuantityOnFloor(string sceneItemId)
    {
        if (string.IsNullOrEmpty(sceneItemId) || !_itemInstances.TryGetValue(sceneItemId, out var itemInstance) || itemInstance == null)
            return 0;

        ItemToAdd itemToAdd = itemInstance.GetComponent<ItemToAdd>();
        return itemToAdd != null ? itemToAdd.QuantityToAdd : 0;
    }

    /// <summary>
    /// Builds the notice text: with quantity 3 and "Coin" the item phrase is "3 Coin"; with
    /// quantity 1 and "Axe" it is "an Axe", since a leading vowel of either case selects "an",
    /// otherwise "a".
    /// </summary>
    private static string OtherPlayerNotice(string characterName, string verb, string itemName, int quantity)
    {
        string itemPhrase = quantity > 1
            ? $"{quantity} {itemName}"
            : $"{(!string.IsNullOrEmpty(itemName) && "AEIOUaeiou".IndexOf(itemName[0]) >= 0 ? "an " : "a ")}{itemName}";
        return $"{characterName} {verb} {itemPhrase}.";
    }

    /// <summary>
    /// Creates a bare shell for a pick-up event whose id is not tracked: it has a position and id
    /// but no nested model and no quantity or item set, and it is rotated 90 degrees about Y,
    /// unlike snapshot spawns.
    /// </summary>
    private void CreateSceneItemInstance(Net_OnItemPickUp sceneItem)
    {
        // Datos específicos del nuevo sceneItem
        Vector3 position = new Vector3(sceneItem.Position.X, sceneItem.Position.Y, sceneItem.Position.Z);

        Quaternion rotation = Quaternion.Euler(0f, 90f, 0f);

        // Crear el prefab en la posición especificada
        ItemId itemInstance = Instantiate(_sceneItemPrefab, position, rotation)?.GetComponent<ItemId>();

        // Verificar que se haya instanciado el prefab correctamente
        if (itemInstance == null)
        {
            Debug.LogError("No se pudo instanciar el prefab del sceneItem en el mapa.");
            return;
        }

        // Reparented before the id is set; a failed lookup below leaves the shell in the scene
        // untracked.
        itemInstance.transform.parent = _sceneItemsContainer.transform;

        // Obtener el componente ItemId de la instancia
        ItemId itemId = itemInstance?.GetComponent<ItemId>();
        if (itemId == null)
        {
            Debug.LogError("No se pudo encontrar el componente itemId en la instancia del item.");
            return;
        }

        // The map key and the stored component id are the same scene item id.
        itemId.SetItemId(sceneItem.SceneItemId);

        _itemInstances[sceneItem.SceneItemId] = itemInstance;
    }

    /// <summary>
    /// Applies a pick-up to a tracked item by moving it and setting the remaining floor quantity.
    /// At 0 or below its GameObject is destroyed, but the key stays in the map until a snapshot or
    /// delete event removes it. A tracked entry whose object is already gone is removed from the
    /// map instead.
    /// </summary>
    private void UpdateSceneItemInstance(Net_OnItemPickUp sceneItem)
    {
        Debug.LogWarning($"UpdateItemInstance Net_OnItemPickUp: {sceneItem.SceneItemId}, ItemId: {sceneItem.ItemId}, Quantity: {sceneItem.Quantity}, Position: ({sceneItem.Position.X}, {sceneItem.Position.Y}, {sceneItem.Position.Z})");
        if (_itemInstances.ContainsKey(sceneItem.SceneItemId))
        {
            // Actualizar la posición y la cantidad de la instancia existente
            ItemId itemInstance = _itemInstances[sceneItem.SceneItemId];
            if (itemInstance != null)
            {
                // Actualizar la posición del prefab de la instancia existente
                itemInstance.transform.position = new Vector3(sceneItem.Position.X, sceneItem.Position.Y, sceneItem.Position.Z);

                ItemId itemId = itemInstance?.GetComponent<ItemId>();
                if (itemId == null)
                {
                    Debug.LogError("No se pudo encontrar el componente itemId en la instancia del item.");
                    return;
                }

                Debug.Log($"itemId: {itemId.GetItemId()}");
                // Only logs; the update below runs whether or not the ids match.
                if (sceneItem.SceneItemId == itemId.GetItemId())
                {
                    Debug.Log($"Actualizamos este item porque coincide {sceneItem.SceneItemId} con el existente {itemId.GetItemId()}");
                }

                // Establecer la cantidad de items si el componente ItemToAdd está adjunto
                ItemToAdd itemToAdd = itemInstance?.GetComponent<ItemToAdd>();
                if (itemToAdd == null)
                {
                    Debug.LogError("No se pudo encontrar el componente ItemToAdd en la instancia del item.");
                    return;
                }

                Debug.Log($"Before amount: {itemToAdd.QuantityToAdd}, new amount: {sceneItem.Quantity}.");
                itemToAdd.QuantityToAdd = sceneItem.Quantity;
                if (sceneItem.Quantity <= 0)
                {
                    // Unity destroys the object at the end of the frame; afterwards the map entry
                    // compares equal to null, which the null checks in the other handlers rely on.
                    Destroy(_itemInstances[sceneItem.SceneItemId].gameObject);
                }
            }
            else
            {
                // Si el objeto ya no existe en la escena, eliminarlo del diccionario
                _itemInstances.Remove(sceneItem.SceneItemId);

                // Imprimir un mensaje de registro indicando que el objeto ya no existe en la escena
                Debug.LogWarning($"Se intentó actualizar un objeto {sceneItem.SceneItemId} que ya no existe en la escena. Objeto eliminado del diccionario local.");
            }
        }
        else
        {
            // Imprimir un mensaje de registro indicando que se ha intentado actualizar un objeto que no está en la lista local
            Debug.LogWarning($"Intento de actualizar un objeto {sceneItem.SceneItemId} que no está en la lista de instancias locales.");
        }
    }

    /// <summary>
    /// Destroys and forgets every tracked item except the one whose id equals the event's scene
    /// item id, keeping at most that one.
    /// </summary>
    private void RemoveSceneItemInstancesNotInMessage (Net_OnItemPickUp sceneItem)
    {
        List<string> itemsToRemove = new List<string>();

        // Iterates a ToList snapshot of the keys, and removal still happens in a second pass over
        // the collected names.
        foreach (string itemName in _itemInstances.Keys.ToList())
        {
            if (!sceneItem.SceneItemId.Equals(itemName))
            {
                Debug.Log("***Destroying item instance for item name: " + itemName);

                //El item es distinto del mensaje que eliminaremos
                if (_itemInstances[itemName] != null && _itemInstances[itemName].gameObject != null) {
                    Destroy(_itemInstances[itemName].gameObject);
                }
                
                itemsToRemove.Add(itemName);
            }

        }

        foreach (string itemName in itemsToRemove)
        {
            Debug.Log("***Removing item instance for item name: " + itemName);
            _itemInstances.Remove(itemName);
        }

        Debug.Log("***RemoveItemInstancesNotInMessage END");
    }

    /// <summary>
    /// Handles a server delete for one entity: only Item entities are considered, unknown ids are
    /// ignored, a live object is destroyed, and the key is removed even when the object was already
    /// gone.
    /// </summary>
    private void RefreshDeleteSceneCreature (Net_OnDeleteSceneEntity message)
    {
        if (message.EntityType != EntityType.Item)
        {
             return;
        }

        if (!_itemInstances.TryGetValue(message.EntityId, out var itemInstance))
        {
            return;
        }

        if (itemInstance != null)
        {
            Destroy(itemInstance.gameObject);
        }

        _itemInstances.Remove(message.EntityId);
    }
}

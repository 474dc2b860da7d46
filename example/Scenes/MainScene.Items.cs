// Scene 01_Main's item part as the editor holds it (Unity can't be had here): the floor-item,
// old-item, container, equipment and inventory managers with their panels and prefabs, and blank
// art (icons, models carrying the item's name) under the names the server's items use.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Renredor.Example
{
    public static partial class MainScene
    {
        /// <summary>Icons the server's items and the old inventory name, loaded from Resources by name.</summary>
        static readonly string[] ItemIcons =
        {
            "BackpackIcon", "HealthPotionIcon", "ManaPotionIcon", "LeatherBootsIcon", "ShortBowIcon", "ArrowsIcon",
            "MapIcon", "RopeIcon", "TorchIcon",
        };

        static partial void BuildItems(Roots r)
        {
            foreach (string icon in ItemIcons) Resources.Register(icon, Sprite.Blank(icon));

            // Floor items: potions' models are found by item code, the rest by code or by name.
            var scene = r.Managers.gameObject.AddComponent<SceneItemManager>();
            Ui.Set(scene, "_sceneItemsContainer", r.SceneItemContainer.gameObject);
            Ui.Set(scene, "_sceneItemPrefab", SceneItemPrefab());
            Ui.Set(scene, "_sceneItemPotionsPrefabs", new List<GameObject> { ItemModel("HealthPotion", "Health Potion"), ItemModel("ManaPotion", "Mana Potion") });
            Ui.Set(scene, "_sceneItemSwordsPrefabs", new List<GameObject>
            {
                ItemModel("Container", "Backpack"), ItemModel("LeatherBoots", "Leather Boots"), ItemModel("Short Bow", "Short Bow"), ItemModel("Arrows", "Arrows"),
            });
            var old = r.Managers.gameObject.AddComponent<ItemManager>();
            Ui.Set(old, "_itemsContainer", r.ItemContainer.gameObject);
            Ui.Set(old, "_itemPrefab", Host.Prefab("Old Item", go => go.AddComponent<ItemId>()));

            // Backpacks: their panels, slots and the slot's action menu, under the canvas.
            GameObject slot = Host.Prefab("Slot", go => Slot(go, nameof(InventorySlot.ClickSlot)));
            r.ContainerManager.gameObject.AddComponent<ContainerManager>();
            var containersUi = r.ContainerManager.gameObject.AddComponent<ContainerManagerUI>();
            containersUi.containerParent = Ui.Object("Containers", r.Canvas.transform).transform;
            containersUi.containerPrefab = ContainerPanelPrefab();
            containersUi.slotPrefab = slot;
            Ui.Set(containersUi, "panelButtons", SlotMenuPrefab());

            // Equipment: one slot per EquipmentSlot, in its order; a click opens the slot's menu.
            var equipment = r.Equipment.gameObject.AddComponent<EquipmentManager>();
            equipment.currentEquipment = new EquipmentItem[System.Enum.GetNames(typeof(EquipmentSlot)).Length];
            var equipmentUi = r.Equipment.gameObject.AddComponent<EquipmentManagerUI>();
            GameObject equipmentPanel = Ui.Panel(r.Canvas.transform, "Equipment - Panel");
            foreach (string name in System.Enum.GetNames(typeof(EquipmentSlot)))
                Slot(Ui.Object(name + " - Slot", equipmentPanel.transform), nameof(InventorySlot.Unequip));
            equipmentUi.itemsParent = equipmentPanel.transform;

            // The old inventory panel: its four slots, made from their prefab when it starts, show the items of its list.
            GameObject inventoryPanel = Ui.Panel(r.Canvas.transform, "Inventory - Panel");
            // UIManager's inventory and set buttons open and close these two (open at start: their
            // managers gather the slots when they start).
            UIManager hud = r.Managers.GetComponentInChildren<UIManager>();
            Ui.Set(hud, "panelInventary", inventoryPanel);
            Ui.Set(hud, "panelSet", equipmentPanel);
            Transform inventorySlots = Ui.Object("Inventory Slots", inventoryPanel.transform).transform;
            GameObject inventoryButtons = Ui.Panel(inventoryPanel.transform, "Inventory Buttons", false);
            Ui.Text(inventoryButtons.transform, "Inventory Buttons - TMP", "Item actions");
            var inventory = r.Managers.gameObject.AddComponent<Inventory>();
            Ui.Set(inventory, "slotsNumber", 4);
            inventory.inventoryItems = new List<Item>
            {
                OldInventoryItem("Map", "MapIcon", 1), OldInventoryItem("Rope", "RopeIcon", 2), OldInventoryItem("Torch", "TorchIcon", 3),
            };
            var inventoryUi = inventoryPanel.AddComponent<InventoryUI>();
            inventoryUi.itemsParent = inventorySlots;
            Ui.Set(inventoryUi, "panelInventoryButtons", inventoryButtons);
            Ui.Set(inventoryUi, "inventorySlotPrefab", Host.Prefab("Inventory Slot", go => Slot(go, nameof(InventorySlot.ClickSlot))).GetComponent<InventorySlot>());
            Ui.Set(inventoryUi, "container", inventorySlots);
        }

        /// <summary>A slot: its Button wired to method of its InventorySlot, an icon, and a quantity over it.</summary>
        static void Slot(GameObject go, string method)
        {
            var button = go.AddComponent<Button>();
            button.targetGraphic = go.AddComponent<Image>();
            var slot = go.AddComponent<InventorySlot>();
            Ui.Set(slot, "itemIcon", Ui.Object("Icon", go.transform).AddComponent<Image>());
            GameObject quantity = Ui.Panel(go.transform, "Quantity", false);
            Ui.Set(slot, "quantityBackground", quantity);
            Ui.Set(slot, "quantityTMP", Ui.Text(quantity.transform, "Quantity - TMP", ""));
            button.onClick.AddPersistentListener(slot, method);
        }

        static Item OldInventoryItem(string name, string icon, int quantity)
        {
            var item = ScriptableObject.CreateInstance<Item>();
            (item.ID, item.ItemCode, item.Name, item.Icon, item.Acumulable, item.MaxAcumulable, item.Quantity) = (name, name, name, Resources.Load<Sprite>(icon), true, 10, quantity);
            return item;
        }

        /// <summary>A blank model that shows its item's name.</summary>
        static GameObject ItemModel(string asset, string itemName) => Host.Prefab(asset, go => Ui.Text(go.transform, "Name - TMP", itemName));

        /// <summary>A floor item: its trigger shows the pick-up panel to the local player.</summary>
        static GameObject SceneItemPrefab() => Host.Prefab("SceneItem", go =>
        {
            go.AddComponent<ItemId>();
            var trigger = go.AddComponent<BoxCollider>();
            (trigger.isTrigger, trigger.center, trigger.size) = (true, new Vector3(0f, 1f, 0f), new Vector3(1.6f, 2f, 1.6f));
            new GameObject("ModelContainer").transform.SetParent(go.transform, false);
            GameObject panel = Ui.Object("Interaction", go.transform, false);
            panel.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            var item = go.AddComponent<ItemToAdd>();
            Ui.Set(item, "interactionPanel", panel);
            Ui.Button(panel.transform, "Pick Up - Button", "Pick up", item, nameof(ItemToAdd.PickUpAndAddToInventory));
        });

        static GameObject ContainerPanelPrefab() => Host.Prefab("Container - Panel", go =>
        {
            Transform container = Ui.Panel(go.transform, "Container").transform;
            Ui.Text(container, "Title - TMP", "");
            Ui.Button(container, "Close - Button", "Close");
            Ui.Object("ItemsParent", container);
        });

        /// <summary>The slot's action menu; ContainerManagerUI wires and shows its buttons.</summary>
        static GameObject SlotMenuPrefab()
        {
            // Its root is a RectTransform (the code sizes it), so the asset is made as a UI object.
            GameObject menu = null;
            Host.Prefab("Slot Menu", _ =>
            {
                menu = Ui.Object("Slot Menu", null);
                ((RectTransform)menu.transform).sizeDelta = new Vector2(160f, 200f);
                foreach (string action in new[] { "Use", "Equip", "Move", "Drop" }) Ui.Button(menu.transform, action + " - Button", action);
            });
            return menu;
        }
    }
}

/*
 * Mirrors EquipmentManager's slots in child InventorySlot widgets. Start subscribes to
 * onEquipmentChanged for single-slot updates and then fills every slot once. It relies on
 * EquipmentManager.Start having already allocated currentEquipment.
 */
using UnityEngine;
using UnityEngine.UI;

public class EquipmentManagerUI : MonoBehaviour {
    #region VARIABLES
    public Transform itemsParent;

    EquipmentManager equipmentManager;

    InventorySlot[] slots;

    #endregion

    void Start ()
    {
        equipmentManager = Singleton<EquipmentManager>.Instance;
        equipmentManager.onEquipmentChanged += UpdateUI;

        // Child order decides the mapping: the widget at position i shows equipment slot i.
        slots = itemsParent.GetComponentsInChildren<InventorySlot>();
        
        UpdateUI();
    }
    
    void UpdateUI(EquipmentItem newItem, EquipmentItem oldItem)
    {
        Debug.Log($"Updating EquipmentManagerUI: {equipmentManager?.currentEquipment.Length}");
        Debug.Log($"newItem: {newItem}/{newItem?.Name} [{newItem?.EquipmentSlot}] oldItem: {oldItem?.Name}.");

        // The implicit bool test sends a null newItem to the else branch, which then reads the
        // slot from oldItem, so oldItem must be set whenever newItem is not.
        if (newItem)
        {
            var slotIndex = (int)newItem.EquipmentSlot;
            Debug.Log($"{slotIndex} IF: {newItem}");
            slots[slotIndex].AddItem(newItem);
        }
        else
        {
            var slotIndex = (int)oldItem.EquipmentSlot;
            Debug.Log($"{slotIndex} ELSE: {newItem}");
            slots[slotIndex].ClearSlot();
        }
    }
    
    /// <summary>
    /// Full refresh: slots beyond the equipment array's length are always cleared, and so are slots
    /// whose entry is null.
    /// </summary>
    void UpdateUI()
    {
        Debug.Log($"equipmentManager {equipmentManager?.currentEquipment.Length} vs Slots: {slots.Length}");
        
        for (var i = 0; i < slots.Length; i++)
        {
            if (i < equipmentManager.currentEquipment.Length)
            {
                Debug.Log($"equipmentManager: {equipmentManager?.currentEquipment[i]}");
                Item item = equipmentManager?.currentEquipment[i];
            
                if (item != null)
                {
                    slots[i].AddItem(item);
                }
                else
                {
                    slots[i].ClearSlot();
                }
            }
            else
            {
                slots[i].ClearSlot();
            }
        }
    }
}

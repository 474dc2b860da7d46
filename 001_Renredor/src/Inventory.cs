/*
 * Holds the player's items as a flat list with a slot limit. It reports every add or remove
 * through onItemChangedCallback so listeners can redraw.
 */
using System.Collections.Generic;
using UnityEngine;

public class Inventory : Singleton<Inventory>
{
    #region VARIABLES

    [Header("Items")]
    [SerializeField]
    public List<Item> inventoryItems;
    
    [SerializeField] int slotsNumber;
    public int SlotsNumber => slotsNumber;

    [SerializeField] Character character;
    public Character Character => character;
    
    #endregion
    
    #region CALLBACKS

    public delegate void OnItemChanged();
    public OnItemChanged onItemChangedCallback;

    #endregion
    
    public void AddItem(Item item, int quantity)
    {
        Debug.LogWarning($"AddItem Id: {item?.ID} Name: {item?.Name}, quantity: {quantity}.");
        
        // A null item or a quantity of zero or less is rejected; otherwise the quantity is not
        // stored, and each call adds exactly one list entry.
        if (!item || quantity <= 0)
        {
            return;
        }
        
        inventoryItems.Add(item);

        onItemChangedCallback?.Invoke();
    }

    public void RemoveItem(Item item)
    {
        // Items not in the list are ignored and fire no callback.
        if (inventoryItems.Contains(item))
        {
            inventoryItems.Remove(item);
            
            onItemChangedCallback?.Invoke();
        }
    }
    
    public bool HasSpaceForItem(Item item, int quantity)
    {
        // Only the number of entries is compared with slotsNumber; the item and quantity are not
        // checked. For example, with 20 slots and 20 entries the answer is false.
        if (inventoryItems.Count >= slotsNumber)
        {
            Debug.Log($"Not enough room.");
            return false;
        }
        
        Debug.Log($"have space.");
        return true;
    }
    
    public void SetPlayer(Character character)
    {
        this.character = character;
    }
}

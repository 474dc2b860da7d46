using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Manages the inventory UI, displaying items and handling updates.
/// </summary>
public class InventoryUI : MonoBehaviour
{
    #region Fields

    [Header("Panel Inventory Description")]
    [SerializeField] private GameObject panelInventoryDescription;
    [SerializeField] private Image itemIcon;
    [SerializeField] private TextMeshProUGUI itemName;
    [SerializeField] private TextMeshProUGUI itemDescription;
    [Header("Panel Inventory Buttons")]
    [SerializeField] private GameObject panelInventoryButtons;
    [Header("Panel Inventory Slot and Container")]
    [SerializeField] private InventorySlot inventorySlotPrefab;
    [SerializeField] private Transform container;
    public Transform itemsParent; // Parent object containing inventory slots.
    #endregion

    #region Private Fields

    private Inventory inventory;
    private InventorySlot[] slots;
    private List<InventorySlot> availablesSlots = new List<InventorySlot>();
    #endregion
    public InventorySlot SelectedSlot { get; private set; }
    #region Event Functions

    /// <summary>
    /// Initializes the inventory and subscribes to item change events.
    /// </summary>
    private void Start()
    {
        inventory = Inventory.Instance;
        // UpdateUI runs on every inventory change reported by Inventory.
        inventory.onItemChangedCallback += UpdateUI;

        // Initialize runs first, so the slots it creates are included when container lies under
        // itemsParent. Must run before UpdateUI, which loops over this array.
        Initialize();
        slots = itemsParent.GetComponentsInChildren<InventorySlot>();

        UpdateUI();
    }
    #endregion
    #region Methods
    private void Initialize()
    {
        int capacity = Inventory.Instance.SlotsNumber;
        for (var i = 0; i < capacity; i++)
        {
            InventorySlot slot = Instantiate(inventorySlotPrefab, container);
            // Indices run from 0 to SlotsNumber - 1 in creation order. ContainerId is not set
            // here.
            slot.Index = i;
            availablesSlots.Add(slot);
        }
    }
    /// <summary>
    /// Updates the UI to reflect the current inventory items.
    /// </summary>
    private void UpdateUI()
    {
        Debug.Log("Updating UI");

        for (int i = 0; i < slots.Length; i++)
        {                      
            // Slots beyond the item count are cleared. Items beyond the slot count are not shown.
            if (i < inventory.inventoryItems.Count)
            {
                slots[i].AddItem(inventory.inventoryItems[i]);
            }
            else
            {
                slots[i].ClearSlot();
            }
        }
    }

    private void SlotInteractionResponse(string containerItemId, InteractionType interactionType, int index)
    {
        Debug.Log("index: " + index);
        // Only Click is handled here; every other interaction type is ignored by this panel.
        switch (interactionType)
        {
            case InteractionType.Click:
                
                panelInventoryButtons.SetActive(true);
                break;
        }
    }
    public void ShowPanelAboveSlot(int index, Vector3 slotPosition)
    {
        // index must lie within inventoryItems, or the list indexer throws.
        if (Inventory.Instance.inventoryItems[index] != null)
        {
            // Desactiva el panel antes de posicionarlo
            panelInventoryButtons.SetActive(false);

            // Asigna la posición del panel
            panelInventoryButtons.transform.position = slotPosition;

            // Activa el panel
            panelInventoryButtons.SetActive(true);
        }
        else
        {
            panelInventoryButtons.SetActive(false);
        }
    }

    #endregion
    #region Callback Subscriptions
    private void OnEnable()
    {
        // Removed again in OnDisable, so the static event never calls a disabled or destroyed
        // panel.
        InventorySlot.EventSlotInteraction += SlotInteractionResponse;
    }

    private void OnDisable()
    {
        InventorySlot.EventSlotInteraction -= SlotInteractionResponse;
    }
    #endregion
}

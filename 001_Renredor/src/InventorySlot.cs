/*
 * A UI slot that shows one item's icon and quantity and turns button presses into interaction
 * events. Each handler that raises an event, apart from ClickSlot, first checks that
 * ContainerManager holds an item at ContainerId and Index. It then raises the static
 * EventSlotInteraction with the container id, the action and the index, and subscribers decide the
 * response. AddItem and ClearSlot keep the displayed item and refresh the icon and count, while
 * UpdateSlot only swaps sprite and text. Index and ContainerId must be set by whoever creates the
 * slot before any handler fires.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Manages each slot in the inventory, displaying items and quantities.
/// </summary>
public class InventorySlot : MonoBehaviour
{
    #region Events

    /// <summary>
    /// Static, so one subscription hears every slot; a subscriber that never unsubscribes stays
    /// referenced by the delegate.
    /// </summary>
    public static Action<string, InteractionType, int> EventSlotInteraction;

    #endregion

    #region Fields

    [SerializeField] private Image itemIcon;
    [SerializeField] private GameObject quantityBackground;
    [SerializeField] private TextMeshProUGUI quantityTMP;

    /// <summary>
    /// Set only by AddItem and ClearSlot; the handlers use it just for log text and check
    /// ContainerManager's data instead.
    /// </summary>
    private Item item;
    private Button _button;
    #endregion

    #region Properties

    public int Index { get; set; }
    public string ContainerId { get; set; }

    #endregion

    #region Unity Callbacks

    private void Awake()
    {
        // SelectSlot and DeselectSlot need a Button on this same GameObject.
        _button = GetComponent<Button>();
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Updates the slot with the inventory item's information.
    /// </summary>
    /// <param name="inventoryItem">The item to display.</param>
    /// <param name="quantity">The quantity of the item.</param>
    public void UpdateSlot(Item inventoryItem, int quantity)
    {
        // Compares the sprite reference and the formatted text, so an unchanged icon with quantity
        // 3 over text "3" returns early; it never updates the stored item or the visibility.
        if (itemIcon.sprite == inventoryItem.Icon && quantityTMP.text == quantity.ToString())
        {
            return;
        }

        itemIcon.sprite = inventoryItem.Icon;
        quantityTMP.text = quantity.ToString();
    }

    /// <summary>
    /// Toggles the slot's UI visibility.
    /// </summary>
    /// <param name="state">The state to set (active or inactive).</param>
    public void ActiveSlotUI(bool state)
    {
        itemIcon.gameObject.SetActive(state);
        quantityBackground.SetActive(state);
    }

    #endregion

    #region Event Handlers

    /// <summary>Triggered when the slot is clicked.</summary>
    public void ClickSlot()
    {
        Debug.Log($"ClickSlot item: {item?.Name}, Quantity: {item?.Quantity}, Index: {Index}, Container: {ContainerId}, InteractionType.Click: {InteractionType.Click.ToString()}, transform.position: {transform.position}.");
        // Raised without a ContainerManager check, so empty slots still report clicks.
        EventSlotInteraction?.Invoke(ContainerId, InteractionType.Click, Index);
    }

    /// <summary>Triggered when the item is double-clicked.</summary>
    public void UseItem()
    {
        Debug.Log($"UseItem item: {item?.Name}. Index: {Index}, Container: {ContainerId}.");

        // ContainsKey guards the dictionary lookup, and Index must lie within that container's
        // slots; an empty slot raises nothing.
        if (ContainerManager.Instance.ContainerSlots.ContainsKey(ContainerId) &&
            ContainerManager.Instance.ContainerSlots[ContainerId][Index] != null)
        {
            Debug.Log($"UseItem enviando: {item?.Name}. Index: {Index}, InteractionType.Use: {InteractionType.Use.ToString()}, Container: {ContainerId}.");
            EventSlotInteraction?.Invoke(ContainerId, InteractionType.Use, Index);
        }
    }

    public void SlotEquipItem()
    {
        if (ContainerManager.Instance.ContainerSlots.ContainsKey(ContainerId) &&
            ContainerManager.Instance.ContainerSlots[ContainerId][Index] != null)
        {
            Debug.Log($"SlotEquipItem enviando: {item?.Name}. Index: {Index}, InteractionType.Use: {InteractionType.Use.ToString()}, Container: {ContainerId}.");
            EventSlotInteraction?.Invoke(ContainerId, InteractionType.Equip, Index);
        }
    }

    public void SlotDropItem()
    {
        if (ContainerManager.Instance.ContainerSlots.ContainsKey(ContainerId) &&
            ContainerManager.Instance.ContainerSlots[ContainerId][Index] != null)
        {
            Debug.Log($"SlotDropItem enviando: {item?.Name}. Index: {Index}, InteractionType.Drop: {InteractionType.Use.ToString()}, Container: {ContainerId}.");
            EventSlotInteraction?.Invoke(ContainerId, InteractionType.Drop, Index);
        }
    }

    public void SlotUnequipItem()
    {
        // Logs before the check, unlike the other handlers, so it logs even for empty slots.
        Debug.Log($"SlotUnequipItem enviando: {item?.Name}. Index: {Index}, InteractionType.Unequip: {InteractionType.Unequip.ToString()}, Container: {ContainerId}.");
        if (ContainerManager.Instance.ContainerSlots.ContainsKey(ContainerId) &&
            ContainerManager.Instance.ContainerSlots[ContainerId][Index] != null)
        {
            Debug.Log($"SlotUnequipItem enviando: {item?.Name}. Index: {Index}, InteractionType.Use: {InteractionType.Unequip.ToString()}, Container: {ContainerId}.");
            EventSlotInteraction?.Invoke(ContainerId, InteractionType.Unequip, Index);
        }
    }

    public void SelectSlot()
    {
        _button.Select();
    }

    public void DeselectSlot()
    {
        _button.OnDeselect(null);
    }

    public void SlotUseItem()
    {
        if (ContainerManager.Instance.ContainerSlots.ContainsKey(ContainerId) &&
         ContainerManager.Instance.ContainerSlots[ContainerId][Index] != null)
        {
            EventSlotInteraction?.Invoke(ContainerId, InteractionType.Use, Index);
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Adds an item to the slot and updates the UI.
    /// </summary>
    /// <param name="newItem">The item to add.</param>
    public void AddItem(Item newItem)
    {
        item = newItem;
        itemIcon.sprite = item.Icon;
        // Enabled again here because ClearSlot disables the Image instead of leaving it to draw
        // with a null sprite.
        itemIcon.enabled = true;
        RefreshQuantity();
    }

    /// <summary>
    /// Clears the slot and resets the UI.
    /// </summary>
    public void ClearSlot()
    {
        item = null;
        itemIcon.sprite = null;
        itemIcon.enabled = false;
        RefreshQuantity();
    }

    private void RefreshQuantity()
    {
        // A non-stackable item with Quantity 1 hides the count, while a stackable one always shows
        // it, at least "1" through the Mathf.Max below even when Quantity is 0.
        bool showQuantity = item != null && (item.Acumulable || item.Quantity > 1);

        // The null checks let a slot prefab leave out the background or the text.
        if (quantityBackground != null)
        {
            quantityBackground.SetActive(showQuantity);
        }

        if (quantityTMP != null)
        {
            quantityTMP.text = showQuantity
                ? Mathf.Max(item.Quantity, 1).ToString()
                : string.Empty;
        }
    }

    public void Unequip()
    {
        Debug.Log($"Slot Unequip item: {item?.Name}. Abre el menú de la casilla del equipo.");

        if (ContainerManagerUI.Instance == null)
        {
            Debug.LogWarning("No hay ContainerManagerUI en la escena: no se puede abrir el menú de la casilla del equipo.");
            return;
        }

        // An empty slot or a non-equipment item passes null here.
        ContainerManagerUI.Instance.ShowEquipmentPanel(item as EquipmentItem, transform);
    }

    #endregion
}

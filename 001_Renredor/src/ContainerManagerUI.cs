using System;
using System.Collections.Generic;
using Networkshared.Packets.ClientServer;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//En este script manejamos el Container añadiendo muchas mas funciones para el Inventario.
public class ContainerManagerUI : MonoBehaviour
{
    public Transform containerParent; // El objeto donde se añadirán
    public GameObject containerPrefab; // Prefab de contenedores
    public GameObject slotPrefab; // Prefab de slots dentro del contenedor

    [SerializeField] private GameObject panelButtons; //Panel de todos los Botones de Slot
    private GameObject instancePanelButtons; //Instancia Guardada
    private float panelFullHeight; //Altura del panel con todos los botones activos
    private int panelButtonCount; //Numero total de botones que puede tener
    private Transform panelSlot; //Slot al que pertenece el panel actual
    private Vector3 panelSlotPosition; //Posición del slot cuando se abre el panel
    private string moveContainerId; //Contenedor del item que se está moviendo
    private int moveFromIndex = -1; //Casilla origen del item que se está moviendo
    private int moveStartFrame = -1; //Frame en el que empezó un movimiento, para ignorar su propio clic
    private Dictionary<string, GameObject> activeContainers = new Dictionary<string, GameObject>(); //Paneles de contenedor creados por ID del item

    public static ContainerManagerUI Instance { get; private set; }

    /// <summary>
    /// Keeps the first instance as the shared one. Any later copy destroys its own GameObject, so a
    /// duplicate in the scene never replaces the registered manager.
    /// </summary>
    private void Awake()
    {
        //Destruimos el gameobject si ya existe una instancia activa
        if (Instance == null)
        {
            Instance = this;
            return;
        }

        Destroy(gameObject);
    }

    private void Start()
    {
        if (ContainerManager.Instance == null)
        {
            Debug.LogError("ContainerManager no ha sido inicializado.");
            return;
        }

        // Container panels are only built through this callback, so if ContainerManager is missing
        // at Start this manager never creates any.
        ContainerManager.Instance.onContainerItemChangedCallback += CreateContainer;
    }

    // Método para crear un panel de contenedor, recibiendo el ID del item en el inventario y el número de casillas.
    // Solo ejecutado por el callback OnContainerItemChange de ContainerManager.
    private void CreateContainer(string itemId, string itemName, int slots)
    {
        Debug.Log($"Intentando crear contenedor para ID {itemId}");

        if (containerPrefab == null || slotPrefab == null || containerParent == null)
        {
            Debug.LogWarning(
                "Faltan asignaciones en el Inspector."); //Asegúrate de que los referncer estan asignados en la escena.
            return;
        }

        // A repeated callback for the same item id refreshes the existing panel instead of
        // stacking a duplicate.
        if (activeContainers.ContainsKey(itemId))
        {
            Debug.LogWarning(
                $"El contenedor para el ítem {itemId} ya existe. Solo actualizamos"); //Evitar duplicación de paneles.
            UpdateContainerUI(itemId);
            return;
        }

        // Crear la instancia del prefab del contenedor
        GameObject containerInstance = Instantiate(containerPrefab, containerParent);
        activeContainers[itemId] = containerInstance;

        //para la Key de Fordward buscamos el boton y le enlazamos un listener para el click 
        Button closeButton = containerInstance.transform.Find("Container/Close - Button")?.GetComponent<Button>();
        if (closeButton != null)
        {
            // The lambda captures itemId, so each close button hides only its own panel.
            closeButton.onClick.AddListener(() =>
            {
                CloseContainer(itemId);
            });
        }

        //para la visualización del nombre del item Contenedor si 
        var titleText = containerInstance.transform.Find("Container/Title - TMP")?.GetComponentInChildren<TextMeshProUGUI>();
        if (titleText != null)
        {
            titleText.text = itemName;
            Debug.LogWarning($"{itemName}.....");
        }

        // Agregar slots dentro del contenedor
        Transform slotParent = containerInstance.transform.Find("Container/ItemsParent");
        if (slotParent == null)
        {
            Debug.LogWarning("El contenedor no tiene un objeto hijo llamado 'ItemsParent'.");           
            return;
        }

        //Para ubicar los item en los espacios correctos
        //Creamos el array de los item actuales en el la instancia del contenedot activo
        Item[] items = ContainerManager.Instance.GetItemsInContainer(itemId);
        //le asignamos a cada slot el item correspondiente
        for (int i = 0; i < slots; i++)
        {
            //Creacion del slot
            GameObject slot = Instantiate(slotPrefab, slotParent);
            // Runs once per requested slot, whatever the item array holds. Items past the slot
            // count are not shown, and slots past the end of the array are cleared.
            InventorySlot inventorySlot = slot.GetComponent<InventorySlot>();
            // Index and ContainerId are what slot events report back, so clicks can be mapped to
            // the item in ContainerManager.
            inventorySlot.Index = i;
            inventorySlot.ContainerId = itemId;
           
            //Rellenamos el slot si hay un Item
            if (i < items.Length && items[i] != null)
            {               
                inventorySlot.ClearSlot();
  
                if(inventorySlot != null)
                    inventorySlot.AddItem(items[i]);
            }
            else
            {
                inventorySlot.ClearSlot();
            }
        }
    }


    // Método para abrir
    public void OpenClosePanelContainer(string itemId, bool open)
    {
        if (activeContainers.ContainsKey(itemId))
        {
            activeContainers[itemId].SetActive(open);
            Debug.Log($"Contenedor {itemId} {(open ? "abierto" : "cerrado")}.");

            // Refresh on every open so the slots show the current items, not whatever was drawn
            // last.
            if (open)
            {
                UpdateContainerUI(itemId);
            }
        }
    }

    // Método para cerrar 
    public void CloseContainer(string itemId)
    {
        if (activeContainers.ContainsKey(itemId))
        {
            activeContainers[itemId].SetActive(false);
            Debug.Log($"Contenedor {itemId} ocultado.");
        }

        // A pending move out of this container is dropped, since its slots can no longer be
        // clicked to finish it.
        if (moveContainerId == itemId)
            CancelMove();
    }
    
    // Método para eliminar
    public void RemoveContainer(string itemId)
    {
        if (!activeContainers.ContainsKey(itemId)) return;

        Destroy(activeContainers[itemId]);
        activeContainers.Remove(itemId);

        // The action menu is hidden whichever slot it belongs to, as it may point at a slot inside
        // the destroyed panel.
        if (instancePanelButtons != null)
            instancePanelButtons.SetActive(false);

        if (moveContainerId == itemId)
            CancelMove();

        Debug.Log($"Contenedor {itemId} eliminado.");
    }

    //Actualizacion por establecimiento de Item en el Contenedor
    public void UpdateContainerUI(string containerItemId)
    {
        if (!activeContainers.ContainsKey(containerItemId))
        {
            Debug.LogWarning($"No se puede actualizar el contenedor {containerItemId} porque no está activo.");
            return;
        }

        // Obtener la instancia del contenedor
        GameObject containerInstance = activeContainers[containerItemId];

        // Verificar si el contenedor tiene un hijo llamado "ItemsParent"
        Transform slotParent = containerInstance.transform.Find("Container/ItemsParent");
        if (slotParent == null)
        {
            Debug.LogWarning($"El contenedor {containerItemId} no tiene un 'ItemsParent'.");
            return;
        }

        // Obtener los ítems actuales del contenedor
        Item[] items = ContainerManager.Instance.GetItemsInContainer(containerItemId);

        // Obtener los slots dentro del contenedor
        var slots = slotParent.GetComponentsInChildren<InventorySlot>();

        // Actualizar cada slot con los ítems actuales
        for (int i = 0; i < slots.Length; i++)
        {           
            // Slots are matched to items by hierarchy order, which is their creation order, so
            // slot i shows items[i]. Any item past the last slot is not drawn.
            if (i < items.Length && items[i] != null)
            {
                slots[i].AddItem(items[i]);
            }
            else
            { 
                slots[i].ClearSlot();
            }
        }

        Debug.Log($"Interfaz de contenedor {containerItemId} actualizada.");
    }

    //Actualiza la información de Items tras algún uso de este(las equivalencias se encuentran en el método UpdateContainerUI)
    public void DrawItemInventory(string containerItemId, Item inventoryItem, int quantity, int indexItem) //5/1/2025 incluida la key del contenedor
    {
        if (!activeContainers.ContainsKey(containerItemId))
        {
            Debug.LogWarning($"El contenedor {containerItemId} no está activo.");
            return;
        }

        var slotParent = activeContainers[containerItemId].transform.Find("Container/ItemsParent");
        if (slotParent == null)
        {
            Debug.LogWarning($"El contenedor {containerItemId} no tiene un 'ItemsParent'.");
            return;
        }

        InventorySlot[] slots = slotParent.GetComponentsInChildren<InventorySlot>();
        // The index is checked against the slots actually built, not against the item array.
        if (indexItem < 0 || indexItem >= slots.Length)
        {
            Debug.LogWarning($"Índice {indexItem} fuera de rango en el contenedor {containerItemId}.");
            return;
        }
             
        InventorySlot slot = slots[indexItem];

        // A null item means the slot was emptied.
        if (inventoryItem != null)
        {
            slot.ActiveSlotUI(true);
            slot.UpdateSlot(inventoryItem, quantity);
            Debug.Log($"Actualizado el slot {indexItem} en {containerItemId} con el ítem {inventoryItem.Name} (x{quantity}).");
        }
        else
        {
            slot.ClearSlot();
            Debug.Log($"Slot {indexItem} en {containerItemId} limpiado.");
        }
    }


    //Para pulsar el boton Use
    public void UseItem()
    {
        Debug.Log($"UseItem SelectedSlot: {SelectedSlot?.name}.");
        if (SelectedSlot != null)
        {
            SelectedSlot.SlotUseItem();
            SelectedSlot.SelectSlot(); //To reset anchoredPosition
            instancePanelButtons.SetActive(false);
            SelectedSlot.DeselectSlot();
            Debug.Log("panelButtons ocultado.");
        }
              
    }

    //Para pulsar el bot Equip
    public void EquipItem()
    {
        Debug.Log("EquipItem.");
       if (SelectedSlot != null)
        {
            SelectedSlot.SlotEquipItem();
            SelectedSlot.DeselectSlot();
            instancePanelButtons.SetActive(false);
        }
    }

    //Para pulsar el bot Unequip
    public void UnequipItem()
    {
        Debug.Log("UnequipItem.");
       if (SelectedSlot != null)
        {
            SelectedSlot.SlotUnequipItem();     
            SelectedSlot.SelectSlot(); //To reset anchoredPosition         
        }
    }
    
    //Para pulsar el bot Drop
    public void DropItem()
    {
        Debug.Log("DropItem.");
        if (SelectedSlot != null)
        {
            SelectedSlot.SlotDropItem();
            SelectedSlot.DeselectSlot();
            instancePanelButtons.SetActive(false);
        }      
    }

    //Para pulsar el bot Move
    public void MoveItemInsideInventory()
    {
        Debug.Log("MoveItemInsideInventory");
        if (SelectedSlot == null || string.IsNullOrEmpty(SelectedSlot.ContainerId))
            return;

        // Only slots with a container id can start a move. The frame is stored so
        // CloseMenuOnPressOutside ignores the same click that pressed Move.
        moveContainerId = SelectedSlot.ContainerId;
        moveFromIndex = SelectedSlot.Index;
        moveStartFrame = Time.frameCount;

        Debug.Log($"Moviendo el item de la casilla {moveFromIndex} del contenedor {moveContainerId}.");
        SelectedSlot.DeselectSlot();
        instancePanelButtons.SetActive(false);
        DebugManager.Instance.ShowMessage("Choose the slot to move the item to.");
    }

    /// <summary>
    /// Holds the last slot the EventSystem selected. It is not cleared when the selection moves
    /// elsewhere, so the menu buttons act on that last slot.
    /// </summary>
    public InventorySlot SelectedSlot { get; private set; }

    //Para actualizar el SelectedSlot usamos el GameObject
    private void Update()
    {
        UpdateSelectedSlot();
        CloseMenuOnPressOutside();
        HideMenuIfSlotMoved();
    }

    //Updating SelectedSlot
    private void UpdateSelectedSlot()
    {
        GameObject selectedGameObject = EventSystem.current.currentSelectedGameObject;
     
        // With nothing selected, or a selected object that is not a slot, SelectedSlot keeps its
        // previous value.
        if (selectedGameObject == null) { return; }

        InventorySlot slot = selectedGameObject.GetComponent<InventorySlot>();

        if (slot != null)
            SelectedSlot = slot;
    }

    // Método de respuesta al evento por seleccion de slot
    // Para evitar requerimientos de Slot y la instancia de la casilla del item la respuesta va a ser aquí.
    private void SlotInteractionResponse(string containerItemId, InteractionType interactionType, int index)
    {
        //Depuración
        Debug.Log($"Escuchando ContainerManagerUI containerItemId: {containerItemId}, interactionType: {interactionType}, index: {index}.");

        // Only left clicks open the menu or finish a move; other interaction types are ignored
        // here.
        if (interactionType != InteractionType.Click)
            return;

        // The slot event can fire before this frame's Update, so the selection is refreshed here
        // before SelectedSlot is read.
        UpdateSelectedSlot();      
        
        // While a move is pending, any left click on a slot ends it, either completing or
        // cancelling it, and no menu opens.
        if (moveContainerId != null)
        {
            FinishMove(containerItemId, index);
            return;
        }              

        // An unknown container, an index outside the item array, or an empty slot all hide the
        // menu instead of opening it.
        Item[] items = string.IsNullOrEmpty(containerItemId) ? null : ContainerManager.Instance.GetItemsInContainer(containerItemId);
        if (items == null || index < 0 || index >= items.Length || items[index] == null)
        {
            Debug.LogWarning("Ocultamos Panel Buttons porque ha seleccionado un Slot vacío.");
            if (instancePanelButtons != null)
                instancePanelButtons.SetActive(false);
            return;
        }

        Debug.Log($"verificando item: {items[index]}.");

        if (SelectedSlot == null) { return; }
        ShowPanelAboveSlot(index, SelectedSlot.transform, items[index]);
    }

    //Reordena el Item a la posición dropeada 
    private void FinishMove(string containerItemId, int toIndex)
    {
        // Guardamos el origen y limpiamos el estado del movimiento
        string fromContainerId = moveContainerId;
        int fromIndex = moveFromIndex;
        // Move state is cleared before the checks, so a rejected target still ends move mode.
        moveContainerId = null;
        moveFromIndex = -1;
        if (SelectedSlot != null) SelectedSlot.DeselectSlot();

        // Moves only work inside the source container. Clicking another container or the source
        // slot itself counts as a cancel.
        if (containerItemId != fromContainerId || toIndex == fromIndex)
        {
            DebugManager.Instance.ShowMessage("Move cancelled.");
            return;
        }

        ContainerManager.Instance.MoveItem(fromContainerId, fromIndex, toIndex);
    }

    //Método que cancela el movimiento del item sin eliminarlo
    private void CancelMove()
    {
        // Returns silently when no move is pending, so hiding a container does not show "Move
        // cancelled." for nothing.
        if (moveContainerId == null)
            return;

        moveContainerId = null;
        moveFromIndex = -1;
        DebugManager.Instance.ShowMessage("Move cancelled.");
    }

    //Oculta el menú - panelButtons 
    private void CloseMenuOnPressOutside()
    {
        bool menuOpen = instancePanelButtons != null && instancePanelButtons.activeSelf;
        // Nothing to close when the menu is hidden and no move is pending.
        if (!menuOpen && moveContainerId == null)
            return;

        //Evita cerrar en el mismo clic del movimiento
        if (moveContainerId != null && moveStartFrame == Time.frameCount)
            return;

        // Escape, or a press outside both the menu and every slot, closes the menu and cancels any
        // pending move. Presses on slots are left to SlotInteractionResponse.
        if (!Input.GetKeyDown(KeyCode.Escape) && !PressedOutsideMenuAndSlots())
            return;

        if (menuOpen)
            instancePanelButtons.SetActive(false);

        CancelMove();
    }

    //Seguimiento de input gestures
    private bool PressedOutsideMenuAndSlots()
    {
        // Any touch that begins outside counts. The mouse is only checked when there are no
        // touches, since Unity also reports touches as mouse clicks by default.
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);
            if (touch.phase == TouchPhase.Began && !IsOverMenuOrSlot(touch.position))
                return true;
        }

        return Input.touchCount == 0 && Input.GetMouseButtonDown(0)
            && !IsOverMenuOrSlot(Input.mousePosition);
    }

    //Gestión de tap en slot o panelbuttons
    private bool IsOverMenuOrSlot(Vector2 screenPosition)
    {
        if (EventSystem.current == null)
            return false;

        PointerEventData pointerData = new PointerEventData(EventSystem.current) { position = screenPosition };
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerData, results);

        // RaycastAll returns hits sorted front to back, so only the topmost non-null hit decides.
        // A UI element drawn over a slot therefore counts as outside.
        foreach (RaycastResult hit in results)
        {
            if (hit.gameObject == null) continue;

            Transform hitTransform = hit.gameObject.transform;
            return (instancePanelButtons != null && hitTransform.IsChildOf(instancePanelButtons.transform))
                || hitTransform.GetComponentInParent<InventorySlot>() != null;
        }

        return false;
    }

    //si el slot del panel se mueve o desaparece ocultamos el panel
    private void HideMenuIfSlotMoved()
    {
        if (instancePanelButtons == null || !instancePanelButtons.activeSelf) return;

        // The menu sits at a fixed position. It is hidden if its slot is destroyed, hidden, or has
        // moved (for example by scrolling), rather than left floating away from it.
        if (panelSlot == null || !panelSlot.gameObject.activeInHierarchy || panelSlot.position != panelSlotPosition)
            instancePanelButtons.SetActive(false);
    }

    //Draw panel botones bajo el slot
    public void ShowPanelAboveSlot(int index, Transform slot, Item item)
    {
        Debug.Log($"ShowPanelAboveSlot llamado para la casilla {index}.");

        if (!EnsurePanelButtons()) return;

        // Use appears only for usable items and Equip only for equipment; Move and Drop are always
        // offered.
        ConfigureButton("Use - Button", "Use", item != null && item.IsUsable ? UseItem : (UnityEngine.Events.UnityAction)null);
        ConfigureButton("Equip - Button", "Equip", item is EquipmentItem ? EquipItem : (UnityEngine.Events.UnityAction)null);
        ConfigureButton("Move - Button", "Move", MoveItemInsideInventory);
        ConfigureButton("Drop - Button", "Drop", DropItem);

        PlacePanelButtons(slot);
    }

    //Draw panel para el slot de equipo, con acciones según el tipo del item
    public void ShowEquipmentPanel(EquipmentItem equipmentItem, Transform slot)
    {
        CancelMove(); //El equipo no participa en el movimiento

        if (equipmentItem == null)
        {
            if (instancePanelButtons != null)
                instancePanelButtons.SetActive(false);
            return;
        }

        if (!EnsurePanelButtons()) return;

        // The EquipmentSlot enum value is passed to DropEquipped as the slot index.
        int slotIndex = (int)equipmentItem.EquipmentSlot;

        if (equipmentItem is ContainerItem containerItem)
        {
            // Containers get Open or Close in place of Use and cannot be unequipped from this
            // menu. The label reflects the state at the moment the menu opens.
            ConfigureButton("Use - Button", IsContainerOpen(containerItem.ID) ? "Close" : "Open",
                () => OpenCloseEquippedContainer(containerItem));
            ConfigureButton("Equip - Button", null, null);
        }
        else
        {
            ConfigureButton("Use - Button", null, null);
            ConfigureButton("Equip - Button", "Unequip", () => UnequipFromEquipment(equipmentItem));
        }

        ConfigureButton("Move - Button", null, null); // El equipo no se puede mover por el inventario
        ConfigureButton("Drop - Button", "Drop", () => DropFromEquipment(slotIndex));

        PlacePanelButtons(slot);
    }

    //Abre o cierra el contenedor de un equipo
    private void OpenCloseEquippedContainer(ContainerItem containerItem)
    {
        if (IsContainerOpen(containerItem.ID))
        {
            CloseContainer(containerItem.ID);
        }
        else
        {
            ContainerManager.Instance.CreateContainerForItem(containerItem, true);

            // The newly shown panel is moved last among its siblings so it draws above other open
            // containers.
            if (activeContainers.ContainsKey(containerItem.ID))
                activeContainers[containerItem.ID].transform.SetAsLastSibling();
        }

        instancePanelButtons.SetActive(false);
    }

    //Desequipa un item
    private void UnequipFromEquipment(EquipmentItem equipmentItem)
    {
        equipmentItem.Unequip();
        instancePanelButtons.SetActive(false);
    }

    //Suelta un item equipado al suelo
    private void DropFromEquipment(int slotIndex)
    {
        EquipmentManager.Instance.DropEquipped(slotIndex);
        instancePanelButtons.SetActive(false);
    }

    //Indica si un contenedor está abierto o no
    private bool IsContainerOpen(string itemId)
    {
        return activeContainers.ContainsKey(itemId) && activeContainers[itemId] != null
            && activeContainers[itemId].activeSelf;
    }

    //para instanciar el panel la primera vez
    private bool EnsurePanelButtons()
    {
        if (instancePanelButtons != null) return true;

        if (panelButtons == null)
        {
            Debug.LogWarning("panelButtons es nulo.");
            return false;
        }

        // Created once, on first use, under containerParent, and reused for every slot.
        instancePanelButtons = Instantiate(panelButtons, containerParent);
        instancePanelButtons.SetActive(false);
        Debug.Log("PanelButtons instanciado por primera vez.");

        // Measured right after instantiation, while every button is still in its prefab state, so
        // the height and count describe the full menu. Inactive buttons are counted too.
        panelFullHeight = instancePanelButtons.GetComponent<RectTransform>().sizeDelta.y;
        // Numero total de botones posibles, para dimensionar los visibles de cada slot
        panelButtonCount = instancePanelButtons.GetComponentsInChildren<Button>(true).Length;
        return true;
    }

    private void ConfigureButton(string buttonName, string label, UnityEngine.Events.UnityAction action)
    {
        Button button = instancePanelButtons.transform.Find(buttonName)?.GetComponent<Button>();
        if (button == null)
        {
            Debug.LogWarning($"No se encontró el '{buttonName}'.");
            return;
        }

        // The same buttons are reused for every slot, so old listeners must be removed or a click
        // would also run the previous slot's action.
        button.onClick.RemoveAllListeners(); //<Avoid SlotUI accesing DoubleClick>
        // A null action hides the button; a null label keeps the text it already has.
        button.gameObject.SetActive(action != null);

        if (action == null) return;

        button.onClick.AddListener(action);

        TextMeshProUGUI buttonLabel = button.GetComponentInChildren<TextMeshProUGUI>(true);
        if (buttonLabel != null && label != null)
            buttonLabel.text = label;
    }

    //colocasr panel debajo de la casilla - Shows Panel Buttons below the clicked Slot Transform.
    private void PlacePanelButtons(Transform slot)
    {
        RectTransform panelRect = instancePanelButtons.GetComponent<RectTransform>();

        //solo los botones activos se dibujan según la ultima activación (updateVisibleButtons)
        int activeButtonCount = 0;
        // Only direct children are counted, matching how ConfigureButton finds buttons by name.
        foreach (Transform child in instancePanelButtons.transform)
        {
            if (child.gameObject.activeSelf && child.GetComponent<Button>() != null)
                activeButtonCount++;
        }

        // Height shrinks in proportion to the visible buttons. A full height of 200 with 4 buttons
        // and 2 shown gives 100.
        float panelHeight = panelButtonCount > 0
            ? panelFullHeight * activeButtonCount / panelButtonCount
            : panelFullHeight;
        panelRect.sizeDelta = new Vector2(panelRect.sizeDelta.x, panelHeight);

        //Colocamos el panelbuttons en el centro del slot desplazado 50px hacia la derecha de B para igualar con el original - original 150 bajo A| 140 para un border
        //(B-) si alto = 1, - si alto = 0.9 (altoOriginal - altoActual) /2 por encima A|
        Vector3 panelPosition = slot.position
            + new Vector3(50, -150 + (panelFullHeight - panelHeight) / 2 * panelRect.lossyScale.y, 0);
        // With those numbers and scale 1, the y offset is -150 + (200 - 100) / 2 = -100, lifting
        // the panel by half the removed height. Only that term is scaled by lossyScale.
        instancePanelButtons.transform.position = KeepPanelOnScreen(panelRect, panelPosition);

        // Slot and position are remembered for HideMenuIfSlotMoved.
        panelSlot = slot;
        panelSlotPosition = slot.position;

        //el panel se coloca el último para que no se oculte por el resto de paneles - (Estuve 40min por no ver esto) :(
        instancePanelButtons.transform.SetAsLastSibling();

        instancePanelButtons.SetActive(true);
        Debug.Log($"PanelButtons mostrado en: {instancePanelButtons.transform.position}");
    }

    //dejar dentro de la pantalla
    private Vector3 KeepPanelOnScreen(RectTransform panelRect, Vector3 position)
    {
        Canvas canvas = containerParent.GetComponentInParent<Canvas>();
        // Only an overlay canvas has transform positions in screen pixels, so other render modes
        // are returned unclamped.
        if (canvas == null || canvas.rootCanvas.renderMode != RenderMode.ScreenSpaceOverlay)
            return position;

        Vector2 panelSize = Vector2.Scale(panelRect.rect.size, panelRect.lossyScale);
        Vector2 pivot = panelRect.pivot;

        // The limits keep the whole panel on screen given its pivot. A 300-wide panel with pivot
        // 0.5 on a 1920 screen stays between x 150 and 1770. Max keeps the upper limit no lower
        // than the lower one, so a panel wider than the screen is pinned to the left edge.
        position.x = Mathf.Clamp(position.x,
            panelSize.x * pivot.x,
            Mathf.Max(panelSize.x * pivot.x, Screen.width - panelSize.x * (1 - pivot.x)));
        position.y = Mathf.Clamp(position.y,
            panelSize.y * pivot.y,
            Mathf.Max(panelSize.y * pivot.y, Screen.height - panelSize.y * (1 - pivot.y)));

        return position;
    }

    private void OnEnable()
    {
        // Slot clicks are only handled while this component is enabled.
        InventorySlot.EventSlotInteraction += SlotInteractionResponse;
    }

    private void OnDisable()
    {
        InventorySlot.EventSlotInteraction -= SlotInteractionResponse;
    }      
}

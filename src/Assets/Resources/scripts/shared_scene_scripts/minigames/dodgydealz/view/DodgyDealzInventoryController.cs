/*
 * Connects the shared inventory UI to this minigame. Picking food, furniture or a decoration
 * arrives as an event-manager event. It records the item, reports it through the callback passed
 * to Init, and minimizes the inventory. Init must run first, because it sets up the view and
 * registers the event listeners that OnDestroy later removes. A furniture drag is held until the
 * next left-button release, which Update checks. Consume then removes whichever item was recorded
 * last, saves the inventory and reopens the view.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DodgyDealzInventoryController : MonoBehaviour, IEventListener
{
    [SerializeField]
    private InventoryView _inventoryView;

    [SerializeField]
    private Canvas _inventoryCanvas;


    private GameModel _gameModel;

    /// <summary>
    /// Holds a furniture drag in progress. It is set when an ItemUsedEvent arrives with dragging
    /// true, and Update resolves and clears it on the next mouse release.
    /// </summary>
    private ItemUsedEvent _draggedFurnitureEvent;

    /// <summary>
    /// This pair is the most recent selection, and Consume acts on it. A later selection overwrites
    /// it even if the earlier one was never consumed.
    /// </summary>
    private ItemType _selectedItemType;

    private int _selectedItemId;    

    private System.Action<ItemType,int> _onItemSelectedCallBack;

    public void Init(GameModel gameModel, System.Action<ItemType, int> onItemSelectedCallBack)
    {
        _gameModel = gameModel;
        _onItemSelectedCallBack = onItemSelectedCallBack;

        // Starts on the Background layer. HandleInventorySetupComplete moves it to UI once the
        // view reports that setup is done.
        _inventoryCanvas.sortingLayerName = "Background";

        // The handler is subscribed before Setup is called, so it is in place even if Setup
        // signals completion before returning.
        _inventoryView.onSetupComplete.AddListener(HandleInventorySetupComplete);
        _inventoryView.Setup(_gameModel, _gameModel.InventoryModel, SetupTabToShowInInventory(), new InventoryFilter(),
            false);
        
        // These event names must match the ones in RemoveListeners, or the controller stays
        // registered after it is destroyed.
        AddListeners();
    }

    private void AddListeners()
    {
        EventManager ev = Singleton<EventManager>.Instance;
        ev.AddListener(this, "FoodReleasedEvent");
        ev.AddListener(this, "ItemUsedEvent");
        ev.AddListener(this, "ChangeDecorationEvent");
    }
    
    /// <summary>
    /// Six tabs are offered here: food, furniture, doors, windows, wallpapers and floors.
    /// </summary>
    private List<InventoryType> SetupTabToShowInInventory()
    {
        List<InventoryType> availableTabsInInventory = new List<InventoryType>();

        availableTabsInInventory.Add(InventoryType.FOOD);
        availableTabsInInventory.Add(InventoryType.FURNITURE);
        availableTabsInInventory.Add(InventoryType.DOORS);
        availableTabsInInventory.Add(InventoryType.WINDOWS);
        availableTabsInInventory.Add(InventoryType.WALLPAPERS);
        availableTabsInInventory.Add(InventoryType.FLOORS);

        return availableTabsInInventory;
    }

    private void HandleInventorySetupComplete()
    {
        // Runs once, because the handler unsubscribes itself on the first call.
        _inventoryView.onSetupComplete.RemoveListener(HandleInventorySetupComplete);
        
        // ChangeMinimizeEvent no longer reaches the view, so the minimize calls below and in this
        // class set its state here.
        Singleton<EventManager>.Instance.DetachListener(_inventoryView, "ChangeMinimizeEvent");
        _inventoryView.MinimizeInventory(false, true);
        _inventoryCanvas.sortingLayerName = "UI";

        _inventoryView.ToggleMinimized();

    }

    public bool HandleEvent(IEvent evt)
    {
        Debug.Log("[DodgyDealzInventoryController] HandleEvent");
        // Dispatches on the event name string, so each case must match a name registered in
        // AddListeners.
        switch (evt.GetName())
        {
            case "FoodReleasedEvent":
                FoodReleasedEvent foodReleasedEvent = evt as FoodReleasedEvent;

                // A food release counts as a selection if it was a tap or was dropped outside the
                // inventory. Dropping it back over the inventory returns it through
                // onReleasedCallback(false) and keeps the object.
                if (!foodReleasedEvent.dragged || !_inventoryView.IsMouseOverInventory())
                {
                    HandleItemSelected(ItemType.FOOD, foodReleasedEvent.foodID);

                    // The dragged food object is destroyed only after it has been reported as
                    // selected.
                    GameObject.Destroy(foodReleasedEvent.foodObject);
                }
                else
                {
                    foodReleasedEvent.onReleasedCallback(false);
                }

                break;

            case "ItemUsedEvent":
                ItemUsedEvent itemUsedEvent = evt as ItemUsedEvent;

                // A furniture drag is deferred to Update rather than accepted at once. Only a
                // release away from the inventory selects it.
                if (itemUsedEvent.dragging)
                {
                    _draggedFurnitureEvent = itemUsedEvent;
                }
                else
                {
                    HandleFurnitureSelected(itemUsedEvent);
                }

                break;

            case "ChangeDecorationEvent":
                ChangeDecorationEvent changeDecorationEvent = evt as ChangeDecorationEvent;
                HandleItemSelected(changeDecorationEvent.decorationType, changeDecorationEvent.itemID);
                break;
        }

        // Returns false for every event, including ones it handled.
        return false;
    }

    private void HandleItemSelected(ItemType itemType, int itemId)
    {
        _selectedItemType = itemType;
        _selectedItemId = itemId;
        
        // The callback runs before the inventory minimizes. In this minigame it opens the chest
        // and the sell pop-up.
        _onItemSelectedCallBack(itemType, itemId);
        _inventoryView.MinimizeInventory(true, true);
    }

    private void HandleFurnitureSelected(ItemUsedEvent furnitureEvent)
    {
        HandleItemSelected(ItemType.FURNITURE, furnitureEvent.itemView.itemModel.itemID);
        
        Destroy(furnitureEvent.itemView.gameObject);
    }
    
    /// <summary>
    /// Builds a FurnitureUsed analytic with the inventory type, item name and method. room_id is
    /// tagged with the fixed value "Gifting".
    /// </summary>
    private void SendItemUsedAnalytic(InventoryItemUsedAnalyticEvent analyticEvent)
    {
        EventManager ev = Singleton<EventManager>.Instance;

        int eventId = (int)AnalyticNames.FurnitureUsed;

        Dictionary<string, object> parameters = new Dictionary<string, object>();

        parameters.Add("inventory_type", analyticEvent.currentInventory.ToString());
        parameters.Add("item_id", analyticEvent.itemName);
        parameters.Add("method", analyticEvent.method);

        parameters.Add("room_id", "Gifting");

        ev.TriggerEvent(new FacebookAnalyticEvent((AnalyticNames) eventId, parameters));
    }

    private void Update()
    {
        // Checked only on the frame the left button is released, and only while a drag is pending.
        if (_draggedFurnitureEvent != null && Input.GetMouseButtonUp(0))
        {
            // Release outside the inventory selects the furniture. In both branches the drag
            // source is told onComplete(false).
            if (!_inventoryView.IsMouseOverInventory())
            {
                HandleFurnitureSelected(_draggedFurnitureEvent);
                _draggedFurnitureEvent.onComplete(false);
            }
            else
            {
                _draggedFurnitureEvent.onComplete(false);
            }

            // Cleared so each drag is resolved exactly once.
            _draggedFurnitureEvent = null;
        }
    }

    public void ShowInventory()
    {
        // The current tab is reloaded before maximizing, so the view reflects any inventory change
        // made while it was minimized.
        _inventoryView.ForceCurrentTabContentReload();
        _inventoryView.MaximizeInventory();
    }

    public void Consume()
    {
        // Uses the item recorded by HandleItemSelected. It saves right away, then reloads the tab
        // so the consumed item's change shows.
        _gameModel.InventoryModel.ConsumeItem(_selectedItemType,_selectedItemId);
        _gameModel.InventoryModel.SaveInventory();
        _inventoryView.ForceCurrentTabContentReload();
        _inventoryView.MaximizeInventory();
    }
    
    private void OnDestroy()
    {
        RemoveListeners();
    }
    
    private void RemoveListeners()
    {
        EventManager ev = Singleton<EventManager>.Instance;
        ev.DetachListener(this, "FoodReleasedEvent");
        ev.DetachListener(this, "ItemUsedEvent");
        ev.DetachListener(this, "ChangeDecorationEvent");
    }
}

/*
 * Runs a mini-game in which furniture items with IDs 201 to 216 are taken from the inventory,
 * loaded into a launcher and fired at tree targets. Setup filters the inventory, registers four
 * events, restores saved decorations and then shows a tutorial. A used item becomes a
 * TreehouseRoomItem. If the item was dropped rather than dragged it is selected at once, otherwise
 * Update waits for the mouse release. BallLandedEvent then either rewards the player and saves the
 * decoration on the target, or returns the item to the inventory. _roomItem holds the single item
 * currently in play, and Reset clears it and restores the back button and inventory. Dispose must
 * be called to detach the listeners.
 */
using System.Collections.Generic;
using UnityEngine;

public class TwistmasTreeMiniGame : MonoBehaviour, IEventListener
{
    // scene objects
    [SerializeField]
    private InventoryView _inventoryView;
    [SerializeField]
    private BallLauncher _launcher;
    [SerializeField]
    private TwistmasTreeTarget[] _targets;
    [SerializeField]
    private TwistmasTreeConfig _config;
    [SerializeField]
    private AudioClip _baublePlacedSound;
    [SerializeField]
    private GameObject _roomItemContainer;
    private GameModel _gameModel;
    /// <summary>
    /// Taken from gameModel.InventoryModel in Setup. Load and TotalBaubleInInventory depend on it,
    /// so Setup assigns it before calling them.
    /// </summary>
    private InventoryModel _itemInventory;

    //cache variables
    private bool _dragging;
    private TreehouseRoomItem _roomItem;
    /// <summary>
    /// Called with false while an item is in flight and with true once a round ends.
    /// </summary>
    private System.Action<bool> _activateBackButton;

    public void Setup(GameModel gameModel, System.Action<bool> activateBackButton)
    {
        Debug.Log("[TwistmasTreeMiniGame] Setup");
        _gameModel = gameModel;
        _itemInventory = gameModel.InventoryModel;
        _activateBackButton = activateBackButton;
        InventoryFilter filter = new InventoryFilter();

        // Same ID range, 201 to 216 inclusive, that TotalBaubleInInventory counts.
        filter.AddFilter(InventoryType.FURNITURE, InventoryFilterType.ID_VALUE, new List<int> { 201, 202, 203, 204, 205, 206, 207, 208, 209, 210, 211, 212, 213, 214, 215, 216 });
        _inventoryView.Setup(_gameModel, _itemInventory, new List<InventoryType> { InventoryType.FURNITURE }, filter, false);
        _launcher.Setup(_config.minPower, _config.maxPower);

        SetupEvents();
        // Load runs after the inventory is assigned because it resolves saved item IDs through
        // _itemInventory.
        Load();
        ShowFirstTimeTutorial();
    }

    private void SetupEvents()
    {
        EventManager instance = Singleton<EventManager>.Instance;
        instance.AddListener(this, "ItemUsedEvent");
        instance.AddListener(this, "BallLandedEvent");
        instance.AddListener(this, "ItemClearedEvent");
        instance.AddListener(this, "InventoryItemUsedAnalyticEvent");
    }

    public bool HandleEvent(IEvent evt)
    {
        switch (evt.GetName())
        {
            case "ItemUsedEvent":
            {
                HandleItemUsed(evt as ItemUsedEvent);
                break;
            }

            case "BallLandedEvent":
            {
                HandleBallLanded(evt as BallLandedEvent);
                break;
            }

            case "ItemClearedEvent":
            {
                SaveItemRemoved(evt as ItemClearedEvent);
                break;
            }


            case "InventoryItemUsedAnalyticEvent":
                {
                    break;
                }
        }

        // Returns false for every event, including the ones handled here.
        return false;
    }

    private void ShowFirstTimeTutorial()
    {
        if(TotalBaubleInInventory() > 0)
        {
            Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_tree_game_start"));
        }
        else
        {
            Debug.Log("[TwistmasTreeMiniGame] No Bauble!");
            Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_tree_game_start_no_decoration"));
        }
    }
    private int TotalBaubleInInventory()
    {
        int total = 0;
        // Counts inventory entries, not quantities. Entries with IDs 200, 201 and 216, for
        // example, give a total of 2.
        List<ItemModel> decorations = _itemInventory.items[ItemType.FURNITURE];
        for (int i = 0; i < decorations.Count; i++)
        {
            if (decorations[i].itemID >= 201
                && decorations[i].itemID <= 216)
            {
                total++;
            }
        }
        return total;
    }

    private void HandleItemUsed(ItemUsedEvent itemEvent)
    {
        Debug.Log("[TwistmasTreeMiniGame] HandleItemUsed");

        _launcher.ResetCamera();
        AddNewRoomItem(itemEvent.itemView, itemEvent.dragging);
        // Reports success to the sender once the icon has been turned into a room item.
        itemEvent.onComplete(true);
    }

    public void AddNewRoomItem(InventoryItemIconView itemView, bool dragging)
    {
        _dragging = dragging;
        Debug.Log("[TwistmasTreeMiniGame] AddNewRoomItem");
        RectTransform iconRect = itemView.ObjectRectTransform;

        // The icon's GameObject is reused: a TreehouseRoomItem is added to it and it is moved into
        // the room container. Afterwards only the icon view component is destroyed.
        _roomItem = itemView.gameObject.AddComponent<TreehouseRoomItem>();
        // Centre anchors are set before reparenting with worldPositionStays false, so the item is
        // positioned relative to the container's centre.
        iconRect.anchorMin = new Vector2(0.5f, 0.5f);
        iconRect.anchorMax = new Vector2(0.5f, 0.5f);
        iconRect.SetParent(_roomItemContainer.transform, false);
        _roomItem.Setup(itemView.itemModel, dragging);

        Destroy(itemView);

        // A dragged item waits for Update to see the mouse release. A non-dragged item is loaded
        // into the launcher immediately.
        if (dragging == false)
        {
            SelectItemForGame(_roomItem.itemModel);
        }
    }

    private void Update()
    {
        if (_dragging)
        {
            // Only the primary mouse button's release ends the drag. Dropping over the inventory
            // sends the item back, and dropping anywhere else selects it for launching.
            if (Input.GetMouseButtonUp(0))
            {
                _dragging = false;
                if (_inventoryView.IsMouseOverInventory())
                {
                    Singleton<EventManager>.Instance.TriggerEvent(new ReturnFurnitureToInventoryEvent(_roomItem));
                }
                else
                {
                    SelectItemForGame(_roomItem.itemModel);
                }
            }
        }
    }

    private void SelectItemForGame(ItemModel itemModel)
    {
        Debug.Log("[TwistmasTreeMiniGame] SelectItemForGame");

        const bool showBackButton = false;
        _activateBackButton(showBackButton);
        // The room item is only hidden here. It is destroyed later, when the ball lands.
        _roomItem.gameObject.SetActive(false);
        MinimizeInventory(true);
        Sprite itemSprite = ItemLoader.GetSprite(string.Format("Treehouse/furniture/{0}", itemModel.sprite));
        _launcher.LoadBallIntoLauncher(itemSprite);
    }

    private void HandleBallLanded(BallLandedEvent evt)
    {
        Debug.Log("[TwistmasTreeMiniGame] HandleBallLanded");
        if (evt.success)
        {
            //the ball landed onto a tree target
            Singleton<EventManager>.Instance.TriggerEvent(new AwardRoxEvent(_config.roxRewards[evt.targetIndex], "twistmasTree"));
            HandleBallLandedOnTree(evt.targetIndex);
        }
        else
        {
            //the ball landed somewhere else
            HandleBallLandedOnGround();
            ShowDecorationMissedTutorial();
        }
    }

    private void HandleBallLandedOnTree(int targetIndex)
    {
        Debug.Log("[TwistmasTreeMiniGame] HandleBallLandedOnTree " + targetIndex);
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.TwistmasTreeGameBallOnTree));

        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _baublePlacedSound));

        _targets[targetIndex].Setup(_roomItem.itemModel);
        // Persists the pairing of target index and item ID that Load reads back on the next Setup.
        TwistmasTreePersistance.SaveItemAdded(targetIndex, _roomItem.itemModel.itemID);

        _launcher.DestroyBall();
        if (_roomItem != null)
        {
            Destroy(_roomItem.gameObject);
        }
        // The camera reset and the Reset of inventory and back button are delayed by one second by
        // this coroutine.
        StartCoroutine(ResetCamera());
    }

    System.Collections.IEnumerator ResetCamera()
    {
        yield return new WaitForSeconds(1f);
        _launcher.ResetCamera();
        Reset();
    }

    private void HandleBallLandedOnGround()
    {
        Debug.Log("[TwistmasTreeMiniGame] HandleBallLandedOnGround ");
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.TwistmasTreeGameBallOnGround));

        _launcher.DestroyBall();
        _launcher.ResetCamera();
        // The return event is raised while _roomItem still refers to the item, before Reset
        // destroys its GameObject and sets the field to null.
        Singleton<EventManager>.Instance.TriggerEvent(new ReturnFurnitureToInventoryEvent(_roomItem));
        Reset();
    }

    private void ShowDecorationMissedTutorial()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_tree_game_item_missed"));
    }

    private void Reset()
    {
        Debug.Log("[TwistmasTreeMiniGame] Reset ");
        // Reloading the current tab refreshes the listed items after one has been placed or
        // returned.
        _inventoryView.ForceCurrentTabContentReload();
        if (_roomItem != null)
        {
            Destroy(_roomItem.gameObject);
        }
        _roomItem = null;
        MinimizeInventory(false);

        const bool showBackButton = true;
        _activateBackButton(showBackButton);
    }

    public void Dispose()
    {
        ClearEvents();
    }

    private void ClearEvents()
    {
        EventManager instance = Singleton<EventManager>.Instance;
        instance.DetachListener(this, "ItemUsedEvent");
        instance.DetachListener(this, "BallLandedEvent");
        instance.DetachListener(this, "ItemClearedEvent");
        instance.DetachListener(this, "InventoryItemUsedAnalyticEvent");
    }

    private void MinimizeInventory(bool minimize)
    {
        if (minimize)
        {
            Singleton<EventManager>.Instance.TriggerEvent(new ChangeMinimizeEvent(true));
        }
        else
        {
            Singleton<EventManager>.Instance.TriggerEvent(new ChangeMinimizeEvent(false));
        }
    }

    private void Load()
    {
        var serializeDecorations = TwistmasTreePersistance.DecorationsAsDictionary();

        foreach (var key in serializeDecorations.Keys)
        {
            // Saved keys are target indexes and saved values are item IDs, both stored as strings.
            // int.Parse throws FormatException on anything that is not an integer.
            ItemModel itemModel = _itemInventory.GetItemModel(ItemType.FURNITURE, int.Parse(serializeDecorations[key]));
            // Restored decorations use animate false, so they appear without the hooked animation.
            _targets[int.Parse(key)].Setup(itemModel, false);
        }
    }

    private void SaveItemRemoved(ItemClearedEvent evt)
    {
        // IndexOf gives -1 when the target is not in _targets. The "-1" key is then removed, which
        // leaves the saved data unchanged.
        int targetIndex = System.Array.IndexOf(_targets, evt.target);
        var serializeDecorations = TwistmasTreePersistance.DecorationsAsDictionary();
        serializeDecorations.Remove(targetIndex.ToString());
        TwistmasTreePersistance.Save(serializeDecorations);
        _inventoryView.ForceCurrentTabContentReload();
    }
}

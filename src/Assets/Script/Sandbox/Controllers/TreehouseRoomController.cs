/*
 * Runs one treehouse room screen. It sets up the inventory, loads the room and moshling views from
 * asset bundles, routes global events to them, and drives tutorial and unlock progression. Setup
 * runs first; LoadRoom then loads content asynchronously, and the two view callbacks join so
 * RoomLoadedEvent fires only after both views report ready. UpdateArea runs per frame and uses
 * _dragMode to choose between looking for a tap and following a drag. Events are handled only
 * while _isShowingRoom is true. UnLoadRoom clears that flag and destroys the views, and
 * DisposeArea detaches the listeners. When visiting, no listeners are added and a friend banner is
 * shown instead.
 */
using Object = UnityEngine.Object;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TreehouseRoomController : MonoBehaviour, IEventListener {
	/// <summary>
	/// What the player is currently dragging: set by taps and item events, cleared on release, read
	/// each frame by UpdateArea.
	/// </summary>
	private enum TreehouseDragMode {
		ITEM,
		MOSHLING,
		NONE,
	}

	/// <summary>
	/// Food item ID moved into the first food slot during the feeding tutorial.
	/// </summary>
	private const int FOOD_ICE_POP_ID = 7;

	#region serialized fields
	[SerializeField] 
	private GameObject			_friendliesBannerContainer;
	[SerializeField]
	private InventoryView 		_inventoryView;
	[SerializeField]
	private TreehouseCleaningView _cleaningView;
	[SerializeField]
	private BoxCollider2D		_treehouseFloor;
	[SerializeField]
	private BoxCollider2D		_treehouseCeiling;
	[SerializeField]
	private GameObject			_furnitureLimitReachedPopup;
	[SerializeField]
	private UnityEngine.UI.Button _closeWarningButton;
	[SerializeField]
	private Sprite[]			_pooSprites;
	[SerializeField]
	private RectTransform		_rectTransform;
	[Header("UI")]
	[SerializeField]
	private TreehouseUI			_treehouseUI;
	[SerializeField]
	private ChestInventoryButton _openInventoryButton;
	#endregion
	#region private fields
	private TreehouseRoomView 		 _roomView;
	private TreehouseMoshlingsView 	 _moshlingsView;

	private TreehouseModel		 _treehouseModel;
	private MoshlingLibrary		 _moshlingLibrary;
	private InventoryModel		 _itemInventory;
	private LockedContentManager _lockedContentManager;
	private MoshlingHappinessModel _happinessModel;

	private TreehouseDragMode	 _dragMode;

	/// <summary>
	/// Handle to the pending exit-tutorial coroutine so DisposeArea can stop it; null when none is
	/// pending.
	/// </summary>
	private IEnumerator _exitTreehouseTutorial;
	/// <summary>
	/// True while the room intro tutorial is incomplete; it gates every TriggerFirstTimeTutorial
	/// call and the ice pop reordering.
	/// </summary>
	private bool		_firstVisit;
	/// <summary>
	/// Gate for HandleEvent and UpdateArea; true from LoadRoom until UnLoadRoom.
	/// </summary>
	private bool		_isShowingRoom;
	/// <summary>
	/// Join flags for the two async view loads, reset when loading starts and again once both are
	/// done.
	/// </summary>
	private bool		_isTreehouseRoomViewLoaded;
	private bool		_isTreehouseMoshlingsViewLoaded;
	#endregion

	public BoxCollider2D GetTreehouseFloor() {
		return _treehouseFloor;
	}

	public void Setup(GameModel gameModel, TreehouseModel treehouseModel, MoshlingLibrary moshlingLibrary, InventoryModel inventoryModel, LockedContentManager lockedContentManager, MoshlingHappinessModel happinessModel) {
		_isShowingRoom = false;
		_treehouseModel = treehouseModel;
		_moshlingLibrary = moshlingLibrary;
		_itemInventory = inventoryModel;
		_lockedContentManager = lockedContentManager;
		_happinessModel = happinessModel;
		// SetupTabToShowInInventory reads _itemInventory, so the inventory must be assigned before
		// this call.
		_inventoryView.Setup(gameModel, _itemInventory, SetupTabToShowInInventory(), new InventoryFilter(), true);
		_dragMode = TreehouseDragMode.NONE;

		// Runs one frame later so the rect has its laid-out size before the collider offsets are
		// adjusted.
		StartCoroutine(SetFloorAndCeilingColliderPosition());

		if (!_treehouseModel.IsVisiting) {
			SetupEvents();

			// trigger the open/close inventory button from here (it's not being auto-done anymore)
			_openInventoryButton.Button.onClick.AddListener(OnInventoryButtonPressed);
		} else {
			// Visitors get no inventory button, and SetupEvents is skipped, so no room events
			// reach this controller.
			_openInventoryButton.gameObject.SetActive(false);

			VisitingTreehouseModel visitModel = treehouseModel as VisitingTreehouseModel;
			MoshlingFriendBanner friendBanner = Instantiate(
				Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_miscellaneous", "FriendliesBanner").GetComponent<MoshlingFriendBanner>()
			);
			friendBanner.transform.SetParent(_friendliesBannerContainer.transform, false);
			// The banner shows the adopted moshling of the treehouse being visited.
			friendBanner.Show(visitModel.AdoptedMoshling);
		}
	}

	/// <summary>
	/// Shifts the collider offsets by how far the rect's minimum y is from -225. For example,
	/// rect.y of -300 gives a gap of -75: the ceiling moves up 75 and the floor moves down 37.5.
	/// </summary>
	IEnumerator SetFloorAndCeilingColliderPosition() {
		yield return new WaitForEndOfFrame();

		Debug.LogWarning ("[TreehouseRoomController] SetFloorAndCeilingColliderPosition");
		float gapToCenter = _rectTransform.rect.y - (-225f);
		Vector2 ceilingPos = _treehouseCeiling.offset;
		ceilingPos.y -= gapToCenter;
		_treehouseCeiling.offset = ceilingPos;
		Vector2 floorPos = _treehouseFloor.offset;
		floorPos.y += gapToCenter * 0.5f;
		_treehouseFloor.offset = floorPos;
	}

	private void SetupEvents() {
		EventManager eventManager = Singleton<EventManager>.Instance;
		eventManager.AddListener(this, "InventoryVisibilityEvent", EventListenerGroupEnums.None);
		eventManager.AddListener(this, "PlaceMoshlingInRoomEvent", EventListenerGroupEnums.None);
		eventManager.AddListener(this, "ItemUsedEvent", EventListenerGroupEnums.None);
		eventManager.AddListener(this, "ChangeDecorationEvent", EventListenerGroupEnums.None);
		eventManager.AddListener(this, "FoodReleasedEvent", EventListenerGroupEnums.None);
		eventManager.AddListener(this, "MoshlingDropItemEvent", EventListenerGroupEnums.None);
		eventManager.AddListener(this, "InventoryItemUsedAnalyticEvent", EventListenerGroupEnums.None);
		eventManager.AddListener(this, "RoomItemMovedEvent", EventListenerGroupEnums.None);
		eventManager.AddListener(this, "RoxEarned", EventListenerGroupEnums.None);
		eventManager.AddListener(this, "DisableInteraction", EventListenerGroupEnums.None);
        eventManager.AddListener(this, "CleaningStarted", EventListenerGroupEnums.None);
        eventManager.AddListener(this, "PotionReleasedEvent", EventListenerGroupEnums.None);
	}
	#region room/inventory setup
	/// <summary>
	/// Tabs appear in insertion order; the NEW tab is appended only when the inventory has new
	/// items.
	/// </summary>
	private List<InventoryType> SetupTabToShowInInventory() {
		var tabItems = new List<InventoryType> ();
		tabItems.Add(InventoryType.MOSHLINGS);
		tabItems.Add(InventoryType.FOOD);
		tabItems.Add(InventoryType.FURNITURE);
        tabItems.Add(InventoryType.DOORS);
        tabItems.Add(InventoryType.WINDOWS);
        tabItems.Add(InventoryType.WALLPAPERS);
		tabItems.Add(InventoryType.FLOORS);
        tabItems.Add(InventoryType.POTIONS);
        
        if (_itemInventory.GetNewTabItemList().Count > 0) {
			tabItems.Add(InventoryType.NEW);
		}
        
		return tabItems;
	}

	/// <summary>
	/// Picks one of three setup branches (first visit, pending cleaning tutorial, later visits),
	/// resets the inventory UI, then starts the async content load. _isShowingRoom becomes true
	/// before either view exists.
	/// </summary>
	public void LoadRoom(int roomIndex) {
		_treehouseModel.currentRoomIndex = roomIndex;
		_firstVisit = !Tutorials.TutorialController.HasCompletedTutorial("tutorial_treehouse_room_intro");
        // True while MoshlingCleaning is still locked; this selects the one-time cleaning branch
        // below.
        bool unlockedCleaning = !_lockedContentManager.IsUnlocked(LockedContentType.MoshlingCleaning);
		SetupAvailableFood();

		if (_firstVisit) {
			StartCoroutine(TriggerFirstTimeTutorial("tutorial_treehouse_room_intro", 0.5f, false, 3f));
			// First visit: the favourite moshling starts hungry for the feeding tutorial, and
			// needsActive is left unchanged.
			_treehouseModel.FavouriteMoshling.moshlingNeed = MoshlingNeed.HUNGRY;
		} else if (unlockedCleaning) {
			_treehouseModel.needsActive = true;
			_treehouseModel.FavouriteMoshling.moshlingNeed = MoshlingNeed.DIRTY;

			// The tutorial text gets the favourite moshling's name, and Cleaning itself is
			// unlocked in the second callback rather than here.
			Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_treehouse_cleaning", () => {
				return new System.Object[] {
					_treehouseModel.FavouriteMoshling.moshlingInfo.moshlingName
				};
			}, () => {
				_lockedContentManager.UnlockContent(LockedContentType.Cleaning);
			}, true, true, 6f, false));

			// track this as further unlocks are done out of order here
			_lockedContentManager.UnlockContent(LockedContentType.MoshlingCleaning);
			// Unlocks the back button here even if ExitTreehouseTutorialCoroutine was stopped
			// before its 14-second delay ended.
			if (!_lockedContentManager.IsUnlocked(LockedContentType.TreehouseBackButton)) {
					_lockedContentManager.UnlockContent(LockedContentType.TreehouseBackButton);
			}
		} else {
			_treehouseModel.needsActive = true;

			// On the first later visit, four potions are granted and saved; the Potions unlock
			// that follows keeps them from being granted again.
			if (!_lockedContentManager.IsUnlocked(LockedContentType.Potions)) {
				_itemInventory.AddItem(ItemType.POTION, 2);
				_itemInventory.AddItem(ItemType.POTION, 7);
				_itemInventory.AddItem(ItemType.POTION, 9);
                _itemInventory.AddItem(ItemType.POTION, 13);
                _itemInventory.SaveInventory();

				Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_treehouse_potions_open", null, null, false, false, 5f, true));
				_lockedContentManager.UnlockContent(LockedContentType.Potions);
			}

		}
		// The inventory always reopens minimized and hidden with the button closed, whatever its
		// state when the room was last left.
		_inventoryView.RefreshItemViews(InventoryAnimation.NONE);
		_inventoryView.MinimizeInventory(animate: false, hideOnMinimize: true);
		_openInventoryButton.SetClose ();

		RefreshUnlockedUI(_lockedContentManager);

		// _roomView and _moshlingsView are assigned only inside this coroutine, so for a short
		// time after this call they may still be unset while events are already accepted.
		StartCoroutine (LoadRoomContent (roomIndex));
		_dragMode = TreehouseDragMode.NONE;

		_isShowingRoom = true;
	}

	public void UnLoadRoom() {
		// make sure this is hidden when leaving and coming back to the room
		// so extra actions dont have to be taken in some weird conditions of use
		_furnitureLimitReachedPopup.SetActive (false);

		_isShowingRoom = false;
		// The fields are not cleared. Unity's null comparison reports them as null only once their
		// GameObjects are actually destroyed.
		if (_roomView != null) {
			_roomView.Destroy();
			Destroy(_roomView.gameObject);
		}
		if (_moshlingsView != null) {
			_moshlingsView.Destroy ();
			Destroy (_moshlingsView.gameObject);
		}
	}

	/// <summary>
	/// Passes only the count of food entries, not their kinds.
	/// </summary>
	private void SetupAvailableFood() {
		int foodCount = _itemInventory.items [ItemType.FOOD].Count;

		_treehouseModel.SetAvailableFood(foodCount);
	}

    /// <summary>
    /// Loads the room prefab and then the moshlings prefab, yielding each frame until each request
    /// finishes. Each view reports readiness through its own callback, which may come after this
    /// coroutine ends.
    /// </summary>
    IEnumerator LoadRoomContent(int roomIndex)
    {
        Debug.Log ("[TreehouseRoomController] LoadRoomContent : " + roomIndex);

        _isTreehouseRoomViewLoaded = false;
        _isTreehouseMoshlingsViewLoaded = false;
        // prepare tree room
        var treeRoomRequest = Singleton<AssetBundleLibrary>.Instance.LoadGameObjectAsync(AssetBundleType.SCENES, "shared_treehouse", "TreehouseRoom");
        while (!treeRoomRequest.isDone) yield return 0;

        var posPrefab = (treeRoomRequest.asset as GameObject).GetComponent<TreehouseRoomView>();
        _roomView = Instantiate(posPrefab, gameObject.transform);
        // The room view gets the model for roomIndex, the poo sprites and its ready callback.
        _roomView.Setup(_inventoryView, _treehouseModel.IsVisiting, _treehouseModel.GetTreehouseRoomModel(roomIndex), _itemInventory, _pooSprites, OnTreehouseRoomViewLoaded);

        // wait a little
        yield return new WaitForSeconds(0.05f);

        // prepare moshlings view
        var moslingsPrefabRequest = Singleton<AssetBundleLibrary>.Instance.LoadGameObjectAsync(AssetBundleType.SCENES, "shared_treehouse", "TreehouseMoshlings");
        while (!moslingsPrefabRequest.isDone) yield return 0;

        var moshPrefab = (moslingsPrefabRequest.asset as GameObject).GetComponent<TreehouseMoshlingsView>();
        _moshlingsView = Instantiate(moshPrefab, gameObject.transform);
        _moshlingsView.Setup(_inventoryView, roomIndex, _moshlingLibrary, _treehouseModel, _treehouseModel.moshlingsInRooms, _treehouseModel.needsActive, _cleaningView, OnTreehouseMoshlingsViewLoaded);

        // Item dragging is enabled for the owner as soon as both views are instantiated, not when
        // they report loaded.
        if(!_treehouseModel.IsVisiting) {
            _roomView.ToggleItemDragging(true);
            _inventoryView.ResetMultipleTapsBlocker();
        }
    }
		
	/// <summary>
	/// Each ready callback sets its own flag and checks the other, so whichever view finishes
	/// second triggers OnRoomFinishedLoaded once per load.
	/// </summary>
	void OnTreehouseRoomViewLoaded ()
	{
        _isTreehouseRoomViewLoaded = true;
        if (_isTreehouseMoshlingsViewLoaded) {
            OnRoomFinishedLoaded();
        }
	}

    private void OnTreehouseMoshlingsViewLoaded()
    {
        _isTreehouseMoshlingsViewLoaded = true;
        if (_isTreehouseRoomViewLoaded) {
            OnRoomFinishedLoaded();
        }
    }

    void OnRoomFinishedLoaded ()
	{
        // Reset so that stray callbacks cannot complete the same load twice.
        _isTreehouseRoomViewLoaded = false;
        _isTreehouseMoshlingsViewLoaded = false;
        _inventoryView.ForceCurrentTabContentReload();
		// The event always reports UPPER_ROOM, whatever roomIndex was loaded.
		Singleton<EventManager>.Instance.TriggerEvent(new RoomLoadedEvent(TreehouseRoomType.UPPER_ROOM));
	}

	#endregion

	#region per frame
	/// <summary>
	/// Must be called every frame; it does nothing while no room is shown.
	/// </summary>
	public void UpdateArea() {
		if (_isShowingRoom) {
			switch (_dragMode) {
			case TreehouseDragMode.NONE:
				// check all draggables
				HandleNothingDragged();
				break;
			case TreehouseDragMode.ITEM:
				// check if we are still dragging
				HandleDraggingItem();
				break;
			case TreehouseDragMode.MOSHLING:
				// check if we are dragging
				if (!_moshlingsView.HandleDraggingMoshling()) {
					// The moshlings view returns false once the drag is over, which hands control
					// back to tap detection.
					_dragMode = TreehouseDragMode.NONE;
				}
				break;
			}
		}
	}

	private void HandleNothingDragged() {
		// we need to check whenever we tap if we tapped on either object type
		if (Input.GetMouseButtonDown (0)) {
			// The null check covers the frames before the moshlings view is instantiated; only
			// moshling taps start a drag here.
			if(_moshlingsView != null && _moshlingsView.TryTapMoshling()) {
				// began to touch a moshling
				_dragMode = TreehouseDragMode.MOSHLING;
			}
		}
	}

	/// <summary>
	/// ITEM mode is entered through RoomItemMovedEvent or a dragged ItemUsedEvent, and any mouse
	/// release ends it.
	/// </summary>
	private void HandleDraggingItem() {
		if (Input.GetMouseButtonUp (0)) {
			_dragMode = TreehouseDragMode.NONE;
		}
	}
	#endregion

	#region Event Handles

	/// <summary>
	/// Events arriving while no room is shown are ignored, and the method returns false in every
	/// case.
	/// </summary>
	public bool HandleEvent(IEvent evt) {
		var eventName = evt.GetName ();

		if(_isShowingRoom) {
			switch (eventName) {
			case "InventoryVisibilityEvent":
				HandleInventoryChangedEvent (evt as InventoryVisibilityEvent);
				break;
			case "ItemUsedEvent":
				HandleItemPlaced (evt as ItemUsedEvent);
				break;
			case "ChangeDecorationEvent":
				HandleDecorationsChanged (evt as ChangeDecorationEvent);
				break;
			case "PlaceMoshlingInRoomEvent":
				HandleMoshlingPlaced(evt as PlaceMoshlingInRoomEvent);
				break;
			case "FoodReleasedEvent":
				HandleFoodUsed(evt as FoodReleasedEvent);
				break;
			case "PotionReleasedEvent":
				HandlePotionUsed(evt as PotionReleasedEvent);
				break;
			case "MoshlingDropItemEvent":
				HandleMoshlingSpawnDirt(evt as MoshlingDropItemEvent);
				break;
			case "InventoryItemUsedAnalyticEvent":
				SendItemUsedAnalytic(evt as InventoryItemUsedAnalyticEvent);
				break;
			case "RoomItemMovedEvent":
				HandleItemDraggingStart();
				break;
			case "RoxEarned":
				// Events named RoxEarned are SpawnRoxEvent instances, which are forwarded as
				// AwardRoxEvent.
				AwardRox (evt as SpawnRoxEvent);
				break;
			case "DisableInteraction":
				HandleHideUI (evt as ToggleInteractionEvent);
				break;
            case "CleaningStarted":
                HandleStartMoshlingClean();
                break;
            default:
                break;
			}
		}

		return false;
	}

	/// <summary>
	/// Reacts only when the inventory becomes visible; hiding it does nothing here.
	/// </summary>
	private void HandleInventoryChangedEvent(InventoryVisibilityEvent inventoryVisibilityEvent) {
		if(inventoryVisibilityEvent.visible) {
			// hide or show the moshlings views if neccesary
			if (_moshlingsView != null) {
				// Tells the moshlings view whether the moshlings tab is the one on screen.
				_moshlingsView.HandleInventoryChange (inventoryVisibilityEvent.currentInventory == InventoryType.MOSHLINGS);
			}

			// On a first visit, opening the food tab queues the feed tutorial and puts ice pops
			// first until that tutorial is completed.
			if (_firstVisit && inventoryVisibilityEvent.currentInventory == InventoryType.FOOD) {
				// Make sure at least 1 icepop is first Inventory food item.
				if(!Tutorials.TutorialController.HasCompletedTutorial("tutorial_treehouse_feed")) {
					PutIcePopItemAsFirstInventoryItem();
				}

				StartCoroutine(TriggerFirstTimeTutorial("tutorial_treehouse_feed", 0.5f, false, 3f));
			}

            FireInventoryOpenedAnalytic(inventoryVisibilityEvent.currentInventory);
        }
	}

    /// <summary>
    /// Moves every ice pop to the front of the food list by consuming each one and reinserting it
    /// at index 0, or adds one if there are none. With 3 ice pops there are 3 consumes and then 3
    /// inserts, leaving them in slots 0 to 2.
    /// </summary>
    private void PutIcePopItemAsFirstInventoryItem() {
        Debug.Log ("[TreehouseRoomController] Makes sure a least 1 icePop is the First Inventory Food Item for Tutorial");

        // 1. if we have any icePop in inventory, then remove them all and bring back them to the first
        ItemModel icePopModel = _itemInventory.GetItemModel(ItemType.FOOD, FOOD_ICE_POP_ID);
        int icePopQty = _itemInventory.ItemQuantity(icePopModel);
        // With no ice pops, the else branch grants one so the tutorial always has one to feed.
        if(icePopQty > 0) {            
            for(int i=0; i<icePopQty; i++) {
                _itemInventory.ConsumeItem(ItemType.FOOD, FOOD_ICE_POP_ID);
            }

            for(int i=0; i<icePopQty; i++) {
                _itemInventory.InsertItem(ItemType.FOOD, 0, FOOD_ICE_POP_ID);        
            }

        } else {
            // 2. if we don't have any icePop in inventory, then just place down 1 icePop item in the first slot
            _itemInventory.InsertItem(ItemType.FOOD, 0, FOOD_ICE_POP_ID);
        }

        // 3. save the changes
        _itemInventory.SaveInventory();
    }

    /// <summary>
    /// Every tab open is logged, and only the food and furniture tabs also record an FTUE step.
    /// </summary>
    private void FireInventoryOpenedAnalytic(InventoryType type) {
		EventManager eventManager = Singleton<EventManager>.Instance;

		eventManager.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.INVENTORY_OPENED, new Dictionary<string, object>()
		{
			{"inventory_type", type.ToString()}
		}));

		switch (type) {
		case InventoryType.FOOD:
			Singleton<EventManager>.Instance.TriggerEvent(new AnalyticFTUEEvent(FTUEStepName.FoodTabTapped, ""));
			break;
        case InventoryType.FURNITURE:
			Singleton<EventManager>.Instance.TriggerEvent(new AnalyticFTUEEvent(FTUEStepName.FurnitureTabTapped, ""));
			break;
		}
	}

	/// <summary>
	/// The current room model decides whether another floor item fits. onComplete is told the
	/// outcome, and the FTUE step fires even when placement is refused.
	/// </summary>
	private void HandleItemPlaced(ItemUsedEvent itemEvent) {
        Debug.Log("[TreehouseRoomController] HandleItemPlaced");
        bool canPlace = _treehouseModel.CurrentRoom.CanPlaceItemOnFloor();

		if (canPlace) {
			// A dragged item also switches to ITEM mode, so the drag ends on the next mouse
			// release.
			if (itemEvent.dragging) {
				HandleItemDraggingStart ();
				_roomView.AddNewRoomItem(itemEvent.itemView, true);
			} else {
				_roomView.AddNewRoomItem(itemEvent.itemView, false);
			}
		} else {
			HandleFurnitureLimitReached ();
		}

		// The caller learns the result only after the room view has already added the item or the
		// limit popup is shown.
		itemEvent.onComplete.Invoke (canPlace);
		Singleton<EventManager>.Instance.TriggerEvent(new AnalyticFTUEEvent(FTUEStepName.FurnitureItemUsed, ""));
	}

	private void HandleFurnitureLimitReached() {
		// show furniture limit reached bubble
		_furnitureLimitReachedPopup.SetActive(true);

		// attach the listener to the hide button only when we show the Limit Reached dialog, otherwise no one should have access to it 
		_closeWarningButton.onClick.AddListener(() => {
			_furnitureLimitReachedPopup.SetActive(false);
		});
	}

	private void HandleDecorationsChanged(ChangeDecorationEvent decorationEvent) {
		_roomView.ChangeDecoration(decorationEvent.decorationType, decorationEvent.itemID, decorationEvent.itemSprite, decorationEvent.fullHeightWindow, decorationEvent.onDecorationPlaced);
		Singleton<EventManager>.Instance.TriggerEvent(new AnalyticFTUEEvent(FTUEStepName.DecorationItemUsed, ""));
    }

    /// <summary>
    /// Refreshes the unlock UI after a placement and queues the intro tutorial, which shows only on
    /// a first visit.
    /// </summary>
    private void HandleMoshlingPlaced(PlaceMoshlingInRoomEvent placedEvent) {
		_moshlingsView.HandleMoshlingPlacedInRoom (placedEvent);

		RefreshUnlockedUI(_lockedContentManager);

		StartCoroutine(TriggerFirstTimeTutorial("tutorial_treehouse_intro", 0.5f, false, 3f));
	}

	private void HandleFoodUsed(FoodReleasedEvent foodReleasedEvent) {
		_moshlingsView.HandleFoodUsed(foodReleasedEvent, OnFoodConsumed);
	}

    /// <summary>
    /// Callback from the moshlings view; a null consumer means nobody ate the food. A favourite
    /// moshling doubles the happiness gain, so a value of 5 becomes 10.
    /// </summary>
    private void OnFoodConsumed(FoodReleasedEvent foodReleasedEvent, MoshlingModel foodConsumer, WanderingMoshlingController moshling)
    {
        bool foodConsumed = foodConsumer != null;
        bool isFavorite = false;
        if(moshling != null ) {
            isFavorite = moshling.isFavorite;
        }

        // The release callback gets the outcome before any unlocks or happiness changes happen.
        foodReleasedEvent.onReleasedCallback.Invoke(foodConsumed);

        if (foodConsumed) {
            // Each successful feed runs these unlocks again and starts a new exit-tutorial
            // coroutine, whose handle replaces any earlier one.
            UnlockFurnitureAndDecorations();
            int happinessValue = _itemInventory.GetItemModel(ItemType.FOOD, foodReleasedEvent.foodID).happinessValue;
            if(isFavorite) {
                happinessValue *= 2;
            }
            _happinessModel.HappinessIncreased(HappinessIncreaseType.FEEDING, happinessValue);
		    _happinessModel.SetHungry(false);
		}

        Singleton<EventManager>.Instance.TriggerEvent(new AnalyticFTUEEvent(FTUEStepName.FoodItemUsed, ""));
    }

    private void UnlockFurnitureAndDecorations() {
        _lockedContentManager.UnlockContent(LockedContentType.TreehouseFurniture);
        _lockedContentManager.UnlockContent(LockedContentType.TreehouseDecorations);
        RefreshUnlockedUI(_lockedContentManager);

        StartCoroutine(TriggerFirstTimeTutorial("tutorial_treehouse_decos_open"));

		_exitTreehouseTutorial = ExitTreehouseTutorialCoroutine();
		StartCoroutine(_exitTreehouseTutorial);
    }

	/// <summary>
	/// Unlike food, potion happiness is never doubled and the hungry state is left unchanged.
	/// </summary>
	private void HandlePotionUsed(PotionReleasedEvent potionReleasedEvent) {
		var feedingMoshling = _moshlingsView.HandlePotionUsed(potionReleasedEvent);
		bool potionConsumed = feedingMoshling != null;
		potionReleasedEvent.onReleasedCallback.Invoke(potionConsumed);

		if(potionConsumed) {
			int happinessValue = _itemInventory.GetItemModel(ItemType.POTION, potionReleasedEvent.potionID).happinessValue;
			_happinessModel.HappinessIncreased(HappinessIncreaseType.FEEDING, happinessValue);
		}
	}

	private void HandleMoshlingSpawnDirt(MoshlingDropItemEvent dropItemEvent) {
		// Ordinary moshlings leave dirt; monster drops spawn the poo monster prefab instead.
		if(!dropItemEvent.isMonster) {
			_roomView.PlaceDirtInRoom(false, dropItemEvent.spawnPosition);
		} else {
			SpawnMonsterPoo(dropItemEvent.spawnPosition);
		}
	}

	/// <summary>
	/// Loads the prefab synchronously, instantiates it without a parent, sets it up, then lets the
	/// room view place it at the given position.
	/// </summary>
	private void SpawnMonsterPoo(Vector3 position) {
		var monsterPrefab = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_treehouse", "GreatAndMightyPoo").GetComponent<GiantPoopMonster>();
		var monster = Instantiate(monsterPrefab);
		monster.Setup ();
		_roomView.PlaceItemInRoom (monster.gameObject, position);
	}

	private void SendItemUsedAnalytic(InventoryItemUsedAnalyticEvent analyticEvent) {
		Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.INVENTORY_ITEM_USED, new Dictionary<string, object>()
		{
			{"inventory_type", analyticEvent.currentInventory.ToString()},
			{"item_id", analyticEvent.itemName},
			{"method", analyticEvent.method},
			{"room_id", _treehouseModel.currentRoomIndex}
		}));
	}

	/// <summary>
	/// Shared by RoomItemMovedEvent and by dragged item placement.
	/// </summary>
	private void HandleItemDraggingStart() {
		_dragMode = TreehouseDragMode.ITEM;
	}

	private void AwardRox(SpawnRoxEvent spawnEvent) {
		Singleton<EventManager>.Instance.TriggerEvent(new AwardRoxEvent(spawnEvent.rox, spawnEvent.reason));
	}

	/// <summary>
	/// Enables or disables the inventory UI and both navigation buttons together.
	/// </summary>
	private void HandleHideUI (ToggleInteractionEvent inventoryEvent)
	{	
		_inventoryView.EnableUI(inventoryEvent.enable);
		ToggleNavButtons (inventoryEvent.enable);
	}

    private void HandleStartMoshlingClean()
    {
        _moshlingsView.HandleCleaningStarted();
    }

    private void RefreshUnlockedUI (LockedContentManager contentManager) {
		_inventoryView.RefreshUnlockedUI(contentManager);
	}

	/// <summary>
	/// After 14 seconds, unlocks the back button, refreshes the unlock UI and queues the exit
	/// tutorial.
	/// </summary>
	IEnumerator ExitTreehouseTutorialCoroutine() {
		yield return new WaitForSeconds(14f);
		_lockedContentManager.UnlockContent(LockedContentType.TreehouseBackButton);
		RefreshUnlockedUI(_lockedContentManager);

		StartCoroutine(TriggerFirstTimeTutorial("tutorial_treehouse_exit"));

		// Cleared at the end so DisposeArea does not stop a coroutine that has already finished.
		_exitTreehouseTutorial = null;
	}

	/// <summary>
	/// After the delay, and only on a first visit, ends and clears any running tutorial before
	/// showing the named one with the favourite moshling's name. _firstVisit is read after the
	/// wait, not when the coroutine starts.
	/// </summary>
	IEnumerator TriggerFirstTimeTutorial(string tutorialName, float delay = 0.0f, bool repeatOnPlayerWait = false, float repeatWaitDelay = 3f, bool repeatLastStepOnly = true) {
		yield return new WaitForSeconds(delay);

		if(_firstVisit) {
			// Clear tutorials first
			Singleton<EventManager> .Instance.TriggerEvent (new EndTutorialEvent ());
			Singleton<EventManager>.Instance.TriggerEvent(new ClearTutorialEvent());

			// then show the tutorial
			Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent(tutorialName, () => {
				return new System.Object[] {
					_treehouseModel.FavouriteMoshling.moshlingInfo.moshlingName
				};
			}, null, false, repeatOnPlayerWait, repeatWaitDelay, repeatLastStepOnly));
		}
	}

	/// <summary>
	/// Toggles the components' enabled flags rather than deactivating their GameObjects.
	/// </summary>
	private void ToggleNavButtons(bool enabled) {
		_treehouseUI.ReturnToHouseButton.enabled = enabled;
        _openInventoryButton.enabled = enabled;
	}

    /// <summary>
    /// The button is wired by hand in Setup, and every press also queues the drag-moshling
    /// tutorial.
    /// </summary>
    private void OnInventoryButtonPressed() {
        _openInventoryButton.ToggleOpenClose();
        StartCoroutine(TriggerFirstTimeTutorial("tutorial_drag_moshling", 0.5f, false, 3f));        
    }

    /// <summary>
    /// Detaches each of the twelve event names added in SetupEvents; this also runs for visitors,
    /// who never added them.
    /// </summary>
    public void DisposeArea() {
        _openInventoryButton.Button.onClick.RemoveListener(OnInventoryButtonPressed);

        EventManager eventManager = Singleton<EventManager>.Instance;
		eventManager.DetachListener(this, "InventoryVisibilityEvent");
		eventManager.DetachListener(this, "PlaceMoshlingInRoomEvent");
		eventManager.DetachListener(this, "ItemUsedEvent");
		eventManager.DetachListener(this, "ChangeDecorationEvent");
		eventManager.DetachListener(this, "FoodReleasedEvent");
		eventManager.DetachListener(this, "MoshlingDropItemEvent");
		eventManager.DetachListener(this, "InventoryItemUsedAnalyticEvent");
		eventManager.DetachListener(this, "RoomItemMovedEvent");
		eventManager.DetachListener(this, "RoxEarned");
		eventManager.DetachListener(this, "DisableInteraction");
		eventManager.DetachListener(this, "CleaningStarted");
		eventManager.DetachListener(this, "PotionReleasedEvent");

		eventManager.TriggerEvent(new AnalyticFTUEEvent(FTUEStepName.ExitedTreehouse, ""));
		// Stops a pending exit tutorial so it cannot unlock content or show after leaving.
		if (_exitTreehouseTutorial != null) {
			StopCoroutine(_exitTreehouseTutorial);
			_exitTreehouseTutorial = null;
		}

		eventManager.TriggerEvent(new StopLoopingSfxEvent());
	}
	#endregion
}

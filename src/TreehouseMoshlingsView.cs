/*
 * Spawns the moshlings of one treehouse room, plus the favourite moshling, as child objects, and
 * handles player input on them: tap and drag, dropping onto the moshling inventory, feeding,
 * potions and cleaning. Setup must run first. It starts a coroutine that places the room's
 * moshlings one per frame, then the favourite, then calls the load callback. Room moshlings live
 * in _moshlingInstances, the favourite in its own field, and every controller maps to its
 * MoshlingModel for ID lookups. Changes to room contents or needs go through TreehouseModel and
 * are saved with Serialize, and outcomes are broadcast through EventManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class TreehouseMoshlingsView : MonoBehaviour
{
    /// <summary>
    /// The limit is checked only when a moshling is placed from the inventory; when it is reached,
    /// the oldest room moshling is swapped out.
    /// </summary>
    private const int MAX_MOSHLINGS_IN_ROOM = 3;

    [SerializeField] private BakedAnim _heartAnimation;
    [SerializeField] private RuntimeAnimatorController _flyingAnimation;
    [SerializeField] private BakedAnim _smokePrefab;
    [SerializeField] private AudioClip _itemPlacedSound;
    [SerializeField] private BakedAnim _cleanedEffect;
    /// <summary>
    /// The prefab is cloned once per moshling and parented under this view.
    /// </summary>
    [SerializeField] private WanderingMoshlingController _wanderingMoshlingPrefab;

    private MaskPaintedEventListener _maskEventListener;
    /// <summary>
    /// Holds room moshlings in spawn order, without the favourite; index 0 is the one evicted when
    /// the room is full.
    /// </summary>
    private List<WanderingMoshlingController> _moshlingInstances;
    private TreehouseCleaningView _cleaningView;
    private WanderingMoshlingController _favouriteMoshlingInstance;
    private MoshlingLibrary _moshlingLibrary;
    /// <summary>
    /// Records the moshling under the pointer when cleaning began; the cleaned effect plays at its
    /// position.
    /// </summary>
    private WanderingMoshlingController _moshlingBeingCleaned;
    private WanderingMoshlingController _moshlingBeingDragged;
    /// <summary>
    /// Holds the world position at drag start, which is compared on release to tell a tap from a
    /// drag.
    /// </summary>
    private Vector3 _moshlingDragStartPos;

    private TreehouseModel _treehouseModel;
    /// <summary>
    /// Maps each live controller, favourite included, to its model; an entry is added on spawn and
    /// removed when that room moshling leaves.
    /// </summary>
    private Dictionary<WanderingMoshlingController, MoshlingModel> _wanderingMoshlingToModelDictionary = new Dictionary<WanderingMoshlingController, MoshlingModel>();

    /// <summary>
    /// Tracks whether the hover event was sent, so hover and unhover events fire only when the
    /// state changes rather than every frame.
    /// </summary>
    private bool _highlightedInventory;

    /// <summary>
    /// Because this is static, setting it blocks tap and drag handling on every instance of this
    /// view at once.
    /// </summary>
    public static bool ignoreDragging;

    private Action _onLoadFinishedCallBack;

    /// <summary>
    /// Holds the half-width of the horizontal band where moshlings without a given position are
    /// spawned; it is set when loading starts.
    /// </summary>
    private float _maxPlaceableMoshlingDistance;

    /// <summary>
    /// Starts as open; a moshling dropped onto the inventory is removed only while this is true.
    /// </summary>
    private bool _moshlingsInventoryOpen = true;
    private InventoryView _inventoryView;
	
    public void Setup(InventoryView inventoryView, int roomIndex, MoshlingLibrary moshlingLibrary, TreehouseModel treehouseModel, Dictionary<int, List<int>> moshlingsInRooms, bool needsActive, TreehouseCleaningView cleaningView, Action onLoadFinishedCallBack)
    {
        Debug.Log("[TreehouseMoshlingsView] Setup");
        _inventoryView = inventoryView;
        _onLoadFinishedCallBack = onLoadFinishedCallBack;
        _cleaningView = cleaningView;
        _moshlingLibrary = moshlingLibrary;
        _treehouseModel = treehouseModel;
        // The list must exist before StartCoroutine runs, because the coroutine body executes
        // synchronously up to its first yield and may call AddMoshlingToRoom.
        _moshlingInstances = new List<WanderingMoshlingController>();
        StartCoroutine(AddAllMoshlingsToRoom(moshlingsInRooms, roomIndex));
		
        SetupListeners();
    }

    private IEnumerator AddAllMoshlingsToRoom(Dictionary<int, List<int>> moshlingsInRooms, int roomIndex)
    {
        // Takes the right viewport edge in world x and scales it by 0.75: with the edge at x = 8,
        // spawn x ranges from -6 to 6.
        _maxPlaceableMoshlingDistance = Camera.main.ViewportToWorldPoint(Vector2.one).x * 0.75f;

        if (moshlingsInRooms.ContainsKey(roomIndex))
        {
            for (int i = 0; i < moshlingsInRooms[roomIndex].Count; i++)
            {
                // Vector3.one is a marker that makes AddMoshlingToRoom pick a random position.
                Vector3 startPosition = Vector3.one;
                AddMoshlingToRoom(moshlingsInRooms[roomIndex][i], i, startPosition, false);
                // Waits a frame between spawns, so the room fills one moshling per frame.
                yield return new WaitForEndOfFrame();
            }
        }

        yield return new WaitForSeconds(0.05f);

        // The favourite is spawned last, at the origin, with no room-limit check; the 0 passed as
        // start point is replaced inside AddMoshlingToRoom.
        AddMoshlingToRoom(_treehouseModel.FavouriteMoshling.moshlingInfo.moshlingID, 0, Vector3.zero, true);

        yield return new WaitForSeconds(0.05f);
        // Runs after a short pause; it is called with no null check, so Setup needs a non-null
        // callback.
        _onLoadFinishedCallBack();
    }

    private void AddMoshlingToRoom(int moshlingID, int startPoint, Vector3 startPosition, bool isFavorite, bool loadAsynch = true)
    {
        // For loading from file, we can forget about the passed in start point and start position and just use anything where there's an open point
        startPoint = GetNextAvailableMoshlingIndex();
        // Only the Vector3.one marker is replaced, for example with x = Random.Range(-6, 6), y =
        // -3, z = 0; any other value, including Vector3.zero for the favourite, is kept.
        startPosition = startPosition == Vector3.one ? new Vector3(UnityEngine.Random.Range(-_maxPlaceableMoshlingDistance, _maxPlaceableMoshlingDistance), -3f, 0f) : startPosition;
        var moshlingModel = _moshlingLibrary.GetMoshlingModel(moshlingID);

        // Create the GO and give it the wandering moshlings controller
        // Add newly instantiated controllers to the controllers dictionary for reference later.
        WanderingMoshlingController wanderingMoshlingInstance = Instantiate(_wanderingMoshlingPrefab, this.transform);
        wanderingMoshlingInstance.gameObject.name = moshlingModel.moshlingInfo.moshlingName;
        // Load receives the free layer slot and the start position; loadAsynch stays at its
        // default of true for every caller here.
        wanderingMoshlingInstance.Load(moshlingModel, startPoint, startPosition, _treehouseModel, _flyingAnimation, isFavorite, loadAsynch);

        // The favourite is kept out of the room list, so it never counts toward the room limit or
        // the slot search and is never evicted.
        if (isFavorite)
        {
            _favouriteMoshlingInstance = wanderingMoshlingInstance;
        }

        else
        {
            _moshlingInstances.Add(wanderingMoshlingInstance);
        }

        // Dictionary.Add throws on a duplicate key; each call here passes a freshly instantiated
        // controller.
        _wanderingMoshlingToModelDictionary.Add(wanderingMoshlingInstance, moshlingModel);
    }

    /// <summary>
    /// Runs on pointer press and returns true when a moshling was hit and dragging began, leaving
    /// that moshling in _moshlingBeingDragged for HandleDraggingMoshling.
    /// </summary>
    public bool TryTapMoshling()
    {
        if (ignoreDragging)
        {
            return false;
        }
        // On mouse button down, check if the mouse is over a moshling
        // If over a moshling, start dragging said Moshling
        _moshlingBeingDragged = GetMoshlingAtMousePosition();
        bool draggingStarted = _moshlingBeingDragged != null;

        if (draggingStarted)
        {
            _moshlingDragStartPos = _moshlingBeingDragged.GetMoshlingTransform().position;
            _moshlingBeingDragged.StartDragging();
            // Turns off dragging of other draggable objects until release, when
            // HandleDraggingMoshling turns it back on.
            DraggableObject.globalDraggingEnabled = false;
        }

        return draggingStarted;
    }

    /// <summary>
    /// Returns the lowest of slots 0 to 3 not taken by a room moshling's layerIndex: with layers 0
    /// and 2 in use it returns 1. The favourite is not in the room list, so its slot is not
    /// excluded, and retList[0] throws if all four slots are taken.
    /// </summary>
    private int GetNextAvailableMoshlingIndex()
    {
        List<int> retList = new List<int> {0, 1, 2, 3};
        for (int i = 0; i < _moshlingInstances.Count; i++)
        {
            retList.Remove(_moshlingInstances[i].GetComponent<WanderingMoshlingController>().layerIndex);
        }

        return retList[0];
    }

    /// <summary>
    /// The needs reset and model update come first; then the controller is dropped from both
    /// collections and destroyed, the treehouse is saved, and an event hands the moshling back as
    /// an inventory item.
    /// </summary>
    private void RemoveMoshlingFromRoom(WanderingMoshlingController wanderingMoshlingController)
    {
        wanderingMoshlingController.ForcePotionReset();
        // The ID is read here, before the dictionary entry is removed two lines later.
        int moshlingID = _wanderingMoshlingToModelDictionary[wanderingMoshlingController].moshlingInfo.moshlingID;
        _treehouseModel.RemoveMoshlingFromCurrentRoom(moshlingID);
        _wanderingMoshlingToModelDictionary.Remove(wanderingMoshlingController);
        _moshlingInstances.Remove(wanderingMoshlingController);

        wanderingMoshlingController.ForceIdle();
        Destroy(wanderingMoshlingController.gameObject);
        _treehouseModel.Serialize();

        ItemModel itemModel = ConvertMoshlingToItemModel(_moshlingLibrary.GetMoshlingModel(moshlingID));
        Debug.Log("[TreehouseMoshlingsView]  RemoveMoshlingFromRoom : " + itemModel.name);
        
        EventManager.Instance.TriggerEvent(new RemovedMoshlingFromRoomEvent(itemModel));
    }
	
	/// <summary>
	/// Runs each frame while a drag is active after TryTapMoshling returned true, and returns false
	/// once the drag ends so the caller stops calling. It dereferences _moshlingBeingDragged, so it
	/// must only run while that is set.
	/// </summary>
	public bool HandleDraggingMoshling()
    {
        if (ignoreDragging)
        {
            return false;
        }

        bool draggingEnabled = true;
        _moshlingBeingDragged.HandleDragging();
        _moshlingBeingDragged.ForceIdle();
        // Hover is sampled before the release check, so the drop decision uses this frame's
        // pointer position.
        bool inventoryhover = _inventoryView.IsMouseOverInventory();
        
        if (Input.GetMouseButtonUp(0))
		{
            DraggableObject.globalDraggingEnabled = true;

            // Movement under one world unit counts as a tap: a release 0.4 units from the start
            // triggers a click, while one 2 units away does not.
            if (Mathf.Abs(Vector3.Distance(_moshlingDragStartPos, _moshlingBeingDragged.GetMoshlingTransform().position)) < 1.0f)
            {
                _moshlingBeingDragged.HandleClick();
            }

            // The favourite cannot be stored; it is translated by minus its current y, which puts
            // it at y = 0, and a tutorial hint fires.
            if(_moshlingBeingDragged == _favouriteMoshlingInstance && _moshlingsInventoryOpen && inventoryhover)
            {
                _moshlingBeingDragged.GetMoshlingTransform().Translate(0, -_moshlingBeingDragged.GetMoshlingTransform().position.y, 0);
                EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_stuck_with_fave"));
            }
            else if(_moshlingsInventoryOpen && inventoryhover)
            {
                // Any other moshling dropped on an open moshling inventory leaves the room.
                RemoveMoshlingFromRoom(_moshlingBeingDragged);    
            }

            _moshlingBeingDragged = null;
            draggingEnabled = false;

		}

        // After a release draggingEnabled is false, so an active highlight is cleared in the same
        // frame the drag ends.
        if (inventoryhover && draggingEnabled)
        {
            if (!_highlightedInventory)
            {
                EventManager.Instance.TriggerEvent(new InventoryHoverEvent(InventoryType.MOSHLINGS));
                _highlightedInventory = true;
            }
        }

        else if (_highlightedInventory)
        {
            EventManager.Instance.TriggerEvent(new HighlightInventoryEvent(false));
            _highlightedInventory = false;
        }

        return draggingEnabled;
    }

    /// <summary>
    /// Re-runs placement once the room has been freed, after the eviction smoke has started.
    /// </summary>
    private IEnumerator HandleMoshlingPlacedInRoomWithDelay(PlaceMoshlingInRoomEvent placedEvent)
    {
        yield return new WaitForSeconds(0.3f);
        HandleMoshlingPlacedInRoom(placedEvent);
    }

    /// <summary>
    /// Handles a moshling dropped from the inventory. With three room moshlings it evicts index 0
    /// and retries after 0.3 s, when the count is two and the add branch runs; onComplete is
    /// invoked only in that add branch.
    /// </summary>
    public void HandleMoshlingPlacedInRoom(PlaceMoshlingInRoomEvent placedEvent)
    {
        // When adding a moshling, check whether the room is already full.
        // If so, remove the first Moshling in the list and add the new one after a short delay.
        int moshlingIndex = 0;
        Vector3 originalDropPos = placedEvent.dropPosition;

        if (_moshlingInstances.Count == MAX_MOSHLINGS_IN_ROOM)
        {
            Debug.Log("[TreehouseMoshlingsView]  Room is Full, removing a Moshling");
            PlaySmokeSwapAnimation(_moshlingInstances[0].GetMoshlingTransform().position, placedEvent.returnPosition);
            RemoveMoshlingFromRoom(_moshlingInstances[0]);
			StartCoroutine(HandleMoshlingPlacedInRoomWithDelay(placedEvent));
			return;
        }
        else
        {
			Debug.Log("[TreehouseMoshlingsView]  placedEvent");
            moshlingIndex = _moshlingInstances.Count;
			placedEvent.onComplete(null);
			// The room contents are recorded and saved before the controller is spawned.
			_treehouseModel.AddMoshlingToRoom(_treehouseModel.currentRoomIndex, placedEvent.moshlingID);

			_treehouseModel.Serialize();
			AddMoshlingToRoom(placedEvent.moshlingID, moshlingIndex, originalDropPos, false);
        }
    }

    private ItemModel ConvertMoshlingToItemModel(MoshlingModel moshlingModel)
    {
        return new MoshlingItemModel(moshlingModel);
    }


    /// <summary>
    /// Always reports through onFoodConsumed. The model is null unless the chosen moshling accepted
    /// the food, while the controller passed may be non-null even when it refused.
    /// </summary>
    public void HandleFoodUsed(FoodReleasedEvent foodReleasedEvent, Action<FoodReleasedEvent, MoshlingModel, WanderingMoshlingController> onFoodConsumed)
    {
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _itemPlacedSound));

        WanderingMoshlingController selectedMoshling;
        MoshlingModel moshlingModel = null;

        // If the food is being dragged, only feed the moshling that the mouse is hovering over
        if (foodReleasedEvent.dragged)
        {
            // Dragged food only reaches a moshling that is under the pointer and not dirty; if
            // none accepts it, the food object is not destroyed.
            selectedMoshling = GetMoshlingAtMousePosition();

            if (selectedMoshling != null && !selectedMoshling.isDirty && selectedMoshling.TryFeed(foodReleasedEvent.foodID))
            {
                FeedMoshling(foodReleasedEvent.foodID, selectedMoshling);
                Destroy(foodReleasedEvent.foodObject);
                moshlingModel = _wanderingMoshlingToModelDictionary[selectedMoshling];
                _treehouseModel.Serialize();
            }
        }

        else
        {
            // Find the hungriest moshling and feed it this food
            selectedMoshling = GetHungriestMoshling(foodReleasedEvent.foodID);

            // GetHungriestMoshling skips dirty room moshlings, but its favourite fallback is
            // returned without a dirt check.
            if (selectedMoshling != null && selectedMoshling.TryFeed(foodReleasedEvent.foodID))
            {
            	// The food object is captured in a local, so the completion callback destroys this
            	// object.
            	var localFoodObj = foodReleasedEvent.foodObject;
                moshlingModel = _wanderingMoshlingToModelDictionary[selectedMoshling];
                _treehouseModel.Serialize();

                // The food flies to the moshling over 0.5 s; eating, the heart and clearing of
                // needs happen in the completion callback.
                localFoodObj.transform
                .DOMove(selectedMoshling.transform.position, 0.5f)
                .OnComplete(() => {
                    FeedMoshling(foodReleasedEvent.foodID, selectedMoshling);
                    Destroy(localFoodObj);
                });
            }
        }

        onFoodConsumed(foodReleasedEvent, moshlingModel, selectedMoshling);
    }

    /// <summary>
    /// A dragged potion goes to the moshling under the pointer and a tapped one to the favourite.
    /// It returns the target's model, and destroys the potion object, only if UsePotion accepted
    /// it.
    /// </summary>
    public MoshlingModel HandlePotionUsed(PotionReleasedEvent potionReleasedEvent)
    {
        MoshlingModel moshlingModel = null;

        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _itemPlacedSound));
        WanderingMoshlingController selectedMoshling;

        if (potionReleasedEvent.dragged)
        {
            selectedMoshling = GetMoshlingAtMousePosition();
        }
        else
        {
            selectedMoshling = _favouriteMoshlingInstance;
        }

        if (selectedMoshling != null)
        {
            moshlingModel = _wanderingMoshlingToModelDictionary[selectedMoshling];

            if (!selectedMoshling.UsePotion(potionReleasedEvent.potionID))
            {
                moshlingModel = null;
            }
            else
            {
                Destroy(potionReleasedEvent.potionObject);
            }
        }

        return moshlingModel;
    }

    /// <summary>
    /// Freezes physics on every moshling, blocks interaction, and gives MoshlingsCleaned to the
    /// cleaning view as its completion callback; the same method also runs on MaskPaintedEvent.
    /// </summary>
    public void HandleCleaningStarted()
    {
        EventManager.Instance.TriggerEvent(new ToggleInteractionEvent(false));
        _moshlingBeingCleaned = GetMoshlingAtMousePosition();

        foreach (WanderingMoshlingController wanderingMoshlingController in _moshlingInstances)
        {
            wanderingMoshlingController.ToggleRigidBodySimulated(false);
        }

        _favouriteMoshlingInstance.ToggleRigidBodySimulated(false);

        _cleaningView.Setup(MoshlingsCleaned);
    }

    /// <summary>
    /// Room moshlings are tested in list order before the favourite, so where they overlap the
    /// earlier room moshling wins; it returns null when nothing is hit.
    /// </summary>
    public WanderingMoshlingController GetMoshlingAtMousePosition()
    {
        for (int i = 0; i < _moshlingInstances.Count; i++)
        {
            WanderingMoshlingController wanderingMoshlingController = _moshlingInstances[i];

            if (wanderingMoshlingController.HitTest(Input.mousePosition))
            {
                return wanderingMoshlingController;
            }
        }

        // Check the favourite moshling last
        WanderingMoshlingController favouriteMoshling = _favouriteMoshlingInstance;
        if (favouriteMoshling != null && favouriteMoshling.HitTest(Input.mousePosition))
        {
            return favouriteMoshling;
        }

        return null;
    }

    /// <summary>
    /// Builds a new list, so callers can change it without touching the room list; the favourite is
    /// appended last.
    /// </summary>
    public List<WanderingMoshlingController> GetMoshlingsInRoom()
    {
        List<WanderingMoshlingController> ret = new List<WanderingMoshlingController>();

        foreach (WanderingMoshlingController wanderingMoshlingController in _moshlingInstances)
        {
            ret.Add(wanderingMoshlingController);
        }

        ret.Add(_favouriteMoshlingInstance);

        return ret;
    }

    public BakedAnim GetHeartAnimation()
    {
        return _heartAnimation;
    }

    /// <summary>
    /// Set from outside; a moshling dropped onto the inventory is removed only while this is true.
    /// </summary>
    public void HandleInventoryChange(bool moshlingsInventoryOpen)
    {
        _moshlingsInventoryOpen = moshlingsInventoryOpen;
    }

    private void SetupListeners()
    {
        _maskEventListener = new MaskPaintedEventListener(MoshlingsCleaned);
        EventManager.Instance.AddListener(_maskEventListener, typeof(MaskPaintedEvent).FullName);
    }

    /// <summary>
    /// Restores physics on every moshling. HandleClean reports for each one whether it was cleaned,
    /// and only those get their needs cleared and rewards; the effect then plays at the moshling
    /// recorded by HandleCleaningStarted.
    /// </summary>
    private void MoshlingsCleaned()
    {
        foreach (WanderingMoshlingController wanderingMoshlingController in _moshlingInstances)
        {
            HandleCleanMoshlingController(wanderingMoshlingController);
        }

        HandleCleanMoshlingController(_favouriteMoshlingInstance);

        _cleanedEffect.gameObject.transform.position = _moshlingBeingCleaned.GetMoshlingTransform().position;
        _cleanedEffect.Play(false);

        EventManager.Instance.TriggerEvent(new ToggleInteractionEvent(true));
        EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_treehouse_clean_complete", null, null, true));
    }

    /// <summary>
    /// Plays two smoke puffs at 0.02 scale, one where the evicted moshling stood and one at the
    /// event's return position.
    /// </summary>
    private void PlaySmokeSwapAnimation(Vector2 roomMoshlingPosition, Vector2 inventoryMoshlingPosition)
    {
        BakedAnim roomMoshlingSmoke = Instantiate(_smokePrefab);
        roomMoshlingSmoke.transform.localScale = Vector3.one * 0.02f;
        roomMoshlingSmoke.transform.position = roomMoshlingPosition;
        roomMoshlingSmoke.Play(true);

        BakedAnim inventoryMoshlingSmoke = Instantiate(_smokePrefab);
        inventoryMoshlingSmoke.transform.localScale = Vector3.one * 0.02f;
        inventoryMoshlingSmoke.transform.position = inventoryMoshlingPosition;
        inventoryMoshlingSmoke.Play(true);
    }

    /// <summary>
    /// Returns the first room moshling that is hungry, not dirty and requesting this food; in every
    /// other case, including an empty room, it returns the favourite.
    /// </summary>
    private WanderingMoshlingController GetHungriestMoshling(int foodID)
    {
        WanderingMoshlingController hungriestMoshling = null;

        if (_moshlingInstances.Count > 0)
        {
            // This is a check that sees if any moshlings are hungry.
            // If they are, check the hungriest item is needed and move on.
            for (int i = 0; i < _moshlingInstances.Count; i++)
            {
                hungriestMoshling = _moshlingInstances[i];

                if (!hungriestMoshling.isHungry || hungriestMoshling.isDirty)
                {
                    hungriestMoshling = null;
                }

                else
                {
                    // Get the common case done quickly.
                    if (hungriestMoshling.foodRequested.itemID == foodID)
                    {
                        break;
                    }

                    // This handles the unlikely event that the need moshling had a non common food type
                    hungriestMoshling = _favouriteMoshlingInstance;
                }
            }
        }

        // If none of the moshlings are hungry, choose the Fave
        if (hungriestMoshling == null)
        {
            hungriestMoshling = _favouriteMoshlingInstance;
        }

        return hungriestMoshling;
    }

    /// <summary>
    /// Physics is restored on every moshling passed in, whether or not HandleClean succeeds.
    /// </summary>
    private void HandleCleanMoshlingController(WanderingMoshlingController moshling)
    {
        moshling.ToggleRigidBodySimulated(true);

        if (moshling.HandleClean())
        {
            _treehouseModel.needsModel.ClearMoshlingNeeds(_wanderingMoshlingToModelDictionary[moshling].moshlingInfo.moshlingID);
            EventManager.Instance.TriggerEvent(new SpawnRoxEvent(moshling.transform, 3, "Treehouse-Cleaned"));
            EventManager.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.CLEANED_MOSHLING, new Dictionary<string, object> { { "isFavorite", _favouriteMoshlingInstance == moshling }   }));
        }
    }

    /// <summary>
    /// The eating sound always plays; rewards and analytics need the moshling to be hungry, which
    /// is checked before its needs are cleared at the end.
    /// </summary>
    private void FeedMoshling(int foodID, WanderingMoshlingController moshling)
    {
        EventManager.Instance.TriggerEvent(new MoshlingAudioEvent(MoshlingAudioClipEnum.Eating));

        if (moshling.isHungry)
        {
            EventManager.Instance.TriggerEvent(new SpawnRoxEvent(moshling.transform, 5, "Treehouse-Fed"));
            EventManager.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.FED_MOSHLING, new Dictionary<string, object> { { "isFavorite", _favouriteMoshlingInstance == moshling }   }));
        }

        _heartAnimation.gameObject.transform.position = moshling.transform.position;
        _heartAnimation.Play(false);

        // The heart is activated unless a special food effect ran.
        if (!ProcessFoodEffects(foodID, moshling))
        {
            _heartAnimation.gameObject.SetActive(true);
        }

        _treehouseModel.needsModel.ClearMoshlingNeeds(_wanderingMoshlingToModelDictionary[moshling].moshlingInfo.moshlingID);
    }

    private bool ProcessFoodEffects(int foodID, WanderingMoshlingController wanderingMoshling)
    {
        bool specialCaseFoodUsed = false;

        // This food ID triggers DoAPoo and keeps the heart from being activated.
        if (foodID == 57)
        {
            wanderingMoshling.DoAPoo();
            specialCaseFoodUsed = true;
        }

        return specialCaseFoodUsed;
    }

    #region Destroy Method
    /// <summary>
    /// Stops pending coroutines first, so loading or delayed placement cannot spawn into a
    /// torn-down view. It then detaches the mask listener and calls each controller's own Destroy;
    /// the favourite must already exist.
    /// </summary>
    public void Destroy()
    {
        Debug.Log("[TreehouseMoshlingsView] Destroy");
        //Stop all coroutines!!
        StopAllCoroutines();

        EventManager.Instance.DetachListener(_maskEventListener, typeof(MaskPaintedEvent).FullName);
		_favouriteMoshlingInstance.Destroy();

        for (int i = 0; i < _moshlingInstances.Count; i++)
        {
            _moshlingInstances[i].Destroy();
        }
    }

    #endregion

}

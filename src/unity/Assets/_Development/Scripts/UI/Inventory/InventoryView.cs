/*
 * Shows a paged, tabbed inventory panel. Setup initialises every tab, keeps the selected ones, and
 * then waits one frame to measure the panel and work out its shown and hidden heights. It then
 * wires the buttons and event-bus listeners and opens the first selected tab. Opening a tab takes
 * that tab's item list and handler, and RefreshItemViews loads up to eight icons into the slot
 * targets, one per frame through a coroutine chain, sliding them in with DOTween when paging.
 * Consuming and returning items update the InventoryModel and then close gaps or top up the page.
 * Flags such as _isCurrentlyChangingTabs, _loadingItems and _itemsAnimatingCount keep these
 * asynchronous steps in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Receives the four bus events registered in AddListeners through HandleEvent, and drives all
/// panel state from Setup onward.
/// </summary>
public class InventoryView : MonoBehaviour, IEventListener
{
    /// <summary>
    /// Seconds that taps stay blocked after a consume or return.
    /// </summary>
    private const float MULTIPLE_TAPS_DELAY = 1.0f;
    /// <summary>
    /// Duration in seconds of the vertical minimize and maximize tweens.
    /// </summary>
    private const float POP_UP_SPEED = 0.3f;
    /// <summary>
    /// Duration in seconds of the slide-in for each icon when paging.
    /// </summary>
    private const float SCROLL_SPEED = 0.5f;
    /// <summary>
    /// Page size. It must not exceed the length of _inventorySlotTargets, because an icon's
    /// position within the page indexes that array.
    /// </summary>
    private const int ITEMS_PER_PAGE = 8;

    [SerializeField]
    private GameObject _inventoryContainer;

    [Header("Prefabs")]
    [SerializeField]
    private InventoryItemIconView _itemPrefab;
    [SerializeField]
    private InventoryPageIndicator _pageIndicatorPrefab;
    [SerializeField]
    private List<InventoryTab> _inventoryTabs;

    [Header("Buttons")]
    [SerializeField]
    private Button _nextButton;
    [SerializeField]
    private Button _previousButton;

    [Header("Panel Elements")]
    [SerializeField]
    private Image _backgroundView;
    [SerializeField]
    private RectTransform[] _inventorySlotTargets;    
    [SerializeField]
    private HorizontalLayoutGroup _itemLayoutGroup;
    [SerializeField]
    private RectTransform _inventoryRectTransform;
    [SerializeField]
    private HorizontalLayoutGroup _tabsHorizontalLayoutGroup;
    [SerializeField]
    private BoxCollider2D _boxCollider2D;
    [SerializeField]
    private GameObject _tabsHolder;
    [SerializeField]
    GameObject _selectedTabHolder;
    [SerializeField]
    private GameObject _pageIndicatorHolder;
    [SerializeField]
    private AudioClip _scrollSound;

    [SerializeField]
    private NoItemsView _noItemsView;

    /// <summary>
    /// Invoked once, at the very end of CompleteSetupAfterEndOfFrame, after the first tab has been
    /// opened.
    /// </summary>
    public UnityEvent onSetupComplete = new UnityEvent();

    /// <summary>
    /// Assigned only after the setup frame, so IsMouseOverInventory returns false until then.
    /// </summary>
    private BoxCollider2D _inventoryBoxCollider2D;
    /// <summary>
    /// Panel width, used as the horizontal offset that icons slide in from and out to.
    /// </summary>
    private float _inventoryGroupWidth;
    /// <summary>
    /// World Y values that the panel tweens between. Both are measured in
    /// CompleteSetupAfterEndOfFrame.
    /// </summary>
    private float _inventoryHidePosY;
    private float _inventoryShowPosY;

    private InventoryModel _inventoryModel;

    /// <summary>
    /// The selected subset of _inventoryTabs, keyed by type. Only these tabs are shown, listened to
    /// and switchable.
    /// </summary>
    private Dictionary<InventoryType, InventoryTab> _filteredInventoryTabs;
    /// <summary>
    /// Null until the first tab opens.
    /// </summary>
    private InventoryTab _currentTab;
    /// <summary>
    /// True while a tab's content is displayed. A tab switch sets it false, hides the content, and
    /// then the recursive call sets it true again.
    /// </summary>
    private bool _showingInventory;

    /// <summary>
    /// List returned by the current tab's GetInventory. While it is null, RefreshItemViews does
    /// nothing.
    /// </summary>
    private List<ItemModel> _panelInventoryItems;
    /// <summary>
    /// Icons on the current page, kept so that list index equals slot index.
    /// </summary>
    private List<InventoryItemIconView> _itemIconViews = new List<InventoryItemIconView>();
    private Queue<ItemModel> _itemsToLoad = new Queue<ItemModel>();
    /// <summary>
    /// Pooled indicators. More are created when a tab needs more pages; surplus ones are only
    /// hidden.
    /// </summary>
    private List<InventoryPageIndicator> _pageIndicators = new List<InventoryPageIndicator>();

    private IInventoryItemHandler _itemHandler;

    private InventoryAnimation _inventoryAnimation;

    /// <summary>
    /// Index in _panelInventoryItems of the first item on the current page. Paging moves it in
    /// steps of ITEMS_PER_PAGE.
    /// </summary>
    private int _itemStartIndex;
    private int _totalItems;
    private bool _loadingItems;
    /// <summary>
    /// The running LoadItem coroutine. It is stopped when a new load replaces the queue.
    /// </summary>
    private IEnumerator _loadItemCoroutine;
    /// <summary>
    /// Counts the slide-in tweens still running. The scroll buttons are re-enabled when it reaches
    /// zero.
    /// </summary>
    private int _itemsAnimatingCount;
    /// <summary>
    /// Kept in step with _itemStartIndex by the paging handlers, and used to index _pageIndicators.
    /// </summary>
    private int _currentPage;
    /// <summary>
    /// Set when a tab switch starts and cleared when the load queue empties.
    /// DoActionAfterTabLoadFinished waits on it.
    /// </summary>
    private bool _isCurrentlyChangingTabs;
    private bool _isMinimized;
    /// <summary>
    /// Records that a room-item event caused the minimize, so only such an event, or a direct
    /// maximize, restores the panel.
    /// </summary>
    private bool _wasMinimizedByRoomItem;
    private bool _startMinimized;

    //Used to return the automatically returned item after a consume during Room Customization
    private ItemModel _autoReturnItemModel;

    private bool _allowTaps;
    public bool canBeTapped
    {
        get
        {
            return _allowTaps;
        }
    }


    //Multiple taps for plus button causes crash
    private IEnumerator MultipleTapsBlocker()
    {
        // If taps are already blocked, the call ends at once, so a second call does not extend the
        // running one-second window.
        if(_allowTaps)
        {
            _allowTaps = false;
            yield return new WaitForSeconds(MULTIPLE_TAPS_DELAY);
            _allowTaps = true;
        }
    }

    /// <summary>
    /// Reopens taps immediately. A blocker coroutine that is still running will set the flag true
    /// again when its delay ends.
    /// </summary>
    public void ResetMultipleTapsBlocker()
    {
        _allowTaps = true;
    }

    private Dictionary<InventoryType, string> _noItemsOverrideKeys;

    /// <summary>
    /// tabSelection must name at least one tab present in _inventoryTabs, because the deferred
    /// setup opens the first filtered tab. Work that depends on layout is deferred to the
    /// coroutine.
    /// </summary>
    public void Setup(GameModel gameModel, InventoryModel inventoryModel, List<InventoryType> tabSelection, InventoryFilter inventoryFilter, bool startMinimized = false)
	{
        Debug.Log("[InventoryView] Setup");
        _allowTaps = true;
        _startMinimized = startMinimized;

        _inventoryModel = inventoryModel;

        _showingInventory = false;
        _isCurrentlyChangingTabs = false;

        _isMinimized = false;
        _wasMinimizedByRoomItem = false;

        // The container must be active so that the layout can be measured on the next frame.
        _inventoryContainer.gameObject.SetActive(true);

        InitAllTabs(inventoryFilter);
        SetupFilteredTabs(tabSelection);

        StartCoroutine(CompleteSetupAfterEndOfFrame(gameModel.LockedContentManager));
    }

    /// <summary>
    /// Initialises every tab, selected or not, and hides them all. Only the filtered tabs are
    /// reactivated later.
    /// </summary>
    private void InitAllTabs(InventoryFilter inventoryFilter)
    {
        for (int i = 0; i < _inventoryTabs.Count; ++i)
        {
            _inventoryTabs[i].init(_inventoryModel, inventoryFilter);
            _inventoryTabs[i].gameObject.SetActive(false);
        }
    }

    private void SetupFilteredTabs(List<InventoryType> tabSelection)
    {
        _filteredInventoryTabs = new Dictionary<InventoryType, InventoryTab>();

        for (int i = 0; i < tabSelection.Count; ++i)
        {
            AddTabToSelectedTab(tabSelection[i]);
        }
    }

    /// <summary>
    /// Adds the first tab whose type matches. A type with no tab is skipped, and a duplicate type
    /// in the selection makes Dictionary.Add throw.
    /// </summary>
    private void AddTabToSelectedTab(InventoryType inventoryType)
    {
        for (int tabIndex = 0; tabIndex < _inventoryTabs.Count; ++tabIndex)
        {
            if (_inventoryTabs[tabIndex].InventoryType == inventoryType)
            {
                _filteredInventoryTabs.Add(_inventoryTabs[tabIndex].InventoryType, _inventoryTabs[tabIndex]);
                break;
            }
        }
    }

    /// <summary>
    /// Waits for the end of the frame so that RectTransform sizes and positions reflect the layout
    /// done after Setup.
    /// </summary>
    private IEnumerator CompleteSetupAfterEndOfFrame(LockedContentManager contentManager)
    {
        yield return new WaitForEndOfFrame();

        _inventoryGroupWidth = _inventoryRectTransform.rect.width;
        _inventoryBoxCollider2D = _boxCollider2D;

        _inventoryShowPosY = _inventoryRectTransform.position.y;

        Vector2 inventoryHidePos = Vector2.zero;
        // Treats -1.5 panel heights as a screen Y and converts it to world space. For a panel 200
        // tall this is screen y -300, below the bottom edge.
        inventoryHidePos.y = -_inventoryRectTransform.rect.height * 1.5f;
        _inventoryHidePosY = Camera.main.ScreenToWorldPoint(inventoryHidePos).y;

        // Tabs are snapped by the layout group in this frame, and the second wait lets that layout
        // apply before the group is disabled.
        ShowAndGridSnapSelectedTabs();

        yield return new WaitForEndOfFrame();

        SetLayerPositionForSelectedTabs();

        AddListeners();

        if(contentManager != null)
        {
            RefreshUnlockedUI(contentManager);
        }

        // Force first tab
        OnInventoryButtonClicked(_filteredInventoryTabs.First().Value);

        // Snaps to the hidden position without a tween, then deactivates the container.
        if(_startMinimized)
        {
            MinimizeInventory(false, true);
        }

        onSetupComplete.Invoke();
    }

    /// <summary>
    /// Calling SetAsLastSibling in enumeration order makes the enabled layout group place the tabs
    /// left to right in that same order.
    /// </summary>
    private void ShowAndGridSnapSelectedTabs()
    {
        // Force a grid snap so that tabs are positioned properly in set order
        _tabsHorizontalLayoutGroup.enabled = true;

        foreach (InventoryType inventoryType in _filteredInventoryTabs.Keys)
        {
            _filteredInventoryTabs[inventoryType].gameObject.SetActive(true);
            //Set this as last item of its parent
            _filteredInventoryTabs[inventoryType].gameObject.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Calling SetAsFirstSibling in the same order reverses the draw order. For A, B, C the
    /// siblings end as C, B, A, so A draws on top and overlaps the later tabs.
    /// </summary>
    private void SetLayerPositionForSelectedTabs()
    {
        //Disable tabs grid snap so that they can overlap
        _tabsHorizontalLayoutGroup.enabled = false;

        foreach (InventoryType inventoryType in _filteredInventoryTabs.Keys)
        {
            _filteredInventoryTabs[inventoryType].gameObject.transform.SetAsFirstSibling();
        }
    }

    /// <summary>
    /// Runs once, after setup. The four event names here must match the cases in HandleEvent and
    /// the detaches in DisposeListners.
    /// </summary>
    private void AddListeners()
    {
        _nextButton.onClick.AddListener(OnNextPressed);
        _previousButton.onClick.AddListener(OnPreviousPressed);

        foreach (InventoryType type in _filteredInventoryTabs.Keys)
        {
            _filteredInventoryTabs[type].AddListener(OnInventoryButtonClicked);
        }
        EventManager eventManager = Singleton<EventManager>.Instance;

        eventManager.AddListener(this, nameof(ChangeInventoryEvent));
        eventManager.AddListener(this, nameof(InventoryHoverEvent));
        eventManager.AddListener(this, nameof(HighlightInventoryEvent));
        eventManager.AddListener(this, nameof(ChangeMinimizeEvent));
    }

    /// <summary>
    /// Dispatches on the event name and casts accordingly. It returns false for every event.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        switch (evt.GetName())
        {
            case nameof(ChangeInventoryEvent):
                ChangeInventoryEvent changeInventoryEvent = evt as ChangeInventoryEvent;
                // The dictionary indexer throws KeyNotFoundException if the event names a type
                // that was not selected.
                OnInventoryButtonClicked(GetButtonForInventyType(changeInventoryEvent.inventoryType));
                break;
            case nameof(InventoryHoverEvent):
                InventoryHoverEvent inventoryHoverEvent = evt as InventoryHoverEvent;
                HandleItemOverInventory(inventoryHoverEvent.inventoryType);
                break;
            case nameof(HighlightInventoryEvent):
                HighlightInventoryEvent highlightInventoryEvent = evt as HighlightInventoryEvent;
                HighlightInventory(highlightInventoryEvent.show);
                break;
            case nameof(ChangeMinimizeEvent):
                ChangeMinimizeEvent minimizeEvent = evt as ChangeMinimizeEvent;
                HandleChangedMinimizedEvent(minimizeEvent.minimize, minimizeEvent.isEventComingFromRoomItem);
                break;
        }

        return false;
    }

    private InventoryTab GetButtonForInventyType(InventoryType inventoryType)
    {
        return _filteredInventoryTabs[inventoryType];
    }

    /// <summary>
    /// Only FURNITURE and WALLPAPERS cause a tab switch; other types just highlight. The hovered
    /// type must be among the selected tabs.
    /// </summary>
    private void HandleItemOverInventory(InventoryType inventoryType)
    {
        // if we are currently viewing a different tab, switch to match type
        if (inventoryType != _currentTab.InventoryType && (inventoryType == InventoryType.FURNITURE || inventoryType == InventoryType.WALLPAPERS))
        {
            OnInventoryButtonClicked(_filteredInventoryTabs[inventoryType]);
        }

        HighlightInventory(true);
    }

    /// <summary>
    /// Scales the whole view to 105% and tints the background, or restores both.
    /// </summary>
    private void HighlightInventory(bool highlight)
    {
        if (highlight)
        {
            gameObject.transform.localScale = Vector2.one * 1.05f;
            ToggleHighlight(true);
        }
        else
        {
            gameObject.transform.localScale = Vector2.one;
            ToggleHighlight(false);
        }
    }

    private void ToggleHighlight(bool showHighlight)
    {
        Color newColor = _currentTab.BackgroundTint;
        if(showHighlight)
        {
            //darken tab to visually show highlight data
            float h, s, v;
            Color.RGBToHSV(newColor, out h, out s, out v);
            // Cuts saturation by a quarter while keeping hue and value, for example 0.8 becomes
            // 0.6.
            s *= 0.75f;
            newColor = Color.HSVToRGB(h, s, v);
        }

        _backgroundView.color = newColor;
    }

    /// <summary>
    /// Projects the mouse through the main camera and tests it against the collider captured during
    /// setup.
    /// </summary>
    public bool IsMouseOverInventory()
    {
        Vector2 worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        return _inventoryBoxCollider2D != null && _inventoryBoxCollider2D.OverlapPoint(worldPos);
    }

    /// <summary>
    /// Uses the forced path, so the same tab is hidden and shown again, with its list re-fetched.
    /// </summary>
    public void ForceCurrentTabContentReload()
    {
        if (_currentTab != null)
        {
            OnInventoryButtonClicked(_currentTab, true);
        }
    }

    /// <summary>
    /// Requires a MOSHLINGS tab among the selected ones. Removing and re-adding it moves it to the
    /// end of _inventoryTabs before the forced reload.
    /// </summary>
    public void ForceMoshlingInventoryReload()
    {
        MoshlingTab moshlingTab = _filteredInventoryTabs[InventoryType.MOSHLINGS] as MoshlingTab;

        _inventoryTabs.Remove(moshlingTab);
        _filteredInventoryTabs.Remove(InventoryType.MOSHLINGS);

        _inventoryTabs.Add(moshlingTab);
        _filteredInventoryTabs.Add(InventoryType.MOSHLINGS, moshlingTab);

        OnInventoryButtonClicked(moshlingTab, true);
    }


	/// <summary>
	/// Works in two phases. When content is showing, it hides the content and then calls itself
	/// with _showingInventory false, which moves the tab button and shows the content. Clicking the
	/// current tab without forceTabReload does nothing.
	/// </summary>
	private void OnInventoryButtonClicked(InventoryTab inventoryTab, bool forceTabReload = false)
	{
		// if currently not showing...show new tab
		if (!_showingInventory)
		{
			_isCurrentlyChangingTabs = true;
			_showingInventory = true;
			// On the first open _currentTab is null, so only the new tab is reparented.
			AnimateInventoryButtonChange(_currentTab, inventoryTab);
			ShowTabContent(inventoryTab);
		}
		else
		{
			// if forceRefresh mode or pressing a new tab
			//  i.e. if it's not the current tab... 
			//       hide existing tab, then show the new tab
			if (forceTabReload
            || _currentTab.InventoryType != inventoryTab.InventoryType)
            {
				_isCurrentlyChangingTabs = true;
				_showingInventory = false;

				// HideTabContent runs the callback synchronously, so the new tab shows within the
				// same call.
				HideTabContent(() => 
				{
					OnInventoryButtonClicked(inventoryTab);
				});
			}
		}
	}


    /// <summary>
    /// Returns the old tab to the tab holder as first sibling, so it draws behind the others, and
    /// parents the new tab under the selected holder.
    /// </summary>
    private void AnimateInventoryButtonChange(InventoryTab oldTabButton, InventoryTab newTabButton)
    {
        if (oldTabButton != null)
        {
            oldTabButton.transform.SetParent(_tabsHolder.transform);
            oldTabButton.transform.SetAsFirstSibling();
        }

        newTabButton.transform.SetParent(_selectedTabHolder.transform);
        _currentTab = newTabButton;
    }

    /// <summary>
    /// The handler must be set up before the icons load, because LoadItem passes each icon to it.
    /// Each tab opens on page 0.
    /// </summary>
    private void ShowTabContent(InventoryTab currentTab)
    {
        Debug.Log("[InventoryView] ShowTabContent");
        _currentTab = currentTab;
        _panelInventoryItems = _currentTab.GetInventory();
        _itemHandler = currentTab.GetItemHandler();

        _itemHandler.Setup(this, _panelInventoryItems);

        _noItemsView.Setup(currentTab.InventoryType);
        // Applied after Setup so that it replaces the default empty text.
        if (_noItemsOverrideKeys != null && _noItemsOverrideKeys.ContainsKey(currentTab.InventoryType))
        {
            _noItemsView.OverrideNoItemsText(_noItemsOverrideKeys[currentTab.InventoryType]);
        }

        Singleton<EventManager>.Instance.TriggerEvent(new InventoryVisibilityEvent(true, currentTab.InventoryType));

        _itemStartIndex = 0;
        _currentPage = 0;

        SetPanelUICustomizations();

        RefreshItemViews();
    }

    private void SetPanelUICustomizations()
    {
        _nextButton.GetComponentInChildren<Image>(true).sprite = _currentTab.paginationSprite;
        _previousButton.GetComponentInChildren<Image>(true).sprite = _currentTab.paginationSprite;
        _backgroundView.color = _currentTab.BackgroundTint;
    }

    /// <summary>
    /// A second override for the same type makes Dictionary.Add throw. The override takes effect
    /// the next time that tab is shown.
    /// </summary>
    public void OverrideNoItemsTextForInventoryType(string key, InventoryType inventoryType)
    {
        if (_noItemsOverrideKeys == null)
        {
            _noItemsOverrideKeys = new Dictionary<InventoryType, string>();
        }
        _noItemsOverrideKeys.Add(inventoryType, key);
    }

    /// <summary>
    /// Loads the slice from _itemStartIndex to min(count, _itemStartIndex + 8). With 19 items and a
    /// start of 16, items 16 to 18 go into slots 0 to 2.
    /// </summary>
    public void RefreshItemViews(InventoryAnimation inventoryAnimation = InventoryAnimation.NONE)
    {
        Debug.Log("[InventoryView] RefreshItemViews");
        Queue<ItemModel> itemsToLoad = new Queue<ItemModel>();
        if (_panelInventoryItems != null)
        {
            int lastItemInRange = Mathf.Min(_panelInventoryItems.Count, _itemStartIndex + ITEMS_PER_PAGE);
            for (int i = _itemStartIndex; i < lastItemInRange; ++i)
            {
                itemsToLoad.Enqueue(_panelInventoryItems[i]);
            }

            _inventoryAnimation = inventoryAnimation;

            // Scrolling stays disabled until the new icons are placed; AddNewItemToGrid re-enables
            // it.
            ToggleScrollingInteractive(false);

            // RemoveItems reads the _inventoryAnimation just set, so old icons slide out in step
            // with the new ones sliding in.
            RemoveItems();
            LoadItems(itemsToLoad, 0);
            Refresh();
        }
    }

    /// <summary>
    /// Stops any running chain before replacing the queue, so two chains never insert into
    /// _itemIconViews at once.
    /// </summary>
    private void LoadItems(Queue<ItemModel> items, int startSlot)
    {
        Debug.Log("[InventoryView] LoadItems");
        if(_loadingItems)
        {
            Debug.Log("[InventoryView] StopCoroutine" + _loadItemCoroutine);
            StopCoroutine(_loadItemCoroutine);
        }

        _itemsToLoad = items;
        _loadingItems = true;
        _itemsAnimatingCount = _itemsToLoad.Count;

        LoadNextItem(startSlot);
    }

    /// <summary>
    /// Each LoadItem calls back here with the next slot after a frame. An empty queue ends the
    /// chain and clears the tab-change flag; on an empty page that happens at once.
    /// </summary>
    private void LoadNextItem(int targetSlot)
    {
        if (_itemsToLoad.Count > 0)
        {
            _loadItemCoroutine = LoadItem(_itemsToLoad.Dequeue(), targetSlot);
            StartCoroutine(_loadItemCoroutine);
        }
        else
        {
            _loadingItems = false;
            _isCurrentlyChangingTabs = false;
        }
    }

    public bool IsCurrentlyChangingTabs()
	{
		return _isCurrentlyChangingTabs;
	}
    

    /// <summary>
    /// Creates one icon per frame. Inserting at targetSlot keeps the list index equal to the slot.
    /// </summary>
    private IEnumerator LoadItem(ItemModel itemModel, int targetSlot)
    {
        InventoryItemIconView newInventoryItem = Instantiate(_itemPrefab);
        newInventoryItem.name = string.Format("Item{0}", targetSlot);

        _itemHandler.LoadItem(itemModel, newInventoryItem);

        AddNewItemToGrid(newInventoryItem.ObjectRectTransform, _inventorySlotTargets[targetSlot]);

        _itemIconViews.Insert(targetSlot, newInventoryItem);

        yield return new WaitForEndOfFrame();
        LoadNextItem(targetSlot + 1);
    }

    /// <summary>
    /// With NONE the icon snaps into place. Otherwise it starts one panel width to the side and
    /// tweens in. With FROM_RIGHT, a slot at x 100 and a width of 800, it starts at 900.
    /// </summary>
    private void AddNewItemToGrid(RectTransform itemTransform, RectTransform endPoint)
    {
        if (_inventoryAnimation == InventoryAnimation.NONE)
        {
            itemTransform.anchoredPosition = endPoint.anchoredPosition;
            // Runs once per icon, so scrolling is enabled as soon as the first icon lands.
            ToggleScrollingInteractive(true);
        }
        else
        {
            float offScreenApplyer = _inventoryAnimation == InventoryAnimation.FROM_RIGHT ? _inventoryGroupWidth : -_inventoryGroupWidth;
            float newXPos = endPoint.anchoredPosition.x + offScreenApplyer;
            itemTransform.anchoredPosition = new Vector2(newXPos, endPoint.anchoredPosition.y);
            itemTransform.DOAnchorPos(endPoint.anchoredPosition, SCROLL_SPEED).OnComplete(() =>
            {
                _itemsAnimatingCount--;
                if (_itemsAnimatingCount == 0)
                {
                    ToggleScrollingInteractive(true);
                }
            });
        }

        itemTransform.sizeDelta = endPoint.sizeDelta;
        // Passing worldPositionStays false keeps the anchoredPosition set above after reparenting.
        itemTransform.SetParent(_itemLayoutGroup.transform, false);
        Refresh();
    }

    /// <summary>
    /// Next shows when items remain past the page: a start of 8 and 17 items gives 16 &lt; 17.
    /// Previous shows when the start is above 0. This needs _panelInventoryItems to be non-null.
    /// </summary>
    private void Refresh()
    {
        _nextButton.gameObject.SetActive(_itemStartIndex + ITEMS_PER_PAGE < _panelInventoryItems.Count);
        _previousButton.gameObject.SetActive(_itemStartIndex > 0);
        _noItemsView.ToggleShown(_panelInventoryItems.Count == 0);

        SetupPageIndicator();
    }

    private void SetupPageIndicator()
    {
        HideAllPageIndicator();
        // Rounds up, so 17 items give 3 pages and 0 items give 0.
        var pageCount = Mathf.CeilToInt(_panelInventoryItems.Count / (float)(ITEMS_PER_PAGE));
        // When enough indicators are pooled, this is zero or negative and nothing is created.
        var amountMissingIndicator = pageCount - _pageIndicators.Count;
        CreatePageIndicators(amountMissingIndicator);
        // Indicators appear only when there are two or more pages.
        if(pageCount > 1)
        { 
            for(int page = 0; page < pageCount; ++page)
            {
                _pageIndicators[page].gameObject.SetActive(true);
                _pageIndicators[_currentPage].SetToCurrent(false);
            }
            _pageIndicators[_currentPage].SetToCurrent(true);
        }
    }

    private void HideAllPageIndicator()
    {
        for (int i = 0; i < _pageIndicators.Count; i++)
        {
            _pageIndicators[i].SetToCurrent(false);
            _pageIndicators[i].gameObject.SetActive(false);
        }
    }

    private void CreatePageIndicators(int totalIndicatorToCreate)
    {
        for (int i = 0; i < totalIndicatorToCreate; i++)
        {
            var newPage = Instantiate(_pageIndicatorPrefab, _pageIndicatorHolder.transform);
            _pageIndicators.Add(newPage);
        }
    }

    /// <summary>
    /// New icons enter from the right while the old ones leave to the left. Next is only visible
    /// when more items exist.
    /// </summary>
    private void OnNextPressed()
    {
        _currentPage++;
        AppUtils.CreateShrinkAnim(_nextButton.transform);
        _itemStartIndex += ITEMS_PER_PAGE;
        RefreshItemViews(InventoryAnimation.FROM_RIGHT);
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _scrollSound, 1.0f));
    }

    /// <summary>
    /// Mirrors OnNextPressed: icons enter from the left, and Previous is only visible when the
    /// start is above 0.
    /// </summary>
    private void OnPreviousPressed()
    {
        _currentPage--;
        AppUtils.CreateShrinkAnim(_previousButton.transform);
        _itemStartIndex -= ITEMS_PER_PAGE;
        RefreshItemViews(InventoryAnimation.FROM_LEFT);
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _scrollSound, 1.0f));
    }

    /// <summary>
    /// Should only call this if replacing item that is being shown
    /// </summary>
    public void ReplaceInventoryItemView(InventoryItemIconView oldItemView, InventoryItemIconView newItemView)
    {
        // If oldItemView is not in the list, IndexOf returns -1 and the indexer throws
        // ArgumentOutOfRangeException.
        int index = _itemIconViews.IndexOf(oldItemView);
        _itemIconViews[index] = newItemView;
    }

    /// <summary>
    /// Matches by itemID and returns the first icon on the current page, or null when none matches.
    /// </summary>
    private InventoryItemIconView GetInventoryItemIconViewFromModel(ItemModel itemModel)
    {
        for (int i = 0; i < _itemIconViews.Count; ++i)
        {
            if (_itemIconViews[i].itemModel.itemID == itemModel.itemID)
            {
                return _itemIconViews[i];
            }
        }

        return null;
    }

    private bool IsItemIconLoadedInCurrentPanelPage(ItemModel itemModel)
    {
        InventoryItemIconView inventoryItemIconView = GetInventoryItemIconViewFromModel(itemModel);

        if(inventoryItemIconView == null)
        {
            return false;
        }

        return _itemIconViews.Contains(inventoryItemIconView);
    }

    /// <summary>
    /// Adds one more icon at the end of the group layout if the current page has room for it
    /// </summary>
    private void AddItemIconAtEndIfPossible()
    {
        Debug.Log("[InventoryView] AddItemIconAtEndIfPossible ");
        _panelInventoryItems = _currentTab.GetInventory();

        int targetIndexToReach = _itemStartIndex + _itemIconViews.Count;
        int lastestItemIndex = _itemStartIndex + ITEMS_PER_PAGE;
        if (targetIndexToReach < lastestItemIndex)
        {
            LoadNextItemAtEnd(targetIndexToReach);
        }

        Refresh();
    }

    /// <summary>
    /// load next item without removing anything
    /// </summary>
    /// <param name="itemIndexToLoad"></param>
    private void LoadNextItemAtEnd(int itemIndexToLoad)
    {
        // Loads only when an item exists at that index. It slides in from the right and stops any
        // load still running.
        if (itemIndexToLoad < _panelInventoryItems.Count)
        {
            Queue<ItemModel> itemsToLoad = new Queue<ItemModel>();
            itemsToLoad.Enqueue(_panelInventoryItems[itemIndexToLoad]);
            _inventoryAnimation = InventoryAnimation.FROM_RIGHT;
            LoadItems(itemsToLoad, _itemIconViews.Count);
        }
    }

    /// <summary>
    /// Stores the model that ConsumeItem returns once its own consume finishes.
    /// </summary>
    public void ConsumeItemAndAutoReturn(InventoryItemIconView inventoryItemIconView, ItemModel returnedItemModel)
    {
        _autoReturnItemModel = returnedItemModel;
        ConsumeItem(inventoryItemIconView);
    }

    /// <summary>
    /// Blocks taps, consumes one copy in the model, then either removes the icon and closes the
    /// gap, or decrements the shown count.
    /// </summary>
    public void ConsumeItem(InventoryItemIconView inventoryItemIconView)
    {
        Debug.Log("[InventoryView] ConsumeItem");
        StartCoroutine(MultipleTapsBlocker());
        _inventoryModel.ConsumeItem(inventoryItemIconView.itemModel);

        // if no copies are left, remove item and animate others
        if (_inventoryModel.ItemQuantity(inventoryItemIconView.itemModel) == 0)
        {
            // The index is taken before Destroy, whose effect Unity defers, so the list still
            // holds the view for the shift below.
            int index = _itemIconViews.IndexOf(inventoryItemIconView);

            Destroy(inventoryItemIconView.gameObject);
            MoveRemainingItemsToTheRight(index);
        }
        else
        {
            // update the quantity of this item on screen
            inventoryItemIconView.DecreaseQuantity();
            inventoryItemIconView.RestoreIconColor();
        }

        if (_autoReturnItemModel != null)
        {
            ReturnItem(_autoReturnItemModel);
        }
    }

    /// <summary>
    /// The quantity before adding decides the branch. An existing item is incremented and its
    /// visible icon updated; a new item is added and appended if the page has room.
    /// _autoReturnItemModel is cleared first so that a return does not repeat.
    /// </summary>
    public void ReturnItem(ItemModel itemModel)
    {
        Debug.Log("[InventoryView]  ReturnItem");
        StartCoroutine(MultipleTapsBlocker());
        _autoReturnItemModel = null;

        //check if the item was already added once to the inventory
        var returnedItemQty = _inventoryModel.ItemQuantity(itemModel);
        bool itemAlreadyAddedToInventory;
        if (returnedItemQty > 0)
        {
            itemAlreadyAddedToInventory = true;
        }
        else
        {
            itemAlreadyAddedToInventory = false;            
        }

        // Checked before the model changes.
        bool itemIconLoadedInCurrentPanelPage = IsItemIconLoadedInCurrentPanelPage(itemModel);

        // update the model, put the item back in the inventory
        if (itemAlreadyAddedToInventory)
        {         
            _inventoryModel.AddItem(itemModel.type, itemModel.itemID);
            // update the inventory icon if visible, increase the quantity.
            if (itemIconLoadedInCurrentPanelPage)
            {
                InventoryItemIconView inventoryItemIconView = GetInventoryItemIconViewFromModel(itemModel);
                if (inventoryItemIconView != null)
                {
                    // Read after AddItem, so the icon shows the new total.
                    inventoryItemIconView.SetQuantity(_inventoryModel.ItemQuantity(itemModel));
                }
            }
        }
        else
        {
            _inventoryModel.AddItem(itemModel);
            // try to add next item to the bottom of the grid if possible
            AddItemIconAtEndIfPossible();
        }

    }

    /// <summary>
    /// Each later icon tweens to the previous icon's old position. With slot 2 of 5 removed, the
    /// icons in slots 3 and 4 move to slots 2 and 3. When all the tweens finish, or at once if none
    /// moved, the page is topped up.
    /// </summary>
    private void MoveRemainingItemsToTheRight(int removedIndex)
    {
        Debug.Log("[InventoryView] MoveRemainingItemsToTheRight");

        if (removedIndex != -1)
        {
            int numberOfItemMoved = 0;
            int numberOfItemMovedFinished = 0;
            Vector2 newPos = _inventorySlotTargets[removedIndex].anchoredPosition;
            _itemIconViews.RemoveAt(removedIndex);
            for (int i = removedIndex; i < ITEMS_PER_PAGE; i++)
            {
                if (i < _itemIconViews.Count)
                {
                    RectTransform item = _itemIconViews[i].GetComponent<RectTransform>();
                    // Captured before the tween so that the next icon targets this icon's old
                    // position.
                    Vector2 itemPos = item.anchoredPosition;
                    numberOfItemMoved++;
                    item.DOAnchorPos(newPos, 0.2f).OnComplete(() =>
                    {
                        numberOfItemMovedFinished++;
                        if (numberOfItemMovedFinished == numberOfItemMoved)
                        {
                            Debug.Log("[InventoryView] All Move done");
                            AddItemIconAtEndIfPossible();
                        }
                    });
                    newPos = itemPos;
                }
            }

            if (numberOfItemMoved == 0)
            {
                AddItemIconAtEndIfPossible();
            }
        }
    }

    /// <summary>
    /// Switches global dragging, the tab components, the loaded icons and the scroll buttons
    /// together.
    /// </summary>
    public void EnableUI(bool enabled)
    {
        DraggableObject.globalDraggingEnabled = enabled;
        TreehouseMoshlingsView.ignoreDragging = !enabled;
        ToggleTabsButtons(enabled);
        SetEnabledLoadedItems(enabled);
        ToggleScrollingInteractive(enabled);
    }

    /// <summary>
    /// Affects all tabs, selected or not, by enabling the component rather than the GameObject.
    /// </summary>
    private void ToggleTabsButtons(bool enabled)
    {
        for (int i = 0; i < _inventoryTabs.Count; ++i)
        {
            _inventoryTabs[i].enabled = enabled;
        }
    }

    private void SetEnabledLoadedItems(bool enable)
    {
        for (int i = 0; i < _itemIconViews.Count; ++i)
        {
            _itemIconViews[i].SetEnabled(enable);
        }
    }

    private void ToggleScrollingInteractive(bool interactive)
    {
        _nextButton.interactable = interactive;
        _previousButton.interactable = interactive;
    }

    /// <summary>
    /// commonsUnlocked is fixed at true, so only POTIONS and NEW depend on the Potions unlock. Tabs
    /// that were not selected are left untouched.
    /// </summary>
    public void RefreshUnlockedUI(LockedContentManager contentManager)
    {
        bool commonsUnlocked = true;
        bool potionsUnlocked = contentManager.IsUnlocked(LockedContentType.Potions);
        
		if (_filteredInventoryTabs.ContainsKey(InventoryType.FURNITURE))
		{
			_filteredInventoryTabs[InventoryType.FURNITURE].gameObject.SetActive(commonsUnlocked);
		}

        if (_filteredInventoryTabs.ContainsKey(InventoryType.DOORS))
		{
			_filteredInventoryTabs[InventoryType.DOORS].gameObject.SetActive(commonsUnlocked);
		}

        if (_filteredInventoryTabs.ContainsKey(InventoryType.WINDOWS))
		{
			_filteredInventoryTabs[InventoryType.WINDOWS].gameObject.SetActive(commonsUnlocked);
		}

		if (_filteredInventoryTabs.ContainsKey(InventoryType.FLOORS))
		{
			_filteredInventoryTabs[InventoryType.FLOORS].gameObject.SetActive(commonsUnlocked);
		}

		if (_filteredInventoryTabs.ContainsKey(InventoryType.WALLPAPERS))
		{
			_filteredInventoryTabs[InventoryType.WALLPAPERS].gameObject.SetActive(commonsUnlocked);
		}

		if (_filteredInventoryTabs.ContainsKey(InventoryType.POTIONS))
		{
			_filteredInventoryTabs[InventoryType.POTIONS].gameObject.SetActive(potionsUnlocked);
		}

		if (_filteredInventoryTabs.ContainsKey(InventoryType.NEW))
		{
			_filteredInventoryTabs[InventoryType.NEW].gameObject.SetActive(potionsUnlocked);
		}
	}

    /// <summary>
    /// Destroys the handler, then sets NONE so that the old icons are destroyed immediately instead
    /// of sliding, then runs the callback.
    /// </summary>
    private void HideTabContent(Action onComplete)
    {
        _itemHandler.Destroy();
        _itemHandler = null;
        _inventoryAnimation = InventoryAnimation.NONE;
        RemoveItems();
        onComplete();
    }

    /// <summary>
    /// Icons are disabled so they cannot be used while leaving. Clearing the list does not stop the
    /// pending tweens, which hold their own GameObject.
    /// </summary>
    private void RemoveItems()
    {
        for (int i = 0; i < _itemIconViews.Count; ++i)
        {
            _itemIconViews[i].SetEnabled(false);
        }

        AnimateCurrentItemsOut();
        _itemIconViews.Clear();
    }

    /// <summary>
    /// The exit direction is opposite to the entry: FROM_RIGHT moves icons by -width, to the left,
    /// for 0.5 s, and then destroys them.
    /// </summary>
    private void AnimateCurrentItemsOut()
    {
        if(_inventoryAnimation == InventoryAnimation.NONE)
        {
            for (int i = 0; i < _itemIconViews.Count; ++i)
            {
                Destroy(_itemIconViews[i].gameObject);
            }
        }
        else
        {
            RectTransform itemRectTransform;
            float applyer = _inventoryAnimation == InventoryAnimation.FROM_RIGHT ? -_inventoryGroupWidth : _inventoryGroupWidth;
            for (int i = 0; i < _itemIconViews.Count; ++i)
            {
                itemRectTransform = _itemIconViews[i].ObjectRectTransform;
                float newXPos = itemRectTransform.anchoredPosition.x + applyer;
                GameObject itemGO = itemRectTransform.gameObject;
                itemRectTransform.DOAnchorPos(new Vector2(newXPos, itemRectTransform.anchoredPosition.y), 
                                              0.5f).OnComplete(() => 
                {
                    Destroy(itemGO);
                });
            }
        }
    }

    /// <summary>
    /// Stops the load chain and any tap blocker, detaches listeners, and destroys the handler if a
    /// tab was showing.
    /// </summary>
    private void OnDestroy()
    {
        StopAllCoroutines();
        DisposeListners();        

        if (_itemHandler != null)
        {
            _itemHandler.Destroy();
            _itemHandler = null;
        }
    }

    private void DisposeListners()
    {
        // RemoveAllListeners clears only listeners added at runtime, such as those added in
        // AddListeners.
        _nextButton.onClick.RemoveAllListeners();
        _previousButton.onClick.RemoveAllListeners();

        EventManager eventManager = Singleton<EventManager>.Instance;

        eventManager.DetachListener(this, nameof(HighlightInventoryEvent));
        eventManager.DetachListener(this, nameof(InventoryHoverEvent));
        eventManager.DetachListener(this, nameof(ChangeInventoryEvent));
        eventManager.DetachListener(this, nameof(ChangeMinimizeEvent));
    }

    /// <summary>
    /// Runs the action once no tab switch is in progress, that is, once the load queue has emptied.
    /// </summary>
    public void DoActionAfterTabLoadFinished(Action action)
    {
        StartCoroutine(StartWaitForTabLoadFinished(action));
    }

    private IEnumerator StartWaitForTabLoadFinished(Action action)
    {
        yield return new WaitWhile(()=>_isCurrentlyChangingTabs);

        action();
    }

    private void HandleChangedMinimizedEvent(bool minimize, bool isEventComingFromRoomItem)
    {
        // A minimize from any source hides the panel; only the room-item flag is recorded.
        if (minimize)
        {
            if(isEventComingFromRoomItem)
            {
                _wasMinimizedByRoomItem = true;
            }
            MinimizeInventory();
        }
        else
        {
            // Only maximize after a room item event if a room item minimized it
            if(isEventComingFromRoomItem)
            {
                if(_wasMinimizedByRoomItem)
                {
                     MaximizeInventory();
                }
            }
            else
            {
                MaximizeInventory();
            }
        }
    }

    public void ToggleMinimized()
    {
        if (_isMinimized)
        {
            MaximizeInventory();
        }
        else
        {
            MinimizeInventory();
        }
    }

    /// <summary>
    /// Moves the panel only if it is not already minimized. With hideOnMinimize, the container is
    /// deactivated after the move. _isMinimized is set in every case.
    /// </summary>
    public void MinimizeInventory(bool animate = true, bool hideOnMinimize = true)
    {
        if (!_isMinimized)
        {
            if(animate)
            {
                // Tweens the world Y. The container is hidden only when the tween completes.
                _inventoryRectTransform.DOMoveY(_inventoryHidePosY, POP_UP_SPEED).SetEase(Ease.InOutQuad).OnComplete(() =>
                {
                    if (hideOnMinimize)
                    {
                        ShowInventory(false);
                    }
                });
            }
            else
            {
                Vector3 newPos = _inventoryRectTransform.position;
                newPos.y = _inventoryHidePosY;
                _inventoryRectTransform.position = newPos;
                if (hideOnMinimize)
                {
                    ShowInventory(false);
                }
            }
        }
        _isMinimized = true;
    }

    public void MaximizeInventory()
    {
        // Activates the container first so that the panel is visible while it slides up.
        ShowInventory(true);
        
        // Tweens only when the panel was minimized. A maximize also clears the room-item flag.
        if(_isMinimized)
        {
            _inventoryRectTransform.DOMoveY(_inventoryShowPosY, POP_UP_SPEED).SetEase(Ease.InOutQuad);
        }

        _wasMinimizedByRoomItem = false;
        _isMinimized = false;
    }

    /// <summary>
    /// Changes only the container's active state, not its position.
    /// </summary>
    public void ShowInventory(bool isVisible)
    {
        _inventoryContainer.SetActive(isVisible);
    }

    /// <summary>
    /// Throws a NullReferenceException if no tab has been opened yet.
    /// </summary>
    public bool IsCurrentOpenedTabTheNewTab()
    {
        return _currentTab.InventoryType == InventoryType.NEW;
    }
}

/*
 * Runs the gift room: the player picks a friend, then an item, and an animation chain wraps the
 * gift, lifts it away and sends it through the gift controller. Setup shows either the add-friends
 * pop-up when there are no friends, or the inventory and friend picker; "friend" or "item"
 * parameters can skip those choices. Every item choice arrives as an event and ends in
 * HandleItemSelected, whose animator callbacks lead to SendGift and then HandleGiftSendResponse.
 * The chosen friend and item sit in fields shared by these asynchronous callbacks, and Dispose
 * detaches the listeners added in Setup.
 */
#define LOGS_ENABLED
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// Main controller for the Gift Room scene
public class GiftRoomView : MonoBehaviour, IEventListener {
  /// <summary>
  /// Daily cap on gifts to one friend: HandleFriendSelected compares a bond's giftsSentToday
  /// against it, and the friend picker also receives it.
  /// </summary>
  const int GIFT_LIMIT = 3;

  [SerializeField] private Canvas _giftRoomCanvas;
  [SerializeField] private Button _EWTWDDButton;
  [SerializeField] private InventoryView _inventoryView;
  [SerializeField] private GiftRoomFriendPicker _friendPickerView;

  [SerializeField] private Animator _giftAnimator;
  [SerializeField] private Animator _roomAnimator;
  [SerializeField] private Animator _giftSucker;

  [Header("Pop ups")]
  [SerializeField] private AddFriendsPopUp _addFriendsPopUp;
  [SerializeField] private MailboxFullPopUp _mailBoxFullPopUp;
  [SerializeField] private GiftSentPopUp _giftSentPopUp;

  [Header("Audio")]
  [SerializeField] private AudioClip _suckerMoveDownAudioClip;
  [SerializeField] private AudioClip _suckerMoveUpAudioClip;
  [SerializeField] private AudioClip _suckerSuckAudioClip;

  private FirebaseGiftController _giftController;

  private GameModel _gameModel;
  private GameController _gameController;

  private GiftModel _currentRedeemingGift;

  /// <summary>
  /// Written by HandleItemSelected and read only after the animation chain finishes, by SendGift
  /// and HandleGiftSendResponse.
  /// </summary>
  private ItemType _selectedItemType;
  private int _selectedItemId;
  /// <summary>
  /// Set by HandleFriendSelected; its code is the key for the bond lookups made after the gift is
  /// sent and when the sent pop-up is dismissed.
  /// </summary>
  private MoshlingInfo _selectedFriend;
  private List<MoshlingModel> _friendlies;
  private Action _giftOpenedInventoryCallback;
  /// <summary>
  /// Holds a furniture drag that has started but not been released; Update settles it on the next
  /// left-button release and clears it.
  /// </summary>
  private ItemUsedEvent _draggedFurnitureEvent;
  private bool _hasPreSelectedFriend;
  private bool _hasPreSelectedItem;

  /// <summary>
  /// Filled by ReadAdditionnalParams only when the matching _hasPreSelected flag is set; the flags,
  /// not these values, decide whether they are used.
  /// </summary>
  private string _preSelectedFriendCode;
  private ItemType _preSelectedItemType;
  private int _preSelectedItemID;

  /// <summary>
  /// The canvas starts on the background layer and is raised to the foreground once the inventory
  /// finishes setting up, or straight away when the add-friends pop-up is shown.
  /// </summary>
  private void Awake() {
    _giftRoomCanvas.worldCamera = Camera.main;
    _giftRoomCanvas.sortingLayerName = "Background";
  }

  /// <summary>
  /// additionnalParams must not be null, as ReadAdditionnalParams splits it without a check.
  /// </summary>
  public void Setup(GameController gameController, GameModel gameModel, FirebaseGiftController giftController, TreehouseUI treehouseUI, string additionnalParams) {
    Debug.Log(("[GiftRoomView] Setup"));
    _gameModel = gameModel;
    _gameController = gameController;
    _giftController = giftController;
    ReadAdditionnalParams(additionnalParams);

    _EWTWDDButton.onClick.AddListener(ShowEWTWDD);

    // Setup Friendlies
    _friendlies = _gameModel.MoshlingLibrary.GetCustomMoshlings();
    // List.Remove takes out the first element equal to the adopted moshling; what is left are the
    // friends that can receive gifts.
    _friendlies.Remove(_gameModel.MoshlingLibrary.GetAdoptedMoshling()); // cant gift myself..

    //clear existing tutorials
    ClearExistingTutorials();
    EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_gifting_room_entered"));

    string myMoshlingCode = _gameModel.MoshlingLibrary.GetAdoptedMoshling().moshlingInfo.code;

    // With no other custom moshlings there is nobody to gift, so the inventory is hidden and the
    // player is shown their own code to share.
    if (_friendlies.Count == 0) {
      _giftRoomCanvas.sortingLayerName = "Foreground";

      // Show the EWTWDD code on the mailbox and hide the inventory view
      _addFriendsPopUp.Setup(_gameModel.MoshlingLibrary.GetAdoptedMoshling().moshlingInfo.code, treehouseUI);
      _inventoryView.gameObject.SetActive(false);

      EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_gifting_share_code"));
      // Set the sorting layer to foreground so the canvas can be clicked
      _giftRoomCanvas.sortingLayerName = "Foreground";
    }
    else {
      // Reset gift limit counter daily
      foreach (var moshlingBond in _gameModel.MoshlingLibrary.bondModels) {
        // Runs on every entry to the room, before the friend picker reads the bonds' daily counts.
        moshlingBond.Value.RefreshDailyLimits();
      }

      // Setup inventory
      _inventoryView.onSetupComplete.AddListener(HandleInventorySetupComplete);
      InventoryFilter inventoryFilter = new InventoryFilter();
      // Remove all moshlings without multiples as you can't gift your favorite moshling
      // If your only moshling is your favorite moshling you can't send gifts
      inventoryFilter.RemoveFilter(InventoryType.MOSHLINGS);
      inventoryFilter.AddFilter(InventoryType.MOSHLINGS, InventoryFilterType.MULTIPLES_ONLY, _gameModel.TreehouseModel);

      _inventoryView.Setup(_gameModel, _gameModel.InventoryModel, new List<InventoryType> { InventoryType.MOSHLINGS, InventoryType.FOOD, InventoryType.FURNITURE, InventoryType.WALLPAPERS, InventoryType.FLOORS, InventoryType.WINDOWS, InventoryType.DOORS }, inventoryFilter);
      _inventoryView.OverrideNoItemsTextForInventoryType("ui_gift_inventory_no_moshlings", InventoryType.MOSHLINGS);

      // Setup the friend picker
      _friendPickerView.Setup(myMoshlingCode, _friendlies, _gameModel.MoshlingLibrary.bondModels, GIFT_LIMIT, HandleFriendSelected);

      if(Tutorials.TutorialController.HasCompletedTutorial("tutorial_gifting_select_friend")) {
        if(_friendlies.Count > 8) {
          EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_gifting_scrollable_friends"));
        }
      }
      else {
        EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_gifting_select_friend"));
      }
    }
    // Listeners are added after both branches, so item events are handled even when there are no
    // friends.
    AddListeners();

    // Runs last, so the picker and the listeners are ready before the friend is chosen for the
    // player.
    if (_hasPreSelectedFriend) {
      AutoSelectFriend();
    }

  }
  /// <summary>
  /// Parses "kind#value[#value]". For example, "friend#ABC" sets the friend flag with code ABC, and
  /// "item#3#42" gives type (ItemType)3 and id 42. Fewer than two parts, or an unknown first part,
  /// leaves both flags false. The flags are reset first so values from an earlier Setup do not
  /// carry over.
  /// </summary>
  private void ReadAdditionnalParams(string additionnalParams) {
    _hasPreSelectedFriend = false;
    _hasPreSelectedItem = false;
    string[] split = additionnalParams.Split('#');
    if (split.Length >= 2) {
      if (split[0] == "friend") {
        _hasPreSelectedFriend = true;
      }
      else if (split[0] == "item") {
        _hasPreSelectedItem = true;
      }

      if (_hasPreSelectedFriend) {
        _preSelectedFriendCode = split[1];
      }

      if (_hasPreSelectedItem) {
        int itemTypeEnum = int.Parse(split[1]);
        _preSelectedItemType = (ItemType)itemTypeEnum;
        _preSelectedItemID = int.Parse(split[2]);
      }
    }

  }
  /// <summary>
  /// Clearing _hasPreSelectedItem stops a later friend selection in this session from auto-picking
  /// the same item again.
  /// </summary>
  private void ResetPreselectedParams() {
    _hasPreSelectedFriend = false;
    _hasPreSelectedItem = false;
  }
  /// <summary>
  /// Linear search by moshling code; if no friend matches, nothing is selected.
  /// </summary>
  private void AutoSelectFriend() {
    Debug.Log("[GiftRoomView] AutoSelectFriend");
    for (int i = 0; i < _friendlies.Count; i++) {
      if (_friendlies[i].moshlingInfo.code == _preSelectedFriendCode) {
        HandleFriendSelected(_friendlies[i].moshlingInfo);
        return;
      }
    }
  }

  /// <summary>
  /// Both branches report onComplete(false); the difference is whether the furniture becomes the
  /// gift. Releasing it over the inventory cancels the choice.
  /// </summary>
  private void Update() {
    if (_draggedFurnitureEvent != null && Input.GetMouseButtonUp(0)) {
      if (!_inventoryView.IsMouseOverInventory()) {
        // We consume the gift and take the furniture out of the inventory after the user dropped the gift in the drop zone
        HandleFurnitureSelected(_draggedFurnitureEvent);
        _draggedFurnitureEvent.onComplete(false);
      }
      else {
        _draggedFurnitureEvent.onComplete(false);
      }
      _draggedFurnitureEvent = null;
    }
  }

  /// <summary>
  /// Undoes the AddListeners call made in Setup; without it the six event registrations remain.
  /// </summary>
  public void Dispose() {
    _friendPickerView.Dispose();
    RemoveListeners();
  }

  void AddListeners() {
    EventManager eventManager = EventManager.Instance;
    eventManager.AddListener(this, "FoodReleasedEvent");
    eventManager.AddListener(this, "InventoryItemUsedAnalyticEvent");
    eventManager.AddListener(this, "ItemUsedEvent");
    eventManager.AddListener(this, "ChangeDecorationEvent");
    eventManager.AddListener(this, "GiftUsedEvent");
    eventManager.AddListener(this, "PlaceMoshlingInRoomEvent");
  }

  void RemoveListeners() {
    EventManager eventManager = EventManager.Instance;
    eventManager.DetachListener(this, "FoodReleasedEvent");
    eventManager.DetachListener(this, "InventoryItemUsedAnalyticEvent");
    eventManager.DetachListener(this, "ItemUsedEvent");
    eventManager.DetachListener(this, "ChangeDecorationEvent");
    eventManager.DetachListener(this, "GiftUsedEvent");
    eventManager.DetachListener(this, "PlaceMoshlingInRoomEvent");
  }

  /// <summary>
  /// Detaching the inventory from ChangeMinimizeEvent leaves minimizing to this view, through
  /// MinimizeInventory and ToggleMinimized.
  /// </summary>
  void HandleInventorySetupComplete() {
    _inventoryView.onSetupComplete.RemoveListener(HandleInventorySetupComplete);
    EventManager.Instance.DetachListener(_inventoryView, "ChangeMinimizeEvent");
    _inventoryView.MinimizeInventory(false, true);
    _giftRoomCanvas.sortingLayerName = "Foreground";
  }

  /// <summary>
  /// A null friend opens code entry instead of selecting anyone. The local count is checked first,
  /// and the gift controller is asked only below the cap. For example, giftsSentToday of 3 just
  /// shows the picker again; 2 goes on to CanSendGift, whose answer arrives in
  /// HandleCanSendGiftResponse.
  /// </summary>
  void HandleFriendSelected(MoshlingInfo friendInfo) {
    if (friendInfo != null) {
      _selectedFriend = friendInfo;
      //check the number of gifts sent today, shouldn't exceed 3
      if (_gameModel.MoshlingLibrary.bondModels[_selectedFriend.code].giftsSentToday == GIFT_LIMIT) {
        _friendPickerView.Show();
      }
      else {
        _giftController.CanSendGift(_selectedFriend.code, HandleCanSendGiftResponse);
      }
    }
    else {
      ShowEWTWDD();
    }
  }

  void HandleCanSendGiftResponse(bool canSend) {
    StartCoroutine(HandleCanSendGiftResponseAfterDelay(canSend));
  }
  System.Collections.IEnumerator HandleCanSendGiftResponseAfterDelay(bool canSend) {
    // The 0.4 second wait comes before either outcome is shown.
    yield return new WaitForSeconds(0.4f);

    if (canSend) {
      _friendPickerView.Hide();

      // Zooming in is paired with a back-button receiver; ReturnToFriendSelect undoes both, and
      // HandleItemSelected removes the receiver once an item is chosen.
      _roomAnimator.SetTrigger("ZoomIn");
      BackButtonManager.Instance.AddReceiver(ReturnToFriendSelect);
      ClearExistingTutorials();

      EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_gifting_select_item"));
      // A pre-selected item skips the inventory and starts wrapping at once.
      if (_hasPreSelectedItem) {
        AutoSelectGiftItem();
      }
      else {
        _inventoryView.ToggleMinimized();
      }
    }
    else {
      // Return to friend select and show Mailbox full popup
      _mailBoxFullPopUp.Show(_selectedFriend.moshlingName);
      _friendPickerView.Show();
    }
  }

  void AutoSelectGiftItem() {
    Debug.Log("[GiftRoomView] AutoSelectGiftItem");
    HandleItemSelected(_preSelectedItemType, _preSelectedItemID);
  }

  /// <summary>
  /// On success, a non-moshling item leaves the inventory only now, after the send is confirmed; a
  /// moshling was already moved out in SendGift, hence the type check. On failure nothing is
  /// consumed and an error pop-up appears. PackageGift is reset in both cases.
  /// </summary>
  void HandleGiftSendResponse(bool success) {
    if (success) {
      ResetPreselectedParams();
      _giftSentPopUp.Show(_selectedFriend.moshlingName, HandleGiftSentPopUpDismissed);

      // Consume the gift from inventory
      if (_selectedItemType != ItemType.MOSHLING) {
        _gameModel.InventoryModel.ConsumeItem(_selectedItemType, _selectedItemId);
        _gameModel.InventoryModel.SaveInventory();
        _inventoryView.ForceCurrentTabContentReload();
      }
      _gameModel.MoshlingLibrary.bondModels[_selectedFriend.code].HandleGiftSent(_selectedItemType, _selectedItemId, _gameModel);
      _gameModel.MoshlingLibrary.PersistMoshlingBonds();

      // Analytic
      EventManager.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.giftSent, new Dictionary<string, object> {
        {"ItemType" , _selectedItemType},
        {"ItemId" , _selectedItemId}
      }));
    }
    else {
      // Show error popup
      ErrorPopUpView giftSentErrorPopUp = Instantiate(AssetBundleLibrary.Instance.LoadErrorPopUpPrefab());
      // Parented next to the gift-sent pop-up with worldPositionStays false, so it takes that
      // parent's layout.
      giftSentErrorPopUp.transform.SetParent(_giftSentPopUp.transform.parent, false);
      giftSentErrorPopUp.Setup("ui_save_generic_error_title", "ui_save_generic_error_body", () => { });
    }

    _giftAnimator.SetBool("PackageGift", false);
  }

  void HandleGiftSentPopUpDismissed() {
    Debug.Log("[GiftRoomView] HandleGiftSentPopUpDismissed");
    // Read after HandleGiftSent has updated the bond. A bondProgress of exactly 1 with the reward
    // still unclaimed takes the bond-completed path; any other state returns to the picker.
    MoshlingBondModel giftedMoshlingBond = _gameModel.MoshlingLibrary.bondModels[_selectedFriend.code];
    bool bondCompleted = giftedMoshlingBond.bondProgress == 1f && !giftedMoshlingBond.hasRewardBeenClaimed;
    if (bondCompleted) {
      PlayBondCompleted(giftedMoshlingBond);
    }
    else {
      EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_gifting_item_sent"));
      _friendPickerView.Show();
    }
    // Zooming out happens on both paths.
    _roomAnimator.SetTrigger("ZoomOut");
  }

  void PlayBondCompleted(MoshlingBondModel bondModel) {
    Debug.Log("[GiftRoomView] PlayBondCompleted");

    EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_monstars_friend_bond_completed"));
    // The wheel is created only in the award event's completion callback, and the reward is marked
    // claimed and saved only when the wheel finishes. Until then hasRewardBeenClaimed stays false,
    // so the bond still counts as completed.
    EventManager.Instance.TriggerEvent(new AwardMonstarEvent(200, "CompletingBond", () => {
      Canvas popUpParent = _gameController.GetPopUpConstantRatioCanvas();
      popUpParent.worldCamera = Camera.main;
      DailyWheelPlayAreaController wheel = Instantiate<DailyWheelPlayAreaController>(
        Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_dailywheel", "DailyWheelSystem").GetComponent<DailyWheelPlayAreaController>(), popUpParent.transform);

      EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_gifting_bond_completed"));
      wheel.Init(_gameModel,
        () => {
          bondModel.SetRewardClaimed();
          _gameModel.MoshlingLibrary.PersistMoshlingBonds();
          _friendPickerView.Show();
        });

      // Analytic
      EventManager.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.BondCompleted, new Dictionary<string, object> {
          }));
    }));
  }

  void ShowEWTWDD() {
    EventManager.Instance.TriggerEvent(new ShowCodeEntryEvent(null));
  }

  /// <summary>
  /// Returns false for every event, including the ones it acts on.
  /// </summary>
  public bool HandleEvent(IEvent evt) {
    switch (evt.GetName()) {
      case "FoodReleasedEvent":
      FoodReleasedEvent foodReleasedEvent = evt as FoodReleasedEvent;
      // Tapped food (not dragged), or food dropped outside the inventory, becomes the gift.
      if (!foodReleasedEvent.dragged || !_inventoryView.IsMouseOverInventory()) {
        // We consume the gift and take the furniture out of the inventory after the user dropped the gift in the drop zone
        HandleItemSelected(ItemType.FOOD, foodReleasedEvent.foodID);
        Destroy(foodReleasedEvent.foodObject);
      }
      else {
        // If the furniture/gift is dropped in the inventory we don't consume it
        foodReleasedEvent.onReleasedCallback(false);
      }
      break;

      case "ItemUsedEvent":
        ItemUsedEvent giftUsedEvent = evt as ItemUsedEvent;
        // A drag is only recorded here; Update makes the choice when the button is released.
        if (giftUsedEvent.dragging) {
          _draggedFurnitureEvent = giftUsedEvent;
        }
        else {
          HandleFurnitureSelected(giftUsedEvent);
        }
        break;

      case "ChangeDecorationEvent":
        var changeDecorationEvent = evt as ChangeDecorationEvent;
        HandleItemSelected(changeDecorationEvent.decorationType, changeDecorationEvent.itemID);
        break;

      case "InventoryItemUsedAnalyticEvent":
        SendItemUsedAnalytic(evt as InventoryItemUsedAnalyticEvent);
        break;

      case "PlaceMoshlingInRoomEvent":
        var gift = evt as PlaceMoshlingInRoomEvent;
        HandleItemSelected(ItemType.MOSHLING, gift.moshlingID);
        break;
    }
    return false;
  }

  private void HandleFurnitureSelected(ItemUsedEvent furnitureEvent) {
    HandleItemSelected(ItemType.FURNITURE, furnitureEvent.itemView.itemModel.itemID);
    Destroy(furnitureEvent.itemView.gameObject);
  }

  /// <summary>
  /// Entry point for every item choice. It stores the item, closes the inventory and removes the
  /// back-button receiver, so Back no longer returns to friend selection. The gift animator's
  /// "complete" event then starts HandlePresentWrapped.
  /// </summary>
  void HandleItemSelected(ItemType itemType, int itemId) {
    _selectedItemType = itemType;
    _selectedItemId = itemId;
    _inventoryView.MinimizeInventory(true, true);
    BackButtonManager.Instance.RemoveReceiver(ReturnToFriendSelect);

    // On present wrapped event, move the gift to fade out position
    _giftAnimator.GetComponent<AnimationEventReciever>().AddEventListener("complete", HandlePresentWrapped);
    _giftAnimator.SetBool("PackageGift", true);
  }

  /// <summary>
  /// Order: PanDown, then PanDownComplete, then SuckerDown, SuckerLowered (start sucking),
  /// SuckerSucked (SuckerUp trigger) and finally SuckerUp, which calls SendGift. Each listener is
  /// registered before the trigger that leads to its event.
  /// </summary>
  void HandlePresentWrapped() {
    _roomAnimator.GetComponent<AnimationEventReciever>().AddEventListener("PanDownComplete", () => {
      _giftSucker.GetComponent<AnimationEventReciever>().AddEventListener("SuckerLowered", () => {
        _giftSucker.SetTrigger("SuckerSuck");
        _giftAnimator.SetTrigger("StartSuckingGift");
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _suckerSuckAudioClip, 0.2f));
      });
      _giftSucker.GetComponent<AnimationEventReciever>().AddEventListener("SuckerSucked", () => {
        _giftSucker.SetTrigger("SuckerUp");
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _suckerMoveUpAudioClip));
      });
      _giftSucker.GetComponent<AnimationEventReciever>().AddEventListener("SuckerUp", SendGift);

      _giftSucker.SetTrigger("SuckerDown");
      EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _suckerMoveDownAudioClip));
    });
    _roomAnimator.SetTrigger("PanDown");
  }

  /// <summary>
  /// A moshling gift leaves the treehouse before the server call, while other items are consumed
  /// only on success. Clearing all three receivers ends this cycle, so the next selection registers
  /// a fresh chain.
  /// </summary>
  void SendGift() {
    if (_selectedItemType == ItemType.MOSHLING) {  //  if moshling
      _gameModel.MoshlingLibrary.GiftMoshling(_selectedItemId, _gameModel);  //  remove moshling from treehouse and move it into inventory
      _inventoryView.ForceMoshlingInventoryReload();
      Debug.Log("MOSHLING WaitForSeconds GIFTED");
    }

    _giftController.SendGift(_selectedFriend.code, _selectedItemType, _selectedItemId, HandleGiftSendResponse);

    _giftAnimator.GetComponent<AnimationEventReciever>().RemoveAllListeners();
    _giftSucker.GetComponent<AnimationEventReciever>().RemoveAllListeners();
    _roomAnimator.GetComponent<AnimationEventReciever>().RemoveAllListeners();
  }

  void SendItemUsedAnalytic(InventoryItemUsedAnalyticEvent analyticEvent) {
    EventManager.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.itemUsed, new Dictionary<string, object>{
      {"inventory_type", analyticEvent.currentInventory.ToString()},
      {"item_id", analyticEvent.itemName},
      {"method", analyticEvent.method},
      {"room_id", "Gifting"}
    }));
  }

  /// <summary>
  /// Back-button handler during item selection. It removes itself first, and its "complete"
  /// listener clears itself along with the room's other listeners before showing the picker again.
  /// </summary>
  void ReturnToFriendSelect() {
    BackButtonManager.Instance.RemoveReceiver(ReturnToFriendSelect);
    _inventoryView.MinimizeInventory(true, true);
    _roomAnimator.GetComponent<AnimationEventReciever>().AddEventListener("complete", () => {
      _roomAnimator.GetComponent<AnimationEventReciever>().RemoveAllListeners();
      _friendPickerView.Show();
    });
    _roomAnimator.SetTrigger("ZoomOut");
  }

  /// <summary>
  /// Sends both events so a tutorial from an earlier step does not stay on screen when the next one
  /// is triggered.
  /// </summary>
  void ClearExistingTutorials() {
    EventManager.Instance.TriggerEvent(new ClearTutorialEvent());
    EventManager.Instance.TriggerEvent(new EndTutorialEvent());
  }
}

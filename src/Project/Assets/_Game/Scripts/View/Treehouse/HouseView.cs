/*
 * Builds the treehouse view. Setup parents the house under the scene's "Content" scroll rect,
 * clones floors beyond the first two, raises the roof and grows the scroll area to match. It then
 * numbers the room previews per floor, wires the ground-floor room buttons and fills the home
 * plaque. Visiting mode closes the gift and kitchen doors, adds no tap handlers for those two
 * rooms and shows the visited treehouse's adopted moshling. SetOffLineStatus later opens or closes
 * the gift doors. Subclasses extend Setup after calling the base version.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HouseView : MonoBehaviour {
  [SerializeField] float _floorHeight = 2.7f;
  [SerializeField] float _scrollContentHeight = 560;
  [SerializeField] float _scrollHeightPerFloor = 108;
  [SerializeField] GameObject _giftRoomOffLineIcon;
  [SerializeField] Color _offLineColor;
  [SerializeField] protected List<GameObject> _doors;
  [SerializeField] protected List<HouseFloor> _floors;
  [SerializeField] GameObject _roof;
  [SerializeField] GroundRoomPreview _kitchenPreview;
  [SerializeField] GroundRoomPreview _entrancePreview;
  [SerializeField] GroundRoomPreview _giftRoomPreview;
  [SerializeField] HallPreview _hallPreview;
  [SerializeField] HomePlaque _homePlaque;
  HouseLockedRoomsModel _houseLockedRoomsModel;
  RectTransform _scrollContentRect;
  protected HouseType _houseType;
  bool _isVisiting;

  public virtual void Setup(bool isVisiting, HouseType houseType, MoshlingModel favouriteMoshling
      , TreehouseModel treehouseModel, MoshlingLibrary moshlingLibrary, InventoryModel inventoryModel) {
    _houseType = houseType;
    _isVisiting = isVisiting;

    // Needs an active object named "Content" with a RectTransform. Its height is reset to the base
    // value here, and extra floors then add to it.
    _scrollContentRect = GameObject.Find("Content").GetComponent<RectTransform>();
    _scrollContentRect.sizeDelta = new Vector2(_scrollContentRect.sizeDelta.x, _scrollContentHeight);
    transform.SetParent(_scrollContentRect, false);
    
    _houseLockedRoomsModel = new HouseLockedRoomsModel(treehouseModel, moshlingLibrary);
    // Floors must be added before the previews are set up, because SetupAllRoomsPreviews walks the
    // whole _floors list.
    SetupFloors(treehouseModel);
    SetupAllRoomsPreviews(inventoryModel, treehouseModel, moshlingLibrary, _houseLockedRoomsModel);
    SetupGroundRooms(favouriteMoshling);

    if (isVisiting) {
      // In visiting mode the model must be a VisitingTreehouseModel. The plaque then shows its
      // adopted moshling instead of the local library's.
      var visitingTreehouseModel = treehouseModel as VisitingTreehouseModel;
      CloseGiftDoors();
      CloseKitchenDoors();
      ShowHomePlaque(visitingTreehouseModel.AdoptedMoshling.moshlingInfo);
    } else {
      ShowHomePlaque(moshlingLibrary.GetAdoptedMoshling().moshlingInfo);
    }
    RefreshSortingLayers();

  }

  public void SetOffLineStatus(bool isOnline) {
    Debug.Log("[HouseView] SetOffLineStatus");
    if (isOnline) {
      OpenGiftDoors();
      _giftRoomOffLineIcon.SetActive(false);
    } else {
      CloseGiftDoors();
      _giftRoomOffLineIcon.SetActive(true);
    }
  }
  /// <summary>
  /// Index 0 of _doors is the gift-room door object and index 2 the kitchen one. Showing the object
  /// closes the doors.
  /// </summary>
  void CloseGiftDoors() {
    _doors[0].gameObject.SetActive(true);
  }

  void OpenGiftDoors() {
    _doors[0].gameObject.SetActive(false);
  }

  void CloseKitchenDoors() {
    _doors[2].gameObject.SetActive(true);
  }

  void RefreshSortingLayers() {
    // Turning the object off and on runs OnDisable and then OnEnable on it and its active
    // children.
    gameObject.SetActive(false);
    gameObject.SetActive(true);
  }

  void SetupFloors(TreehouseModel treehouseModel) {
    // Two floors are the base. For example, 4 total floors adds 2 clones, raises the roof by 2 ×
    // 2.7 = 5.4 and grows the scroll content from 560 to 776. Fewer than two floors gives a
    // negative count, so nothing is added.
    int extraFloorQuantity = treehouseModel.GetTotalFloors() - 2;
    for (int i = 0; i < extraFloorQuantity; i++) {
      AddExtraFloor();
    }
    PositionRoof();
    UpdateScrollContentSize(extraFloorQuantity);
  }

  void AddExtraFloor() {
    // Clones the current last floor, so each new floor sits one _floorHeight above the one before
    // it.
    HouseFloor floorPrefab = _floors[_floors.Count - 1];
    HouseFloor newFloor = Instantiate(floorPrefab, floorPrefab.transform.parent);
    var pos = newFloor.transform.localPosition;
    pos.y += _floorHeight;
    newFloor.transform.localPosition = pos;

    _floors.Add(newFloor);
  }

  void UpdateScrollContentSize(int extraFloorQuantity) {
    if (extraFloorQuantity > 0) {
      _scrollContentRect.sizeDelta = new Vector2(_scrollContentRect.sizeDelta.x
          , _scrollContentRect.sizeDelta.y + extraFloorQuantity * _scrollHeightPerFloor);
    }
  }

  void PositionRoof() {
    // Uses the final floor count, so it must run after all extra floors are added.
    if (_floors.Count > 2) {
      var pos = _roof.transform.localPosition;
      pos.y += _floorHeight * (_floors.Count - 2);
      _roof.transform.localPosition = pos;
    }
  }

  void SetupAllRoomsPreviews(InventoryModel itemInventory, TreehouseModel treehouseModel, MoshlingLibrary moshlingLibrary, HouseLockedRoomsModel houseLockedRoomsModel) {
    for (int i = 0; i < _floors.Count; i++) {
      _floors[i].SetupAllRoomsPreviews(i, itemInventory, treehouseModel, moshlingLibrary, houseLockedRoomsModel);
    }
  }

  public void UpdateAllRoomsPreviews() {
    for (int i = 0; i < _floors.Count; i++) {
      _floors[i].UpdateAllRoomsPreviews();
    }
  }

  void SetupGroundRooms(MoshlingModel favouriteMoshling) {
    // The entrance is always tappable, even when visiting. All three ground rooms send the fixed
    // arguments -1, OPEN and 0.
    _entrancePreview.Button.onClick.AddListener(() => {
      Singleton<EventManager>.Instance.TriggerEvent(new TreehouseTapOnRoomEvent(TreehouseRoomType.ENTRANCE_HALL, -1, RoomLockStatus.OPEN, 0));
    });
    if (!_isVisiting) {
      _giftRoomPreview.Button.onClick.AddListener(() =>{
        Singleton<EventManager>.Instance.TriggerEvent(new TreehouseTapOnRoomEvent(TreehouseRoomType.GIFT_ROOM, -1, RoomLockStatus.OPEN, 0));
      });
      _kitchenPreview.Button.onClick.AddListener(() =>{
        Singleton<EventManager>.Instance.TriggerEvent(new TreehouseTapOnRoomEvent(TreehouseRoomType.KITCHEN, -1, RoomLockStatus.OPEN, 0));
      });
    }

    _hallPreview.Setup(favouriteMoshling);
    // Swaps the entrance thumbnail only while the seasonal event named "twistmas" is active. A
    // missing scene object or component leaves the default thumbnail.
    if (SeasonalEventManager.Instance.IsSeasonActive && SeasonalEventManager.Instance.GetEventName() == "twistmas") {
      ChangeHallEntranceThumbnail();
    } 

  }

  void ChangeHallEntranceThumbnail() {
    Debug.LogWarning("[HouseView] ChangeHallEntranceThumbnail");
    var seasonalTreehouse = GameObject.Find("twistmas-treehouse");
    if (seasonalTreehouse != null) {
      var twistmasTreehouse = seasonalTreehouse.GetComponent<SeasonalTreehouse>();
      if (twistmasTreehouse != null) {
        _entrancePreview.ChangeDefaultThumbnail(twistmasTreehouse.GetHallEntranceThumbnailReplacement());
      }
    }
  }

  void ShowHomePlaque(MoshlingInfo AdoptedMoshling) {
    _homePlaque.SetName(AdoptedMoshling.moshlingName);
    _homePlaque.SetCodeDetails(AdoptedMoshling.code);
  }
}

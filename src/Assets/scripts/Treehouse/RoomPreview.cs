/*
 * Draws a thumbnail of one treehouse room. The wallpaper and floor come from the room's decoration
 * items; the preview then shows either the moshlings in the room with need icons, or a locked
 * panel with the number of moshlings required. Setup must run first: it caches the models, fetches
 * the room model, hooks the button to EnterRoom and calls UpdateInfo, which can be called again
 * later to refresh. A click reports the room number, lock status and requirement cached by the
 * last UpdateInfo.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
public class RoomPreview : MonoBehaviour
{
	[SerializeField] private AudioButton _button;
	[SerializeField] private Image _notificationIcon;
	[SerializeField] private Image _roomWallPaper;
	[SerializeField] private Image _roomFloor;
	[Header("Moshlings")]
	[SerializeField] private GameObject _moshlingsContainer;
	[SerializeField] private Image[] _moshlings;
	[Header("Needs")]
	[SerializeField] private GameObject _needsContainer;
	[SerializeField] private Image _food;
	[SerializeField] private Image _clean;
	[SerializeField] private Image _poo;
	[Header("Locked")]
	[SerializeField] private GameObject _lockedContainer;
	[SerializeField] private GameObject _moshlingsContainerLocked;
	[SerializeField] private Text _moshlingCountLabel;	
	private HouseLockedRoomsModel _houseLockedRoomsModel;
	private TreehouseModel _treehouseModel;
	private MoshlingLibrary _moshlingLibrary;
	private InventoryModel _itemInventory;
	private TreehouseRoomModel _treehouseRoomModel;
	private int _roomNumber;
	private RoomLockStatus _roomLockStatus;
	private int _moshlingsRequired;

	public void Setup(int roomNumber, InventoryModel itemInventory, TreehouseModel treehouseModel, MoshlingLibrary moshlingLibrary, HouseLockedRoomsModel houseLockedRoomsModel)
	{
		_roomNumber = roomNumber;
		_houseLockedRoomsModel = houseLockedRoomsModel;
		_itemInventory = itemInventory;
		_treehouseModel = treehouseModel;
		_moshlingLibrary = moshlingLibrary;
		// The room model is fetched once here and reused by later UpdateInfo calls and by the poo
		// check.
		_treehouseRoomModel = _treehouseModel.GetTreehouseRoomModel(_roomNumber);

		SetNotificationIcon(false);
		// Paired with the RemoveListener in OnDestroy.
		_button.onClick.AddListener(EnterRoom);

		UpdateInfo();
	}

	public void UpdateInfo()
	{
		LoadRoomDecorations();

		// Lock status and requirement are kept in fields because EnterRoom sends them on click,
		// not just for display.
		_roomLockStatus = _houseLockedRoomsModel.GetRoomLockStatus(_roomNumber);
		_moshlingsRequired = _houseLockedRoomsModel.GetMoshlingsRequired();

		if (_roomLockStatus == RoomLockStatus.OPEN)
		{
			ShowUnlockedPreview();
		}
		else
		{
			ShowLockedPreview();
		}
	}

	private void LoadRoomDecorations()
	{
		// The item's sprite name is looked up by the room's background id and loaded from the
		// thumbnail folder; a wall named W loads "Treehouse/wallThumbnails/W".
		string wallName = _itemInventory.GetItemModel(ItemType.DECORATION_WALL, _treehouseRoomModel.GetBackground()).sprite;
		_roomWallPaper.sprite = ItemLoader.GetSprite("Treehouse/wallThumbnails/" + wallName);

		string floorName = _itemInventory.GetItemModel(ItemType.DECORATION_FLOOR, _treehouseRoomModel.GetFloor()).sprite;
		_roomFloor.sprite = ItemLoader.GetSprite("Treehouse/floorThumbnails/" + floorName);
	}

	private void ShowUnlockedPreview()
	{
		ShowUnLockedPreview(true);

		List<int> moshlingsInRoom = GetMoshlingsInRoom();

		// Everything is hidden first, so thumbnails and icons from an earlier refresh don't linger
		// when the room now holds fewer moshlings or needs.
		HideAllMoshlingsThumbnails();
		HideAllNeedsThumbnails();

		SetupMoshlingsThumbnails(moshlingsInRoom);

		// While visiting, need icons stay hidden and only moshling thumbnails show.
		if (!_treehouseModel.IsVisiting)
		{
			SetupNeedsThumbnails(moshlingsInRoom);
		}
	}

	private void ShowUnLockedPreview(bool value)
	{
		_lockedContainer.SetActive(!value);
		_moshlingsContainer.SetActive(value);
		_needsContainer.SetActive(value);
	}

	private List<int> GetMoshlingsInRoom()
	{
		// Returns null rather than an empty list when the room has no entry, so callers check for
		// null.
		if (_treehouseModel.moshlingsInRooms.ContainsKey(_roomNumber))
		{
			return _treehouseModel.moshlingsInRooms[_roomNumber];
		}

		return null;
	}

	private void HideAllMoshlingsThumbnails()
	{
		for (int i = 0; i < _moshlings.Length; i++)
		{
			_moshlings[i].gameObject.SetActive(false);
		}
	}

	private void SetupMoshlingsThumbnails(List<int> moshlingsInRoom)
	{
		if (moshlingsInRoom == null)
		{
			return;
		}

		// Moshling i fills thumbnail slot i in order, so the list must not hold more ids than
		// _moshlings has images, or the indexing throws.
		for (int i = 0; i < moshlingsInRoom.Count; i++)
		{
			MoshlingInfo moshlingInfo = _moshlingLibrary.GetMoshlingInfo(moshlingsInRoom[i]);

			_moshlings[i].sprite = MoshlingLoader.GetThumbnail(moshlingInfo.filename);
			_moshlings[i].gameObject.SetActive(true);
		}
	}

	private void HideAllNeedsThumbnails()
	{
		_food.gameObject.SetActive(false);
		_clean.gameObject.SetActive(false);
		_poo.gameObject.SetActive(false);
	}

	private void SetupNeedsThumbnails(List<int> moshlingsInRoom)
	{
		// Poo is checked before the null return because it comes from the room model, so an empty
		// room can still show the poo icon.
		if (IsPooInRoom())
		{
			_poo.gameObject.SetActive(true);
		}

		if (moshlingsInRoom == null)
		{
			return;
		}

		if (IsSomeoneDirty(moshlingsInRoom))
		{
			_clean.gameObject.SetActive(true);
		}

		if (IsSomeoneHungry(moshlingsInRoom))
		{
			_food.gameObject.SetActive(true);
		}
	}

	private bool IsPooInRoom()
	{
		// Any amount above zero counts as poo.
		if (_treehouseRoomModel.GetPooAmount() > 0)
		{
			return true;
		}
		return false;
	}

	private bool IsSomeoneDirty(List<int> moshlingsInRoom)
	{
		for (int i = 0; i < moshlingsInRoom.Count; i++)
		{
			// The scan stops at the first moshling whose current need is DIRTY.
			if (_moshlingLibrary.GetMoshlingModel(moshlingsInRoom[i]).moshlingNeed == MoshlingNeed.DIRTY)
			{
				return true;
			}
		}
		return false;
	}

	private bool IsSomeoneHungry(List<int> moshlingsInRoom)
	{

		for (int i = 0; i < moshlingsInRoom.Count; i++)
		{
			if (_moshlingLibrary.GetMoshlingModel(moshlingsInRoom[i]).moshlingNeed == MoshlingNeed.HUNGRY)
			{
				return true;
			}
		}
		return false;
	}

	private void ShowLockedPreview()
	{
		// False hides the moshling and needs containers and shows the locked container.
		ShowUnLockedPreview(false);

		_moshlingsContainerLocked.SetActive(true);
		// The label shows the value from GetMoshlingsRequired, which takes no room number.
		_moshlingCountLabel.text = _moshlingsRequired.ToString();
	}

	private void EnterRoom()
	{
		// The room type sent is always UPPER_ROOM.
		Singleton<EventManager>.Instance.TriggerEvent(new TreehouseTapOnRoomEvent(TreehouseRoomType.UPPER_ROOM, _roomNumber, _roomLockStatus, _moshlingsRequired));
	}

	private void OnDestroy()
	{
		_button.onClick.RemoveListener(EnterRoom);
	}

	public void SetNotificationIcon(bool isOn)
	{
		// Setup turns the icon off, and other code switches it through this method.
		_notificationIcon.gameObject.SetActive(isOn);
	}
}

/*
 * Builds and edits one treehouse room from its model. Setup spreads the model's dirt count over
 * the room, unless visiting, and starts a coroutine that loads wall, door, window, floor and then
 * furniture before calling the load callback. Each furniture, decoration or dirt change is written
 * back to the model at once, furniture and dirt as '~'-joined serialized strings. Furniture drag
 * events flip the inventory highlight and, on drop, either return the item to the inventory or
 * keep it in the room on top. In visiting mode items get no drag listeners and are not tracked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
// <summary>
// Class containing the methods that create the TreehouseRoomView object -- the room that the player can edit where the animal will
// live. Also contains the methods for placing and saving items on the player's TreehouseRoomModel.
// </summary>
public class TreehouseRoomView : MonoBehaviour
{
	#region TreehouseRoom

	[Header("Decoration Instances")][SerializeField] private Image _background;
	[SerializeField] private Image _floor;
	[SerializeField] private Image _window;
	[SerializeField] private Image _windowFullHeight;
	[SerializeField] private Image _door;

	[Header("Audio")][SerializeField] private AudioClip _itemPlacedSound;
	[SerializeField] private AudioClip _decoChangedSound;

	[Header("Groups")][SerializeField] private Transform _furnitureGroup;
	[SerializeField] private Transform _dirtGroup;

	/// <summary>
	/// Upper bound on live dirt objects; requests beyond it are dropped in CreateDirtItemForRoom.
	/// </summary>
	private const int MAX_DIRT_ITEMS = 5;
	private TreehouseRoomModel _model;
	/// <summary>
	/// Editable furniture in save order: index 0 is the item drawn on top.
	/// </summary>
	private List<TreehouseRoomItem> _roomItems;
	private List<TreehouseDirt> _dirtInstances;
	/// <summary>
	/// Tracks whether the inventory is highlighted, so hover and unhighlight events fire once per
	/// change rather than on every drag update.
	/// </summary>
	private bool _highlightedInventory;
	private Sprite[] _pooSprites;
	private System.Action _onLoadFinishedCallBack;
	private InventoryView _inventoryView;
	private bool _isVisiting;

	#endregion

	/// <summary>
	/// Construct a room object using the TreehouseRoomModel for the current player and the InventoryView. 
	/// </summary>
	/// <param name="model"> TreehouseRoomModel of the current player</param>
	/// <param name="itemInventory"> InventoryModel of the current player.</param>
	/// <param name="inventoryView">  InventoryView of the current player.</param>
	/// <param name="isVisiting">Boolean variable for whether or not the player is visiting a player.
	/// If so, then all items in the room cannot be changed.</param>
	public void Setup(InventoryView inventoryView, bool isVisiting, TreehouseRoomModel model, InventoryModel itemInventory, Sprite[] pooSprites, System.Action onLoadFinishedCallBack)
	{
		_inventoryView = inventoryView;
		_isVisiting = isVisiting;
		_onLoadFinishedCallBack = onLoadFinishedCallBack;
		_model = model;
		_pooSprites = pooSprites;
		_roomItems = new List<TreehouseRoomItem>();
		_dirtInstances = new List<TreehouseDirt>();

		if (!_isVisiting)
		{
			PlaceDirtInRoom(true, Vector3.zero);
		}
		StartCoroutine(LoadRoomLayout(itemInventory));
		// The last-seen mark is set right away, before the coroutine has finished loading.
		model.SetLastSeen();
	}

	/// <summary>
	/// Destroy the objects containing the items saved in the TreehouseRoom.
	/// </summary>
	public void Destroy()
	{
		if (_furnitureGroup != null)
		{
			// Unity's Destroy is deferred to the end of the frame, so childCount stays the same
			// during the loop and every child is visited.
			for (var i = 0; i < _furnitureGroup.childCount; i++)
			{
				Destroy(_furnitureGroup.GetChild(i).gameObject);
			}
		}
		if (_dirtGroup != null)
		{
			for (var i = 0; i < _dirtGroup.childCount; i++)
			{
				Destroy(_dirtGroup.GetChild(i).gameObject);
			}
		}

		_background.sprite = null;
		_floor.sprite = null;
		_window.sprite = null;
		_door.sprite = null;
	}

	#region decorations

	public void ChangeDecoration(ItemType type, int itemID, Sprite itemSprite, bool fullHeight, System.Action<int> handlePlacedCallback)
	{
		switch (type)
		{
			case ItemType.DECORATION_DOOR:
				// The callback gets the id being replaced before the setter overwrites it:
				// replacing door 3 with door 7 passes 3, then stores 7.
				handlePlacedCallback(_model.GetDoor());
				ChangeDoor(itemID, itemSprite);
				break;
			case ItemType.DECORATION_WINDOW:
				handlePlacedCallback(_model.GetWindow());
				ChangeWindow(itemID, itemSprite, fullHeight);
				break;
			case ItemType.DECORATION_WALL:
				handlePlacedCallback(_model.GetBackground());
				ChangeBackground(itemID, itemSprite);
				break;
			case ItemType.DECORATION_FLOOR:
				handlePlacedCallback(_model.GetFloor());
				ChangeFloor(itemID, itemSprite);
				break;
		}
		Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _decoChangedSound, 1));
		// Decoration ids were already stored by the Change methods; this rewrites the furniture
		// string as well.
		SaveRoomLayout();
	}

	#endregion

	#region dirt

	/// <summary>
	/// Place <see cref="TreehouseDirt"/> in room. If randomlyPlace is true, then the method places
	/// the pieces randomly in the room according to the model. Otherwise, places dirt at position.
	/// </summary>
	/// <param name="randomlyPlace"></param>
	/// <param name="position"></param>
	public void PlaceDirtInRoom(bool randomlyPlace, Vector3 position)
	{
		// The random path reads the model's count but does not save dirt; with a count of 8, only
		// 5 objects are made because of the cap.
		if (randomlyPlace)
		{
			var pooAmount = _model.GetPooAmount();
			for (var i = 0; i < pooAmount; i++)
			{
				CreateDirtItemForRoom(GetRandomDirtPosition());
			}
			return;
		}
		CreateDirtItemForRoom(position);
		SaveRoomDirt();
	}

	public void PlaceItemInRoom(GameObject item, Vector3 position)
	{
		// The item is moved into the dirt group at the given world position, then its local y and
		// z are zeroed so it sits on the group's baseline and keeps only its x.
		item.transform.SetParent(_dirtGroup, false);
		item.transform.position = position;
		item.transform.SetLocalY(0);
		item.transform.SetLocalZ(0);
	}

	private void CreateDirtItemForRoom(Vector3 position)
	{
		if (_dirtInstances.Count >= MAX_DIRT_ITEMS) { return; }

		var dirt = Instantiate(Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES,
		  "shared_treehouse", "Dirt")).GetComponent<TreehouseDirt>();
		dirt.transform.SetParent(_dirtGroup, false);
		dirt.transform.localPosition = position;
		dirt.Setup(this, _pooSprites);
		_dirtInstances.Add(dirt);
	}

	/// <summary>
	/// Decrease dirt count by one. trigger a fancy particle effect.
	/// </summary>
	/// <param name="treehouseDirt"></param>
	public void OnDirtDestroy(TreehouseDirt treehouseDirt)
	{
		// The model count is reduced, the remaining dirt is saved, and then three rewards are
		// spawned at the dirt's position and the removal is reported.
		_model.SetPooAmount(_model.GetPooAmount() - 1);
		_dirtInstances.Remove(treehouseDirt);
		SaveRoomDirt();
		Singleton<EventManager>.Instance.TriggerEvent(new SpawnRoxEvent(treehouseDirt.transform, 3, "Treehouse-Poo"));
		Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.TREEHOUSE_DIRT_REMOVED, new Dictionary<string, object>()));
	}

	#endregion

	#region roomItems

	public void AddNewRoomItem(InventoryItemIconView itemView, bool dragging)
	{
		var itemRectTransform = itemView.ObjectRectTransform;
		// The inventory icon's object becomes the room item; only the icon view component is
		// destroyed further down, not its GameObject.
		var roomItem = itemView.gameObject.AddComponent<TreehouseRoomItem>();

		itemRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
		itemRectTransform.anchorMax = new Vector2(0.5f, 0.5f);

		// Add item to room group.
		itemRectTransform.SetParent(_furnitureGroup.transform, false);
		// Set while dragging so that the first drag update away from the inventory turns the
		// highlight off.
		_highlightedInventory = true;
		roomItem.Setup(itemView.itemModel, dragging);

		if (!dragging)
		{
			// Placed at the horizontal centre, raised by half its height above the group's y: a
			// 200-high item with group y 0 sits at y 100.
			itemRectTransform.localPosition = new Vector3(0, _furnitureGroup.transform.localPosition.y + (itemRectTransform.rect.height * 0.5f));
			itemRectTransform.SetParent(_furnitureGroup.transform, true);
			_highlightedInventory = false;
			PlayItemPlacedSound();
		}
		else
		{
			// A dragged new item plays the placed sound on its first drop; OnItemDragEnd removes
			// this listener after it.
			roomItem.onStopDrag.AddListener(PlayItemPlacedSound);
		}

		SetupRoomItem(roomItem);
		Destroy(itemView);
		// Saving follows SetupRoomItem, so the new item is already in _roomItems and gets
		// serialized.
		SaveRoomLayout();
	}

	private void SetupExistingRoomItem(string data, InventoryModel itemInventory)
	{
		var roomItemPrefab = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_treehouse", "RoomItem").GetComponent<TreehouseRoomItem>();
		var roomItem = Instantiate(roomItemPrefab);
		roomItem.transform.SetParent(_furnitureGroup.transform, false);
		roomItem.transform.SetAsLastSibling();
		SetupRoomItem(roomItem);
		// The item is registered before Deserialize, so its drag listeners are in place once it
		// gets its data.
		roomItem.Deserialize(data, itemInventory, _isVisiting);
	}

	private void SetupRoomItem(TreehouseRoomItem item)
	{
		// Visiting rooms leave items without listeners and out of _roomItems, so they are never
		// dragged, toggled or saved.
		if (_isVisiting) { return; }

		item.onStartDrag.AddListener(() => { Singleton<EventManager>.Instance.TriggerEvent(new RoomItemMovedEvent()); });
		item.onUpdateDrag.AddListener(() => { OnItemDragUpdate(item); });
		item.onStopDrag.AddListener(() => { OnItemDragEnd(item); });
		_roomItems.Add(item);
	}

	private void PlayItemPlacedSound()
	{
		Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _itemPlacedSound, 1f));
	}

	private void OnItemDragUpdate(TreehouseRoomItem item)
	{
		if (_inventoryView.IsMouseOverInventory())
		{
			if (!_highlightedInventory)
			{
				_highlightedInventory = true;
				Singleton<EventManager>.Instance.TriggerEvent(new InventoryHoverEvent(InventoryType.FURNITURE));
			}
		}
		else if (_highlightedInventory)
		{
			Singleton<EventManager>.Instance.TriggerEvent(new HighlightInventoryEvent(false));
			_highlightedInventory = false;
		}
	}

	private void OnItemDragEnd(TreehouseRoomItem item)
	{
		// The item is taken out first. Dropped over the inventory it is not added back, so the
		// save leaves it out; otherwise it goes to the front of the list and becomes the last
		// sibling, drawn on top.
		_roomItems.Remove(item);
		if (_inventoryView.IsMouseOverInventory())
		{
			Singleton<EventManager>.Instance.TriggerEvent(new ReturnFurnitureToInventoryEvent(item));
		}
		else
		{
			Singleton<EventManager>.Instance.TriggerEvent(new ChangeMinimizeEvent(false, true));
			_roomItems.Insert(0, item);
			item.transform.SetParent(_furnitureGroup.transform, true);
			item.transform.SetAsLastSibling();
		}
		Singleton<EventManager>.Instance.TriggerEvent(new HighlightInventoryEvent(false));
		_highlightedInventory = false;
		SaveRoomLayout();
		// Without this, the placed sound added for a new item would play again on each later drop.
		item.onStopDrag.RemoveListener(PlayItemPlacedSound);
	}

	public void ToggleItemDragging(bool enabled)
	{
		foreach (var roomItem in _roomItems)
		{
			// Both the item's own drag flag and the component itself are switched.
			roomItem.localDraggingEnabled = enabled;
			roomItem.enabled = enabled;
		}
	}

	#endregion

	#region decoration

	public void ChangeBackground(int itemID, Sprite sprite)
	{
		// Wall and floor images are looked up again by name under their "Placed" folders, while
		// door and window use the sprite as given.
		_background.sprite = ItemLoader.GetSprite("Treehouse/wallPlaced" + "/" + sprite.name);
		_model.SetBackground(itemID);
	}

	public void ChangeFloor(int itemID, Sprite sprite)
	{
		_floor.sprite = ItemLoader.GetSprite("Treehouse/floorPlaced" + "/" + sprite.name);
		_model.SetFloor(itemID);
	}

	public void ChangeDoor(int itemID, Sprite sprite)
	{
		_door.sprite = sprite;
		_model.SetDoor(itemID);
	}

	public void ChangeWindow(int itemID, Sprite sprite, bool full)
	{
		// The full-height flag is stored and decides which of the two window images is shown; the
		// other is hidden.
		_model.SetFullHeightWindow(full);
		if (full)
		{
			_windowFullHeight.gameObject.SetActive(true);
			_window.gameObject.SetActive(false);
			_windowFullHeight.sprite = sprite;
			_model.SetWindow(itemID);
		}
		else
		{
			_window.gameObject.SetActive(true);
			_windowFullHeight.gameObject.SetActive(false);
			_window.sprite = sprite;
			_model.SetWindow(itemID);
		}
	}

	#endregion

	#region save_load

	private IEnumerator<YieldInstruction> LoadRoomLayout(InventoryModel itemInventory)
	{
		_background.sprite = ItemLoader.GetSprite("Treehouse/wallPlaced" + "/" + itemInventory.GetItemModel(ItemType.DECORATION_WALL, _model.GetBackground()).sprite);
		// Each decoration is set in its own step, with 0.05 s waits between them.
		yield return new WaitForSeconds(.05f);
		_door.sprite = ItemLoader.GetSprite(itemInventory.GetItemModel(ItemType.DECORATION_DOOR, _model.GetDoor()).GetSpriteFilePath());
		yield return new WaitForSeconds(.05f);
		var windowSprite = ItemLoader.GetSprite(itemInventory.GetItemModel(ItemType.DECORATION_WINDOW, _model.GetWindow()).GetSpriteFilePath());
		// ChangeWindow also writes the same window id and flag back into the model.
		ChangeWindow(_model.GetWindow(), windowSprite, _model.GetFullHeightWindow());
		yield return new WaitForSeconds(.05f);
		_floor.sprite = ItemLoader.GetSprite("Treehouse/floorPlaced" + "/" + itemInventory.GetItemModel(ItemType.DECORATION_FLOOR, _model.GetFloor()).sprite);
		yield return new WaitForSeconds(.05f);

		if (!string.IsNullOrEmpty(_model.GetRoomFurniture()))
		{
			// Items are stored '~'-separated with the topmost first; building them in reverse,
			// each as the last sibling, leaves the first stored item on top. For "A~B~C", C is
			// made first and A last.
			var dataArray = _model.GetRoomFurniture().Split('~');
			for (var i = dataArray.Length - 1; i >= 0; i--)
			{
				SetupExistingRoomItem(dataArray[i], itemInventory);
			}
		}
		// The callback runs after loading whether or not any furniture was stored.
		_onLoadFinishedCallBack();
	}

	/// <summary>
	/// <see cref="Serialize"/> every item in the room and save them.
	/// </summary>
	private void SaveRoomLayout()
	{
		var serializedRoomItems = new string[_roomItems.Count];
		for (var i = 0; i < _roomItems.Count; i++)
		{
			serializedRoomItems[i] = _roomItems[i].Serialize();
		}
		// An empty room stores a count of 0 and an empty string.
		_model.SetRoomFurniture(_roomItems.Count, string.Join("~", serializedRoomItems));
	}


	/// <summary>
	/// <see cref="serialize"/> every dirt instance in the room and save them.
	/// </summary>
	private void SaveRoomDirt()
	{
		var serializedRoomDirts = new string[_dirtInstances.Count];
		for (var i = 0; i < _dirtInstances.Count; i++)
		{
			serializedRoomDirts[i] = _dirtInstances[i].serialize();
		}
		// Dirt is written through a separate model setter, using the same '~' join as furniture.
		_model.SetTemporaryDirtPersist(string.Join("~", serializedRoomDirts));
	}

	#endregion

	private Vector3 GetRandomDirtPosition()
	{
		// Positions are local to the dirt group: x from −320 to 320, y from −10 to 15.
		var x = Random.Range(-320f, 320f);
		var y = Random.Range(-10f, 15f);
		// placing at 0 z for effective sorting.
		return new Vector3(x, y, 0);
	}
}

/*
 * Represents one storey of the house. It picks one random stone layout, tints its wall and stones,
 * and numbers and refreshes its room previews.
 */
using UnityEngine;

public class HouseFloor : MonoBehaviour {
  [SerializeField] RoomPreview[] _rooms;
  [SerializeField] StonesView[] _stonesSchemes;
  [SerializeField] SpriteRenderer _wallSprite;
  StonesView _stonesView;

  public void SetRandomStones() {
    for (int i = 0; i < _stonesSchemes.Length; i++) {
      _stonesSchemes[i].gameObject.SetActive(false);
    }
    // With int arguments, Random.Range excludes the upper bound, so any scheme index from 0 to
    // Length - 1 can be picked.
    int scheme = Random.Range(0, _stonesSchemes.Length);
    _stonesView = _stonesSchemes[scheme];
    _stonesView.gameObject.SetActive(true);
  }

  /// <summary>
  /// Uses the scheme picked by SetRandomStones, so that method must run first.
  /// </summary>
  public void SetColor(Color wallColor, Color stonesColor) {
    _wallSprite.color = wallColor;
    _stonesView.SetColor(stonesColor);
  }

  public void SetupAllRoomsPreviews(int floorNumber, InventoryModel itemInventory, TreehouseModel treehouseModel, MoshlingLibrary moshlingLibrary, HouseLockedRoomsModel houseLockedRoomsModel) {
    // Starts one below the floor's first id and increments before each use. For example, floor 2
    // with 3 rooms gives ids 6, 7 and 8.
    int roomId = floorNumber * _rooms.Length - 1;
    for (int i = 0; i < _rooms.Length; i++) {
      roomId++;
      _rooms[i].Setup(roomId, itemInventory, treehouseModel, moshlingLibrary, houseLockedRoomsModel);
    }
  }

  public void UpdateAllRoomsPreviews() {
    for (int i = 0; i < _rooms.Length; i++) {
      _rooms[i].UpdateInfo();
    }
  }
}

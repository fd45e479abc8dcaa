/*
 * A gold house variant. After the base setup it paints all eight closed door leaves with one
 * serialized gold colour. These renderers are its own fields and are not shared with
 * HouseColorView.
 */
using UnityEngine;

public class HouseViewGold : HouseView {
  /// <summary>
  /// Defaults to white, which leaves the door sprites' colours unchanged until another colour is
  /// set in the inspector.
  /// </summary>
  [SerializeField] Color _goldColor = Color.white;
  [Header("Gates")]
  [Header("LeftDoors")]
  [SerializeField] SpriteRenderer _doorLeftClosedLeft;
  [SerializeField] SpriteRenderer _doorRightClosedLeft;
  [Header("CentralDoors")]
  [SerializeField] SpriteRenderer _doorLeftClosedCentral;
  [SerializeField] SpriteRenderer _doorRightClosedCentral;
  [Header("RightDoors")]
  [SerializeField] SpriteRenderer _door1LeftClosedRight;
  [SerializeField] SpriteRenderer _door1RightClosedRight;
  [SerializeField] SpriteRenderer _door2LeftClosedRight;
  [SerializeField] SpriteRenderer _door2RightClosedRight;

  public override void Setup(bool isVisiting, HouseType houseType, MoshlingModel favouriteMoshling
      , TreehouseModel treehouseModel, MoshlingLibrary moshlingLibrary, InventoryModel inventoryModel) {
    base.Setup(isVisiting, houseType, favouriteMoshling, treehouseModel, moshlingLibrary, inventoryModel);
    SetGoldDoors();
  }

  void SetGoldDoors() {
    Debug.Log("[HouseColorView] SetGoldDoors");
    // Every one of these renderers must be assigned, since each is written without a null check.
    _doorLeftClosedLeft.color = _goldColor; 
    _doorRightClosedLeft.color = _goldColor;
    _doorLeftClosedCentral.color = _goldColor; 
    _doorRightClosedCentral.color = _goldColor;
    _door1LeftClosedRight.color = _goldColor;
    _door1RightClosedRight.color = _goldColor;
    _door2LeftClosedRight.color = _goldColor;
    _door2RightClosedRight.color = _goldColor;
  }
}

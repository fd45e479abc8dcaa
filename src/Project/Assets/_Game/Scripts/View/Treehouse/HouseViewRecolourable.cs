/*
 * A recolourable house variant. After the base setup it gives every floor, cloned ones included, a
 * random stone layout and then applies the HouseType colour scheme.
 */
using UnityEngine;

public class HouseViewRecolourable : HouseView {
  [SerializeField] HouseColorView _houseColorView;

  public override void Setup(bool isVisiting, HouseType houseType, MoshlingModel favouriteMoshling
      , TreehouseModel treehouseModel, MoshlingLibrary moshlingLibrary, InventoryModel inventoryModel) {
    base.Setup(isVisiting, houseType, favouriteMoshling, treehouseModel, moshlingLibrary, inventoryModel);
    SetHouseColor();
  }

  void SetHouseColor() {
    for (int i = 0; i < _floors.Count; i++) {
      // Must come before SetupHouseColor, because floor colouring paints the chosen stones.
      _floors[i].SetRandomStones();
    }
    _houseColorView.SetupHouseColor(_floors, _houseType);
  }
}

/*
 * A read-only view of another player's treehouse: it skips needs and saving, and takes the floor
 * count, favourite and adopted moshling from SetupVisitingInfo rather than from the inventory and
 * library.
 */
using UnityEngine;

public class VisitingTreehouseModel : TreehouseModel
{
    private int _totalFloors;
    private MoshlingModel _favoriteMoshling;
    private MoshlingModel _adoptedMoshling;

    /// <summary>
    /// The base constructor runs first and calls the overridden InitNeeds and GetTotalFloors.
    /// _totalFloors is still 0 at that point, so no padding rooms are added and needsModel stays
    /// null.
    /// </summary>
    public VisitingTreehouseModel(string serializedTreehouseData, string serializedTreehouseMoshlings, int favouriteID, InventoryModel inventoryModel, MoshlingLibrary moshlingLibrary) : base(serializedTreehouseData, serializedTreehouseMoshlings, favouriteID, inventoryModel, moshlingLibrary)
    {
        IsVisiting = true;
    }

    /// <summary>
    /// Must be called after construction, before floors, favourite or adopted moshling are read;
    /// until then they are 0 and null.
    /// </summary>
    public void SetupVisitingInfo(MoshlingModel visitingHouseFavoriteMoshling, int totalFloors, MoshlingModel adoptedMoshling)
    {
        _totalFloors = totalFloors;
        _favoriteMoshling = visitingHouseFavoriteMoshling;
        _adoptedMoshling = adoptedMoshling;
    }

    protected override void InitNeeds(InventoryModel inventoryModel, MoshlingLibrary moshlingLibrary)
    {
        Debug.Log("[VisitingTreehouseModel] Only Visiting, no needs activated...");
    }
    public override void Serialize()
    {
        Debug.Log("[VisitingTreehouseModel] Only Visiting, don't serialize....");
    }
    public override MoshlingModel FavouriteMoshling { get { return _favoriteMoshling; } }
    public override int GetTotalFloors()
    {
        return _totalFloors;
    }

    public MoshlingModel AdoptedMoshling
    {
        get { return _adoptedMoshling; }
    }


}

/*
 * Builds inventory contents exactly like its base class, but its SaveInventory override does
 * nothing, so changes are not persisted through it.
 */
using UnityEngine;

public class DummyInventory : InventoryModel
{
    public DummyInventory(string serializedData, MoshlingLibrary moshlingLibrary, 
            ItemLibrary itemLibrary, MoshlingModel adoptedMoshling, string serializedTreehouseMoshlings)
            : base(serializedData, moshlingLibrary, itemLibrary, adoptedMoshling, serializedTreehouseMoshlings) {
    }

    public override void SaveInventory() {
        // do nothing
    }
}

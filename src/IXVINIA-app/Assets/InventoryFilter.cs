/*
 * Keeps at most one filter type and optional parameter per inventory type, in two dictionaries
 * that are always added to and removed from together so their keys match. Callers register filters
 * per type, per array, or for all eight filterable inventories at once. They then query with
 * HasFilterFor before reading the type or parameter.
 */
using System.Collections.Generic;

public class InventoryFilter
{
    /// <summary>
    /// Only these inventory types are covered by FilterAll; any other type gets a filter only
    /// through an explicit AddFilter call.
    /// </summary>
    private InventoryType[] FILTERABLE_INVENTORIES = { 
        InventoryType.MOSHLINGS, 
        InventoryType.DOORS, 
        InventoryType.FLOORS, 
        InventoryType.FOOD, 
        InventoryType.FURNITURE, 
        InventoryType.POTIONS, 
        InventoryType.WALLPAPERS, 
        InventoryType.WINDOWS
    };

    private Dictionary<InventoryType, InventoryFilterType> _filterTypes = new Dictionary<InventoryType, InventoryFilterType>();
    private Dictionary<InventoryType, object> _filterParams = new Dictionary<InventoryType, object>();

    public void AddFilter(InventoryType inventoryType, InventoryFilterType filterType, object filterParam = null) {
        // Dictionary.Add throws ArgumentException if this type already has a filter, so call
        // RemoveFilter first to replace one.
        _filterTypes.Add(inventoryType, filterType);
        _filterParams.Add(inventoryType, filterParam);
    }

    /// <summary>
    /// Adds the filters one at a time, so a duplicate partway through throws after the earlier
    /// types are already filtered.
    /// </summary>
    public void AddFilter(InventoryType[] inventoryTypes, InventoryFilterType filterType, object filterParam = null) {
        for (int i = 0; i < inventoryTypes.Length; i++) {
            AddFilter(inventoryTypes[i], filterType, filterParam);
        }
    }

    /// <summary>
    /// Throws if any of the eight types already has a filter, leaving the ones before it added.
    /// </summary>
    public void FilterAll(InventoryFilterType filterType, object filterParam = null) {
        AddFilter(FILTERABLE_INVENTORIES, filterType, filterParam);
    }

    /// <summary>
    /// Removing a type that has no filter is a harmless no-op for both dictionaries.
    /// </summary>
    public void RemoveFilter(InventoryType inventoryType) {
        _filterTypes.Remove(inventoryType);
        _filterParams.Remove(inventoryType);
    }

    public bool HasFilterFor(InventoryType inventoryType) {
        return _filterTypes.ContainsKey(inventoryType);
    }

    /// <summary>
    /// The indexer throws KeyNotFoundException for an unfiltered type; check HasFilterFor first.
    /// </summary>
    public InventoryFilterType GetFilterType(InventoryType inventoryType) {
        return _filterTypes[inventoryType];
    }

    public object GetFilterParam(InventoryType inventoryType) {
        return _filterParams[inventoryType];
    }
}

/*
 * Tells listeners which inventory type the pointer is over.
 */
using UnityEngine;

public class InventoryHoverEvent : IEvent
{
    public const string NAME = "InventoryHoverEvent";

    public readonly InventoryType inventoryType;

    public InventoryHoverEvent(InventoryType inventoryType) {
        this.inventoryType = inventoryType;
    }

    public string GetName() {
        return NAME;
    }
}

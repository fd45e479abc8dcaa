/*
 * Carries which inventory type to switch to, identified to listeners by its constant name.
 */
using UnityEngine;

public class ChangeInventoryEvent : IEvent
{
    public const string NAME = "ChangeInventoryEvent";

    public readonly InventoryType inventoryType;

    public ChangeInventoryEvent(InventoryType inventoryType) {
        this.inventoryType = inventoryType;
    }

    public string GetName() {
        return NAME;
    }
}

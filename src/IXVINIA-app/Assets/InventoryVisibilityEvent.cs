/*
 * Reports whether the inventory became visible or hidden, and which inventory type was showing at
 * that moment.
 */
using UnityEngine;

public class InventoryVisibilityEvent : IEvent
{
    public const string NAME = "InventoryVisibilityEvent";

    public readonly bool visible;
    public readonly InventoryType currentInventory;

    public InventoryVisibilityEvent(bool visible, InventoryType currentInventory) {
        this.visible = visible;
        this.currentInventory = currentInventory;
    }

    public string GetName() {
        return NAME;
    }
}

/*
 * Analytics payload for an item used from an inventory, recording how it was used as text.
 */
using UnityEngine;

public class InventoryItemUsedAnalyticEvent : IEvent
{
    public const string NAME = "InventoryItemUsedAnalyticEvent";

    public readonly InventoryType currentInventory;
    public readonly string itemName;
    public readonly string method;

    public InventoryItemUsedAnalyticEvent(InventoryType currentInventory, string itemName, bool dragged) {
        this.currentInventory = currentInventory;
        this.itemName = itemName;
        // A dragged item is recorded as "DRAG"; any other use, such as a tap, is recorded as
        // "TAP".
        this.method = dragged ? "DRAG" : "TAP";
    }

    public string GetName() {
        return NAME;
    }
}

/*
 * Announces an inventory item being used, by drag or otherwise, passing its icon view; listeners
 * report the outcome through onComplete.
 */
using System;
using UnityEngine;

public class ItemUsedEvent : IEvent
{
    public const string NAME = "ItemUsedEvent";

    public readonly InventoryItemIconView itemView;
    public readonly ItemType itemType;
    public readonly bool dragging;

    public readonly Action<bool> onComplete;

    public ItemUsedEvent(InventoryItemIconView itemView, ItemType itemType, bool dragging, Action<bool> onComplete) {
        this.itemView = itemView;
        this.itemType = itemType;
        this.dragging = dragging;

        this.onComplete = onComplete;
    }

    public string GetName() {
        return NAME;
    }
}

/*
 * Carries a prize to show: the item type and ID, a quantity that defaults to 1, and an optional
 * callback for when the reward animation completes.
 */
using System;

public class ShowPrizeRewardEvent : IEvent
{
    public readonly ItemType itemType;
    public readonly int itemID;
    public readonly int itemQuantity;
    public readonly Action onAnimCompleted;

    public ShowPrizeRewardEvent(ItemType itemType, int itemID, int itemQuantity = 1, Action onAnimCompleted = null)
    {
        this.itemType = itemType;
        this.itemID = itemID;
        this.itemQuantity = itemQuantity;
        this.onAnimCompleted = onAnimCompleted;
    }

    public string GetName()
    {
        return this.GetType().ToString();
    }
}

/*
 * Announces that a gift is used; the receiver calls onGiftOpened once the gift has been opened.
 */
using System;
using UnityEngine;

public class GiftUsedEvent : IEvent
{
    public const string NAME = "GiftUsedEvent";

    public readonly GiftModel giftModel;
    public readonly Action onGiftOpened;

    public GiftUsedEvent(GiftModel giftModel, Action onGiftOpened) {
        this.giftModel = giftModel;
        this.onGiftOpened = onGiftOpened;
    }

    public string GetName() {
        return NAME;
    }
}

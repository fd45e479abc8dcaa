/*
 * Reports a potion being let go, with its id, object and whether it was dragged; listeners return
 * a boolean result through onReleasedCallback.
 */
using System;
using UnityEngine;

public class PotionReleasedEvent : IEvent
{
    public const string NAME = "PotionReleasedEvent";

    public readonly int potionID;
    public readonly GameObject potionObject;
    public readonly bool dragged;

    public readonly Action<bool> onReleasedCallback;


    public PotionReleasedEvent(int potionID, GameObject potionObject, bool dragged, Action<bool> onReleasedCallback) {
        this.potionID = potionID;
        this.potionObject = potionObject;
        this.dragged = dragged;
        this.onReleasedCallback = onReleasedCallback;
    }

    public string GetName() {
        return NAME;
    }
}

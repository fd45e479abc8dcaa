/*
 * Reports a food item being let go, with its id, object and whether it was dragged; listeners
 * answer through onReleasedCallback with a boolean result.
 */
using System;
using UnityEngine;

public class FoodReleasedEvent : IEvent
{
    public const string NAME = "FoodReleasedEvent";

    public readonly int foodID;
    public readonly GameObject foodObject;
    public readonly bool dragged;

    public readonly Action<bool> onReleasedCallback;


    public FoodReleasedEvent(int foodID, GameObject foodObject, bool dragged, Action<bool> onReleasedCallback) {
        this.foodID = foodID;
        this.foodObject = foodObject;
        this.dragged = dragged;
        this.onReleasedCallback = onReleasedCallback;
    }

    public string GetName() {
        return NAME;
    }
}

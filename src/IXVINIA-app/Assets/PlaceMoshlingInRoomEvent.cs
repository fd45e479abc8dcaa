/*
 * Requests placing a moshling in the room at a 3D drop position, with a 2D return position also
 * carried. Listeners report the resulting item, or its absence, through onComplete.
 */
using System;
using UnityEngine;

public class PlaceMoshlingInRoomEvent : IEvent
{
    public const string NAME = "PlaceMoshlingInRoomEvent";

    public readonly int moshlingID;
    public readonly Vector3 dropPosition;
    public readonly Vector2 returnPosition;
    
    public readonly Action<ItemModel> onComplete;

    public PlaceMoshlingInRoomEvent(int moshlingID, Vector3 dropPosition, Vector2 returnPosition, Action<ItemModel> onComplete) {
        this.moshlingID = moshlingID;
        this.dropPosition = dropPosition;
        this.returnPosition = returnPosition;

        this.onComplete = onComplete;
    }
    
    public string GetName() {
        return NAME;
    }
    
}

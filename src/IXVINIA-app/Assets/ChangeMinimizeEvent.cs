/*
 * Signals a minimize or restore; the optional second flag, false by default, marks requests raised
 * by a room item.
 */
using UnityEngine;

public class ChangeMinimizeEvent : IEvent
{
    public const string NAME = "ChangeMinimizeEvent";

    public readonly bool minimize;
    public readonly bool isEventComingFromRoomItem;

    public ChangeMinimizeEvent(bool minimize, bool isEventComingFromRoomItem = false) {
        this.minimize = minimize;
        this.isEventComingFromRoomItem = isEventComingFromRoomItem;
    }

    public string GetName() {
        return NAME;
    }
}

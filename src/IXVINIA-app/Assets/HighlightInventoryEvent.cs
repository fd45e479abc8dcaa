/*
 * Asks listeners to show or hide the inventory highlight, according to show.
 */
using UnityEngine;

public class HighlightInventoryEvent : IEvent
{
    public const string NAME = "HighlightInventoryEvent";

    public readonly bool show;

    public HighlightInventoryEvent(bool show) {
        this.show = show;
    }

    public string GetName() {
        return NAME;
    }
}

/*
 * Defines two parameterless events, each identified by its constant name, that ask the map to play
 * or stop its sound effects.
 */
using UnityEngine;

public class PlayMapSfxEvent : IEvent {
    public const string NAME = "PlayMapSfxEvent";

    public string GetName() {
        return NAME;
    }
}

public class StopMapSfxEvent : IEvent {
    public const string NAME = "StopMapSfxEvent";
   
    public string GetName() {
        return NAME;
    }
}

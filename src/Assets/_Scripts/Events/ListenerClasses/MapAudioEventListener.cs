/*
 * Relays map sound-effect events to a MapPlayArea. A stop event calls PlayMapSoundEffects(false)
 * and a play event calls PlayMapSoundEffects(true). Other event names are ignored, and HandleEvent
 * returns true in every case. The map controller registers this listener for both names and
 * detaches it again on dispose.
 */
using UnityEngine;

public class MapAudioEventListener : IEventListener {

    private MapPlayArea _mapPlayArea;

    public MapAudioEventListener(MapPlayArea mapPlayArea) {
        _mapPlayArea = mapPlayArea;
    }

    public bool HandleEvent(IEvent evt) {
        // Dispatch is by the string returned from GetName, so each case constant must match the
        // NAME its event class returns.
        switch (evt.GetName()) {
            case StopMapSfxEvent.NAME:
                HandleStopMapSfxEvent(evt as StopMapSfxEvent);
                break;
            case PlayMapSfxEvent.NAME:
                HandlePlayMapSfxEvent(evt as PlayMapSfxEvent);
                break;
        }
        return true;
    }

    private void HandleStopMapSfxEvent(StopMapSfxEvent audioEvent) {
        // With no play area supplied, both handlers do nothing instead of failing.
        if (_mapPlayArea != null) {
            _mapPlayArea.PlayMapSoundEffects(false);
        }
    }

    private void HandlePlayMapSfxEvent(PlayMapSfxEvent audioEvent) {
        if (_mapPlayArea != null) {
            _mapPlayArea.PlayMapSoundEffects(true);
        }
    }
}

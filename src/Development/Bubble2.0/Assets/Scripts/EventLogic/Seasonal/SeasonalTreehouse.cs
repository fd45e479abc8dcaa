/*
 * Switches seasonal overlay objects in the treehouse scene according to where the player is. The
 * house overlay shows outside rooms, the hall entrance overlay shows inside the entrance hall, and
 * any other room shows neither. Start subscribes to room tap and exit events and shows the house
 * overlay; OnDestroy detaches the listeners.
 */
using UnityEngine;

public class SeasonalTreehouse : MonoBehaviour, IEventListener
{
    [SerializeField]
    private GameObject _houseOverlay;

    [SerializeField]
    private GameObject _hallEntranceOverlay;
    
    [SerializeField]
    private Sprite _hallEntranceThumbnailReplacement;
    
    
    
    /// <summary>
    /// Returns null when no replacement sprite is assigned in the inspector.
    /// </summary>
    public Sprite GetHallEntranceThumbnailReplacement()
    {
        return _hallEntranceThumbnailReplacement;
    }

    private void Start()
    {
        SetupEvents();
        ShowHouseOverlay();
    }

    private void SetupEvents()
    {
        EventManager eventManager = Singleton<EventManager>.Instance;
        eventManager.AddListener(this, TreehouseTapOnRoomEvent.NAME, EventListenerGroupEnums.None);
        eventManager.AddListener(this, ExitRoomEvent.NAME, EventListenerGroupEnums.None);
    }

    /// <summary>
    /// Dispatches on the event name and ignores events with other names; false is returned for
    /// every event.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        switch (evt.GetName())
        {
            case TreehouseTapOnRoomEvent.NAME:
                HandleEnterRoom(evt as TreehouseTapOnRoomEvent);
                break;
            
            case ExitRoomEvent.NAME:
                HandleExitRoom();
                break;
        }

        return false;
    }

    
    /// <summary>
    /// Either overlay may be left unassigned, so both are null-checked.
    /// </summary>
    private void HideAllOverlays()
    {
        if (_hallEntranceOverlay != null)
        {
            _hallEntranceOverlay.SetActive(false);
        }

        if (_houseOverlay != null)
        {
            _houseOverlay.SetActive(false);
        }
    }

    private void ShowHouseOverlay()
    {
        // Hiding first keeps at most one overlay active at a time.
        HideAllOverlays();
        if (_houseOverlay != null)
        {
            _houseOverlay.SetActive(true);
        }
    }

    private void ShowHallEntranceOverlay()
    {
        Debug.Log("[SeasonalTreehouse] ShowHallEntranceOverlay");
        HideAllOverlays();
        if (_hallEntranceOverlay != null)
        {
            _hallEntranceOverlay.SetActive(true);
        }
    }

    void HandleEnterRoom(TreehouseTapOnRoomEvent treehouseTapOnRoomEvent)
    {
        Debug.Log("[SeasonalTreehouse] HandleEnterRoom");
        
        // Any room other than the entrance hall hides both overlays.
        if (treehouseTapOnRoomEvent.roomType == TreehouseRoomType.ENTRANCE_HALL)
        {
            ShowHallEntranceOverlay();
        }
        else
        {
            HideAllOverlays();
        }
    }

    void HandleExitRoom()
    {
        ShowHouseOverlay();
    }

    private void OnDestroy()
    {
        EventManager eventManager = Singleton<EventManager>.Instance;
        eventManager.DetachListener(this, TreehouseTapOnRoomEvent.NAME);
        eventManager.DetachListener(this, ExitRoomEvent.NAME);
        eventManager.DetachListener(this, RoomLoadedEvent.NAME);
    }
}

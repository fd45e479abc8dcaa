/*
 * Defines the treehouse event payloads that travel through the IEvent interface: building-mode
 * toggles, room taps and loads, decoration changes, and background rewards such as rox and dropped
 * items. Each class keeps its data in readonly fields that are set once in the constructor.
 * GetName reports the identifying string, which is the NAME constant for every class except
 * RoomItemMovedEvent.
 */
using System;
using UnityEngine;

#region Building Mode
public class ToggleInteractionEvent : IEvent 
{
    public const string NAME = "DisableInteraction";

    public readonly bool enable;

    public ToggleInteractionEvent(bool enable) 
    {
        // The single flag is the whole payload; listeners read it to know which way to toggle.
        this.enable = enable;
    }

    public string GetName()
    {
        return NAME;
    }
}

public class StartCleaningEvent : IEvent
{
    public const string NAME = "CleaningStarted";

    public StartCleaningEvent()
    {
       
    }

    public string GetName()
    {
        return NAME;
    }
}

public class RoomItemMovedEvent : IEvent
{
    public const string NAME = "RoomItemMovedEvent";

    public RoomItemMovedEvent()
    {
    }

    public string GetName()
    {
        // Returns the runtime type name, not NAME. For this class the two read the same, but a
        // subclass would report its own type name.
        return GetType().ToString();
    }
}

public class ExitRoomEvent : IEvent
{
    public const string NAME = "ExitRoomEvent";

    public ExitRoomEvent()
    {
    }

    public string GetName()
    {
        return NAME;
    }
}

public class TreehouseTapOnRoomEvent : IEvent
{
    public const string NAME = "TreehouseTapOnRoomEvent";

    public readonly TreehouseRoomType roomType;
    public readonly int roomIndex;
    public readonly RoomLockStatus roomLockStatus;
    public readonly int moshlingsRequired;

    /// <summary>
    /// With the defaults, a tap needs only the room type: the index is -1, the room is open and no
    /// moshlings are required.
    /// </summary>
    public TreehouseTapOnRoomEvent(TreehouseRoomType roomType, int roomIndex = -1, RoomLockStatus roomLockStatus = RoomLockStatus.OPEN, int moshlingsRequired = 0)
    {
        this.roomType = roomType;
        this.roomIndex = roomIndex;
        this.roomLockStatus = roomLockStatus;
        this.moshlingsRequired = moshlingsRequired;

    }

    public string GetName()
    {
        return NAME;
    }
}

public class RoomLoadedEvent : IEvent
{
    public const string NAME = "RoomLoadedEvent";
    public readonly TreehouseRoomType roomType;

    public RoomLoadedEvent(TreehouseRoomType roomType)
    {

        this.roomType = roomType;
    }

    public string GetName()
    {
        return NAME;
    }
}

#endregion


#region Decorations
public class ChangeDecorationEvent : IEvent
{
    public const string NAME = "ChangeDecorationEvent";

    public readonly ItemType decorationType;
    public readonly int itemID;
    public readonly Sprite itemSprite;
    public readonly bool fullHeightWindow;
    /// <summary>
    /// The event only carries this int callback and never invokes it itself.
    /// </summary>
    public readonly Action<int> onDecorationPlaced;
    public ChangeDecorationEvent(ItemType decorationType, int itemID, Sprite itemSprite, bool fullHeightWindow, Action<int> onDecorationPlaced)
    {
        this.decorationType = decorationType;
        this.itemID = itemID;
        this.itemSprite = itemSprite;
        this.fullHeightWindow = fullHeightWindow;
        this.onDecorationPlaced = onDecorationPlaced;
    }

    public string GetName()
    {
        return NAME;
    }
}
#endregion

#region Background Events
public class SpawnRoxEvent : IEvent
{
    public const string NAME = "RoxEarned";

    public readonly Transform spawnTransform;
    public readonly int rox;
    public readonly string reason;

    /// <summary>
    /// The event only carries the amount, a label and a transform; any spawning is left to whoever
    /// listens for it.
    /// </summary>
    public SpawnRoxEvent(Transform spawnTransform, int rox, string reason)
    {
        this.spawnTransform = spawnTransform;
        this.rox = rox;
        this.reason = reason;
    }

    public string GetName()
    {
        return NAME;
    }
}

public class MoshlingDropItemEvent : IEvent
{
    public const string NAME = "MoshlingDropItemEvent";

    public readonly Vector3 spawnPosition;
    public readonly bool isMonster;

    /// <summary>
    /// isMonster defaults to false, so a caller may pass only the position.
    /// </summary>
    public MoshlingDropItemEvent(Vector3 spawnPosition, bool isMonster = false)
    {
        this.spawnPosition = spawnPosition;
        this.isMonster = isMonster;
    }

    public string GetName()
    {
        return NAME;
    }
}
#endregion

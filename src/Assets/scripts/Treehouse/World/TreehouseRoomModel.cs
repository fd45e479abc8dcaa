/*
 * Holds one treehouse room's decor ids, furniture string, dirt amount and last-seen time, and
 * writes them to a '#'-separated record. Only changes to dirt or furniture raise onChanged; the
 * other setters update silently.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Stores information about a particular room in the treehouse Moshi Monsters.
/// </summary>
public class TreehouseRoomModel
{
    public readonly int roomNumber;

    private int _background;
    private int _window;
    private bool _isFullWindow;
    private int _door;
    private int _floor;
    private string _dirtItemsTemporyPersist;
    private int _furnitureCount;

    private string _roomFurniture;
    private string _lastSeen;
    private int _dirtAmount;

    public UnityEvent onChanged = new UnityEvent();

    public const int MAX_FURNITURE_IN_ROOM = 10;

    public TreehouseRoomModel(int roomNumber, int background, int door, int window, bool isFullWindow, int floor, int itemsOnFloor, 
        [CanBeNull]string lastSeen, int dirtAmount, [CanBeNull]string roomFurniture = null)
    {
        this.roomNumber = roomNumber;
        _background = background;
        _window = window;
        _isFullWindow = isFullWindow;
        _lastSeen = lastSeen;
        _door = door;
        _floor = floor;
        _dirtAmount = dirtAmount;
        _roomFurniture = roomFurniture;
        // Furniture entries are '~'-separated, so "a~b~c" counts as 3; a null or empty string
        // leaves the count at 0.
        if (!string.IsNullOrEmpty(roomFurniture))
        {
            _furnitureCount = _roomFurniture.Split('~').Length;
        }
        
    }
    
    /// <summary>
    /// Dirt amount and the temporary dirt data play no part in this check.
    /// </summary>
    public bool IsRoomSetToDefault()
    {
        return _background == 1 && _window == 1 && _isFullWindow == false && _door == 1 && _floor == 1 &&
               string.IsNullOrEmpty(_lastSeen) && string.IsNullOrEmpty(_roomFurniture);
    }

    public int GetBackground()
    {
        return _background;
    }
    
    public void SetBackground(int background)
    {
        _background = background;
    }

    public int GetDoor()
    {
        return _door;
    }
    
    public void SetDoor(int door)
    {
        _door = door;
    }

    public int GetWindow()
    {
        return _window;
    }

    public bool GetFullHeightWindow()
    {
        return _isFullWindow;
    }

    public void SetFullHeightWindow(bool fullHeight)
    {
        _isFullWindow = fullHeight;
    }
    
    public void SetWindow(int window)
    {
        _window = window;
    }

    public int GetFloor()
    {
        return _floor;
    }
    
    public void SetFloor(int floor)
    {
        _floor = floor;
    }

    public int GetPooAmount()
    {
        return _dirtAmount;
    }

    /// <summary>
    /// Raises onChanged after storing, so listeners read the new amount.
    /// </summary>
    public void SetPooAmount(int value)
    {
        _dirtAmount = value;
        onChanged.Invoke();
    }

    public void SetRoomFurniture(int furnitureCount, string serializedFurniture)
    {
        _furnitureCount = furnitureCount;
        _roomFurniture = serializedFurniture;
        onChanged.Invoke();
    }

    public string GetRoomFurniture()
    {
        return _roomFurniture;
    }

    public void SetTemporaryDirtPersist(string data)
    {
        _dirtItemsTemporyPersist = data;
    }

    public string GetTemporaryDirtPersist()
    {
        return _dirtItemsTemporyPersist;
    }

    /// <summary>
    /// Stored in the current culture's default format, which GetLastSeen parses back with the same
    /// culture.
    /// </summary>
    public void SetLastSeen()
    {
        _lastSeen = DateTime.Now.ToString();
    }

    /// <summary>
    /// Falls back to the current time when nothing is stored or the text does not parse.
    /// </summary>
    public DateTime GetLastSeen()
    {
        DateTime result;
        if (!string.IsNullOrEmpty(_lastSeen) && DateTime.TryParse(_lastSeen, out result))
        {
            return result;
        }

        return DateTime.Now;
    }

    /// <summary>
    /// Uses the count from the constructor or the last SetRoomFurniture call; e.g. 9 pieces allows
    /// one more, 10 allows none.
    /// </summary>
    public bool CanPlaceItemOnFloor()
    {
        return _furnitureCount < MAX_FURNITURE_IN_ROOM;
    }

    #region serailzation

    /// <summary>
    /// Fields in order: roomNumber, background, door, window, floor, a constant 0, furniture, last
    /// seen, full-window flag (True or False) and dirt amount, joined by '#'; the temporary dirt
    /// data is not written.
    /// </summary>
    public string Serialize()
    {
       return $"{roomNumber}#{_background}#{_door}" +
               $"#{_window}#{_floor}#" +
               $"{0}#{_roomFurniture}" + 
               $"#{_lastSeen}#{_isFullWindow}#{_dirtAmount}";
    }

    #endregion
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rooms at index FREE_ROOMS_END_INDEX or below are always open. Indexes missing from the table,
/// such as 1 or 7 and up, need 0 moshlings and so are open as well.
/// </summary>
public class HouseLockedRoomsModel
{
    private const int FREE_ROOMS_END_INDEX = 0;
    private readonly Dictionary<int, int> _moshlingsRequiredDict;

    private TreehouseModel _treehouseModel;
    private MoshlingLibrary _moshlingLibrary;
    private int _moshlingsRequired;

    public HouseLockedRoomsModel(TreehouseModel treehouseModel, MoshlingLibrary moshlingLibrary)
    {
        _moshlingsRequiredDict = new Dictionary<int, int>();
        _moshlingsRequiredDict.Add(2, 2);
        _moshlingsRequiredDict.Add(3, 5);
        _moshlingsRequiredDict.Add(4, 8);
        _moshlingsRequiredDict.Add(5, 11);
        _moshlingsRequiredDict.Add(6, 14);

        _treehouseModel = treehouseModel;
        _moshlingLibrary = moshlingLibrary;
    }

    /// <summary>
    /// When asking for RoomLockStatus.MOSHLINGS, this value will tell how many moshlings will be required to unlock the room
    /// </summary>
    public int GetMoshlingsRequired()
    {
        return _moshlingsRequired;
    }

    /// <summary>
    /// The need for moshlings is temporary. So next call to GetMoshlingsRequired() after receiving RoomLockStatus.MOSHLINGS will return the amount of required moshlings
    /// Please keep in mind that after that the value is reset to 0
    /// </summary>
    public RoomLockStatus GetRoomLockStatus(int roomIndex)
    {
        _moshlingsRequired = 0;

        if(roomIndex <= FREE_ROOMS_END_INDEX)
        {
            return RoomLockStatus.OPEN;
        }

        // TryGetValue sets the out field to 0 when the key is absent. Room 4, for example, needs 8
        // moshlings, so with 7 obtained it stays locked.
        _moshlingsRequiredDict.TryGetValue(roomIndex, out _moshlingsRequired);

        if (_moshlingLibrary.GetMoshlingsObtainedAmount() >= _moshlingsRequired)
        {
            return RoomLockStatus.OPEN;
        }

        // A room the player has already decorated or put moshlings in stays open even when too few
        // moshlings are owned.
        if (IsRoomAlreadyUsed(roomIndex))
        {
            return RoomLockStatus.OPEN;
        }
      
        return RoomLockStatus.MOSHLINGS;
    }

    private bool IsRoomAlreadyUsed(int roomIndex)
    {
        // The index must be valid in the rooms list, or this throws.
        if (!_treehouseModel.GetTreehouseRoomModel(roomIndex).IsRoomSetToDefault())
        {
            return true;
        }

        Dictionary<int, List<int>> moshlingsInRooms = _treehouseModel.moshlingsInRooms;
        if (moshlingsInRooms.ContainsKey(roomIndex))
        {
            return moshlingsInRooms[roomIndex].Count > 0;
        }

        return false;
    }
}

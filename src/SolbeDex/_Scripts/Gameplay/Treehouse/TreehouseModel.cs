/*
 * Holds the player's treehouse: the room models, which moshling IDs sit in which room, and a food
 * counter. The constructor rebuilds rooms from a comma-and-'#' string and moshlings from a flat ID
 * list read three per room. It then pads rooms up to the floor-based total, creates the needs
 * model and hands itself to the inventory. Serialize writes both strings back along with the needs
 * data, and it is hooked to each room's onChanged event. Virtual members let a subclass replace
 * needs setup, saving, the floor count and the favourite lookup.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class TreehouseModel 
{
    public const int                                TOTAL_DEFAULT_FLOORS = 2;
    public const int                                ROOMS_PER_FLOORS = 3;


    /// <summary>
    /// Index into rooms for the room being viewed; CurrentRoom and the current-room overloads read
    /// it without bounds checks.
    /// </summary>
    public              int                         currentRoomIndex;
    public              bool                        needsActive;
    /// <summary>
    /// Maps a room index to moshling IDs. A room may have no entry at all, and Serialize saves at
    /// most three IDs per room.
    /// </summary>
    public              Dictionary<int, List<int>>  moshlingsInRooms;
    public              MoshlingNeedsModel          needsModel;
    public              List<TreehouseRoomModel>    rooms { get; private set; }
    public              bool                        IsVisiting { get; protected set; }
    public              TreehouseRoomModel          CurrentRoom { get { return rooms[currentRoomIndex]; } }

    protected                  MoshlingLibrary              _moshlingLibrary;

    private                    InventoryModel               _inventoryModel;
    private                    int                         _availableFood;
    private                    int                         _favouriteMoshlingID;

    /// <summary>
    /// Counts every occurrence of the ID across all rooms, so a moshling listed twice counts twice.
    /// </summary>
    public int GetMoshlingAmountInAllRooms(int moshlingID)
    {
        int amountMoshlings = 0;

        foreach(KeyValuePair<int, List<int>> rooms in moshlingsInRooms)
        {
            List<int> moshlingsInRoom = rooms.Value;

            for (int i = 0; i < moshlingsInRoom.Count; i++)
            {
                if(moshlingsInRoom[i] == moshlingID)
                {
                    amountMoshlings++;
                }
            }
        }

        return amountMoshlings;
    }

    public TreehouseRoomModel GetTreehouseRoomModel(int roomIndex)
    {
        return rooms[roomIndex];
    }

    public virtual int GetTotalFloors()
    {
        
        // Floors are the two starting ones plus the inventory quantity of the floor-upgrade item
        // with ID 0; for example, one bought floor gives 3 floors, and GetTotalRooms then returns
        // 9.
        int baseFloorAmount = 2;
        ItemModel itemModel = _inventoryModel.GetItemModel(ItemType.HOME_UPGRADE_FLOOR, 0);
        int floorsBought = _inventoryModel.ItemQuantity(itemModel);
        return baseFloorAmount + floorsBought;
    }

    public int GetTotalRooms()
    {
        

        return ROOMS_PER_FLOORS * GetTotalFloors();
    }

    public virtual MoshlingModel FavouriteMoshling
    {
        get
        {
            return _moshlingLibrary.favouriteMoshling;
        }
    }

    public TreehouseModel(string serializedTreehouseData, string serializedTreehouseMoshlings, int favouriteID, InventoryModel inventoryModel, MoshlingLibrary moshlingLibrary)
    {
        IsVisiting = false;
        _moshlingLibrary = moshlingLibrary;
        _inventoryModel = inventoryModel;
        _favouriteMoshlingID = favouriteID;

        //First of all, initialize the rooms.
        rooms = new List<TreehouseRoomModel>();
        if (!string.IsNullOrEmpty(serializedTreehouseData))
        {
            string[] serializedRooms = serializedTreehouseData.Split(',');

            for(int i = 0; i < serializedRooms.Length; i++)
            {
                if (!string.IsNullOrEmpty(serializedRooms[i]))
                {
                    // Room fields are '#'-separated. Fields 0 to 7 are required and passed to the
                    // room constructor in the order shown. Field 8 (a bool, parsed leniently) and
                    // field 9 (an int) are optional and default to false and 0 when the entry is
                    // shorter.
                    string[] serializedRoom = serializedRooms[i].Split('#');

                    bool floorWindow = false;
                    if(serializedRoom.Length > 8)
                    {
                        bool.TryParse(serializedRoom[8], out floorWindow);
                    }

                    int backgroundStatus = 0;
                    if (serializedRoom.Length > 9)
                    {
                        backgroundStatus = int.Parse(serializedRoom[9]);
                    }

                    rooms.Add(new TreehouseRoomModel(int.Parse(serializedRoom[0]), int.Parse(serializedRoom[1]), int.Parse(serializedRoom[2]), int.Parse(serializedRoom[3]), floorWindow, int.Parse(serializedRoom[4]), int.Parse(serializedRoom[5]), serializedRoom[7], backgroundStatus, serializedRoom[6]));
                    // Each room re-saves the whole treehouse whenever it reports a change.
                    rooms[i].onChanged.AddListener(Serialize);
                }
            }
        }

        //Now that the rooms are initialized we will check which moshlings are in which rooms.
        moshlingsInRooms = new Dictionary<int, List<int>>();

        if(!string.IsNullOrEmpty(serializedTreehouseMoshlings))
        {
            List<string> serializedMoshlings = serializedTreehouseMoshlings.Split(',').ToList();
            int max_moshlings_per_room = 3;
            int moshlingID;
            // IDs come in fixed groups of three, one group per room in order, with -1 marking an
            // empty slot; for example, "4,-1,-1,7,9,-1" puts 4 in room 0 and 7 and 9 in room 1. A
            // short final group still advances the cursor.
            int roomCursor = 0;
            while (serializedMoshlings.Count > 0)
            {
                for (int j = 0; j < max_moshlings_per_room; j++)
                {
                    if(serializedMoshlings.Count <= 0)
                    {
                        break;
                    }

                    moshlingID = int.Parse(serializedMoshlings[0]);
                    if (moshlingID != -1)
                    {
                        AddMoshlingToRoom(roomCursor, moshlingID);
                    }

                    serializedMoshlings.RemoveAt(0);
                }

                roomCursor++;
            }
        }

        // Padding runs before InitNeeds, so the default rooms already exist when Serialize first
        // runs.
        CheckMissingFloorData();
        //need to be init after rooms since the moshlingsInRooms dictionary is needed on the constructor
        InitNeeds(inventoryModel, moshlingLibrary);
        // Called last, once rooms and moshlings are fully built.
        _inventoryModel.FirstTimeSetupOfKnowList(this);
    }

    protected virtual void InitNeeds(InventoryModel inventoryModel, MoshlingLibrary moshlingLibrary)
    {
        // needsModel must exist before Serialize is called, because Serialize ends by saving needs
        // through it.
        needsModel = new MoshlingNeedsModel(inventoryModel, this, moshlingLibrary);
        needsModel.UpdateMoshlingNeeds();
        Serialize();
    }

    public void CheckMissingFloorData()
    {
        // Appends default rooms, numbered from the current count, until rooms reaches the
        // floor-based total, and wires each to Serialize like the loaded ones. If rooms already
        // meets the total, nothing changes.
        int totalRooms = GetTotalRooms();
        int roomAmount = rooms.Count;
        while (rooms.Count < totalRooms)
        {
            Debug.LogWarning("Missing some Room data (coming from a previous version or addind extra floor), so creating empty room : "+roomAmount);
            rooms.Add(new TreehouseRoomModel(roomAmount, 1, 1, 1, false, 1, 0, "", 0, null));
            rooms[rooms.Count - 1].onChanged.AddListener(Serialize);
            roomAmount++;
        }
    }

    public int GetMoshlingIDFromIndex(int index)
    {

        // Both overloads throw if the room has no entry or the index is out of range.
        return moshlingsInRooms[currentRoomIndex][index];
    }

    public int GetMoshlingIDFromIndex(int index, int room)
    {

        return moshlingsInRooms[room][index];
    }

    public void UpdateFavouriteMoshling(int moshlingID, bool removeMoshlingFromRoom)
    {
        _favouriteMoshlingID = moshlingID;
        bool alreadyRemoved = false;
        if (removeMoshlingFromRoom)
        {
            // Only the first room containing the ID loses it, and only one copy there; the room
            // keeps its entry even if it becomes empty.
            foreach (int roomIndex in moshlingsInRooms.Keys)
            {
                if (moshlingsInRooms[roomIndex].Contains(_favouriteMoshlingID) && !alreadyRemoved)
                {
                    moshlingsInRooms[roomIndex].Remove(_favouriteMoshlingID);
                    alreadyRemoved = true;
                }
            }
        }

        Serialize();
    }
   




    public void AddMoshlingToRoom(int roomID, int moshlingID)
    {
        if (!moshlingsInRooms.ContainsKey(roomID))
        {
            moshlingsInRooms.Add(roomID, new List<int>());
        }

        moshlingsInRooms[roomID].Add(moshlingID);
    }

    public void RemoveMoshlingFromAllRooms(int moshlingID)
    {
        foreach (KeyValuePair<int, List<int>> pair in moshlingsInRooms)
        {
            // Removes one occurrence per room and leaves emptied lists in the dictionary. It
            // neither clears needs nor saves.
            moshlingsInRooms[pair.Key].Remove(moshlingID);
        }
    }

    public void RemoveMoshlingFromCurrentRoom(int moshlingID)
    {
        moshlingsInRooms[currentRoomIndex].Remove(moshlingID);
        // The emptied room's key is dropped, so later lookups by that index must check ContainsKey
        // first.
        if (moshlingsInRooms[currentRoomIndex].Count == 0)
        {
            moshlingsInRooms.Remove(currentRoomIndex);
        }

        // Clearing the need also saves the needs data, but the room change itself is saved only
        // when Serialize runs.
        needsModel.ClearMoshlingNeeds(moshlingID);
    }

    public void SetAvailableFood(int availableFood)
    { 
        _availableFood = availableFood;
    }

    public void ReduceAvailableFood()
    {
        _availableFood--;
    }

    public bool HasFoodAvailable()
    {
        // The counter is changed only by the two methods above and is not saved.
        return _availableFood > 0;
    }

    public bool ContainsItem(ItemModel itemModel)
    {
        bool containsItem = false;

        for (int i = 0; i < rooms.Count; i++)
        {
            // Each room is checked by the item's type; unlisted types leave the result false. The
            // loop stops at the first room holding the item.
            switch (itemModel.type)
            {
                case ItemType.FURNITURE:
                    containsItem = HasFurniture(i, itemModel);
                    break;
                case ItemType.DECORATION_WINDOW:
                    containsItem = rooms[i].GetWindow() == itemModel.itemID;
                    break;
                case ItemType.DECORATION_DOOR:
                    containsItem = rooms[i].GetDoor() == itemModel.itemID;
                    break;
                case ItemType.DECORATION_FLOOR:
                    containsItem = rooms[i].GetFloor() == itemModel.itemID;
                    break;
                case ItemType.DECORATION_WALL:
                    containsItem = rooms[i].GetBackground() == itemModel.itemID;
                    break;
            }

            if (containsItem)
            {
                break;
            }
        }
        return containsItem;
    }

    public int TotalMoshlingsInRooms()
    {
        int total = 0;

        foreach(int roomIndex in moshlingsInRooms.Keys)
        {
            total += moshlingsInRooms[roomIndex].Count;
        }

        return total;
    }

    private bool HasFurniture(int roomID, ItemModel itemModel)
    { 
        string serializedFurnitures = rooms[roomID].GetRoomFurniture();
        if (!string.IsNullOrEmpty(serializedFurnitures))
        {
            // Entries are '~'-separated. DeserializeItemID takes the part before '@', splits it at
            // '§' and parses the second field, so "a§12@x" yields 12; an empty entry yields -1.
            string[] itemIDs = serializedFurnitures.Split('~');

            for (int j = 0; j < itemIDs.Length; j++)
            {
                int itemID = DeserializeItemID(itemIDs[j]);

                if (itemID == itemModel.itemID)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private int DeserializeItemID(string data)
    {
        if (!string.IsNullOrEmpty(data))
        {
           
            string[] furnitureAndMoshlings = data.Split('@');
            string[] splittedData = furnitureAndMoshlings[0].Split('§');
            return int.Parse(splittedData[1]);
        }
        return -1;
    }

    public virtual void Serialize()
    {
        Debug.Log("[TreehouseModel] Serialize");
        string[] roomData = new string[rooms.Count];
        string moshlingData = "";
        for (int i = 0; i < rooms.Count; i++)
        {
            roomData[i] = rooms[i].Serialize();

            if (moshlingsInRooms.ContainsKey(i))
            {
                // Exactly three slots are written per room, padded with -1, matching the
                // three-per-group read in the constructor. A room with no entry writes three -1
                // values.
                for(int j = 0; j < 3; j++)
                {
                    if(moshlingsInRooms[i].Count > j)
                    {
                        moshlingData += moshlingsInRooms[i][j] + ",";
                    }
                    else
                    {
                        moshlingData += "-1,";
                    }
                }
            }
            else
            {
                moshlingData += "-1,-1,-1,";
            }
        }
        moshlingData = moshlingData.TrimEnd(',');
        

        // Room strings go to one key with a comma separator; moshling data goes to its own key.
        PersistanceSystem.PersistData(PersistanceKey.TREEHOUSE_MODEL, roomData, ",");
        PersistanceSystem.PersistData(PersistanceKey.TREEHOUSE_MOSHLINGS, moshlingData);

        // Needs are saved after the rooms, through the model created in InitNeeds.
        needsModel.SerializeAndSave();
    }
}

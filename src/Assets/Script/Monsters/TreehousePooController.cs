/*
 * Adds poo to treehouse rooms according to the real time passed since a persisted timestamp.
 * UpdateHousePoo counts how many whole ten-minute intervals have elapsed. It then gathers every
 * room below the per-room cap into a shared working list and drops poo one at a time into random
 * rooms from that list. A room leaves the list once it reaches the cap, and the list is cleared at
 * the end of each update so it lives for a single call. Setup must supply the model before any
 * update.
 */
using System.Collections.Generic;
using UnityEngine;

public class TreehousePooController : MonoBehaviour
{
    private const int MAX_POO_IN_ROOM = 4;

    private TreehouseModel _treehouseModel;

    // time between two new poo
    private System.TimeSpan POO_WAIT_UPDATE = new System.TimeSpan(0, 10, 0);
    /// <summary>
    /// Working set of rooms still under MAX_POO_IN_ROOM, filled and emptied within one
    /// UpdateHousePoo call.
    /// </summary>
    private List<TreehouseRoomModel> _availableRooms = new List<TreehouseRoomModel>();

    public void Setup(TreehouseModel treehouseModel)
    {
        _treehouseModel = treehouseModel;
    }

    public void UpdateHousePoo()
    {     
        int totalNewPooAmount = GetTotalNewPooAmount();
        if (totalNewPooAmount > 0)
        {
            GetAvailablePooSpace();
            PlaceAllNewPooInRandomRooms(totalNewPooAmount);
        }

        _availableRooms.Clear();
    }

    private int GetTotalNewPooAmount()
    {
        int totalNewPooAmount = 0;

        string lastChecked = PersistanceSystem.GetValueFor(PersistanceKey.LAST_POO_REQUEST);
        // With no stored time, now is saved and parsed, so elapsed time is about zero and no poo
        // is produced.
        if (string.IsNullOrEmpty(lastChecked))
        {
            lastChecked = System.DateTime.Now.ToString();
            PersistanceSystem.PersistData(PersistanceKey.LAST_POO_REQUEST, System.DateTime.Now.ToString());        
        }
        System.DateTime lastCheckedDate = System.DateTime.Parse(lastChecked);
        System.TimeSpan timeSinceLastCheck = System.DateTime.Now.Subtract(lastCheckedDate);
        if (timeSinceLastCheck >= POO_WAIT_UPDATE)
        {
            // The timestamp resets only once a full interval has passed, so shorter gaps keep
            // accumulating across calls.
            PersistanceSystem.PersistData(PersistanceKey.LAST_POO_REQUEST, System.DateTime.Now.ToString());
            // Whole intervals only, and the remainder is discarded by the reset above: 25 minutes
            // gives floor(25/10) = 2 poo and the extra 5 minutes are lost.
            totalNewPooAmount = (int)System.Math.Floor((float)timeSinceLastCheck.TotalMinutes / (float)POO_WAIT_UPDATE.TotalMinutes);
        }
        return totalNewPooAmount;
    }

    private void GetAvailablePooSpace()
    {
        int totalRooms = _treehouseModel.GetTotalRooms();
        for (int i = 0; i < totalRooms; i++)
        {
            TreehouseRoomModel room = _treehouseModel.rooms[i];
            if (room.GetPooAmount() < MAX_POO_IN_ROOM)
            {
                _availableRooms.Add(room);
            }
        }
    }

    private void PlaceAllNewPooInRandomRooms(int totalNewPooAmount)
    {
        // Stops early once every room is full, and any remaining poo is dropped.
        while (totalNewPooAmount > 0 && _availableRooms.Count > 0)
        {
            int choosenRoomIndex = UnityEngine.Random.Range(0, _availableRooms.Count);           
            PlaceNewPooInRoom(choosenRoomIndex);
            totalNewPooAmount--;
        }
    }

    private void PlaceNewPooInRoom(int index)
    {
        TreehouseRoomModel room = _availableRooms[index];
        int pooInRoomAmount = room.GetPooAmount();
        room.SetPooAmount(pooInRoomAmount + 1);
        room.Serialize();
        if ((pooInRoomAmount + 1) >= MAX_POO_IN_ROOM)
        {
            // Removing by index is fine because the next pick draws again from the shortened list.
            _availableRooms.RemoveAt(index);
        }
    }
}

/*
 * Holds an egg's hatch date, sprite path, colour index and item type, and turns them into a
 * '#'-separated save string.
 */
using System;
using UnityEngine;

public class EggModel
{
    public DateTime hatchDate { get; private set; }
    public readonly string eggSpritePath;
    public readonly int eggColorIndex;

    private readonly int contentID = -1;
    public readonly ItemType itemType;
    public EggModel(DateTime hatchDate, string eggSpritePath, int eggColorIndex, ItemType itemType)
    {
        this.hatchDate = hatchDate;
        this.eggSpritePath = eggSpritePath;
        this.eggColorIndex = eggColorIndex;
        this.itemType = itemType;
    }

    public void ForceHatchDate(DateTime dateTime)
    {
        hatchDate = dateTime;
    }

    public string SerializeSaveData()
    {
        // The layout is a literal 0, then hatchDate, contentID, sprite path, colour index and item
        // type as a number; contentID is always -1, and the date uses the current culture's
        // format.
        return string.Format("0{0}{1}{0}{2}{0}{3}{0}{4}{0}{5}", '#', hatchDate, contentID, eggSpritePath, eggColorIndex, (int)itemType);
    }

    public override string ToString()
    {
        return this.SerializeSaveData();
    }
} //end EggModel

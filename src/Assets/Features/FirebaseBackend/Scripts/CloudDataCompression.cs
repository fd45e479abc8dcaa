/*
 * Shrinks locally persisted values before they are stored in the cloud and rebuilds them after
 * loading. GetCompressedValue reads the local value for a PersistanceKey and GetDecompressedValue
 * takes the cloud string; both switch on the key to a matching pair of helpers, and keys without a
 * case pass through unchanged. Values are delimited text: records are split on ',', fields on '#',
 * and furniture items on '~' and '@'. Booleans become "1"/"0", enum names become their numbers,
 * and furniture coordinates are rounded. Some fields are dropped or replaced with fixed data, so a
 * round trip does not restore every value exactly.
 */
using System.Collections.Generic;
using UnityEngine;

using System;
using SimpleJSON;
using Tutorials;

public class CloudDataCompression
{
    /// <summary>
    /// Any exception from a helper, such as too few fields or a null value, is caught and the
    /// uncompressed local value is returned instead, so a malformed entry is uploaded as it is.
    /// </summary>
    public static string GetCompressedValue(PersistanceKey persistanceKey)
    {
        string valueForKey = PersistanceSystem.GetValueFor(persistanceKey);
        string compressedValue;

        try
        {
            switch (persistanceKey)
            {
                case PersistanceKey.TUTORIALS_SEEN:
                    compressedValue = Compress_TUTORIALS_SEEN(valueForKey);
                    break;

                case PersistanceKey.FTUE_PROGRESS:
                    compressedValue = Compress_FTUE_PROGRESS(valueForKey);
                    break;

                case PersistanceKey.UNLOCKED_CONTENT:
                    compressedValue = Compress_UNLOCKED_CONTENT(valueForKey);
                    break;

                case PersistanceKey.TREEHOUSE_MODEL:
                    compressedValue = Compress_TREEHOUSE_MODEL(valueForKey);
                    break;

                case PersistanceKey.UNLOCKED_CUSTOM_MOSHLING:
                    compressedValue = Compress_UNLOCKED_CUSTOM_MOSHLING(valueForKey);
                    break;
                case PersistanceKey.SUPER_MOSHLING_EGGS:
                    compressedValue = Compress_SUPER_MOSHLING_EGGS(valueForKey);
                    break;

                case PersistanceKey.CUSTOM_MOSHLINGS:
                    compressedValue = Compress_CUSTOM_MOSHLINGS(valueForKey);
                    break;

                case PersistanceKey.MOSHLING_DATA:
                    compressedValue = Compress_MOSHLING_DATA(valueForKey);
                    break;

                case PersistanceKey.HAS_ALREADY_BEEN_A_MEMBER:
                    compressedValue = Compress_HAS_ALREADY_BEEN_A_MEMBER(valueForKey);
                    break;

                // Keys without a dedicated format are uploaded verbatim.
                default:
                    compressedValue = valueForKey;
                    break;
            }
        }
        catch (Exception)
        {
            compressedValue = valueForKey;
        }

        return compressedValue;
    }

    #region Compress
    /// <summary>
    /// Keeps only the first '#' field of each moshling. For example, "12#3#5#2#True,7#1#0#-1#False"
    /// becomes "12,7". Null or empty input returns "".
    /// </summary>
    private static string Compress_MOSHLING_DATA(string value)
    {
        string compressedValue = "";

        if (!string.IsNullOrEmpty(value))
        {
            string[] moshlingStrings = value.Split(new char[] { ',' }); //Split each moshling

            foreach (string moshlingString in moshlingStrings)
            {
                string[] moshlingDataString = moshlingString.Split(new char[] { '#' }); //Split each moshling data
                compressedValue += moshlingDataString[0] + ","; //Only take moshlingID, retirieve the others from the local source
            }

            // Drops the separator added after the last entry; the list builders below use the same
            // append-then-trim pattern.
            compressedValue = compressedValue.TrimEnd(new char[] { ',' });
        }

        return compressedValue;
    }

    private static string Compress_TUTORIALS_SEEN(string value)
    {
        return Compress_EnumListValue(value, typeof(TutorialName));
    }

    private static string Compress_FTUE_PROGRESS(string value)
    {
        return Compress_EnumListValue(value, typeof(FTUEStepName));
    }

    private static string Compress_UNLOCKED_CONTENT(string value)
    {
        return Compress_EnumListValue(value, typeof(LockedContentType));
    }

    /// <summary>
    /// Stored as a single boolean, so "True" becomes "1".
    /// </summary>
    private static string Compress_UNLOCKED_CUSTOM_MOSHLING(string value)
    {
        return Compress_BooleanString(value);
    }

    private static string Compress_HAS_ALREADY_BEEN_A_MEMBER(string value)
    {
        return Compress_BooleanString(value);
    }

    /// <summary>
    /// Each egg needs at least three '#' fields: an ID kept as it is, then two booleans turned into
    /// "1"/"0". Any fields after the third are dropped, and fewer than three throws, so the whole
    /// key is uploaded uncompressed. For example, "4#True#False" becomes "4#1#0".
    /// </summary>
    private static string Compress_SUPER_MOSHLING_EGGS(string value)
    {
        string compressedValue = "";

        if (!string.IsNullOrEmpty(value))
        {
            string[] eggStrings = value.Split(new char[] { ',' }); //Split each egg data

            foreach (string eggString in eggStrings)
            {
                string[] eggDataStrings = eggString.Split(new char[] { '#' });

                //Convert every boolean value found
                eggDataStrings[1] = Compress_BooleanString(eggDataStrings[1]);
                eggDataStrings[2] = Compress_BooleanString(eggDataStrings[2]);

                string compressedEggValues = eggDataStrings[0] + "#" + eggDataStrings[1] + "#" +
                    eggDataStrings[2];

                compressedValue += compressedEggValues + ",";
            }

            compressedValue = compressedValue.TrimEnd(new char[] { ',' });
        }

        return compressedValue;
    }

    /// <summary>
    /// Each non-empty room needs at least eight '#' fields, or the indexing throws and the key
    /// falls back to uncompressed. Field 6 holds furniture, whose coordinates are rounded; field 7
    /// is blanked and Decompress_TREEHOUSE_MODEL does not restore it; field 8 is a boolean
    /// converted to "1"/"0". A null value throws on Split and falls back the same way.
    /// </summary>
    private static string Compress_TREEHOUSE_MODEL(string value)
    {
        string compressedValue = "";
        string compressedData = "";

        //Split roomData
        string[] eachRoomModel = value.Split(new char[] { ',' });

        for (int i = 0; i < eachRoomModel.Length; i++)
        {
            // Empty rooms stay as empty slots between commas so later rooms keep their positions;
            // empty rooms at the end are removed by the final TrimEnd.
            if (!string.IsNullOrEmpty(eachRoomModel[i]))
            {
                //Split roomData elements
                string[] roomDataArray = eachRoomModel[i].Split(new char[] { '#' });

                roomDataArray[6] = CompressStringFurniture(roomDataArray[6]);
                roomDataArray[7] = "";

                //Consider the possibility that placedMoshling may not exist
                if (roomDataArray.Length < 9)
                {
                    // Resize pads with nulls, so index 8 is set to "". bool.Parse rejects "", and
                    // Compress_BooleanString returns it unchanged.
                    Array.Resize(ref roomDataArray, 9);
                    roomDataArray[8] = "";
                }

                roomDataArray[8] = Compress_BooleanString(roomDataArray[8]);

                // TrimEnd strips every trailing '#'. Because field 7 is now empty, a room whose
                // field 8 is also empty ends after field 6, and the decompressor pads it back to
                // nine fields.
                compressedData = (string.Join("#", roomDataArray)).TrimEnd(new char[] { '#' });
            }
            else
            {
                compressedData = "";
            }

            compressedValue += compressedData + ",";
        }

        compressedValue = compressedValue.TrimEnd(new char[] { ',' });

        return compressedValue;
    }

    private static string CompressStringFurniture(string roomFurniture)
    {
        string compressedValue = "";

        try
        {
            if (!string.IsNullOrEmpty(roomFurniture))
            {
                //Split each furnitureItem
                string[] furnitures = roomFurniture.Split(new char[] { '~' });

                foreach (string furniture in furnitures)
                {
                    string[] data = furniture.Split(new char[] { '@' });

                    data[1] = RemoveFloatPrecision(data[1]);
                    data[2] = RemoveFloatPrecision(data[2]);

                    compressedValue += data[0] + "@" + data[1] + "@" + data[2] + "~";
                }

                compressedValue = compressedValue.TrimEnd(new char[] { '~' });
            }
        }
        catch (Exception)
        {
            compressedValue = roomFurniture;
        }

        return compressedValue;
    }

    /// <summary>
    /// Only field 2 of each '#' record is converted, as a boolean; the other fields are kept and
    /// trailing empty fields are trimmed. A record with fewer than three fields throws, and the key
    /// is uploaded uncompressed. This includes the single empty record that an empty value splits
    /// into.
    /// </summary>
    private static string Compress_CUSTOM_MOSHLINGS(string value)
    {
        string compressedValue = "";

        string[] customMoshlingStrings = value.Split(new char[] { ',' });

        foreach (string customMoshling in customMoshlingStrings)
        {
            string[] customData = customMoshling.Split(new char[] { '#' });

            customData[2] = Compress_BooleanString(customData[2]);

            string moshlingDataValue = string.Join("#", customData);
            moshlingDataValue = moshlingDataValue.TrimEnd(new char[] { '#' });
            compressedValue += moshlingDataValue + ",";
        }

        compressedValue = compressedValue.TrimEnd(new char[] { ',' });

        return compressedValue;
    }

    /// <summary>
    /// Mathf.Round gives the nearest whole number, so "12.6" becomes "13". Text that float.Parse
    /// rejects is returned unchanged rather than failing the item.
    /// </summary>
    private static string RemoveFloatPrecision(string floatStringValue)
    {
        string decimalLessValue;

        try
        {
            decimalLessValue = Mathf.Round(float.Parse(floatStringValue)).ToString();
        }
        catch (Exception)
        {
            decimalLessValue = floatStringValue;
        }

        return decimalLessValue;
    }

    /// <summary>
    /// bool.Parse accepts "True"/"False" in any letter case, so "true" becomes "1" and "False"
    /// becomes "0". Any other input, including null or "", is returned as it was, and
    /// Decompress_BooleanString later turns it into "".
    /// </summary>
    public static string Compress_BooleanString(string boolString)
    {
        string compressedValue;

        try
        {
            compressedValue = Convert.ToInt32(bool.Parse(boolString)).ToString();
        }
        catch (Exception)
        {
            compressedValue = boolString;
        }

        return compressedValue;
    }

    /// <summary>
    /// Converts a comma-separated list of enum names into their numeric values. For example,
    /// entries whose names map to 3, 5 and 3 give "3,5".
    /// </summary>
    private static string Compress_EnumListValue(string value, Type enumType)
    {
        List<string> enumValueList = EnumNameToNumberList(new List<string>(value.Split(new char[] { ',' })), enumType);

        return string.Join(",", enumValueList.ToArray());
    }

    /// <summary>
    /// Empty entries are skipped, names not in the enum are logged and skipped, and duplicate
    /// values are kept once in first-seen order. Enum.Parse here is case-sensitive and also accepts
    /// a numeric string, so an entry already in number form passes through.
    /// </summary>
    private static List<string> EnumNameToNumberList(List<string> enumStringList, Type enumType)
    {
        List<string> enumNumberList = new List<string>();
        int enumValue;

        for (int i = 0; i < enumStringList.Count; i++)
        {
            if (!string.IsNullOrEmpty(enumStringList[i]))
            {
                try
                {
                    enumValue = (int)Enum.Parse(enumType, enumStringList[i]);
                    if (!enumNumberList.Contains(enumValue.ToString()))
                    {
                        enumNumberList.Add(enumValue.ToString());
                    }
                }
                catch (Exception)
                {
                    Debug.Log("Enum was not found : " + enumStringList[i]);
                }
            }
        }

        return enumNumberList;
    }
    #endregion

    #region Decompress
    /// <summary>
    /// Unlike the compress side, a helper that throws yields "" rather than the cloud string, so a
    /// malformed cloud entry arrives as an empty value.
    /// </summary>
    public static string GetDecompressedValue(PersistanceKey persistanceKey, string cloudData)
    {
        string decompressedValue = "";

        try
        {
            switch (persistanceKey)
            {
                case PersistanceKey.TUTORIALS_SEEN:
                    decompressedValue = Decompress_TUTORIALS_SEEN(cloudData);
                    break;

                case PersistanceKey.FTUE_PROGRESS:
                    decompressedValue = Decompress_FTUE_PROGRESS(cloudData);
                    break;

                case PersistanceKey.UNLOCKED_CONTENT:
                    decompressedValue = Decompress_UNLOCKED_CONTENT(cloudData);
                    break;

                case PersistanceKey.UNLOCKED_CUSTOM_MOSHLING:
                    decompressedValue = Decompress_UNLOCKED_CUSTOM_MOSHLING(cloudData);
                    break;

                case PersistanceKey.MOSHLING_DATA:
                    decompressedValue = Decompress_MOSHLING_DATA(cloudData);
                    break;

                case PersistanceKey.SUPER_MOSHLING_EGGS:
                    decompressedValue = Decompress_SUPER_MOSHLING_EGGS(cloudData);
                    break;

                case PersistanceKey.CUSTOM_MOSHLINGS:
                    decompressedValue = Decompress_CUSTOM_MOSHLINGS(cloudData);
                    break;

                case PersistanceKey.TREEHOUSE_MODEL:
                    decompressedValue = Decompress_TREEHOUSE_MODEL(cloudData);
                    break;

                case PersistanceKey.HAS_ALREADY_BEEN_A_MEMBER:
                    decompressedValue = Decompress_HAS_ALREADY_BEEN_A_MEMBER(cloudData);
                    break;

                default:
                    decompressedValue = cloudData;
                    break;
            }
        }
        catch (Exception)
        {
            decompressedValue = "";
        }

        return decompressedValue;
    }

    /// <summary>
    /// Turns field 2 back from "1"/"0" into "True"/"False" and copies the other fields. An empty or
    /// short record throws, and GetDecompressedValue turns that into "".
    /// </summary>
    private static string Decompress_CUSTOM_MOSHLINGS(string value)
    {
        string uncompressedValue = "";

        string[] customMoshlingStrings = value.Split(new char[] { ',' });

        foreach (string customMoshling in customMoshlingStrings)
        {
            string[] customData = customMoshling.Split(new char[] { '#' });

            customData[2] = Decompress_BooleanString(customData[2]);

            string moshlingDataValue = String.Join("#", customData);
            moshlingDataValue = moshlingDataValue.TrimEnd(new char[] { '#' });
            uncompressedValue += moshlingDataValue + ",";
        }

        uncompressedValue = uncompressedValue.TrimEnd(new char[] { ',' });

        return uncompressedValue;
    }

    /// <summary>
    /// Leaves the furniture field alone, so the rounded coordinates and the blank field 7 stay as
    /// uploaded. It only pads each room to nine fields and turns field 8 back into "True"/"False";
    /// for example, a room ending "#5@13@3##1" ends "#5@13@3##True".
    /// </summary>
    private static string Decompress_TREEHOUSE_MODEL(string value)
    {
        string uncompressedValue = "";
        string splitData = "";

        //Split roomData
        string[] roomDataArray = value.Split(new char[] { ',' });

        for (int i = 0; i < roomDataArray.Length; i++)
        {
            if (!string.IsNullOrEmpty(roomDataArray[i]))
            {
                //Split roomData elements
                string[] splitValues = roomDataArray[i].Split(new char[] { '#' });

                //Consider the possibility that placedMoshling may not exist
                if (splitValues.Length < 9)
                {
                    // Array.Resize fills the new slots with null, and string.Join writes a null as
                    // an empty field.
                    Array.Resize(ref splitValues, 9);
                    splitValues[8] = "";
                }

                //Decompress original boolean value
                splitValues[8] = Decompress_BooleanString(splitValues[8]);

                splitData = (string.Join("#", splitValues)).TrimEnd(new char[] { '#' });
            }
            else
            {
                splitData = "";
            }

            uncompressedValue += splitData + ",";
        }

        uncompressedValue = uncompressedValue.TrimEnd(new char[] { ',' });

        return uncompressedValue;
    }

    /// <summary>
    /// Uses the same three-field shape as the compressor. A record with fewer than three '#' fields
    /// throws, and the whole key decompresses to "". For example, "4#1#0" becomes "4#True#False".
    /// </summary>
    private static string Decompress_SUPER_MOSHLING_EGGS(string value)
    {
        string uncompressedValue = "";
        string eggDataValue = "";

        if (!string.IsNullOrEmpty(value))
        {
            string[] eggStrings = value.Split(new char[] { ',' }); //Split each egg data

            foreach (string eggString in eggStrings)
            {
                string[] eggDataStrings = eggString.Split(new char[] { '#' });

                //Convert every boolean value found
                eggDataStrings[1] = Decompress_BooleanString(eggDataStrings[1]);
                eggDataStrings[2] = Decompress_BooleanString(eggDataStrings[2]);

                eggDataValue = eggDataStrings[0] + "#" + eggDataStrings[1] + "#" +
                    eggDataStrings[2];

                uncompressedValue += eggDataValue + ",";
            }

            uncompressedValue = uncompressedValue.TrimEnd(new char[] { ',' });
        }

        return uncompressedValue;
    }

    private static string Decompress_TUTORIALS_SEEN(string value)
    {
        return Decompress_EnumListValue(value, typeof(TutorialName));
    }

    private static string Decompress_FTUE_PROGRESS(string value)
    {
        return Decompress_EnumListValue(value, typeof(FTUEStepName));
    }

    private static string Decompress_UNLOCKED_CONTENT(string value)
    {
        return Decompress_EnumListValue(value, typeof(LockedContentType));
    }

    private static string Decompress_UNLOCKED_CUSTOM_MOSHLING(string value)
    {
        return Decompress_BooleanString(value);
    }

    private static string Decompress_HAS_ALREADY_BEEN_A_MEMBER(string value)
    {
        return Decompress_BooleanString(value);
    }

    /// <summary>
    /// Rebuilds each moshling from its ID plus a fixed template, so "12,7" becomes
    /// "12#1#0#-1#False,7#1#0#-1#False".
    /// </summary>
    private static string Decompress_MOSHLING_DATA(string value)
    {
        string exampleMoshlingDataString = "#1#0#-1#False";
        string moshlingDataValue = "";
        string uncompressedValue = "";

        if (!string.IsNullOrEmpty(value))
        {
            string[] moshlingDataStrings = value.Split(new char[] { ',' }); //Split each moshling

            for (int i = 0; i < moshlingDataStrings.Length; i++) //Reconstitute all moshlings with example data
            {
                moshlingDataValue = moshlingDataStrings[i] + exampleMoshlingDataString;
                uncompressedValue += moshlingDataValue + ",";
            }

            uncompressedValue = uncompressedValue.TrimEnd(new char[] { ',' });
        }

        return uncompressedValue;
    }

    /// <summary>
    /// Only exactly "0" and "1" are recognised. Every other input becomes "", including "True" or
    /// "False" that were never compressed.
    /// </summary>
    public static string Decompress_BooleanString(string boolString)
    {
        string decompressedBoolString = "";

        if (!string.IsNullOrEmpty(boolString))
        {
            if (boolString == "0")
            {
                decompressedBoolString = "False";
            }
            else if (boolString == "1")
            {
                decompressedBoolString = "True";
            }
        }

        return decompressedBoolString;
    }

    private static string Decompress_EnumListValue(string value, Type enumType)
    {
        List<string> enumStringList = EnumNumberToNameList(new List<string>(value.Split(new char[] { ',' })), enumType);

        return string.Join(",", enumStringList.ToArray());
    }

    /// <summary>
    /// Each entry is parsed as an int and mapped with Enum.GetName, and a non-numeric entry is
    /// logged and skipped. Enum.GetName returns null for a number the enum doesn't define, and
    /// string.Join writes that as an empty entry.
    /// </summary>
    private static List<string> EnumNumberToNameList(List<string> enumNumberList, Type enumType)
    {
        List<string> enumStringList = new List<string>();
        int enumValue;

        for (int i = 0; i < enumNumberList.Count; i++)
        {
            if (!string.IsNullOrEmpty(enumNumberList[i]))
            {
                try
                {
                    enumValue = int.Parse(enumNumberList[i]);
                    enumStringList.Add(Enum.GetName(enumType, enumValue));
                }
                catch (Exception)
                {
                    Debug.Log("Enum was not found.");
                }
            }
        }

        return enumStringList;
    }
    #endregion
}

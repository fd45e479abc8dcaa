/*
 * Loads a song's JSON config once at construction, from the seasonal event manager for seasonal
 * songs or from the asset bundle library otherwise. Its getters then read the tempo, the item
 * total and the spawn array, choosing the "hard" or "easy" keys from the hardMode flag.
 */
using SimpleJSON;
using UnityEngine;

public class SongConfigParser
{
    private JSONNode _songConfig;


    public SongConfigParser(string songName, bool isSeasonalSong)
    {
        string songConfig;
        
        if (isSeasonalSong)
        {
            songConfig = SeasonalEventManager.Instance.GetFlickNMixTrackConfig(songName);
        }
        else
        {
            songConfig = Singleton<AssetBundleLibrary>.Instance.GetConfigText(songName);
        }
        
        _songConfig = JSON.Parse(songConfig);
    }


    public int GetTempo()
    {
        return _songConfig["tempo"].AsInt;
    }


    public int GetItemCount(bool hardMode)
    {
        var itemCountPropertyName = hardMode ? "hardTotal" : "easyTotal";
        return _songConfig[itemCountPropertyName].AsInt;
    }


    public int[] GetItemSpawnConfig(bool hardMode)
    {
        var spawnConfigPropertyName = hardMode ? "hard" : "easy";
        // The array is copied element by element into a plain int array of the same length and
        // order.
        var spawnConfigJson = _songConfig[spawnConfigPropertyName].AsArray;

        int[] spawnConfig = new int[spawnConfigJson.Count];
        for (int i = 0; i < spawnConfigJson.Count; i++)
        {
            spawnConfig[i] = spawnConfigJson[i].AsInt;
        }
        return spawnConfig;
    }
}

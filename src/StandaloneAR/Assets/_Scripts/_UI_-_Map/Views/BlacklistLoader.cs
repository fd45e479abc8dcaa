using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Loads the words a player's name may not contain, the "blacklist" config text ({"words":[..]}), in lower case as
/// EnterNameView compares them, and hands them over.
/// </summary>
public class BlacklistLoader : MonoBehaviour
{
    private const string BLACKLIST_CONFIG = "blacklist";

    public void Load(Action<List<string>> onLoaded)
    {
        List<string> blacklist = new List<string>();
        JSONArray words = JSON.Parse(Singleton<AssetBundleLibrary>.Instance.GetConfigText(BLACKLIST_CONFIG))["words"].AsArray;
        for (int i = 0; i < words.Count; i++)
        {
            blacklist.Add(words[i].Value.ToLower());
        }
        onLoaded(blacklist);
    }
}

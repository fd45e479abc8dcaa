/*
 * Picks at most one seasonal event whose start and end dates include the current server date. It
 * then routes scene, bundle, audio, prefab, sprite, reward and minigame lookups through a
 * SeasonalContentManager for that season. The constructor parses the manifest, selects the season
 * and publishes itself as Instance, and InitComponents must then be called with the game model to
 * create the content manager. Until both have happened, IsSeasonActive is false and most lookups
 * return their original input or a fixed default instead of seasonal content.
 */
using System;
using System.Collections.Generic;
using Seasonal;
using SimpleJSON;
using UnityEngine;

public class SeasonalEventManager
{
    /// <summary>
    /// Assigned at the end of the constructor, so it refers to the most recently constructed
    /// manager.
    /// </summary>
    public static SeasonalEventManager Instance;

    /// <summary>
    /// Id of the season picked by the constructor; stays null when no config's date range includes
    /// the current date.
    /// </summary>
    private string _seasonID;

    /// <summary>
    /// True only once a season was selected and InitComponents has built the content manager; the
    /// guarded lookups below check this before touching _contentManager.
    /// </summary>
    public bool IsSeasonActive
    {
        get
        {
            return !string.IsNullOrEmpty(_seasonID) && _contentManager != null;
        }
    }

    public string SeasonID
    {
        get { return _seasonID; }
    }

    private SeasonalContentManager _contentManager;
    
    
    public SeasonalEventManager(string configText)
    {
        SeasonalEventConfig[] configs = SeasonalEventManifestParser.Parse(configText);
        
        // Server clock from DateTimeController; it reflects a real sync only after
        // DateTimeController.Refresh has set its base time.
        DateTime now = DateTimeController.ServerTime;

        // Configs are scanned in manifest order and the loop breaks on the first match, so
        // overlapping seasons resolve to the earlier entry.
        for (int i = 0; i < configs.Length; i++)
        {
            // Only calendar dates are compared, so the start and end days both count in full.
            if (configs[i].startDate.Date <= now.Date)
            {
                if (configs[i].endDate.Date >= now.Date)
                {
                    _seasonID = configs[i].id;
                    // Registers the season's shared bundle, named "shared_" plus the season id,
                    // among the permanent scene bundles.
                    Singleton<AssetBundleLibrary>.Instance.scenesPermanentBundles.Add("shared_" + _seasonID);
                    break;
                }
            }
        }
        
        // When no season matches, any non-empty stored CURRENT_SEASONAL_EVENT value is reset to an
        // empty string.
        if (string.IsNullOrEmpty(_seasonID) && !string.IsNullOrEmpty(PersistanceSystem.GetValueFor(PersistanceKey.CURRENT_SEASONAL_EVENT)))
        {
            PersistanceSystem.PersistData(PersistanceKey.CURRENT_SEASONAL_EVENT, "");
        }
        
        Instance = this;
    }
    
    
    public void InitComponents(GameModel gameModel)
    {
        // Repeated calls keep the first content manager, and nothing is created when no season was
        // selected.
        if (!string.IsNullOrEmpty(_seasonID) && _contentManager == null)
        {
            _contentManager = new SeasonalContentManager(_seasonID, gameModel);
        }
    }
    
    
    public AudioClip GetReplacementAudio(AudioClip originalClip)
    {
        AudioClip newClip = originalClip;
        if (IsSeasonActive)
        {
            newClip = _contentManager.GetReplacementAudio(originalClip);
        }
        
        return newClip;
    }

    /// <summary>
    /// For a scene in the content manager's scene overrides, appends "_" and the event name, so
    /// "Arcade" becomes "Arcade_" plus the event name; other scenes pass through unchanged.
    /// </summary>
    public string GetReplacementSceneName(string sceneName)
    {
        if (IsSeasonActive && _contentManager.GetSceneOverride().Contains(sceneName))
        {
            sceneName = sceneName + "_" + _contentManager.GetEventName();
        }
        return sceneName;
    }

    public string GetEventName()
    {
        if (IsSeasonActive)
        {
            return _contentManager.GetEventName();
        }

        return "";
    }

    /// <summary>
    /// Reverses GetReplacementSceneName by cutting at the last underscore while a season is active,
    /// e.g. "Arcade_evt" gives "Arcade"; any name containing an underscore is cut, and a name
    /// without one is returned as is.
    /// </summary>
    public string GetOriginalScene(string name)
    {
        if (IsSeasonActive)
        {
            int index = name.LastIndexOf('_');
            if (index != -1)
            {
                return name.Substring(0, index);
            }
        }
        
        return name;
    }

    /// <summary>
    /// While a season is active, builds a new list in the same order in which every bundle from the
    /// bundle overrides gets "_" plus the event name, e.g. [a, b] with b overridden gives [a,
    /// b_evt]; otherwise the caller's own list instance is returned.
    /// </summary>
    public List<string> GetReplacementBundlesNeeded(List<string> bundlesNeeded)
    {
        if (IsSeasonActive)
        {
            Debug.LogWarning("[SeasonalEventManager] GetReplacementBundlesNeeded ");
            List<string> overriddenBundles = new List<string>();
            string loadedBundle;
            
            for (int i = 0; i < bundlesNeeded.Count; i++)
            {
                loadedBundle = bundlesNeeded[i];
                if (_contentManager.GetSceneBundleOverride().Contains(loadedBundle))
                {
                    overriddenBundles.Add(loadedBundle + "_" + GetEventName());
                }
                else
                {
                    overriddenBundles.Add(loadedBundle);
                }
            }

            return overriddenBundles;
        }
        
        return bundlesNeeded;
    }


    /// <summary>
    /// True only when a season is active and the name appears in the content manager's JSON config
    /// overrides.
    /// </summary>
    public bool ShoudlOverrideJsonConfig(string name)
    {
        if (!IsSeasonActive)
        {
            return false;
        }
        
        if (_contentManager.GetConfigJsonOverride().Contains(name))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reads _contentManager without the IsSeasonActive check, so callers must make sure a season
    /// is active first.
    /// </summary>
    public string GetSeasonnalBundleName()
    {
        return "shared_" + _contentManager.GetEventName();
    }

    public void CreateScenePrefab(string sceneName)
    {
        if (IsSeasonActive)
        {
            _contentManager.CreateScenePrefab(sceneName);
        }
    }

    
    public void ApplySceneColorTweaks(string sceneName)
    {
        if (IsSeasonActive)
        {
            _contentManager.ApplySceneOverrides(sceneName);
        }
    }

    
    public GameObject GetReplacementPrefab(GameObject originalPrefab)
    {
        GameObject newPrefab = originalPrefab;
        if (IsSeasonActive)
        {
            newPrefab = _contentManager.GetReplacementPrefab(originalPrefab);
        }
        
        return newPrefab;
    }


    public GameObject GetEggHuntPrefab()
    {
        GameObject prefab = null;
        
        if (IsSeasonActive)
        {
            prefab = _contentManager.GetEggHuntPrefab();
        }
        
        return prefab;
    }


    /// <summary>
    /// Returns -1 when no season is active, otherwise the id chosen by the content manager.
    /// </summary>
    public int GetMoshlingToHatch()
    {
        int id = -1;
        
        if (IsSeasonActive)
        {
            id = _contentManager.DetermineMoshlingToHatch();
        }
        
        return id;
    }


    public Texture GetMoshiSlideTexture()
    {
        Texture tex = null;
        
        if (IsSeasonActive)
        {
            tex = _contentManager.GetMoshiSlideTexture();
        }
        
        return tex;
    }
    
    public Sprite GetSprite(string spriteName)
    {
        Sprite sprite = null;
        
        if (IsSeasonActive)
        {
            sprite = _contentManager.GetSprite(spriteName);
        }
        
        return sprite;
    }

    /// <summary>
    /// Arcade moshlings are shown by default; an active season can hide them through its
    /// hideArcadeMoshlings flag.
    /// </summary>
    public bool ShouldShowArcadeMoshlings()
    {
        bool shouldShow = true;
        if (IsSeasonActive)
        {
            shouldShow = !_contentManager.hideArcadeMoshlings;
        }

        return shouldShow;
    }

    public JSONArray GetFlickNMixRecipes()
    {
        JSONArray array = null;
        
        if (IsSeasonActive)
        {
            array = _contentManager.GetFlickNMixRecipes();
        }

        return array;
    }

    public string GetFlickNMixTrackConfig(string songName)
    {
        string config = "";

        if (IsSeasonActive)
        {
            config = _contentManager.GetFlickNMixTrackConfig(songName);
        }
        
        return config;
    }

    public AudioClip GetFlickNMixTrack(string songName)
    {
        AudioClip track = null;
        
        if (IsSeasonActive)
        {
            track = _contentManager.GetFlickNMixTrack(songName);
        }
        
        return track;

    }

    /// <summary>
    /// A multiplier of 1 is returned when no season is active.
    /// </summary>
    public int GetDailyRewardMultiplier()
    {
        var multiplier = 1;
        if (IsSeasonActive)
        {
            multiplier = _contentManager.dailyRewardMultiplier;
        }
      
        return multiplier;
        
    }

    /// <summary>
    /// Null when no season is active.
    /// </summary>
    public MoshlingItemModel GetDailyRewardMoshlingID()
    {
        MoshlingItemModel id = null;
        
        if (IsSeasonActive)
        {
            id = _contentManager.DetermineMoshlingForDailyWheel();
        }
        
        return id;
    }

    /// <summary>
    /// Uses _contentManager directly, so it is valid only while IsSeasonActive is true.
    /// </summary>
    public int[] GetPotentailDailyRewardMoshlings()
    {
        return _contentManager.GetWheelMoshlingsIDs();
    }
}

/*
 * Tracks the player's monstar points and derives a level and a level type from them. Level
 * thresholds and moshling-based starting levels come from the monstars config. Level types are
 * fixed in code by the first level at which each applies. Adding points recomputes the level,
 * saves only the point total, and sends analytics. The level is therefore rebuilt from the points
 * each time the model is constructed.
 */
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;

public class MonstarModel
{
    public int monstars { get; private set; }
    public int monstarsLevel { get; private set; }
    public MonstarLevelType monstarsLevelType { get; private set; }

    public bool showTutorialPopUp { get; private set; }

    /// <summary>
    /// Keys are the first level of each type, in ascending order as GetMonstarLevelType expects.
    /// </summary>
    private Dictionary<int, MonstarLevelType> _LevelTypes;
    /// <summary>
    /// Entry i is the point total needed to reach level i. The last index is the highest level.
    /// </summary>
    private List<int> _levelPoints;
    private List<int> _startingLevelWithMoshling;

    public MonstarModel(int monstarsPoints)
    {
        _LevelTypes = new Dictionary<int, MonstarLevelType>()
        {
            { 1, MonstarLevelType.BASIC },
            { 5, MonstarLevelType.BRONZE },
            { 10, MonstarLevelType.SILVER },
            { 15, MonstarLevelType.GOLD },
            { 20, MonstarLevelType.RUBY },
            { 25, MonstarLevelType.SAPPHIRE },
        };

        ParceConfig();

        monstars = monstarsPoints;
        monstarsLevel = 0;
        // The tutorial popup is offered only when the model starts with zero points.
        showTutorialPopUp = monstars == 0;
        UpdateMonstarLevel();
        UpdateMonstarLevelType();
    }

    private void ParceConfig()
    {
        var data = JSON.Parse(Singleton<AssetBundleLibrary>.Instance.GetConfigText("monstars"));

        _levelPoints = new List<int>();
        JSONArray jsonValues = data["levelPoints"].AsArray;
        for (int i = 0; i < jsonValues.Count; i++)
        {
            _levelPoints.Add(jsonValues[i].AsInt);
        }

        _startingLevelWithMoshling = new List<int>();
        JSONArray jsonValues2 = data["startingLevelWithMoshling"].AsArray;
        for (int i = 0; i < jsonValues2.Count; i++)
        {
            _startingLevelWithMoshling.Add(jsonValues2[i].AsInt);
        }
    }

    private void UpdateMonstarLevelType()
    {
        monstarsLevelType = GetCurrentMonstarLevelType();
    }

    private MonstarLevelType GetCurrentMonstarLevelType()
    {
        return GetMonstarLevelType(monstarsLevel);
    }

    /// <summary>
    /// Keeps the type of the largest key not above level. Example: level 12 passes 1, 5 and 10,
    /// stops at 15 and returns SILVER. Level 0 returns BASIC, and any level from 25 up returns
    /// SAPPHIRE.
    /// </summary>
    public MonstarLevelType GetMonstarLevelType(int level)
    {
        var levelType = _LevelTypes[1];

        foreach (var pair in _LevelTypes)
        {
            if(level < pair.Key)
            {
                return levelType;
            }
            else
            {
                levelType = pair.Value;
            }
        }

        return levelType;
    }

    public void AddMonstars(int amount, string source = "")
    {
        Debug.Log("[MonstarModel] AddMonstars");

        monstars += amount;
        UpdateMonstarLevel();

        Save();
        SendAnalytics(amount, source);
    }

    /// <summary>
    /// Only ever raises the level. Example with thresholds 0, 10, 25 and 30 points at level 0: 30
    /// reaches 10 and then 25, giving level 2, the last index, where the loop stops. The type is
    /// refreshed only if the level changed.
    /// </summary>
    private void UpdateMonstarLevel()
    {
        bool levelUp = false;

        if(monstarsLevel < _levelPoints.Count - 1)
        {
            while (monstars >= _levelPoints[monstarsLevel + 1])
            {
                monstarsLevel++;
                levelUp = true;
                if (monstarsLevel >= _levelPoints.Count - 1)
                {
                    break;
                }
            }
        }

        if(levelUp)
        {
            UpdateMonstarLevelType();
        }
    }

    private void Save()
    {
        PersistanceSystem.PersistData(PersistanceKey.MONSTARS, monstars.ToString());
    }

    private void SendAnalytics(int monstarObtained, string source)
    {
        var eventManager = Singleton<EventManager>.Instance;
        eventManager.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.MonstarObtained, new Dictionary<string, object>
        {
            { "source", source }
        }, (float)monstarObtained));
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.MonstarsTotal, new Dictionary<string, object>(), (float)monstars));
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.MonstarsLevel, new Dictionary<string, object>(), (float)monstarsLevel));
    }

    /// <summary>
    /// Sets the level to the index just before the first starting-level entry larger than
    /// moshlingAmount, or to the last index when no entry is larger. It then sets points to that
    /// level's threshold, which can lower both points and level. Example with entries 0, 3, 6: 4
    /// moshlings give level 1 and 10 give level 2. _levelPoints needs at least as many entries as
    /// _startingLevelWithMoshling.
    /// </summary>
    public void UpgradeMonstarLevelDependingOnMoshlingAmount(int moshlingAmount)
    {
        Debug.LogWarning("[MonstarModel] UpgradeMonstarLevelDependingOnMoshlingAmount");
        int index = -1;

        for (int i = 0; i < _startingLevelWithMoshling.Count; i++)
        {
            if(_startingLevelWithMoshling[i] > moshlingAmount)
            {
                index = i - 1;
                break;
            }
        }

        if (index == -1)
        {
            index = _startingLevelWithMoshling.Count - 1;
        }

        monstarsLevel = index;
        monstars = _levelPoints[monstarsLevel];
        UpdateMonstarLevelType();
        Save();
    }

    /// <summary>
    /// Levels above the last are clamped to the highest threshold. Negative levels are not clamped.
    /// </summary>
    public int GetMonstarPointsForLevel(int monstarsLevel)
    {
        if (monstarsLevel >= _levelPoints.Count)
        {
            monstarsLevel = _levelPoints.Count - 1;
        }

        return _levelPoints[monstarsLevel];
    }

    public void MarkMonstarsTutorialAsSeen()
    {
        showTutorialPopUp = false;
    }
}

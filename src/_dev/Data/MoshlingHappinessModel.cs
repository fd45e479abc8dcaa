/*
 * Tracks a moshling's happiness score, hunger and excitement, derives a mood from them, and
 * persists the state as a '#'-separated string. The constructor restores saved state, loads
 * increase rules and mood thresholds from the "happiness" config, computes the starting mood and
 * saves. Reading TotalHappiness applies time-based decay as a side effect, so mood queries,
 * increases and saves can all lower the score and rewrite the save. The score and the last
 * computed mood live in static fields, so views read them through CurrentHappiness and currentMood
 * without holding an instance.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Config-driven rule for how much a happiness increase is worth: either a fixed amount or one
/// scaled by the input amount.
/// </summary>
public class HappinessIncreaseInfo
{
    private int _amount;
    private bool _variableAmount;

    public HappinessIncreaseInfo(int amount, bool variableAmount)
    {
        _amount = amount;
        _variableAmount = variableAmount;
    }

    /// <summary>
    /// A fixed entry ignores the argument and returns the configured amount. A variable entry
    /// multiplies the argument by a whole-tens multiplier of at least 1; amount / 10 is integer
    /// division, so Mathf.Floor receives an already truncated value. For example 7 gives 7 * 1 = 7,
    /// 25 gives 25 * 2 = 50 and 30 gives 30 * 3 = 90.
    /// </summary>
    public int GetTotalIncrease(int amount)
    {
        int totalIncrease = _amount;
        
        if (_variableAmount)
        {
            // increase by 1 every 10 clicked
            int roundedMultiplier = (int) Mathf.Max(1, Mathf.Floor(amount / 10));
            totalIncrease = amount * roundedMultiplier;
        }

        return totalIncrease;
    }
}

public class MoshlingHappinessModel
{
    public static int MaxHappiness
    {
        get
        {
            return MAX_HAPPINESS;
        }
    }

    /// <summary>
    /// Raw shared score with no decay applied and no cap at MaxHappiness, so it can differ from
    /// TotalHappiness until the next decay read.
    /// </summary>
    public static int CurrentHappiness
    {
        get
        {
            return _totalHappiness;
        }
    }

    public int TotalHappiness
    {
        get
        {
            TimeSpan elapsed = DateTime.Now - _happinessLastChecked;
            int happinessToRemove = 0;

            // The first read after construction counts one point per whole hour away; later reads
            // count one point per five minutes, so 12 minutes since the last check gives floor(12
            // / 5) = 2 points.
            if (!_happinessUpdatedThisLaunch)
            {
                happinessToRemove = (int) elapsed.TotalHours;
                _happinessUpdatedThisLaunch = true;
            }
            else
            {
                happinessToRemove = (int) Mathf.Floor((float)elapsed.TotalMinutes / DECAY_MIN_DURATION);
            }
            
            // Hunger makes decay one and a half times faster, rounded down: 2 points become 3,
            // while 1 point stays 1.
            if (Hungry)
            {
                happinessToRemove = (int)Mathf.Floor(happinessToRemove * HUNGRY_MULTIPLIER);
            }

            // The check time moves forward only when at least one point is removed, so shorter
            // gaps keep accumulating; once it moves, the leftover part of the interval is not
            // carried over.
            if (happinessToRemove > 0)
            {
                _happinessLastChecked = DateTime.Now;
                Save();
            }

            // The stored score is kept at 0 or above but is not capped; only the returned value is
            // limited to MAX_HAPPINESS, so increases can push the stored value past 100.
            _totalHappiness = Mathf.Max(0, _totalHappiness - happinessToRemove);
            return Mathf.Min(_totalHappiness, MAX_HAPPINESS);
        }
        private set
        {
            _totalHappiness = value;
        }
    }
    public bool Hungry { get; private set; }
    public bool Excited { get; private set; }
    /// <summary>
    /// Last mood computed by the model, refreshed after every increase, hunger change and
    /// excitement change.
    /// </summary>
    public static MoshlingMood currentMood { get; private set; }
    /// <summary>
    /// Excitement overrides hunger, and either one overrides the score. Otherwise the score is
    /// compared with the OK and HAPPY thresholds from config, so both must be present or the
    /// dictionary lookup throws. With OK = 30 and HAPPY = 70, a score of 30 is SAD, 50 is OK and 70
    /// is HAPPY.
    /// </summary>
    public MoshlingMood MoshlingMood
    {
        get
        {
            MoshlingMood currentMood = MoshlingMood.HAPPY;

            Debug.Log("[MoshlingHappinessModel] MoshlingMood Hungry : " + Hungry);
            Debug.Log("[MoshlingHappinessModel] MoshlingMood Excited : " + Excited);

            if (!Hungry && !Excited)
            {
                if (TotalHappiness <= _happinessThresholds[MoshlingMood.OK])
                {
                    currentMood = MoshlingMood.SAD;
                }
                else if (TotalHappiness < _happinessThresholds[MoshlingMood.HAPPY])
                {
                    currentMood = MoshlingMood.OK;
                }
            }
            else
            {
                currentMood = Excited ? MoshlingMood.EXCITED : MoshlingMood.HUNGRY;
            }

            Debug.Log("[MoshlingHappinessModel] MoshlingMood currentMood : " + currentMood);

            return currentMood;
        }
    }
    
    #region MEMBER VARIABLES

    private const int MAX_HAPPINESS = 100;
    private const float DECAY_MIN_DURATION = 5f;
    private const float HUNGRY_MULTIPLIER = 1.5f;
    private const char MODEL_SEPARATOR = '#';

    private const string HAPPINESS_CONFIG_NAME = "happiness";
    private const string HAPPINESS_CONFIG_HAPPINESS_KEY = "happiness";
    private const string HAPPINESS_CONFIG_THRESHOLD_KEY = "threshold";
    private const string HAPPINESS_CONFIG_TYPE_KEY = "type";
    private const string HAPPINESS_CONFIG_AMOUNT_KEY = "amount";
    private const string HAPPINESS_CONFIG_VARIABLE_KEY = "variable";
    private const string HAPPINESS_CONFIG_STATE_KEY = "state";
    private const string HAPPINESS_CONFIG_MINVALUE_KEY = "minValue";
    
    /// <summary>
    /// Static, so every instance shares one score.
    /// </summary>
    private static int _totalHappiness;
    private Dictionary<MoshlingMood, int> _happinessThresholds;
    /// <summary>
    /// Reference time for decay; it is persisted so that decay continues across launches.
    /// </summary>
    private DateTime _happinessLastChecked;
    private DateTime _lastFed;
    /// <summary>
    /// Per instance; selects the hourly decay rate for the first TotalHappiness read after
    /// construction.
    /// </summary>
    private bool _happinessUpdatedThisLaunch;
    private Dictionary<HappinessIncreaseType, HappinessIncreaseInfo> _happinessIncreaseInfos;

    #endregion

    /// <summary>
    /// The order matters: saved state must be loaded before the score is read, and thresholds must
    /// exist before MoshlingMood is evaluated.
    /// </summary>
    public MoshlingHappinessModel(string serializedData)
    {
        LoadSaveData(serializedData);
        SetupVersionedHappinessData();
        currentMood = MoshlingMood;
        Save();
    }

    public void HappinessIncreased(HappinessIncreaseType type, int amount = 1)
    {
        IncreaseHappinessBy(amount);
        Debug.LogFormat("Awarding {0} happiness!", amount);
        currentMood = MoshlingMood;
        Save();
    }

    /// <summary>
    /// The increase event is raised with the requested amount before the score changes. Reading
    /// TotalHappiness first applies any pending decay, and the sum is stored uncapped.
    /// </summary>
    private void IncreaseHappinessBy(int amountIncreased)
    {
        Singleton<EventManager>.Instance.TriggerEvent(new HappinessIncreasedEvent(amountIncreased));
        int value = TotalHappiness;
        value += amountIncreased;
        TotalHappiness = value;
    }

    /// <summary>
    /// Clearing hunger records the feeding time, while becoming hungry keeps the previous feeding
    /// time; either way the state is saved.
    /// </summary>
    public void SetHungry(bool hungry)
    {
        if (!hungry)
        {
            _lastFed = DateTime.Now;
        }

        Hungry = hungry;
        currentMood = MoshlingMood;
        Save();
    }

    /// <summary>
    /// Excitement is not part of the saved string, so nothing is saved here and it starts false
    /// again after a reload.
    /// </summary>
    public void SetExcited(bool excited)
    {
        Excited = excited;
        
        currentMood = MoshlingMood;
    }

    /// <summary>
    /// Expects the four fields written by Save, in order: score, hunger, last check time, last fed
    /// time. Dates are parsed with the current culture, which is the same culture Save formats them
    /// with. Short or malformed data throws.
    /// </summary>
    private void LoadSaveData(string serializedData)
    {
        if (!string.IsNullOrEmpty(serializedData))
        {
            string[] split = serializedData.Split(MODEL_SEPARATOR);
            TotalHappiness = int.Parse(split[0]);
            Hungry = bool.Parse(split[1]);
            _happinessLastChecked = DateTime.Parse(split[2]);
            _lastFed = DateTime.Parse(split[3]);
        }
        else
        {
            // Without a save the moshling starts at 50, not hungry, with decay counted from now.
            TotalHappiness = 50;
            _happinessLastChecked = DateTime.Now;
        }
    }
    
    private void SetupVersionedHappinessData()
    {
        var jsonString = Singleton<AssetBundleLibrary>.Instance.GetConfigText(HAPPINESS_CONFIG_NAME);
        var happinessConfig = JSON.Parse(jsonString);
        
        var happinessArray = happinessConfig[HAPPINESS_CONFIG_HAPPINESS_KEY].AsArray;
        SetHappinessChangeValues(happinessArray);
        
        var thresholdsArray = happinessConfig[HAPPINESS_CONFIG_THRESHOLD_KEY].AsArray;
        SetHappinessThresholdValues(thresholdsArray);
    }

    /// <summary>
    /// Each entry names a HappinessIncreaseType by its enum name; an unknown name makes Enum.Parse
    /// throw, and a repeated type makes Add throw.
    /// </summary>
    private void SetHappinessChangeValues(JSONArray jsonArray)
    {
        _happinessIncreaseInfos = new Dictionary<HappinessIncreaseType, HappinessIncreaseInfo>();
        for (int i = 0; i < jsonArray.Count; i++)
        {
            var rowData = jsonArray[i];
            HappinessIncreaseType type =
                (HappinessIncreaseType) Enum.Parse(typeof(HappinessIncreaseType), rowData[HAPPINESS_CONFIG_TYPE_KEY].Value);
            int amount = rowData[HAPPINESS_CONFIG_AMOUNT_KEY].AsInt;
            bool variable = rowData[HAPPINESS_CONFIG_VARIABLE_KEY].AsBool;
            _happinessIncreaseInfos.Add(type, new HappinessIncreaseInfo(amount, variable));
        }
    }

    /// <summary>
    /// Each entry maps a mood name to its minimum score, with the same throwing rules for unknown
    /// or repeated names.
    /// </summary>
    private void SetHappinessThresholdValues(JSONArray jsonArray)
    {
        _happinessThresholds = new Dictionary<MoshlingMood, int>();
        for (int i = 0; i < jsonArray.Count; i++)
        {
            var rowData = jsonArray[i];
            MoshlingMood state =
                (MoshlingMood) Enum.Parse(typeof(MoshlingMood), rowData[HAPPINESS_CONFIG_STATE_KEY].Value);
            int threshold = rowData[HAPPINESS_CONFIG_MINVALUE_KEY].AsInt;
            _happinessThresholds.Add(state, threshold);
        }
    }
    
    private void Save()
    {
        // Format indices start at 1 because argument 0 is the separator, which yields
        // score#hunger#lastChecked#lastFed; reading TotalHappiness here can itself apply decay.
        string data = string.Format("{1}{0}{2}{0}{3}{0}{4}", MODEL_SEPARATOR, TotalHappiness.ToString(),
            Hungry.ToString(), _happinessLastChecked.ToString(), _lastFed.ToString());
        PersistanceSystem.PersistData(PersistanceKey.MOSHLING_HAPPINESS, data);
    }
}

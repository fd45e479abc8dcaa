/*
 * Keeps the game's saved key–value data in PlayerPrefs, storing both key names and values through
 * the Encrypt transform, and caches the decoded values in memory for reads. Init fixes the user id
 * and builds a map from each plain save path to its stored key name, and LoadAllData must follow
 * it to fill the cache and write defaults for missing keys. Saves that lack the BUSTERS_ENIGMA
 * marker are treated as still using plain names and are migrated before loading. The JSON and
 * cloud imports reuse that migration by wiping PlayerPrefs and writing plain values. PersistData
 * updates the cache and storage together and records changes to cloud-synced keys.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class PersistanceSystem
{
    /// <summary>
    /// Lists every key the system handles, with its default value. Load, migration, JSON import and
    /// per-user delete iterate only these keys, and a missing key receives its default in both the
    /// cache and PlayerPrefs.
    /// </summary>
    private static Dictionary<PersistanceKey, string> _registeredKeys = new Dictionary<PersistanceKey, string>()
    {
        { PersistanceKey.BUSTERS_ENIGMA, "" },
        { PersistanceKey.LOCALE, "En" },

        {PersistanceKey.EGG_INVENTORY, "" },
        {PersistanceKey.EGG_LAST_FOUND, "01/01/0001 00:00:00" },
        {PersistanceKey.MOSHLING_DATA, "" },
        {PersistanceKey.MOSHLING_DATA_2, "" },
        {PersistanceKey.CUSTOM_MOSHLINGS, "" },
        {PersistanceKey.TUTORIALS_SEEN, "" },
        {PersistanceKey.UNLOCKED_CONTENT, "" },
        { PersistanceKey.TREEHOUSE_MODEL, "0#1#1#1#1#0###false#0," +
                                          "1#1#1#1#1#0###false#0," +
                                          "2#1#1#1#1#0###false#0," +
                                          "3#1#1#1#1#0###false#0," +
                                          "4#1#1#1#1#0###false#0," +
                                          "5#1#1#1#1#0###false#0"
        },
        { PersistanceKey.TREEHOUSE_MOSHLINGS, "" },
        { PersistanceKey.ITEM_INVENTORY, "1-0,1#2-0,3#3-0,2#4-0#5-16,17,23,35,31#6-7,0,3,6,11#12-2" },
        {PersistanceKey.REDEEMED_CODES, "" },

        {PersistanceKey.INTRO_VIEWED, "false" },
        {PersistanceKey.FTUE_PROGRESS, "" },
        { PersistanceKey.REGULAR_MOSHLINGS_REDEEMED, "0" },
        { PersistanceKey.UNIQUE_MOSHLINGS_REDEEMED, "0" },
        { PersistanceKey.MUSIC_ON, "1" },
        { PersistanceKey.SFX_ON, "1" },
        { PersistanceKey.UNLOCKED_CUSTOM_MOSHLING, "false"},
        { PersistanceKey.FAVOURITE_MOSHLING, "-1"},

        { PersistanceKey.CURRENCY, "20"},
        { PersistanceKey.PUZZLE_PALACE_SCORES, "" },
        { PersistanceKey.DAILY_CHALLENGE_LAST_PLAYED, "01/01/0001 00:00:00" },

        {PersistanceKey.PRE_DOWNLOADED_MOSHLINGS, "" },
        {PersistanceKey.REDEEMED_CARD_CODES, "" },
        {PersistanceKey.LICENSED, "false#01/01/0001 00:00:00" },
        {PersistanceKey.NOTIFICATIONS_VIEWED,""},
        {PersistanceKey.PENDING_NOTIFICATIONS,""},
        {PersistanceKey.LAST_LAUNCHED,""},
        { PersistanceKey.SEEN_NOTIFICATION_REGISTRATION, "false"},

        { PersistanceKey.CODE_SCAN_INSTRUCT_VIDEO_SEEN , "false"},
        { PersistanceKey.CURRENCY_SPOONS, "0"},
        {   PersistanceKey.ADOPTED_MOSHLING_REDEMPTIONS, "0" },

        { PersistanceKey.APP_VERSION, "0"},
        {PersistanceKey.SUPER_MOSHLING_EGGS,"" },
        { PersistanceKey.DAILY_WHEEL_DATE, "01/01/0001 00:00:00" },
        { PersistanceKey.DAILY_WHEEL_DAY, "-1"},
        { PersistanceKey.MOSHLING_HAPPINESS, "" },
        { PersistanceKey.BUSTERS_ENIGMA_SUM, "" },

        { PersistanceKey.FLICKNMIX_PROGRESS, ""},
        { PersistanceKey.IS_MEMBER, "false"},
        { PersistanceKey.ROX_OBTAINED_YESTERDAY, "0"},
        { PersistanceKey.MEMBER_FREE_SPOON_DATE, ""},

        { PersistanceKey.TREEHOUSE_MOSHLING_FOOD ,""},
        {PersistanceKey.LAST_NEED_REQUEST,"" },

        {PersistanceKey.SAVE_USER,"" },
        {PersistanceKey.SAVE_PASS,"" },
        {PersistanceKey.MARKETING_OPT_IN,"0" },
        {PersistanceKey.SAVE_BACKUP_LAST_PROMPTED,"01/01/0001 00:00:00" },
        {PersistanceKey.CLOUD_AUTO_SAVE_DATE,"01/01/0001 00:00:00" },
        {PersistanceKey.CLOUD_KEYS_CHANGE_SINCE_LAST_SAVE,"" },

        { PersistanceKey.HAS_ALREADY_BEEN_A_MEMBER,"False"},
        { PersistanceKey.IS_USER_EMAIL_VERIFIED,"false"},
        {PersistanceKey.CURRENT_SEASONAL_EVENT,"" },
        {PersistanceKey.POTION_COMMOSSION_PROGRESS,"" },
        {PersistanceKey.EQUIPPED_HOME_COLOUR,"2" },

        { PersistanceKey.LAST_POO_REQUEST,"" },
        { PersistanceKey.TREEHOUSE_MOSHLING_DIRTY ,""},
        {PersistanceKey.LAST_FAV_NEED_REQUEST,"" },
        {PersistanceKey.FENLETEC_COMBO,"0" },
        {PersistanceKey.KNOWN_ITEM,"" },

        {PersistanceKey.TWISTMAS_GIFTS,"false,false" },
        {PersistanceKey.MOSHLING_BONDS,"" },

        { PersistanceKey.TWISTMAS_TREE, "" },
        { PersistanceKey.LAST_EGG_GAME, "" },

        {PersistanceKey.SUBSCRIPTION_ID,"" },

        {PersistanceKey.EGG_HUNT_COMPLETED,"false" },
        {PersistanceKey.TUTORIAL_TEXT_ENABLED,"1" },
        {PersistanceKey.HIDDEN_EGGS_FTU, "" },
        {PersistanceKey.HIDDEN_EGGS, "" },
        {PersistanceKey.ROX_TREES_MODEL, "" },
        {PersistanceKey.HIDDEN_EGGS_DATE, "01/01/0001 00:00:00" },

        {PersistanceKey.UNHATCHED_MOSHLING, "-1" },
        {PersistanceKey.FAKE_FRIEND_FIRST_GIFT, "true" },
        {PersistanceKey.FAKE_FRIEND_PENDING_GIFT_BACK, "" },
        {PersistanceKey.FAKE_FRIEND_GIFT_BACK_TIMER, "-1" },
        {PersistanceKey.GDPR_SEEN, "false" },
        {PersistanceKey.FRIEND_ADDED_ONCE, "" },

        {PersistanceKey.MONSTARS, "0" },
        {PersistanceKey.REDEEMED_RETAILED_CODES, "" },
        {PersistanceKey.MEMBERSHIP_REMOVAL_POPUP, "" },
        {PersistanceKey.CONFIG_VERSION, "" },

        {PersistanceKey.LAST_GIFT_FETCH_TIME, "" }, 
        {PersistanceKey.HAS_SEEN_UNLOCKED_WHEEL, "false" },
        {PersistanceKey.TOTAL_FLOORS, "2" }, 
        {PersistanceKey.TOTAL_MOSHLINGS, "0" }, 
        {PersistanceKey.SAVE_TOKEN, "" } ,
        {PersistanceKey.SAVE_TOKEN_TIME, "" } ,
        {PersistanceKey.HAS_SEEN_MEMBERSHIP_REMOVAL_POPUP, "false" },
        {PersistanceKey.PREVIOUS_MOSHLING_AWARED, "-1" },
        {PersistanceKey.CONSECUTIVE_DUPS, "0" },
        {PersistanceKey.TOTAL_CHANGED_EMAIL, "0"}, //total number of email changed

        { PersistanceKey.HAS_SAVED_ALL_ONCE, "false"},
        { PersistanceKey.SAVE_DATA_DATE, "" },       
        {PersistanceKey.GOOGENHEIM_CONSENT,"false"},                 
        {PersistanceKey.HAS_VERIFIED_REGISTRATION, "false"},  
        {PersistanceKey.GOOGENHEIM_OFF_LINE_DATA,""},
        {PersistanceKey.GOOGENHEIM_RATING_HISTORY,""},
        {PersistanceKey.GOOGENHEIM_COMPETITION_OFF_LINE_DATA,""}
    };
    /// <summary>
    /// Returns this same list instance; TrackValueChange records a change only for keys in it.
    /// </summary>
    public static List<PersistanceKey> CloudKeys { get { return _cloudKeys; } }

    private static readonly List<PersistanceKey> _cloudKeys = new List<PersistanceKey>()
    {
        {PersistanceKey.MOSHLING_DATA_2 },
        {PersistanceKey.CUSTOM_MOSHLINGS },
        {PersistanceKey.TUTORIALS_SEEN },
        {PersistanceKey.UNLOCKED_CONTENT },
        {PersistanceKey.TREEHOUSE_MODEL },
        {PersistanceKey.TREEHOUSE_MOSHLINGS },
        {PersistanceKey.ITEM_INVENTORY },
        {PersistanceKey.REDEEMED_CODES },
        { PersistanceKey.FTUE_PROGRESS},
        { PersistanceKey.REGULAR_MOSHLINGS_REDEEMED},
        { PersistanceKey.UNIQUE_MOSHLINGS_REDEEMED},
        { PersistanceKey.UNLOCKED_CUSTOM_MOSHLING},
        { PersistanceKey.FAVOURITE_MOSHLING},
        { PersistanceKey.CURRENCY},
        { PersistanceKey.PUZZLE_PALACE_SCORES },
        {PersistanceKey.REDEEMED_CARD_CODES },
        { PersistanceKey.CURRENCY_SPOONS},
        { PersistanceKey.ADOPTED_MOSHLING_REDEMPTIONS},
        {PersistanceKey.SUPER_MOSHLING_EGGS },
        { PersistanceKey.FLICKNMIX_PROGRESS},
        { PersistanceKey.HAS_ALREADY_BEEN_A_MEMBER},
        { PersistanceKey.MARKETING_OPT_IN},
        { PersistanceKey.POTION_COMMOSSION_PROGRESS},
        {PersistanceKey.MOSHLING_BONDS },
        {PersistanceKey.SUBSCRIPTION_ID },
        {PersistanceKey.TUTORIAL_TEXT_ENABLED },
        {PersistanceKey.MONSTARS },
        {PersistanceKey.REDEEMED_RETAILED_CODES },
        {PersistanceKey.GDPR_SEEN },
        {PersistanceKey.TOTAL_FLOORS },
        {PersistanceKey.TOTAL_MOSHLINGS },
        { PersistanceKey.EQUIPPED_HOME_COLOUR},
        {PersistanceKey.HAS_SEEN_MEMBERSHIP_REMOVAL_POPUP },
        {PersistanceKey.HAS_SEEN_UNLOCKED_WHEEL },
        {PersistanceKey.SAVE_DATA_DATE },
        {PersistanceKey.GOOGENHEIM_CONSENT},
    };

    /// <summary>
    /// Maps each plain save path, such as "default/LOCALE", to the PlayerPrefs key actually used.
    /// BUSTERS_ENIGMA maps to itself so the marker stays visible to a plain PlayerPrefs.HasKey. The
    /// map is null until Init runs.
    /// </summary>
    private static Dictionary<string, string> _encryptedPersistanceKey;
    public static Dictionary<string, string> EncryptedPersistanceKey { get { return _encryptedPersistanceKey; } }
    private static string _userId;

    /// <summary>
    /// Holds the in-memory values read by GetValueFor. It is filled by LocalLoad and PersistData
    /// and emptied by RemoveAllKeys, DeleteAllData and the two import paths.
    /// </summary>
    private static Dictionary<PersistanceKey, string> _loadedKeyValues = new Dictionary<PersistanceKey, string>();

    /// <summary>
    /// True once at least one value is cached; it becomes false again after RemoveAllKeys or
    /// DeleteAllData.
    /// </summary>
    public static bool initialised
    {
        get { return _loadedKeyValues.Count > 0; }
    }

    /// <summary>
    /// Must run before LoadAllData, because every save path carries this user prefix and every
    /// stored key name is looked up in the map built here.
    /// </summary>
    public static void Init(string userId = "default")
    {
        _userId = userId;
        InitEncryptedPersistanceKey();
    }

    private static void InitEncryptedPersistanceKey()
    {
        _encryptedPersistanceKey = new Dictionary<string, string>();
        foreach (PersistanceKey saveKey in _registeredKeys.Keys)
        {
            string key = GetSavePath(saveKey);
            // The marker keeps its plain name because LoadAllData tests for it on the plain path.
            if (saveKey != PersistanceKey.BUSTERS_ENIGMA)
            {
                _encryptedPersistanceKey.Add(key, Encrypt(key));
            }
            else
            {
              _encryptedPersistanceKey.Add(key, key);

            }
        }
    }

    /// <summary>
    /// Empties the registered and loaded sets, so later load, import and delete loops find no keys
    /// and initialised turns false. PlayerPrefs and the key-name map are left unchanged.
    /// </summary>
    public static void RemoveAllKeys()
    {
        _registeredKeys = new Dictionary<PersistanceKey, string>();
        _loadedKeyValues = new Dictionary<PersistanceKey, string>();

    }

    /// <summary>
    /// A missing marker sends control to EncryptAllPreviousData, which sets the marker and calls
    /// back here. The second call then takes the LocalLoad branch, so the recursion is one level
    /// deep.
    /// </summary>
    public static void LoadAllData()
    {
        if (!PlayerPrefs.HasKey(GetSavePath(PersistanceKey.BUSTERS_ENIGMA)))
        {
            EncryptAllPreviousData();
            return;
        }
        LocalLoad();
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Adds one cache entry per registered key with Dictionary.Add, so the cache must be empty
    /// beforehand or a duplicate key throws ArgumentException; the import paths clear it first.
    /// </summary>
    private static void LocalLoad()
    {
        bool hadMoshlingData2 = true;

        foreach (PersistanceKey saveKey in _registeredKeys.Keys)
        {
            string key = GetSavePath(saveKey);
            if (PlayerPrefsHasEncryptedKey(key))
            {
                switch (saveKey)
                {
                    // Once these two keys exist in PlayerPrefs they are never placed in the cache.
                    case PersistanceKey.BUSTERS_ENIGMA:
                    case PersistanceKey.BUSTERS_ENIGMA_SUM:
                        break;
                    default:
                        string value = PlayerPrefsGetEncryptedString(key);
                        _loadedKeyValues.Add(saveKey, value);
                        break;
                }
            }
            else
            {
                // A missing MOSHLING_DATA_2 indicates a save made before that key existed, and it
                // triggers the upgrade after the loop.
                if (saveKey == PersistanceKey.MOSHLING_DATA_2)
                    hadMoshlingData2 = false;

                _loadedKeyValues.Add(saveKey, _registeredKeys[saveKey]);
                PlayerPrefsSetEncryptedString(saveKey, _registeredKeys[saveKey]);
            }
           
        }

        // Runs after the loop because the upgrade reads MOSHLING_DATA through GetValueFor, which
        // needs the cache already filled.
        if (!hadMoshlingData2)
        {
            UpgradeMoshlingData_310();
        }
    }

    /// <summary>
    /// Moves each registered value found under its plain save path to its encoded name and deletes
    /// the plain entry. It then writes the marker with an empty value so the recursive LoadAllData
    /// goes to LocalLoad.
    /// </summary>
    private static void EncryptAllPreviousData()
    {
        foreach (PersistanceKey saveKey in _registeredKeys.Keys)
        {
            if (PlayerPrefs.HasKey(GetSavePath(saveKey)))
            {
                string data = PlayerPrefs.GetString(GetSavePath(saveKey));
                PlayerPrefs.DeleteKey(GetSavePath(saveKey));
                PlayerPrefsSetEncryptedString(saveKey, data);
            }
        }
        PlayerPrefs.SetString(GetSavePath((PersistanceKey.BUSTERS_ENIGMA)), "");
        PlayerPrefs.Save();
        LoadAllData();
    }

    /// <summary>
    /// Updates the cache before TrackValueChange runs, and flushes PlayerPrefs with Save on every
    /// call.
    /// </summary>
    public static void PersistData(PersistanceKey key, string value)
    {
        _loadedKeyValues[key] = value;
        PlayerPrefsSetEncryptedString(key, value);
        TrackValueChange(key);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Behaves like the single-value overload after joining the values; for example, {"a","b"} with
    /// the default separator is stored as "a,b".
    /// </summary>
    public static void PersistData(PersistanceKey key, string[] values, string seperator = ",")
    {
        string value = string.Join(seperator, values);
        _loadedKeyValues[key] = value;
        PlayerPrefsSetEncryptedString(key, value);
        TrackValueChange(key);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Throws UnityException when nothing is cached yet, and KeyNotFoundException for a key that
    /// was neither loaded nor persisted.
    /// </summary>
    public static string GetValueFor(PersistanceKey key)
    {
        if (_loadedKeyValues.Count == 0)
        {
            throw new UnityException("You are requesting a persisted value but it doesn't look like you've initialised the Persistance System! Are you running the scene from Bootstrap?");
        }
        if (_loadedKeyValues.ContainsKey(key))
        {
            return _loadedKeyValues[key];
        }
        throw new KeyNotFoundException(string.Format("Could not find a value for the persisted key '{0}'", key));
    }

    /// <summary>
    /// Builds the JSON text by hand from the cache, writing one "KEY" : "value" pair per entry
    /// named after the enum. Double quotes are escaped by splitting on them and rejoining with a
    /// backslash-quote, so a"b becomes a\"b. DeserializeAndLoadData reads keys in this enum-name
    /// form.
    /// </summary>
    public static string SerializeSaveDataAsJSON()
    {
      
        string jsonStr = "{\n";
        foreach (PersistanceKey key in _loadedKeyValues.Keys)
        {
            jsonStr += string.Format("\"{0}\" : \"{1}\",", key, string.Join("\\\"", _loadedKeyValues[key].Split('"')));
        }
        jsonStr.Substring(0, jsonStr.Length - 2);
        jsonStr += "}";
        return jsonStr.Trim();
    }

    /// <summary>
    /// Uses the same layout as the plain serializer, but each key is the current user's stored key
    /// name and each value passes through Encrypt before quotes are escaped.
    /// </summary>
    public static string SerializeSaveDataAsJSONAndEncrypt()
    {
        string jsonStr = "{\n";
        foreach (PersistanceKey key in _loadedKeyValues.Keys)
        {
            string enKey = _encryptedPersistanceKey[GetSavePath(key)];
            string enValue = Encrypt(_loadedKeyValues[key]);
            jsonStr += string.Format("\"{0}\" : \"{1}\",", enKey, string.Join("\\\"", enValue.Split('"')));
        }
        jsonStr.Substring(0, jsonStr.Length - 2);
        jsonStr += "}";
        return jsonStr.Trim();
    }

    /// <summary>
    /// Replaces the whole save from JSON keyed by enum names. The wipe also drops the marker, so
    /// values go under plain save paths and LoadAllData then migrates them. Keys that are absent or
    /// empty in the JSON receive their defaults. The application quits afterwards.
    /// </summary>
    public static void DeserializeAndLoadData(string saveJSON)
    {
        PlayerPrefs.DeleteAll();
        var save = SimpleJSON.JSON.Parse(saveJSON);
        foreach (PersistanceKey saveKey in _registeredKeys.Keys)
        {
            switch (saveKey)
            {
                // The marker and BUSTERS_ENIGMA_SUM are never taken from imported data.
                case PersistanceKey.BUSTERS_ENIGMA:
                case PersistanceKey.BUSTERS_ENIGMA_SUM:
                    break;
                default:
                    string value = save[saveKey.ToString()];
                    if (!string.IsNullOrEmpty(value))
                    {
                        PlayerPrefs.SetString(GetSavePath(saveKey), value);
                    }
                    break;
            }
        }
        PlayerPrefs.Save();
        // Cleared so that LocalLoad's Add calls meet no existing entries.
        _loadedKeyValues.Clear();
        LoadAllData();
        Debug.Log("Save Data overwritten!");
        Application.Quit();
    }

    /// <summary>
    /// PlayerPrefs.DeleteAll removes every entry, including the marker, so the next LoadAllData
    /// takes the migration branch and writes defaults.
    /// </summary>
    public static void DeleteAllData()
    {
        PlayerPrefs.DeleteAll();
        _loadedKeyValues = new Dictionary<PersistanceKey, string>();
    }

    /// <summary>
    /// Deletes one user's stored keys by temporarily switching the user id and key-name map, then
    /// restores both for the current user. The cache is not touched. With the default argument,
    /// this targets the "default" user.
    /// </summary>
    public static void DeleteUserSave(string userId = "default")
    {
        var mainUserId = _userId;
        _userId = userId;
        InitEncryptedPersistanceKey();

        foreach (PersistanceKey saveKey in _registeredKeys.Keys)
        {
            if (PlayerPrefsHasEncryptedKey(GetSavePath(saveKey)))
            {
                PlayerPrefsDeleteEncryptedKey(GetSavePath(saveKey));
            }
        }

        _userId = mainUserId;
        InitEncryptedPersistanceKey();
    }

    #region ENCRYPTED PLAYERPREF SETTERS AND GETTERS

    /// <summary>
    /// Prefixes the key with the user id; for example, "default" and LOCALE give "default/LOCALE".
    /// Before Init the id is null, which concatenates as empty and gives "/LOCALE".
    /// </summary>
    public static string GetSavePath(PersistanceKey saveKey)
    {
        return _userId + "/" + saveKey;
    }

    /// <summary>
    /// Looks the stored name up from the plain save path, so the key must be registered and Init
    /// must have run, or the dictionary lookup throws.
    /// </summary>
    public static void PlayerPrefsSetEncryptedString(PersistanceKey key, string value)
    {
        PlayerPrefs.SetString(_encryptedPersistanceKey[GetSavePath(key)], Encrypt(value));
    }

    /// <summary>
    /// Takes a plain save path string, unlike the setter, which takes the enum.
    /// </summary>
    public static string PlayerPrefsGetEncryptedString(string key)
    {
        return Decrypt(PlayerPrefs.GetString(_encryptedPersistanceKey[key]));
    }

    public static bool PlayerPrefsHasEncryptedKey(string key)
    {
        return PlayerPrefs.HasKey(_encryptedPersistanceKey[key]);
    }

    public static void PlayerPrefsDeleteEncryptedKey(string key)
    {
        PlayerPrefs.DeleteKey(_encryptedPersistanceKey[key]);
    }

    private static string Encrypt(string plainText)
    {
        return VeldeTix.BinaryFormartEncrypt(plainText);
    }

    private static string Decrypt(string encryptedText)
    {
        return VeldeTix.BinaryFormartDecrypt(encryptedText);
    }

    #endregion

    /// <summary>
    /// Returns the live dictionary rather than a copy, so edits made by callers change what later
    /// loads and imports iterate.
    /// </summary>
    public static Dictionary<PersistanceKey, string> GetAllKeys()
    {
        return _registeredKeys;

    }

    /// <summary>
    /// Records only keys in _cloudKeys, using the comma split of CLOUD_KEYS_CHANGE_SINCE_LAST_SAVE.
    /// Starting from "", the split yields one empty entry, so changing CURRENCY stores ",CURRENCY"
    /// and a later TREEHOUSE_MODEL change stores ",CURRENCY,TREEHOUSE_MODEL". Changing CURRENCY
    /// again stores nothing. The nested PersistData does not recurse further because the
    /// change-list key is not a cloud key.
    /// </summary>
    private static void TrackValueChange(PersistanceKey key)
    {
        if (_cloudKeys.Contains(key))
        {
            List<string> keyList = new List<string>(GetValueFor(PersistanceKey.CLOUD_KEYS_CHANGE_SINCE_LAST_SAVE).Split(','));

            if (!keyList.Contains(key.ToString()))
            {
                keyList.Add(key.ToString());
                string outputString;
                if (keyList.Count>1)
                    outputString = String.Join(",", keyList.ToArray());
                else
                    outputString = keyList[0];
                PersistData(PersistanceKey.CLOUD_KEYS_CHANGE_SINCE_LAST_SAVE, outputString);
            }

        }
    }

    /// <summary>
    /// Rebuilds PlayerPrefs from plain cloud values. It needs a loaded cache first, since the login
    /// keys are read through GetValueFor. Those keys are written after the cloud data so they
    /// override it. LoadAllData then migrates everything to the encoded form because the marker has
    /// been wiped.
    /// </summary>
    public static void ImportCloudData(Dictionary<PersistanceKey, string> deserializeCloudData)
    {
        var keyToPreserDictionary = SaveSpecialKeysBeforeCloudLoad();

        //wipe then commit all cloud keys
        PlayerPrefs.DeleteAll();
       WriteAllUncryptedKeysToPlayerPref(deserializeCloudData);

        // Written through PersistData, so these two values are stored under their encoded names
        // straight away.
        SetDailyWheelValuesAfterCloudLoad();

        WriteAllUncryptedKeysToPlayerPref(keyToPreserDictionary);

        PlayerPrefs.Save();
        _loadedKeyValues.Clear();
        LoadAllData();
        Debug.Log("Save Data with loaded cloud data overwritten!");
    }

    private static Dictionary<PersistanceKey, string> SaveSpecialKeysBeforeCloudLoad()
    {
        Dictionary<PersistanceKey, string> keyValuesPairs = new Dictionary<PersistanceKey, string>();
        keyValuesPairs.Add(PersistanceKey.SAVE_USER, GetValueFor(PersistanceKey.SAVE_USER));
        keyValuesPairs.Add(PersistanceKey.SAVE_PASS, GetValueFor(PersistanceKey.SAVE_PASS));
        keyValuesPairs.Add(PersistanceKey.IS_USER_EMAIL_VERIFIED, GetValueFor(PersistanceKey.IS_USER_EMAIL_VERIFIED));

        return keyValuesPairs;
    }

    /// <summary>
    /// Writes plain values under plain save paths and skips null or empty ones, so those keys fall
    /// back to their defaults when LocalLoad runs.
    /// </summary>
    private static void WriteAllUncryptedKeysToPlayerPref(Dictionary<PersistanceKey, string> keyValues)
    {
        foreach (PersistanceKey key in keyValues.Keys)
        {
            
            if (!string.IsNullOrEmpty(keyValues[key]))
            {
                PlayerPrefs.SetString(GetSavePath(key), keyValues[key]);
            }
           
        }
    }

    /// <summary>
    /// Sets DAILY_WHEEL_AVAILABLE to server time plus DAYS_UNTIL_FREE_SPOONS days as a short date,
    /// and DAILY_WHEEL_DATE to one day after server time.
    /// </summary>
    private static void SetDailyWheelValuesAfterCloudLoad()
    {
        PersistData(PersistanceKey.DAILY_WHEEL_AVAILABLE, (DateTimeController.ServerTime.AddDays(DailyWheelPlayAreaController.DAYS_UNTIL_FREE_SPOONS)).ToShortDateString());
        PersistData(PersistanceKey.DAILY_WHEEL_DATE, DateTimeController.ServerTime.AddDays(1).ToString());
    }

    /// <summary>
    /// Converts MOSHLING_DATA into MOSHLING_DATA_2 and then clears the old key. Only ids survive,
    /// so "1#0,2#0,5#1" becomes "1#1,2#1,5#1", and an empty old value leaves MOSHLING_DATA_2 empty.
    /// Both writes go through PersistData, so MOSHLING_DATA_2 is recorded as a changed cloud key.
    /// </summary>
    private static void UpgradeMoshlingData_310()
    {
        Debug.LogWarning("[PersistanceSystem] !! UpgradeMoshlingData_310 !!");

        // read the old MOSHLING_DATA format.
        List<int> oldMoshlingData = ReadOldMoshlingDataFormat(GetValueFor(PersistanceKey.MOSHLING_DATA));

        // manipulate it into the new MOSHLING_DATA_2 format
        string newMoshlingData = "";
        if (oldMoshlingData.Count > 0)
        {
            newMoshlingData = SaveNewMoshlingDataFormat(oldMoshlingData);
        }

        // store the new MOSHLING_DATA_2 format
        PersistData(PersistanceKey.MOSHLING_DATA_2, newMoshlingData);

        // reset MOSHLING_DATA
        PersistData(PersistanceKey.MOSHLING_DATA, "");
    }

    /// <summary>
    /// Keeps the text before the first '#' in each comma-separated entry. A non-integer id makes
    /// int.Parse throw FormatException, and null or empty input returns an empty list.
    /// </summary>
    private static List<int> ReadOldMoshlingDataFormat(string oldMoshlingDataStr)
    {
        List<int> resultData = new List<int>();

        // "1#0,2#0,3#0,5#1,6#1,22#0"
        if (!string.IsNullOrEmpty(oldMoshlingDataStr))
        {
            string[] asArray = oldMoshlingDataStr.Split(',');

            for (int i = 0; i < asArray.Length; i++)
            {
                string[] item = asArray[i].Split('#');
                int moshlingId = int.Parse(item[0]);
                // ignore old data
                resultData.Add(moshlingId);
            }
        }

        return resultData;
    }


    /// <summary>
    /// Appends "id#1," for each id and then drops the final comma; for example, [3, 7] gives
    /// "3#1,7#1".
    /// </summary>
    private static string SaveNewMoshlingDataFormat(List<int> oldMoshlingData)
    {
        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < oldMoshlingData.Count; i++ )
        {
            sb.Append(oldMoshlingData[i].ToString());
            sb.Append("#1");
            sb.Append(",");
        }
        // remove end comma
        if (sb.Length > 0)
        {
            sb.Remove(sb.Length - 1, 1);
        }

        return sb.ToString();
    }
}

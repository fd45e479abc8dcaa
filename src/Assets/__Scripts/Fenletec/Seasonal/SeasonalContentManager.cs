/*
 * Loads one season's shared scenes bundle and its "event-config" text asset, and in the
 * constructor turns that JSON into lookup tables that the game then queries. Those lookups swap
 * original audio clips and prefabs for seasonal ones by asset name, spawn scene decorations, and
 * hand out egg hunt prefabs, slide textures, sprites and Flick-n-Mix tracks, all loaded from the
 * same bundle. Parsing also has effects outside the class: it rewrites configs held by
 * VersionManager, may clear the generator's pre-picked moshlings, and persists the season id.
 * Seasonal moshling picks draw only from listed moshlings that HasUnlockedMoshling reported as
 * locked when the manager was built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using SimpleJSON;

namespace Seasonal {
    public class SeasonalContentManager
    {
        private Dictionary<string, string> _audioMaps = new Dictionary<string, string>();
        private Dictionary<string, string> _prefabMaps = new Dictionary<string, string>();
        private List<string> _scenePrefabs = new List<string>();
        private List<string> _eggHuntPrefabs = new List<string>();
        /// <summary>
        /// Moshling id to its configured chance, holding only moshlings not unlocked at parse time;
        /// DetermineMoshlingToHatch removes each id it returns.
        /// </summary>
        private Dictionary<int, float> _availableMoshlings = new Dictionary<int, float>();
        /// <summary>
        /// Same shape as the hatch pool but for the daily wheel; entries are never removed after
        /// parsing.
        /// </summary>
        private Dictionary<int, float> _dailyWheelMoshlings = new Dictionary<int, float>();
        /// <summary>
        /// Keyed by lowercased scene name, so ApplySceneOverrides matches whatever casing the
        /// caller uses.
        /// </summary>
        private Dictionary<string, LocationOverrideModel> _locationOverrides = new Dictionary<string, LocationOverrideModel>();
        /// <summary>
        /// Track name to the raw JSON text of that track's whole config entry.
        /// </summary>
        private Dictionary<string, string> _flickNMixTrackConfigs = new Dictionary<string, string>();
        private List<string> _moshiSlideTextures = new List<string>();
        /// <summary>
        /// Parallel to _sceneBundleOverride: index i in both lists refers to the same scene.
        /// </summary>
        private List<string> _sceneOverride = new List<string>();
        private List<string> _sceneBundleOverride = new List<string>();
        private List<string> _configJsonOverride = new List<string>();

        private JSONArray _flickNMixRecipes;
        private string _eventName;

        private GameModel _gameModel;

        private AssetBundle _seasonBundle;

        private string _seasonId;

        public bool hideArcadeMoshlings { get; private set; }
        /// <summary>
        /// Read from "daily-wheel-season-item-chance"; it is 1 when that key is absent.
        /// </summary>
        public int dailyRewardMultiplier { get; private set; }

        /// <summary>
        /// All parsing happens here, so the bundle named "shared_" plus the season id must already
        /// be loaded in AssetBundleLibrary before construction.
        /// </summary>
        public SeasonalContentManager(string seasonId, GameModel gameModel)
        {
            Debug.LogWarning($"[SeasonalContentManager] {seasonId}");

            _seasonId = seasonId;
            _gameModel = gameModel;

            _seasonBundle = AssetBundleLibrary.Instance.GetBundle(AssetBundleType.SCENES, $"shared_{seasonId}");
            if (_seasonBundle == null) {
                Debug.LogError("Could not find season bundle");
            }

            TextAsset eventConfig = _seasonBundle.LoadAsset<TextAsset>("event-config");
            if (eventConfig == null) {
                Debug.LogError("Could not find season event config!");
            }
            ParseEventConfig(eventConfig.text);
        }

        /// <summary>
        /// The dictionary sections are filled with Add, so a repeated "from", scene or track value
        /// in the config throws instead of overwriting.
        /// </summary>
        private void ParseEventConfig(string eventConfigText)
        {
            JSONNode configJSON = JSON.Parse(eventConfigText);
            JSONArray audioMapsNode = configJSON["maps"]["audio"].AsArray;
            JSONArray prefabMapsNode = configJSON["maps"]["prefabs"].AsArray;
            JSONArray scenePrefabs = configJSON["scene-prefabs"].AsArray;
            JSONArray eggHuntPrefabs = configJSON["egg-hunt-prefabs"].AsArray;
            JSONArray locationOverrides = configJSON["location-overrides"].AsArray;
            JSONArray moshiSlideTextures = configJSON["moshi-slide-textures"].AsArray;
            JSONArray flickNMixTrackConfigs = configJSON["flick-n-mix-tracks"].AsArray;

            hideArcadeMoshlings = configJSON["hide-arcade-moshlings"].AsBool;
            dailyRewardMultiplier = configJSON["daily-wheel-season-item-chance"] == null ? 1 : configJSON["daily-wheel-season-item-chance"].AsInt;

            _eventName = (string)configJSON["event-name"];

            JSONArray sceneOverrides = configJSON["scene-override"].AsArray;
            JSONArray configJsonOverride = configJSON["config-json-override"].AsArray;
            for (int i = 0; i < sceneOverrides.Count; i++) {
                _sceneOverride.Add((string)sceneOverrides[i]);
                // Bundle names are "scene_" plus the lowercased scene, e.g. "Arcade" becomes
                // "scene_arcade".
                _sceneBundleOverride.Add("scene_" + _sceneOverride[i].ToLower());
            }
            for (int i = 0; i < configJsonOverride.Count; i++) {
                _configJsonOverride.Add((string)configJsonOverride[i]);
            }

            for (int i = 0; i < audioMapsNode.Count; i++) {
                _audioMaps.Add(audioMapsNode[i]["from"].Value, audioMapsNode[i]["to"].Value);
            }

            for (int i = 0; i < prefabMapsNode.Count; i++) {
                _prefabMaps.Add(prefabMapsNode[i]["from"].Value, prefabMapsNode[i]["to"].Value);
            }

            for (int i = 0; i < scenePrefabs.Count; i++) {
                _scenePrefabs.Add(scenePrefabs[i].Value);
                Debug.LogFormat("Adding scene prefab for {0}", scenePrefabs[i].Value);
            }

            for (int i = 0; i < eggHuntPrefabs.Count; i++) {
                _eggHuntPrefabs.Add(eggHuntPrefabs[i].Value);
            }

            for (int i = 0; i < locationOverrides.Count; i++) {
                _locationOverrides.Add(locationOverrides[i]["scene"].Value.ToLower(), new LocationOverrideModel(locationOverrides[i]));
            }

            for (int i = 0; i < moshiSlideTextures.Count; i++) {
                _moshiSlideTextures.Add(moshiSlideTextures[i].Value);
            }

            // Both calls use _gameModel, which the constructor assigns before calling this method.
            ParseSeasonalMoshlings(configJSON["moshling-weights"].AsArray, _gameModel.MoshlingLibrary);
            ParseMoshlingsOnDailywheel(configJSON["daily-wheel-moshlings"].AsArray, _gameModel.MoshlingLibrary);
            ParseConfigOverrides(configJSON["configs"].AsArray);

            _flickNMixRecipes = configJSON["flick-n-mix-config"].AsArray;
            for (int i = 0; i < flickNMixTrackConfigs.Count; i++) {
                // Stores the whole entry serialised back to text, so GetFlickNMixTrackConfig
                // returns JSON that the caller must parse itself.
                _flickNMixTrackConfigs.Add(flickNMixTrackConfigs[i]["track"].Value, flickNMixTrackConfigs[i].ToString());
            }

            // Runs after ParseSeasonalMoshlings, so that method's check of the stored event id
            // still sees the previously persisted value rather than this season's id.
            PersistanceSystem.PersistData(PersistanceKey.CURRENT_SEASONAL_EVENT, _seasonId);
        }

        public string GetEventName()
        {
            return this._eventName;
        }
        public List<string> GetSceneOverride()
        {
            return this._sceneOverride;
        }
        public List<string> GetSceneBundleOverride()
        {
            return this._sceneBundleOverride;
        }
        public List<string> GetConfigJsonOverride()
        {
            return this._configJsonOverride;
        }
        public JSONArray GetFlickNMixRecipes()
        {
            return _flickNMixRecipes;
        }

        /// <summary>
        /// Throws KeyNotFoundException when the song had no entry under "flick-n-mix-tracks".
        /// </summary>
        public string GetFlickNMixTrackConfig(string songName)
        {
            return _flickNMixTrackConfigs[songName];
        }

        /// <summary>
        /// Checks the bundle first, so a missing track fails with the track name in the message.
        /// </summary>
        public AudioClip GetFlickNMixTrack(string songName)
        {
            if (!_seasonBundle.Contains(songName)) {
                throw new UnityException(string.Format("Could not find the FnM audio track in the seasonal bundle!! Track Name is {0}", songName));
            }
            return _seasonBundle.LoadAsset<AudioClip>(songName);
        }

        /// <summary>
        /// Each entry names a VersionID, a method and a content object; the current config is
        /// fetched from VersionManager, changed, and stored back with OverrideConfig, so later
        /// entries for the same VersionID build on earlier ones.
        /// </summary>
        private void ParseConfigOverrides(JSONArray configs)
        {
            VersionID versionId;
            string currentConfigString;
            for (int i = 0; i < configs.Count; i++) {
                // Enum.Parse throws when the name matches no VersionID member.
                versionId = (VersionID)Enum.Parse(typeof(VersionID), configs[i]["versionID"].Value);
                currentConfigString = VersionManager.GetConfig(versionId);
                string configString = configs[i]["content"].ToString();
                switch (configs[i]["method"].Value) {
                // Only top-level keys are copied: a key in content replaces the whole value under
                // that key, e.g. content {"a":{"x":1}} drops every other field the current "a"
                // had.
                case "partial-replace": //This currently only works with first level
                    JSONNode partialJSONConfig = JSON.Parse(configString);//This should be something small
                    JSONNode currentConfig = JSON.Parse(currentConfigString);//This is big
                    foreach (string key in partialJSONConfig.Keys) {
                        currentConfig[key] = partialJSONConfig[key];
                    }
                    VersionManager.OverrideConfig(versionId, currentConfig.ToString());
                    break;
                case "replace":
                    VersionManager.OverrideConfig(versionId, configString);
                    break;
                // Each key in content must hold an array whose elements are added to the end of
                // the array under the same key in the current config, e.g. [1,2] plus [3] gives
                // [1,2,3].
                case "append":
                    JSONNode appendJSONConfig = JSON.Parse(configString);//This should be something small
                    JSONNode appendCurrentConfig = JSON.Parse(currentConfigString);//This is big
                    foreach (string key in appendJSONConfig.Keys) {
                        JSONArray arrayToAdd = appendJSONConfig[key].AsArray;
                        for (int a = 0; a < arrayToAdd.Count; a++)
                        {
                            appendCurrentConfig[key].AsArray.Add(arrayToAdd[a]);
                        }
                    }
                    VersionManager.OverrideConfig(versionId, appendCurrentConfig.ToString());
                    break;
                // Any other method string stops parsing with an exception, leaving entries handled
                // before it already applied.
                default:
                    throw new UnityException(string.Format("Specified config method {0} is not a valid value!", configs[i]["method"].Value));
                }
            }
        }

        /// <summary>
        /// Adds only moshlings not yet unlocked; a repeated id in the list throws from Add.
        /// </summary>
        private void ParseSeasonalMoshlings(JSONArray moshlingWeights, MoshlingLibrary moshlingLibrary)
        {
            for (int i = 0; i < moshlingWeights.Count; i++) {
                int moshId = moshlingWeights[i]["id"].AsInt;
                if(!moshlingLibrary.HasUnlockedMoshling(moshId)) {
                    _availableMoshlings.Add(moshId, moshlingWeights[i]["chance"].AsFloat);
                }
            }

            // Clears the generator's pre-picked moshlings only when this season offers locked
            // moshlings, the stored event id differs from this season's, and the player owns more
            // than five moshlings.
            if (_availableMoshlings.Count > 0 && PersistanceSystem.GetValueFor(PersistanceKey.CURRENT_SEASONAL_EVENT) != _seasonId && moshlingLibrary.GetMoshlingsObtainedAmount() > 5) {
                moshlingLibrary.MoshlingGenerator.ClearPrePickedMoshlings();
            }
        }

        /// <summary>
        /// Fills the daily wheel pool the same way, skipping moshlings already unlocked.
        /// </summary>
        private void ParseMoshlingsOnDailywheel(JSONArray wheelMoshlings, MoshlingLibrary moshlingLibrary)
        {
            for (int i = 0; i < wheelMoshlings.Count; i++) {
                int moshId = wheelMoshlings[i]["id"].AsInt;
                if (!moshlingLibrary.HasUnlockedMoshling(moshId)) {
                    _dailyWheelMoshlings.Add(moshId, wheelMoshlings[i]["chance"].AsFloat);
                }
            }
        }

        /// <summary>
        /// Returns a moshling id from the hatch pool, or -1 when the pool is empty or the roll
        /// passes every cumulative total; the returned id leaves the pool so it is not offered
        /// again.
        /// </summary>
        public int DetermineMoshlingToHatch()
        {
            int moshType = -1;
            float randomValue = UnityEngine.Random.value;
            float totalChance = 0f;
            foreach (KeyValuePair<int, float> kvp in _availableMoshlings) {
                // Each chance is divided by the pool size, so the totals add up to the mean chance
                // rather than 1. Example: chances 0.4 and 0.6 give totals 0.2 then 0.5; a roll of
                // 0.3 picks the second entry, while a roll of 0.7 picks none.
                totalChance += kvp.Value / (float)this._availableMoshlings.Count;
                if (randomValue < totalChance) {
                    moshType = kvp.Key;
                    // The break right after removal stops enumeration over the changed dictionary.
                    _availableMoshlings.Remove(moshType);
                    break;
                }
            }
            return moshType;
        }

        /// <summary>
        /// Picks one key from the daily wheel pool, then keeps it only if a second roll falls below
        /// that moshling's chance; returns null when the pool is empty or the roll fails, and
        /// leaves the pool unchanged.
        /// </summary>
        public MoshlingItemModel DetermineMoshlingForDailyWheel()
        {
            MoshlingItemModel newMoshling = null;
            if (_dailyWheelMoshlings.Keys.Count > 0) {
                int moshType = _dailyWheelMoshlings.RandomKey<int, float> ();
                float chance = _dailyWheelMoshlings[moshType];
                float randomValue = UnityEngine.Random.Range(0f, 1f);
                if (randomValue < chance) {
                    newMoshling = new MoshlingItemModel(_gameModel.MoshlingLibrary.GetMoshlingModel(moshType));
                }
            }
            return newMoshling;
        }

        /// <summary>
        /// ToArray copies the keys, so callers cannot alter the pool through the result.
        /// </summary>
        public int[] GetWheelMoshlingsIDs()
        {
            return this._dailyWheelMoshlings.Keys.ToArray();
        }

        /// <summary>
        /// Returns the input unchanged when it is null or its name has no mapping; otherwise it
        /// loads the mapped clip from the season bundle.
        /// </summary>
        public AudioClip GetReplacementAudio(AudioClip originalClip)
        {
            AudioClip newAudio = originalClip;
            if (originalClip != null && _audioMaps.ContainsKey(originalClip.name)) {
                string replacementAudioAssetName = _audioMaps[originalClip.name];
                newAudio = _seasonBundle.LoadAsset<AudioClip>(replacementAudioAssetName);
            }
            return newAudio;
        }

        /// <summary>
        /// Spawns the season decoration for a scene only when its asset name is listed under
        /// "scene-prefabs".
        /// </summary>
        public void CreateScenePrefab(string sceneName)
        {
            Debug.Log("[SeasonalContentManager] CreateScenePrefab : " + sceneName);
            // Asset names are the season id, a dash and the lowercased scene name, e.g. season
            // "s1" and scene "Map" give "s1-map".
            string assetName = string.Format("{0}-{1}", _seasonId, sceneName.ToLower());
            if (_scenePrefabs.Contains(assetName)) {
                GameObject prefab = _seasonBundle.LoadAsset<GameObject>(assetName);

                // The map decoration is parented under the object named "Map" and the sanctuary
                // one under "Main Camera", so each moves with its parent; other scenes get an
                // unparented instance.
                if (sceneName == "Map")
                {
                    GameObject mapHolder = GameObject.Find("Map");
                    GameObject.Instantiate(prefab, mapHolder.transform);
                } else if (sceneName == "Sanctuary")
                {
                    var cameraRoot = GameObject.Find("Main Camera");
                    GameObject.Instantiate(prefab, cameraRoot.transform);
                } else
                {
                    GameObject.Instantiate(prefab);
                }
               
                
            }
        }

        /// <summary>
        /// Same lookup as GetReplacementAudio but keyed by prefab name; the input must be non-null
        /// because its name is read directly.
        /// </summary>
        public GameObject GetReplacementPrefab(GameObject originalPrefab)
        {
            GameObject newPrefab = originalPrefab;
            if (_prefabMaps.ContainsKey(originalPrefab.name)) {
                string replacementPrefabAssetName = _prefabMaps[originalPrefab.name];
                newPrefab = _seasonBundle.LoadAsset<GameObject>(replacementPrefabAssetName);
            }
            return newPrefab;
        }

        /// <summary>
        /// Returns null when the config listed no egg hunt prefabs, otherwise a prefab chosen from
        /// the list by RandomValue.
        /// </summary>
        public GameObject GetEggHuntPrefab()
        {
            GameObject prefab = null;
            if (_eggHuntPrefabs.Count > 0) {
                prefab = _seasonBundle.LoadAsset<GameObject>(_eggHuntPrefabs.RandomValue<string>());
            }
            return prefab;
        }

        /// <summary>
        /// Lowercases the name to match the keys stored during parsing; scenes without an override
        /// are left alone.
        /// </summary>
        public void ApplySceneOverrides(string sceneName)
        {
            sceneName = sceneName.ToLower();
            if (_locationOverrides.ContainsKey(sceneName)) {
                _locationOverrides[sceneName].ApplyOverrides();
            }
        }

        /// <summary>
        /// Same pattern as GetEggHuntPrefab, for the names listed under "moshi-slide-textures".
        /// </summary>
        public Texture GetMoshiSlideTexture()
        {
            Texture texture = null;
            if (_moshiSlideTextures.Count > 0) {
                texture = _seasonBundle.LoadAsset<Texture>(_moshiSlideTextures.RandomValue<string>());
            }
            return texture;
        }

        /// <summary>
        /// Any exception thrown while loading is rethrown as a UnityException that names the
        /// sprite.
        /// </summary>
        public Sprite GetSprite(string spriteName)
        {
            Debug.Log("[SeasonalContentManager] GetSprite " + spriteName);
            try {
                return _seasonBundle.LoadAsset<Sprite>(spriteName);
            } catch(Exception ex) {
                throw new UnityException(string.Format("The sprite '{0}' was not found in the seasonal asset bundle. Error: {1}", spriteName, ex.Message));
            }
        }
    }
}

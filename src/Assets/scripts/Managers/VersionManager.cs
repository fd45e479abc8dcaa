using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Keeps what the resource version file says: its version, which features are available,
/// and gives each VersionID its config text (shared_configs/&lt;VersionID&gt;, unless a seasonal event overrode it).
/// </summary>
public class VersionManager
{
    public static string resourceVersion { get; private set; }

    /// <summary>
    /// True when the resources changed since the bundles were last cached: the cached bundles are loaded again.
    /// </summary>
    public static bool isBundleUpdate { get; private set; }

    private static Dictionary<VersionID, bool> _features = new Dictionary<VersionID, bool>();
    private static Dictionary<VersionID, string> _overriddenConfigs = new Dictionary<VersionID, string>();

    public static void Init(string resourceVersionText)
    {
        JSONNode json = JSON.Parse(resourceVersionText);
        resourceVersion = json["version"].Value;

        _features = new Dictionary<VersionID, bool>();
        _overriddenConfigs = new Dictionary<VersionID, string>();

        JSONNode features = json["features"];
        foreach (string featureName in features.Keys)
        {
            VersionID versionId;
            if (Enum.TryParse(featureName, out versionId))
            {
                _features[versionId] = features[featureName].AsBool;
            }
            else
            {
                Debug.LogWarning("[VersionManager] Unknown feature : " + featureName);
            }
        }

        string cachedVersion = PersistanceSystem.GetValueFor(PersistanceKey.CONFIG_VERSION);
        isBundleUpdate = cachedVersion != resourceVersion;
        if (isBundleUpdate)
        {
            PersistanceSystem.PersistData(PersistanceKey.CONFIG_VERSION, resourceVersion);
        }
    }

    public static bool IsFeatureAvailable(VersionID versionId)
    {
        bool isAvailable;
        return _features.TryGetValue(versionId, out isAvailable) && isAvailable;
    }

    public static string GetConfig(VersionID versionId)
    {
        string config;
        if (_overriddenConfigs.TryGetValue(versionId, out config))
        {
            return config;
        }
        return Singleton<AssetBundleLibrary>.Instance.GetConfigText(versionId.ToString());
    }

    public static void OverrideConfig(VersionID versionId, string config)
    {
        Debug.Log("[VersionManager] OverrideConfig : " + versionId);
        _overriddenConfigs[versionId] = config;
    }
}

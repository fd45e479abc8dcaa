/*
 * Static state shared by the whole game: the online services report their outcome through the two
 * Set methods, which fill the flags and keep the MoshiMail model for later retries.
 * ValidateOnLineState chains two retry steps, Firebase first and MoshiMail second, each skipped
 * unless needed. HasSceneBundleInCache is separate: it uses AssetBundleLibrary and the Unity cache
 * to tell whether a scene's bundles are on the device.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Knows whether the game is online: the device reaches the network (isOnline), and the online services
/// (Firebase authentication and the MoshiMail feed) were set up when they last tried (previousIsOnlineStatus).
/// ValidateOnLineState sets up again, once back online, the services that failed while offline.
/// </summary>
public class OffLineController
{
    private static bool _isFirebaseAuthSetup;
    private static bool _isMoshiMailModelInit;
    /// <summary>
    /// This is kept from the last SetMoshiMailModelInitState call so that RetryMoshiMailModelInit
    /// has a model to retry; it is null until that call.
    /// </summary>
    private static MoshiMailModel _moshiMailModel;

    public static bool isOnline
    {
        // Only the device's reachability setting is checked here, not whether any server answers.
        get { return Application.internetReachability != NetworkReachability.NotReachable; }
    }

    public static bool previousIsOnlineStatus
    {
        // This stays false until both services have reported success, so one failed service makes
        // the whole status false.
        get { return _isFirebaseAuthSetup && _isMoshiMailModelInit; }
    }

    public static void SetFirebaseAuthSetupState(bool isSetup)
    {
        Debug.Log("[OffLineController] SetFirebaseAuthSetupState : " + isSetup);
        _isFirebaseAuthSetup = isSetup;
    }

    public static void SetMoshiMailModelInitState(MoshiMailModel moshiMailModel, bool isInit)
    {
        Debug.Log("[OffLineController] SetMoshiMailModelInitState : " + isInit);
        _moshiMailModel = moshiMailModel;
        _isMoshiMailModelInit = isInit;
    }

    public static void ValidateOnLineState(Action onValidated)
    {
        Debug.Log("[OffLineController] ValidateOnLineState online : " + isOnline + " services : " + previousIsOnlineStatus);
        // The MoshiMail step starts only inside the Firebase step's callback, so onValidated is
        // reached only after both steps call their onDone.
        RetryFirebaseAuthSetup(() =>
        {
            RetryMoshiMailModelInit(onValidated);
        });
    }

    private static void RetryFirebaseAuthSetup(Action onDone)
    {
        // When the device is offline, authentication is already set up, or there is no auth
        // controller, this calls onDone at once; the flag itself is set only through
        // SetFirebaseAuthSetupState.
        if (isOnline && !_isFirebaseAuthSetup && FirebaseUtil.AuthController != null)
        {
            Debug.Log("[OffLineController] Retrying Firebase authentication");
            FirebaseUtil.AuthController.Setup(onDone);
        }
        else
        {
            onDone();
        }
    }

    private static void RetryMoshiMailModelInit(Action onDone)
    {
        // The same rule applies here: MoshiMail is retried only when online, not yet initialised,
        // and a model has been recorded.
        if (isOnline && !_isMoshiMailModelInit && _moshiMailModel != null)
        {
            Debug.Log("[OffLineController] Retrying MoshiMail setup");
            _moshiMailModel.RetryMoshiMailModelInit(onDone);
        }
        else
        {
            onDone();
        }
    }

    /// <summary>
    /// Whether every scene bundle the scene needs is loaded, shipped in StreamingAssets or cached,
    /// so that the scene opens without the network.
    /// </summary>
    public static bool HasSceneBundleInCache(string sceneName)
    {
        AssetBundleLibrary assetBundleLibrary = Singleton<AssetBundleLibrary>.Instance;
        string originalSceneName = sceneName;
        if (SeasonalEventManager.Instance != null)
        {
            // Dependencies are looked up under the scene name that GetOriginalScene returns.
            originalSceneName = SeasonalEventManager.Instance.GetOriginalScene(sceneName);
        }

        List<string> bundles;
        if (!assetBundleLibrary.ScenesBundlesDependencies.TryGetValue(originalSceneName, out bundles))
        {
            Debug.LogWarning("[OffLineController] No bundle dependencies for scene " + originalSceneName);
            // A scene with no dependency entry counts as not openable offline.
            return false;
        }
        if (SeasonalEventManager.Instance != null)
        {
            // The seasonal event may swap the list for its replacement bundles before the check.
            bundles = SeasonalEventManager.Instance.GetReplacementBundlesNeeded(bundles);
        }

        List<Hash128> versions = new List<Hash128>();
        for (int i = 0; i < bundles.Count; i++)
        {
            // Bundle names are lowercased before the loaded, StreamingAssets and cache checks.
            string bundleName = bundles[i].ToLower();
            if (assetBundleLibrary.IsBundleAlreadyLoaded(AssetBundleType.SCENES, bundleName)
                || assetBundleLibrary.IsBundleInStreamingAssets(AssetBundleType.SCENES, bundleName))
            {
                continue;
            }

            // The list is reused for every bundle, so it is cleared before each cache query.
            versions.Clear();
            Caching.GetCachedVersions(bundleName, versions);
            if (versions.Count == 0)
            {
                // A single bundle with no cached version makes the scene unavailable; an empty
                // dependency list returns true.
                return false;
            }
        }
        return true;
    }
}

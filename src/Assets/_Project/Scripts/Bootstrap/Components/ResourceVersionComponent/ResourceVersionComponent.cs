/*
 * Works in two stages: Init stores the callbacks and asks AssetBundleManager for the configs
 * bundle, then OnConfigsBundleLoaded, called back once the bundle has loaded, reads the
 * resource-version text and initialises VersionManager before reporting completion.
 */
using System;
using UnityEngine;

/// <summary>
/// Loads the shared configs bundle and hands its resource version file to the VersionManager
/// (resource version, available features, the configs each VersionID reads).
/// </summary>
public class ResourceVersionComponent : IBootstrapComponent
{
    private const string CONFIGS_BUNDLE_NAME = "shared_configs";
    private const string RESOURCE_VERSION_CONFIG = "resource-version";

    /// <summary>
    /// Kept for OnConfigsBundleLoaded, which runs after Init has returned.
    /// </summary>
    private Action _onComplete;
    private Action<string> _onError;

    public void Init( Action OnComplete, Action<string> OnError )
    {
        Debug.Log( "[ResourceVersionComponent] Init" );
        _onComplete = OnComplete;
        _onError = OnError;
        Singleton<AssetBundleManager>.Instance.LoadIndividualBundle(
            AssetBundleType.SCENES,
            CONFIGS_BUNDLE_NAME,
            OnConfigsBundleLoaded );
    }

    private void OnConfigsBundleLoaded()
    {
        string resourceVersionText =
            Singleton<AssetBundleLibrary>.Instance.GetConfigText( RESOURCE_VERSION_CONFIG );
        // An empty or absent text fails the step, and VersionManager is never initialised.
        if ( string.IsNullOrEmpty( resourceVersionText ) )
        {
            _onError.Invoke( "[ResourceVersionComponent] Missing config : " + RESOURCE_VERSION_CONFIG );
            return;
        }

        VersionManager.Init( resourceVersionText );
        // This log reads VersionManager's values, so it has to follow Init.
        Debug.Log( "[ResourceVersionComponent] Resource version : " + VersionManager.resourceVersion
                   + " bundle update : " + VersionManager.isBundleUpdate );
        _onComplete.Invoke();
    }
}

using System;
using UnityEngine;

/// <summary>
/// Reads the bundles manifest (the list of downloadable bundles and their versions)
/// so that the AssetBundleManager can download and cache bundles by hash.
/// </summary>
public class ManifestBundleComponent : IBootstrapComponent
{
    public void Init( Action OnComplete, Action<string> OnError )
    {
        Debug.Log( "[ManifestBundleComponent] Init" );
        Singleton<AssetBundleManager>.Instance.Initialise( OnComplete );
    }
}

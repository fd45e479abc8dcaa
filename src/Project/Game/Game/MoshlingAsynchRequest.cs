using System;
using UnityEngine;

/// <summary>
/// What MoshlingAsynchLoader is loading: the moshling's animation, the callback to give it to,
/// and the bundle loader while the moshling's bundle is still downloading.
/// </summary>
public class MoshlingAsynchRequest
{
    public readonly string animationName;
    public readonly Action<GameObject> onLoadComplete;
    public AssetBundleLoader bundleLoader;

    public MoshlingAsynchRequest(string animationName, Action<GameObject> onLoadComplete)
    {
        this.animationName = animationName;
        this.onLoadComplete = onLoadComplete;
    }

    // A moshling already in memory has nothing left to download.
    public float loadProgress
    {
        get { return bundleLoader != null ? bundleLoader.downloadProgress : 1f; }
    }
}

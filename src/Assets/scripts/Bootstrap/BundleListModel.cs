using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Names of asset bundles by type: the bundles shipped in StreamingAssets, the permanent bundles
/// kept loaded for the whole game, and the bundles to cache when the resources change.
/// </summary>
[CreateAssetMenu(fileName = "BundleListModel", menuName = "BundleListModel", order = 1)]
public class BundleListModel : ScriptableObject
{
    public List<string> scenesBundleNames = new List<string>();
    public List<string> itemsBundleNames = new List<string>();
    public List<string> moshlingBundleNames = new List<string>();
    public List<string> housesBundleNames = new List<string>();
}

/*
 * Holds loaded Unity AssetBundles in memory, keyed first by AssetBundleType and then by bundle
 * name, and loads typed assets out of them. Init must run first: it records which bundles ship in
 * StreamingAssets, copies the permanent bundle name lists, builds the scene-to-bundles dependency
 * map and keeps the list of bundles to cache. Bundles enter through StoreBundle and leave through
 * RemoveBundle. The Load* methods look the bundle up in the nested dictionary and call LoadAsset
 * on it. Most of them log and return null for an unknown bundle, while the sprite loaders fall
 * back to a blank texture.
 */
using DG.Tweening;
using GAF.Core;
using System.Collections.Generic;
using UnityEngine;

public class AssetBundleLibrary : Singleton<AssetBundleLibrary>
{
    /// <summary>
    /// Outer key is the bundle type and inner key is the bundle name. An inner dictionary is
    /// created the first time StoreBundle sees a type and is not removed again, even when it
    /// becomes empty.
    /// </summary>
    private Dictionary<AssetBundleType, Dictionary<string, AssetBundle>> _assetBundles
        = new Dictionary<AssetBundleType, Dictionary<string, AssetBundle>>();

    // Keep track of all bundles in the StreamingAssets folder
    List<string> _assetBundlesInStreamingAssets;

    public BundleListModel BundlesToCache {get; private set;}
    public List<string> scenesPermanentBundles {get; private set;}
    public List<string> itemsPermanentBundles {get; private set;}
    public List<string> moshlingPermanentBundles {get; private set;}
    public List<string> housesPermanentBundles {get; private set;}
    public Dictionary<string,List<string>> ScenesBundlesDependencies {get; private set;}
    public Shader GAFObjectsGroupShader { get; private set; }

    public void SetGAFObjectsGroupShader()
    {
        // Shader.Find returns null when no shader of that name is available in the build, so this
        // property can end up null.
        GAFObjectsGroupShader = Shader.Find("GAF/GAFObjectsGroup");
    }

    /// <summary>
    /// The streaming-assets list is stored by reference. IsBundleInStreamingAssets reads it, so
    /// that method needs Init to have run first.
    /// </summary>
    public void Init(List<string> assetBundlesInStreamingAssets, BundleListModel permanentAssetBundles, SceneBundlesDependencies sceneBundlesDependenciesModel, BundleListModel bundlesToCache)
    {
        _assetBundlesInStreamingAssets = assetBundlesInStreamingAssets;

        PermanentBundleLists(permanentAssetBundles);
        InitScenesBundlesDependencies(sceneBundlesDependenciesModel);
        BundlesToCache = bundlesToCache;
    }

    /// <summary>
    /// This sorts out the different asset bundle lists 
    /// so they can be easily accessed by the playthrough asset bundle requests.
    /// </summary>
    /// <param name="permanentAssetBundles"></param>
    public void PermanentBundleLists(BundleListModel permanentAssetBundles)
    {
        // Each list is rebuilt as a new copy of the model's list. Later additions such as
        // AddMoshlingToProtectedBundle therefore change only the library's copy, and calling this
        // method again discards them.
        scenesPermanentBundles = new List<string>();
        for (int s = 0; s < permanentAssetBundles.scenesBundleNames.Count; s++)
        {
            scenesPermanentBundles.Add(permanentAssetBundles.scenesBundleNames[s]);
        }

        itemsPermanentBundles = new List<string>();
        for (int i = 0; i < permanentAssetBundles.itemsBundleNames.Count; i++)
        {
            itemsPermanentBundles.Add(permanentAssetBundles.itemsBundleNames[i]);
        }

        moshlingPermanentBundles = new List<string>();
        for (int i = 0; i < permanentAssetBundles.moshlingBundleNames.Count; i++)
        {
            moshlingPermanentBundles.Add(permanentAssetBundles.moshlingBundleNames[i]);
        }

        housesPermanentBundles = new List<string>();
        for (int i = 0; i < permanentAssetBundles.housesBundleNames.Count; i++)
        {
            housesPermanentBundles.Add(permanentAssetBundles.housesBundleNames[i]);
        }
    }

    public void AddMoshlingToProtectedBundle(string bundleName)
    {
        Debug.Log("[AssetBundleLibrary] AddMoshlingToProtectedBundle : " + bundleName);
        // Duplicates are not checked, so adding the same name twice stores it twice.
        moshlingPermanentBundles.Add(bundleName);
    }

    private void InitScenesBundlesDependencies(SceneBundlesDependencies sceneBundlesDependenciesModel)
    {
        // The dictionary keeps each scene's bundlesList object itself rather than a copy. A scene
        // name that appears twice in the model makes Dictionary.Add throw ArgumentException.
        ScenesBundlesDependencies = new Dictionary<string, List<string>>();
        for (int i = 0; i < sceneBundlesDependenciesModel.scenesList.Count; i++)
        {
            ScenesBundlesDependencies.Add(sceneBundlesDependenciesModel.scenesList[i].sceneName, sceneBundlesDependenciesModel.scenesList[i].bundlesList);
        }
    }

    /// <summary>
    /// Store bundle in memory so that it can be referenced later.
    /// </summary>
    public void StoreBundle(AssetBundleType bundleType, string bundleName, AssetBundle bundle)
    {
        if (!_assetBundles.ContainsKey(bundleType))
        {
            _assetBundles.Add(bundleType, new Dictionary<string, AssetBundle>());
        }
        // Dictionary.Add throws ArgumentException if a bundle with this name is already stored
        // under this type, so callers check HasBundle or IsBundleAlreadyLoaded first.
        _assetBundles[bundleType].Add(bundleName, bundle);
    }

    public void RemoveBundle(AssetBundleType bundleType, string bundleName)
    {
        if (_assetBundles.ContainsKey(bundleType))
        {
            // Removing only drops the reference held here. Nothing in this method calls Unload on
            // the AssetBundle.
            _assetBundles[bundleType].Remove(bundleName);
        }
    }

    /// <summary>
    /// Returns whether the AssetBundleLibrary has the specified bundle in its memory.
    /// </summary>
    /// <param name="bundleName">The name of the AssetBundle to check for.</param>
    public bool HasBundle(AssetBundleType bundleType, string bundleName)
    {
        // The short-circuit stops the inner lookup from running when the type has never been
        // stored. IsBundleAlreadyLoaded gives the same answer.
        return _assetBundles.ContainsKey(bundleType)
            && _assetBundles[bundleType].ContainsKey(bundleName);
    }

    
    public bool IsBundleInStreamingAssets(AssetBundleType bundleType, string bundleName)
    {
        // Only SCENES bundles can be served from StreamingAssets. Any other type returns false
        // without consulting the list.
        return bundleType == AssetBundleType.SCENES && _assetBundlesInStreamingAssets.Contains(bundleName);
    }

    /// <summary>
    /// Return bundle by name.
    /// </summary>
    public AssetBundle GetBundle(AssetBundleType bundleType, string bundleName)
    {
        // No guard here: the indexers throw KeyNotFoundException when either the type or the name
        // is unknown, so the bundle must already be stored.
        return _assetBundles[bundleType][bundleName];
    }

    public Dictionary<string, AssetBundle> GetBundles(AssetBundleType bundleType)
    {
        if(_assetBundles.ContainsKey(bundleType))
        {
            // Returns the live inner dictionary, so changes made by the caller change the
            // library's contents. Returns null when nothing of this type was ever stored.
            return _assetBundles[bundleType];
        }
        return null;
    }

    /// <summary>
    /// Return material from bundle with bundle name.
    /// </summary>
    /// <param name="bundleName">The name of the AssetBundle to retrieve the material from.</param>
    /// <param name="filename">The name of the asset to retrieve.</param>
    public Material LoadMaterial(AssetBundleType bundleType, string bundleName, string filename)
    {
        try
        {
            // A missing type or name makes the indexer throw KeyNotFoundException, which is caught
            // below. If the bundle exists but holds no such asset, LoadAsset's own null result is
            // passed through.
            return _assetBundles[bundleType][bundleName].LoadAsset<Material>(filename);
        }
        catch (System.Collections.Generic.KeyNotFoundException exception)
        {
            Debug.LogError(string.Format("[AssetBundleLibrary] LoadMaterial {0} : Asset Bundle {1} was never loaded !!! ", filename, bundleName));
            Debug.LogError(exception.Message);
            return null;
        }
    }

    /// <summary>
    /// Load a GameObject from the given bundle.
    /// </summary>
    public GameObject LoadGameObject(AssetBundleType bundleType, string bundleName, string filename)
    {
        try
        {
            return _assetBundles[bundleType][bundleName].LoadAsset<GameObject>(filename);
        }
        catch (System.Collections.Generic.KeyNotFoundException exception)
        {
            Debug.LogError(string.Format("[AssetBundleLibrary] LoadGameObject {0} : Asset Bundle {1} was never loaded !!! ", filename, bundleName));
            Debug.LogError(exception.Message);
            return null;
        }
    }

    public AssetBundleRequest LoadGameObjectAsync(AssetBundleType bundleType, string bundleName, string filename)
    {
        // Unlike LoadGameObject, this has no catch, so an unknown bundle surfaces as
        // KeyNotFoundException from GetBundle.
        return GetBundle(bundleType, bundleName).LoadAssetAsync<GameObject>(filename);
    }

    public AudioClip LoadSound(AssetBundleType bundleType, string bundleName, string filename)
    {
        try
        {
            return _assetBundles[bundleType][bundleName].LoadAsset<AudioClip>(filename);
        }
        catch (System.Collections.Generic.KeyNotFoundException exception)
        {
            Debug.LogError(string.Format("[AssetBundleLibrary] LoadSound {0} : Asset Bundle {1} was never loaded !!! ", filename, bundleName));
            Debug.LogError(exception.Message);
            return null;
        }
    }

    /// <summary>
    /// Load a Sprite from the given bundle.
    /// </summary>
    public Sprite LoadSprite(AssetBundleType bundleType, string bundleName, string fileName)
    {
        // Unity treats the sprite pivot as a fraction of the rect, so (0.5, 0.5) is the centre.
        Vector2 pivot = new Vector2(0.5f, 0.5f);
        return LoadSprite(bundleType, bundleName, fileName, pivot);
    }

    /// <summary>
    /// Load a Sprite from the given bundle.
    /// </summary>
    public Sprite LoadSprite(AssetBundleType bundleType, string bundleName, string filename, Vector2 pivot)
    {
        Debug.Log("[AssetBundleLibrary]  LoadSprite " + filename);

        Texture2D tex2D = null;
        // Both keys are checked first, so an unknown bundle falls through to the blank-texture
        // fallback instead of throwing.
        if (_assetBundles.ContainsKey(bundleType) && _assetBundles[bundleType].ContainsKey(bundleName))
        {
			// The untyped LoadAsset combined with the as cast yields null when the asset is
			// missing or is not a Texture2D. Both cases reach the fallback below.
			tex2D = _assetBundles[bundleType][bundleName].LoadAsset(filename) as Texture2D;
		}

		if (tex2D == null)
		{
			Debug.LogWarning("Could not find the asset in bundles !!!");
			// Substitutes a 1x1 white texture so the caller always receives a usable Sprite rather
			// than null.
			tex2D = CreateEmptyTexture2D();
		}

        return CreateSpriteFromTexture2D(tex2D, pivot);
    }

    Texture2D CreateEmptyTexture2D()
    {
        Texture2D tex2D = new Texture2D(1, 1);
        tex2D.SetPixel(0, 0, Color.white);
        tex2D.Apply();
        return tex2D;
    }

    Sprite CreateSpriteFromTexture2D(Texture2D texture, Vector2 pivot)
    {
        // The rect spans the whole texture. A 256x128 texture, for example, gives Rect(0, 0, 256,
        // 128).
        Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), pivot);
        sprite.name = texture.name;
        return sprite;
    }

    /// <summary>
    /// Load all Sprites from the given bundle.
    /// </summary>
    public Dictionary<string, Sprite> LoadAllSprites(AssetBundleType bundleType, string bundleName, Vector2 pivot)
    {
        Debug.Log("[AssetBundleLibrary] LoadAllSprites from : " + bundleName);
        // Unlike LoadSprite there is no key check, so an unknown bundle throws
        // KeyNotFoundException here.
        Texture2D[] textureFromBundle = _assetBundles[bundleType][bundleName].LoadAllAssets<Texture2D>();
        Dictionary<string, Sprite> spriteFromBundle = new Dictionary<string, Sprite>();

        for (int i = 0; i < textureFromBundle.Length; i++)
        {
            // Textures are keyed by name, and two textures with the same name in one bundle make
            // Add throw ArgumentException.
            spriteFromBundle.Add(textureFromBundle[i].name, CreateSpriteFromTexture2D(textureFromBundle[i], pivot));
        }

        return spriteFromBundle;
    }

    public GameObject LoadEgg(string prefabName)
    {
        // Drops the first five characters of prefabName before the lookup. A name shorter than
        // five characters makes Substring throw ArgumentOutOfRangeException.
        prefabName = prefabName.Substring(5);
        return LoadGameObject(AssetBundleType.SCENES, "shared_eggcontroller", prefabName);
    }

    public OfflineView LoadOffLinePrefab()
    {
        // GetComponent is called on the loaded prefab asset itself, not on an instance of it.
        return LoadGameObject(AssetBundleType.SCENES, "shared_base", "OfflineGroup").GetComponent<OfflineView>();
    }

    public ErrorPopUpView LoadErrorPopUpPrefab()
    {
        return LoadGameObject(AssetBundleType.SCENES, "shared_base", "ErrorPopUp").GetComponent<ErrorPopUpView>();
    }

    public TextAsset LoadText(AssetBundleType bundleType, string bundleName, string filename)
    {
        // Only the bundle name is guarded. The bundle type must already be present in
        // _assetBundles.
        if (_assetBundles[bundleType].ContainsKey(bundleName))
        {
            return (_assetBundles[bundleType][bundleName].LoadAsset(filename) as TextAsset);
        }
        return null;
    }

    public bool IsBundleAlreadyLoaded(AssetBundleType bundleType, string bundleName)
    {
        bool isLoaded = false;
        if (_assetBundles.ContainsKey(bundleType))
        {
            if (_assetBundles[bundleType].ContainsKey((bundleName)))
            {
                isLoaded = true;
            }
        }
        return isLoaded;
    }

    /// <summary>
    /// Instantiates the prefab under target with worldPositionStays false, so the prefab keeps its
    /// local position and the scale is set directly. A GAFAssetBundleLoader is attached and pointed
    /// at the same bundle, and the sprite layer settings are written before reload() is called.
    /// </summary>
    public GAFBakedMovieClip LoadAndInstantiateGAFAnim(AssetBundleType bundleType, string bundleName, string filename, Transform target, float scale = 1f, string layerName = "Default", int layerID = 0)
    {
        GameObject prefab = MonoBehaviour.Instantiate(Singleton<AssetBundleLibrary>.Instance.LoadGameObject(bundleType, bundleName, filename));
        GAFBakedMovieClip prefabGAFBaked = prefab.AddComponent<GAFAssetBundleLoader>().Setup(Singleton<AssetBundleLibrary>.Instance.GetBundle(bundleType, bundleName), filename);
        prefab.transform.SetParent(target, false);
        prefab.transform.localScale = Vector3.one * scale;
        //by default bakeMovieclip prioritize the sprites by index layer, following block allow to set it to another sprite system layer.
        prefabGAFBaked.settings.spriteLayerValue = layerID;
        prefabGAFBaked.settings.spriteLayerName = layerName;

        prefabGAFBaked.reload();

        return prefabGAFBaked;
    }

	/// We fetch all configuration files from the Shared configs Asset Bundle
	/// We set the path to point to this existing bundle when loaded on start up
	/// If seasonal event is active, texts comming from jsonFiles of type InGameTextKeys are coming from the seasonal event bundle
	/// So once all Shared bundles are loaded, we check what bundle should be used within call GetSeasonnalBundleName
	/// Default value is shared_configs unless this logic returns one more specific
	public string GetConfigText(string jsonFile)
	{
        Debug.Log("[AssetBundleLibrary] GetConfigText : " + jsonFile);
        string defaultBundleName = "shared_configs";
        // The null check lets config loading work before any SeasonalEventManager instance exists.
        // In that case shared_configs is always used.
        if (SeasonalEventManager.Instance != null &&
            SeasonalEventManager.Instance.ShoudlOverrideJsonConfig(jsonFile))
        {
            defaultBundleName = SeasonalEventManager.Instance.GetSeasonnalBundleName();
        }

        Debug.Log("[AssetBundleLibrary] defaultBundleName : " + defaultBundleName);
        // Config bundles are always looked up under the SCENES type.
        TextAsset configTextAsset = Singleton<AssetBundleLibrary>.Instance.LoadText(AssetBundleType.SCENES, defaultBundleName, jsonFile);
        Debug.Log("[AssetBundleLibrary] configTextAsset : " + configTextAsset);

        if (configTextAsset != null)
        {
            return MCCrypto.ReadConfigFile(configTextAsset);
        }
        // When no TextAsset is found, an empty string is returned instead of null.
        return "";
    }
}

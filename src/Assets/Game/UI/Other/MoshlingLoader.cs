/*
 * Static helpers that build asset names from a moshling's filename and load animations,
 * thumbnails, sounds, set backgrounds and colour maps through AssetBundleLibrary. Animated
 * moshlings load either synchronously or through a temporary GameObject carrying a
 * MoshlingAsynchLoader. Both paths end in CreateMoshling, which instantiates the prefab, attaches
 * and initialises a MoshlingView from the moshling's bundle, and parents and scales it under the
 * target. FormatFileName is also used by the parser to derive localization keys, so its output
 * must match the asset naming.
 */
using System.Text;
using GAF.Core;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class MoshlingLoader
{
    private const string ANIMATION_PATH       = "{0}_baked";
    private const string THUMBNAIL_PATH       = "{0}_thumbnail";
    private const string AUDIO_INTRO_PATH     = "{0}_intro";
    private const string AUDIO_TAP_PATH       = "{0}_tap_sound";
    private const string COLOR_MAP_PATH       = "{0}-colormap";
    private const float  CUSTOM_MOSHLING_SIZE_MULTIPLIER = 1.25f;

    public static MoshlingView Load(string filename, Transform target, float scale = 0.0125f)
    {
        var path     = string.Format(ANIMATION_PATH, filename);
        var prefab   = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.MOSHLING, filename, path);
        return CreateMoshling(filename, prefab, target, scale);
    }

	public static MoshlingAsynchLoader LoadAsynch(MoshlingInfo moshlingInfo, Transform target, float scale, System.Action<MoshlingView> onCompleteCallback)
    {
        return LoadAsynch(moshlingInfo.filename, target, scale, onCompleteCallback);
    }

    /// <summary>
    /// The loader is returned at once, while the callback runs later once the prefab has arrived.
    /// </summary>
    public static MoshlingAsynchLoader LoadAsynch(string filename, Transform target, float scale, System.Action<MoshlingView> onCompleteCallback)
    {
        var path       = string.Format(ANIMATION_PATH, filename);
        var loader     = CreateAsynchLoader();
        loader.LoadMoshling(AssetBundleType.MOSHLING, filename, path, (prefab) =>
                                              {
                                                  var moshling = CreateMoshling(filename, prefab, target, scale);
                                                  onCompleteCallback(moshling);
                                                  // The temporary host object is destroyed only after
                                                  // the callback has run; if the prefab was missing,
                                                  // the callback receives null.
                                                  Object.Destroy(loader.gameObject);
                                              });
		return loader;
	}

    private static MoshlingAsynchLoader CreateAsynchLoader()
    {
        var loaderGO = new GameObject("ASYNCH_MOSHLING_LOADER");
        return loaderGO.AddComponent<MoshlingAsynchLoader>();

    }

    private static MoshlingView CreateMoshling(string filename, GameObject prefab, Transform target, float scale)
    {
        // The bundle is fetched before the null check so the error log can name it.
        var moshlingBundle = Singleton<AssetBundleLibrary>.Instance.GetBundle(AssetBundleType.MOSHLING, filename);

        if (filename.StartsWith("custom"))
        {
            // For example, the default scale of 0.0125 becomes 0.015625 for a "custom" filename.
            scale *= CUSTOM_MOSHLING_SIZE_MULTIPLIER;
        }
            
        if (prefab == null)
        {
            Debug.LogError("Broken Moshling Detected ! " + moshlingBundle.name);
            return null;
        }

        var moshling = Object.Instantiate(prefab);
        var moshlingView = moshling.AddComponent<MoshlingView>();
        moshlingView.Initialise(moshlingBundle);
            
        // Passing false keeps the prefab's local position and rotation relative to the target
        // instead of preserving its world placement.
        moshling.transform.SetParent(target, false);
        // The scale is applied after parenting and uniformly on all three axes.
        moshling.transform.localScale = new Vector3(scale, scale, scale);

        return moshlingView;
    }

	public static GameObject Load(MoshlingInfo moshlingInfo, Transform target, float scale = 0.0125f)
    { 
        return Load(moshlingInfo.filename, target, scale).gameObject; 
    }

    public static void LoadThumbnail(MoshlingInfo moshlingInfo, Image targetImage)
    {
        targetImage.sprite = GetThumbnail(moshlingInfo.filename);
    }

    public static Sprite GetThumbnail(string filename)
    {
        Debug.LogWarning("GetThumbnail : " + filename);
        var path = string.Format(THUMBNAIL_PATH, filename);
        // Thumbnails come from a shared "thumbnails" bundle with a bottom-centre pivot, unlike set
        // backgrounds, which use a bottom-left pivot.
        return Singleton<AssetBundleLibrary>.Instance.LoadSprite(AssetBundleType.MOSHLING, "thumbnails", path, new Vector2(0.5f, 0f));
    }

    public static void LoadMoshlingIntro(MoshlingInfo moshlingInfo)
    {
        var audioClip = GetMoshlingIntro(moshlingInfo);
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.VOICE_OVER, audioClip, 1f));
    }

    public static AudioClip GetMoshlingIntro(MoshlingInfo moshlingInfo)
    {
        Debug.LogWarning("GetMoshlingIntro");
        var path      = string.Format(AUDIO_INTRO_PATH, moshlingInfo.filename);
        // The intro clip is read from the moshling's own bundle, named by the moshling's filename.
        var audioClip = Singleton<AssetBundleLibrary>.Instance.LoadSound(AssetBundleType.MOSHLING, moshlingInfo.filename, path);
        return audioClip;
    }

    public static void PlayMuffledMoshlingSound(MoshlingInfo moshlingInfo)
    {
        Debug.LogWarning("PlayMuffledMoshlingSound");
        var path      = string.Format(AUDIO_TAP_PATH, moshlingInfo.filename);
        var audioClip = Singleton<AssetBundleLibrary>.Instance.LoadSound(AssetBundleType.MOSHLING, moshlingInfo.filename, path);
        // The clip is not played here; it is sent out as a PlayAudioEvent of type MUFFLED_SFX for
        // whichever listener handles audio.
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUFFLED_SFX, audioClip, 1f));
    }

    public static Sprite GetSetBackground(string setName)
    {
        // The set name is stripped with FormatFileName, but GetColourMap below inserts its name
        // into the path unchanged.
        var path = FormatFileName(setName);
        return Singleton<AssetBundleLibrary>.Instance.LoadSprite(AssetBundleType.MOSHLING, "sets", path, Vector2.zero);
    }
    public static TextAsset GetColourMap(string moshlingName)
    {
        var path = string.Format(COLOR_MAP_PATH, moshlingName);
        return Singleton<AssetBundleLibrary>.Instance.LoadText(AssetBundleType.MOSHLING, "friendlies", path);
    }

	public static string FormatFileName(string originalName)
	{
        // Only full stops, spaces, hyphens and apostrophes are removed, and lowercasing happens
        // after removal, so "Ice-Cream Bob's" becomes "icecreambobs".
        string[] characters = {".", " ", "-", "'"};
        var stringBuilder = new StringBuilder(originalName);
        for (int i = 0; i < characters.Length; i++)
        {
            stringBuilder.Replace(characters[i], "");
        }
        return stringBuilder.ToString().ToLower();
	}
}

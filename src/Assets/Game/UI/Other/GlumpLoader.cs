using UnityEngine;

// Loads glumps from the "glumps" moshling bundle, as MoshlingLoader loads moshlings from theirs.
public class GlumpLoader
{
    private const string GLUMPS_BUNDLE  = "glumps";
    private const string ANIMATION_PATH = "{0}_baked";

    public static GameObject LoadGlump(GlumpInfo glumpInfo, Transform target, float scale)
    {
        return LoadGlump(glumpInfo.filename, target, scale);
    }

    public static GameObject LoadGlump(string filename, Transform target, float scale)
    {
        var path = string.Format(ANIMATION_PATH, filename);
        return Singleton<AssetBundleLibrary>.Instance
            .LoadAndInstantiateGAFAnim(AssetBundleType.MOSHLING, GLUMPS_BUNDLE, path, target, scale).gameObject;
    }

    // Glump thumbnails sit beside the moshlings' ones; a glump's name or file name gives the same one
    public static Sprite LoadGlumpThumbnail(string glumpName)
    {
        return MoshlingLoader.GetThumbnail(MoshlingLoader.FormatFileName(glumpName));
    }
}

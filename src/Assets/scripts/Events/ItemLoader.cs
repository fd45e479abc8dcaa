/*
 * Loads an item sprite, pivoted at its centre, from the items bundle named after the path's second
 * segment; for example, "items/Hats/red" uses bundle "items-hats".
 */
using UnityEngine;

public class ItemLoader
{
    public static Sprite GetSprite(string itemResourcePath)
    {
        Debug.LogFormat("<color=white>{0}</color>", itemResourcePath);

        string pathInBundle = string.Format("assets/AssetBundlesResources/{0}.png", itemResourcePath);
        string itemType = string.Format("items-{0}", itemResourcePath.Split('/')[1]);

        return AssetBundleLibrary.Instance.LoadSprite(AssetBundleType.ITEMS,itemType.ToLower(), pathInBundle, new Vector2(0.5f, 0.5f));
    }
}//end ItemLoader

/*
 * Recolours textures into a fresh copy, swapping each pixel close to one of a map's source colours
 * for the matching replacement. RecolourAnimation and both RecolourThumbnail overloads run a
 * whole-texture first pass with the chosen map, then any region passes held in the ColourMapModel,
 * all writing into the same copy. Map ID 0 shows the original instead. RecolourForEditor builds a
 * one-off map from a plain replacement list. ReplaceColours keeps the last match in a
 * ReplacedPixel so runs of the same colour skip the search.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Colourizer
{
    /// <summary>
    /// When set, a match keeps the pixel's saturation and brightness offset from the source colour
    /// through CalculateColor, instead of taking the flat replacement colour.
    /// </summary>
    private static bool _antiAliasCorrection = true;

    public static void RecolourAnimation(Material material, Texture2D originalTexture,
        ColourMapModel colourMapModel,
        int mapID)
    {
        if (mapID == 0)
        {
            material.mainTexture = originalTexture;
        }
        else
        {
            // CopyTexture only allocates a blank texture of the same size. The whole-texture first
            // pass is what fills every pixel, so it must run before any region pass.
            Texture2D texture = CopyTexture(originalTexture);

            ReplaceColours(originalTexture, texture, colourMapModel.originalColors,
                colourMapModel.replacementColorMaps[mapID - 1], colourMapModel.interpolation, 0, 0,
                originalTexture.width, originalTexture.height, true);

            if (colourMapModel.requiresFurtherAnimationPasses)
            {
                for (int i = 0; i < colourMapModel.sequentialAnimationPasses.Count; i++)
                {
                    ColourMapRegionModel regionColourMap = colourMapModel.sequentialAnimationPasses[i];
                    // Region passes still read the original texture, so they match original
                    // colours rather than first-pass results; unmatched pixels keep their
                    // first-pass value.
                    ReplaceColours(originalTexture, texture, regionColourMap.originalColors,
                        regionColourMap.replacementColorMaps[mapID - 1], colourMapModel.interpolation,
                        regionColourMap.startX, regionColourMap.startY, regionColourMap.endX, regionColourMap.endY,
                        false);
                }
            }

            texture.name = string.Format("{0}_copy", originalTexture.name);
            // Apply pushes the SetPixel changes to the GPU; without it the material would not show
            // the new pixels.
            texture.Apply();
            Texture previousTexture = material.mainTexture;
            material.mainTexture = texture;
            // The previous texture is destroyed only if it is an earlier copy made from this same
            // texture (same "_copy" name) and not the original. This stops copies piling up on
            // repeated recolouring.
            if (previousTexture != null && previousTexture != originalTexture && previousTexture.name == texture.name)
            {
                Object.Destroy(previousTexture);
            }
        }
    }

    public static void RecolourForEditor(Material material, Texture2D originalTexture, List<Color> originalColors,
        List<Color> replacementColors, float interpolation)
    {
        Texture2D texture = CopyTexture(originalTexture);
        // Keys 0..n-1 pair replacement i with originalColors[i], so the two lists must line up.
        // More replacements than source colours throw an out-of-range error in ReplaceColours.
        Dictionary<int, Color> colorMap = new Dictionary<int, Color>();
        for (int i = 0; i < replacementColors.Count; i++)
        {
            colorMap.Add(i, replacementColors[i]);
        }

        ReplaceColours(originalTexture, texture, originalColors, colorMap, interpolation, 0, 0,
            originalTexture.width, originalTexture.height, true);

        texture.name = string.Format("{0}_copy", originalTexture.name);
        texture.Apply();
        material.mainTexture = texture;
    }

    /// <summary>
    /// The new sprite spans the whole texture with its pivot at bottom centre, both for map ID 0
    /// and for a recoloured copy.
    /// </summary>
    public static void RecolourThumbnail(Image image,
        ColourMapModel colourMapModel, int mapID)
    {
        Texture2D originalTexture = image.sprite.texture;
        Texture2D texture = CopyTexture(originalTexture);

        if (mapID == 0)
        {
            image.sprite = Sprite.Create(originalTexture,
                new Rect(0.0f, 0.0f, originalTexture.width, originalTexture.height), new Vector2(0.5f, 0f));
            return;
        }

        ReplaceColours(originalTexture, texture, colourMapModel.originalColors,
            colourMapModel.replacementColorMaps[mapID - 1], colourMapModel.interpolation, 0, 0, originalTexture.width,
            originalTexture.height, true);

        if (colourMapModel.requiresFurtherThumbnailPasses)
        {
            for (int i = 0; i < colourMapModel.sequentialThumbnailPasses.Count; i++)
            {
                ColourMapRegionModel regionColourMap = colourMapModel.sequentialThumbnailPasses[i];
                ReplaceColours(originalTexture, texture, regionColourMap.originalColors,
                    regionColourMap.replacementColorMaps[mapID - 1], colourMapModel.interpolation,
                    regionColourMap.startX, regionColourMap.startY, regionColourMap.endX, regionColourMap.endY, false);
            }
        }

        texture.name = string.Format("{0}_copy", originalTexture.name);
        texture.Apply();
        image.sprite = Sprite.Create(texture,
            new Rect(0.0f, 0.0f, originalTexture.width, originalTexture.height), new Vector2(0.5f, 0f));
    }
    
    
    /// <summary>
    /// Same steps as the Image overload, applied to a SpriteRenderer's sprite.
    /// </summary>
    public static void RecolourThumbnail(SpriteRenderer image,
        ColourMapModel colourMapModel, int mapID)
    {
        Texture2D originalTexture = image.sprite.texture;
        Texture2D texture = CopyTexture(originalTexture);

        if (mapID == 0)
        {
            image.sprite = Sprite.Create(originalTexture,
                new Rect(0.0f, 0.0f, originalTexture.width, originalTexture.height), new Vector2(0.5f, 0f));
            return;
        }

        ReplaceColours(originalTexture, texture, colourMapModel.originalColors,
            colourMapModel.replacementColorMaps[mapID - 1], colourMapModel.interpolation, 0, 0, originalTexture.width,
            originalTexture.height, true);

        if (colourMapModel.requiresFurtherThumbnailPasses)
        {
            for (int i = 0; i < colourMapModel.sequentialThumbnailPasses.Count; i++)
            {
                ColourMapRegionModel regionColourMap = colourMapModel.sequentialThumbnailPasses[i];
                ReplaceColours(originalTexture, texture, regionColourMap.originalColors,
                    regionColourMap.replacementColorMaps[mapID - 1], colourMapModel.interpolation,
                    regionColourMap.startX, regionColourMap.startY, regionColourMap.endX, regionColourMap.endY, false);
            }
        }

        texture.name = string.Format("{0}_copy", originalTexture.name);
        texture.Apply();
        image.sprite = Sprite.Create(texture,
            new Rect(0.0f, 0.0f, originalTexture.width, originalTexture.height), new Vector2(0.5f, 0f));
    }

    private static Texture2D CopyTexture(Texture2D originalTexture)
    {
        // ARGB32 with no mipmaps, bilinear filtering and clamped edges; pixels are not copied from
        // the source.
        Texture2D texture = new Texture2D(originalTexture.width, originalTexture.height, TextureFormat.ARGB32, false);
        texture.filterMode = FilterMode.Bilinear;
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.anisoLevel = originalTexture.anisoLevel;
        return texture;
    }

    /// <summary>
    /// Scans x from startX and y from startY up to but not including endX and endY. The key loop
    /// has no break, so a pixel within tolerance of several source colours takes the last match in
    /// the map's key order. Alpha always comes from the source pixel. With firstPass false,
    /// unmatched pixels are left untouched.
    /// </summary>
    private static void ReplaceColours(Texture2D originalTexture, Texture2D newTexture, List<Color> originalMap,
        Dictionary<int, Color> replacementMap, float interpolation, int startX, int startY, int endX, int endY,
        bool firstPass)
    {
        Color pixelColor;
        Color replacementColor = Color.white;
        ReplacedPixel lastReplacedPixel = new ReplacedPixel();
        bool replaced;
        float interpolationOffset = interpolation / 100f;

        // Keys are copied once so the per-pixel loop indexes a list instead of enumerating the
        // dictionary; each key is also an index into originalMap.
        List<int> mapKeys = new List<int>();
        foreach (int key in replacementMap.Keys)
        {
            mapKeys.Add(key);
        }

        for (int y = startY; y < endY; y++)
        {
            for (int x = startX; x < endX; x++)
            {
                pixelColor = originalTexture.GetPixel(x, y);
                replaced = false;

                // Only replaced pixels are cached, so a pixel that matches nothing always goes
                // through the full search.
                if (lastReplacedPixel.IsSame(pixelColor))
                {
                    newTexture.SetPixel(x, y, lastReplacedPixel.GetReplacement());
                }
                else
                {
                    for (int i = 0; i < mapKeys.Count; i++)
                    {
                        if (IsWithinOffset(pixelColor, originalMap[mapKeys[i]], interpolationOffset))
                        {
                            replaced = true;

                            if (_antiAliasCorrection)
                            {
                                replacementColor = CalculateColor(pixelColor, originalMap[mapKeys[i]],
                                    replacementMap[mapKeys[i]]);
                            }
                            else
                            {
                                replacementColor = replacementMap[mapKeys[i]];
                            }

                            replacementColor.a = pixelColor.a;
                            newTexture.SetPixel(x, y, replacementColor);
                        }
                    }


                    if (!replaced)
                    {
                        if (firstPass)
                        {
                            newTexture.SetPixel(x, y, pixelColor);
                        }
                    }
                    else
                    {
                        lastReplacedPixel.Update(pixelColor, replacementColor);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Compares red, green and blue separately and ignores alpha. With offset 0.1, (0.55, 0.3, 0.2)
    /// against (0.5, 0.35, 0.2) differs by 0.05, 0.05 and 0, so it matches.
    /// </summary>
    private static bool IsWithinOffset(Color original, Color desired, float offset)
    {
        Color difference = original - desired;
        if (Mathf.Abs(difference.r) <= offset &&
            Mathf.Abs(difference.g) <= offset &&
            Mathf.Abs(difference.b) <= offset)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Keeps the replacement's hue and shifts its saturation and value by how far the pixel is from
    /// the source colour, so shaded or anti-aliased edge pixels keep their shading. With source
    /// value 0.8, pixel value 0.6 and replacement value 0.9, the result has value 0.7.
    /// </summary>
    private static Color CalculateColor(Color originalPixelColor, Color nearestOriginalColor, Color replacementColor)
    {
        float hPixel, sPixel, vPixel;
        Color.RGBToHSV(originalPixelColor, out hPixel, out sPixel, out vPixel);

        float hOriginal, sOriginal, vOriginal;
        Color.RGBToHSV(nearestOriginalColor, out hOriginal, out sOriginal, out vOriginal);

        float hReplacement, sReplacement, vReplacement;
        Color.RGBToHSV(replacementColor, out hReplacement, out sReplacement, out vReplacement);

        return Color.HSVToRGB(hReplacement, sReplacement + (sPixel - sOriginal), vReplacement + (vPixel - vOriginal));
    }
}

/// <summary>
/// One-entry cache of the last source colour and what it became; IsSame is false until the first
/// Update.
/// </summary>
public class ReplacedPixel
{
    private Color pixelColor;
    private Color replacementColor;

    private bool replaced;

    public void Update(Color pixelColor, Color replacementColor)
    {
        this.pixelColor = pixelColor;
        this.replacementColor = replacementColor;
        replaced = true;
    }

    public bool IsSame(Color nexPixelColor)
    {
        return replaced ? pixelColor == nexPixelColor : false;
    }

    public Color GetReplacement()
    {
        return replacementColor;
    }
}

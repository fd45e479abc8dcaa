/*
 * Holds one parsed colour map: the source colours to look for, a match tolerance, and replacement
 * maps, one per colour variant. Region-limited extra passes are kept in two separate lists, one
 * for animation textures and one for thumbnails. Adding to either list sets the flag the
 * colourizer checks before running them. The lists passed in are stored as given, not copied.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColourMapModel
{
    /// <summary>
    /// A percentage; the colourizer divides it by 100 to get a per-channel tolerance, so 10 allows
    /// 0.1.
    /// </summary>
    public readonly float interpolation;
    public readonly List<Color> originalColors;
    /// <summary>
    /// Map ID n selects entry n - 1, since ID 0 means the original colours. Each dictionary maps an
    /// index into originalColors to its replacement.
    /// </summary>
    public readonly List<Dictionary<int, Color>> replacementColorMaps;

    public bool requiresFurtherAnimationPasses { get; private set; }
    public bool requiresFurtherThumbnailPasses { get; private set; }

    public List<ColourMapRegionModel> sequentialAnimationPasses = new List<ColourMapRegionModel>();
    public List<ColourMapRegionModel> sequentialThumbnailPasses = new List<ColourMapRegionModel>();

    public ColourMapModel(float interpolation, List<Color> originalColors,
        List<Dictionary<int, Color>> replacementColorMaps)
    {
        this.interpolation = interpolation;
        this.originalColors = originalColors;
        this.replacementColorMaps = replacementColorMaps;
    }

    public void AddSequentialAnimationPass(List<Color> originalColors,
        List<Dictionary<int, Color>> replacementColorMaps, int startX, int startY, int endX, int endY)
    {
        requiresFurtherAnimationPasses = true;
        sequentialAnimationPasses.Add(
            new ColourMapRegionModel(originalColors, replacementColorMaps, startX, startY, endX, endY));
    }

    public void AddSequentialThumbnailPass(List<Color> originalColors,
        List<Dictionary<int, Color>> replacementColorMaps, int startX, int startY, int endX, int endY)
    {
        requiresFurtherThumbnailPasses = true;
        sequentialThumbnailPasses.Add(
            new ColourMapRegionModel(originalColors, replacementColorMaps, startX, startY, endX, endY));
    }
}

/// <summary>
/// The bounds are pixel coordinates, start inclusive and end exclusive, as the colourizer loops
/// over them.
/// </summary>
public class ColourMapRegionModel
{
    public readonly List<Color> originalColors;
    public readonly List<Dictionary<int, Color>> replacementColorMaps;
    public readonly int startX;
    public readonly int startY;
    public readonly int endX;
    public readonly int endY;

    public ColourMapRegionModel(List<Color> originalColors, List<Dictionary<int, Color>> replacementColorMaps,
        int startX, int startY, int endX, int endY)
    {
        this.originalColors = originalColors;
        this.replacementColorMaps = replacementColorMaps;
        this.startX = startX;
        this.startY = startY;
        this.endX = endX;
        this.endY = endY;
    }
}

/*
 * Builds a ColourMapModel from JSON using SimpleJSON. The root supplies interpolation,
 * originalValues (a colour array) and maps (an array of maps, one per variant). Optional
 * sequentialPasses and sequentialThumbnailPasses arrays add region passes, each with startX,
 * startY, endX, endY and its own originalValues and maps. Both pass arrays are read the same way
 * and differ only in which model list they fill.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class ColourMapParser
{
    public static ColourMapModel Parse(string colourMapJSON)
    {
        JSONNode colourMapNode = JSON.Parse(colourMapJSON);

        float interpolation = colourMapNode["interpolation"].AsFloat;
        List<Color> originalColors = ParseOriginalValues(colourMapNode["originalValues"].AsArray);
        List<Dictionary<int, Color>> replacementColorMaps = ParseReplacementMaps(colourMapNode["maps"].AsArray);

        ColourMapModel colourMapModel = new ColourMapModel(interpolation, originalColors, replacementColorMaps);
        
        // Animation region passes are added only when this key is present, which also sets the
        // model's requiresFurtherAnimationPasses flag.
        if (colourMapNode["sequentialPasses"] != null)
        {
            JSONArray passesNode = colourMapNode["sequentialPasses"].AsArray;
            for (int i = 0; i < passesNode.Count; i++)
            {
                JSONNode sequentialPassNode = passesNode[i];

                // Pixel bounds for the pass; the colourizer treats the end values as exclusive.
                int startX = sequentialPassNode["startX"].AsInt;
                int startY = sequentialPassNode["startY"].AsInt;
                int endX = sequentialPassNode["endX"].AsInt;
                int endY = sequentialPassNode["endY"].AsInt;

                // A region's maps must follow the same variant order as the root maps, since the
                // colourizer picks the same mapID - 1 entry from both.
                List<Color> originalColorsWIthRegion =
                    ParseOriginalValues(sequentialPassNode["originalValues"].AsArray);
                List<Dictionary<int, Color>> replacementColorMapsWithRegion =
                    ParseReplacementMaps(sequentialPassNode["maps"].AsArray);

                colourMapModel.AddSequentialAnimationPass(originalColorsWIthRegion, replacementColorMapsWithRegion,
                    startX, startY, endX, endY);
            }
        }

        if (colourMapNode["sequentialThumbnailPasses"] != null)
        {
            JSONArray passesNode = colourMapNode["sequentialThumbnailPasses"].AsArray;
            for (int i = 0; i < passesNode.Count; i++)
            {
                JSONNode sequentialPassNode = passesNode[i];

                int startX = sequentialPassNode["startX"].AsInt;
                int startY = sequentialPassNode["startY"].AsInt;
                int endX = sequentialPassNode["endX"].AsInt;
                int endY = sequentialPassNode["endY"].AsInt;

                List<Color> originalColorsWIthRegion =
                    ParseOriginalValues(sequentialPassNode["originalValues"].AsArray);
                List<Dictionary<int, Color>> replacementColorMapsWithRegion =
                    ParseReplacementMaps(sequentialPassNode["maps"].AsArray);

                colourMapModel.AddSequentialThumbnailPass(originalColorsWIthRegion, replacementColorMapsWithRegion,
                    startX, startY, endX, endY);
            }
        }

        return colourMapModel;
    }

    private static List<Color> ParseOriginalValues(JSONArray originalValuesArray)
    {
        List<Color> originalValues = new List<Color>();

        for (int i = 0; i < originalValuesArray.Count; i++)
        {
            Color newColor = ParseColor(originalValuesArray[i]);
            originalValues.Add(newColor);
        }

        return originalValues;
    }

    /// <summary>
    /// Keeps the JSON order, so the first map in the array becomes map ID 1 in the colourizer.
    /// </summary>
    private static List<Dictionary<int, Color>> ParseReplacementMaps(JSONArray replacementMapsArray)
    {
        List<Dictionary<int, Color>> replacementMaps = new List<Dictionary<int, Color>>();

        for (int i = 0; i < replacementMapsArray.Count; i++)
        {
            JSONArray mapArray = replacementMapsArray[i].AsArray;
            Dictionary<int, Color> map = ParseMap(mapArray);
            replacementMaps.Add(map);
        }

        return replacementMaps;
    }

    /// <summary>
    /// Each entry carries an "i" index into originalValues plus r, g and b, so {"i": 2, "r": 1,
    /// "g": 0, "b": 0} maps source colour 2 to red. A repeated "i" makes Dictionary.Add throw.
    /// </summary>
    private static Dictionary<int, Color> ParseMap(JSONArray mapArray)
    {
        Dictionary<int, Color> map = new Dictionary<int, Color>();
        for (int i = 0; i < mapArray.Count; i++)
        {
            map.Add(mapArray[i]["i"].AsInt, ParseColor(mapArray[i]));
        }

        return map;
    }

    private static Color ParseColor(JSONNode node)
    {
        // The three-argument Color constructor sets alpha to 1; channels are expected in Unity's 0
        // to 1 range.
        return new Color(node["r"].AsFloat, node["g"].AsFloat, node["b"].AsFloat);
    }
}

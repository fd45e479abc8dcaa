/*
 * A ScriptableObject asset, created from the Unity create menu, that holds one gold color and an
 * array of palettes. Each palette colors walls, gates, roof paint, roof tiles and roof objects.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "HouseColorsModel", menuName = "HouseColorsModel", order = 2)]
public class HouseColorsModel : ScriptableObject 
{
    public Color goldColor;
    public HouseColorData[] houseColors;
}

/// <summary>
/// System.Serializable lets Unity show and save these palettes inside the houseColors array.
/// </summary>
[System.Serializable]
public class HouseColorData
{
    //Walls & Stones
    public Color wallColor;
    public Color stonesColor;
    public Color stepsColor;

    //Gates
    public Color gatesColor;
    public Color gatesHighlightColor;
    public Color gatesLinesColor;
    public Color ivyColor;

    //Roof Base (paint)
    public Color roofBaseColor;

    //Roof Tiles (sprites)
    public Color roofLightTilesColor;
    public Color roofDarkTilesColor;

    //Roof Objects (sprites)
    public Color roofStonesColor;
    public Color roofShadowColor;
    public Color roofWindowGlassColor;
}

/*
 * Serialized colour sets for treasure chests, one entry per chest type. ChestColorizeView finds an
 * entry by treasureChestType and copies each colour onto the chest image of the same name.
 * showWoodCracks shows or hides the crack and stud images. One set of lid colours is shared by
 * every lid.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ChestTypeColorDataModel", menuName = "ChestTypeColorDataModel", order = 1)]
public class ChestTypeColorDataModel : ScriptableObject
{
    public ChestTypeColorData[] chestTypeColorDatas;
}

[System.Serializable]
public class ChestTypeColorData
{
    /// <summary>
    /// Matched by equality in ChestColorizeView. If no entry matches, entry 0 is used, so the array
    /// needs at least one entry.
    /// </summary>
    public TreasureChestType treasureChestType;
    
    public bool showWoodCracks;
    [Header("ChestFrontView")]
    public Color _frontView_leftPart_color;
    public Color _frontView_frontPart_color;
    public Color _frontView_woodCracks_color;
    public Color _frontView_metal_rim_left_color;
    public Color _frontView_metal_rim_right_color;
    public Color _frontView_stroke_color;
    
    [Header("ChestBackView")]
    public Color _backView_metal_rim_color;
    public Color _backView_inside_color;
    public Color _backView_stroke_color;
    
    [Header("Lids")]
    public Color _lid_metal_rim_color;
    public Color _lid_wood_color;
    public Color _lid_wood_shade_color;
    public Color _lid_cracks_color;
    public Color _lid_stroke_color;
    public Color _lid_studs_color;
}

/*
 * Recolours a treasure chest built from separate UI images. SetChestColor finds the colour entry
 * for the given type in the ChestTypeColorDataModel asset and copies its front, back and lid
 * colours onto the matching images. It then shows or hides the crack and stud images according to
 * the entry's showWoodCracks flag. All six lids take the same lid colours, and only the first lid
 * has a studs image.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChestColorizeView : MonoBehaviour
{
    /// <summary>
    /// Holds one colour set per chest type. It must contain at least one entry, since GetIndex
    /// falls back to index 0.
    /// </summary>
    [SerializeField] private ChestTypeColorDataModel chestTypeColorDataModel;

    /// <summary>
    /// Each front view image takes the ChestTypeColorData colour of the same name.
    /// </summary>
    [Header("ChestFrontView")] 
    [SerializeField] private Image _frontView_leftPart;
    [SerializeField] private Image _frontView_frontPart;
    [SerializeField] private Image _frontView_woodCracks;
    [SerializeField] private Image _frontView_metal_rim_left;
    [SerializeField] private Image _frontView_metal_rim_right;
    [SerializeField] private Image _frontView_stroke;
    
    [Header("ChestBackView")]
    [SerializeField] private Image _backView_metal_rim;
    [SerializeField] private Image _backView_inside;
    [SerializeField] private Image _backView_stroke;
    
    /// <summary>
    /// The first lid is the only one with a studs image. Every lid shares the remaining lid colour
    /// fields.
    /// </summary>
    [Header("Lid_01")]
    [SerializeField] private Image _lid1_metal_rim;
    [SerializeField] private Image _lid1_wood;
    [SerializeField] private Image _lid1_wood_shade;
    [SerializeField] private Image _lid1_cracks;
    [SerializeField] private Image _lid1_stroke;
    [SerializeField] private Image _lid1_studs;
    
    /// <summary>
    /// Lids 2 to 6 have the same five parts, in the same order, and no studs.
    /// </summary>
    [Header("Lid_02")]
    [SerializeField] private Image _lid2_wood;
    [SerializeField] private Image _lid2_wood_shade;
    [SerializeField] private Image _lid2_cracks;
    [SerializeField] private Image _lid2_metal_rim;
    [SerializeField] private Image _lid2_stroke;
    
    [Header("Lid_03")]
    [SerializeField] private Image _lid3_wood;
    [SerializeField] private Image _lid3_wood_shade;
    [SerializeField] private Image _lid3_cracks;
    [SerializeField] private Image _lid3_metal_rim;
    [SerializeField] private Image _lid3_stroke;
   
    [Header("Lid_04")]
    [SerializeField] private Image _lid4_wood;
    [SerializeField] private Image _lid4_wood_shade;
    [SerializeField] private Image _lid4_cracks;
    [SerializeField] private Image _lid4_metal_rim;
    [SerializeField] private Image _lid4_stroke;
   
    [Header("Lid_05")]
    [SerializeField] private Image _lid5_wood;
    [SerializeField] private Image _lid5_wood_shade;
    [SerializeField] private Image _lid5_cracks;
    [SerializeField] private Image _lid5_metal_rim;
    [SerializeField] private Image _lid5_stroke;
   
    [Header("Lid_06")]
    [SerializeField] private Image _lid6_wood;
    [SerializeField] private Image _lid6_wood_shade;
    [SerializeField] private Image _lid6_cracks;
    [SerializeField] private Image _lid6_metal_rim;
    [SerializeField] private Image _lid6_stroke;

    /// <summary>
    /// Returns the index of the first entry whose type matches. An unmatched type gets entry 0, so
    /// it is drawn with the first entry's colours instead of failing.
    /// </summary>
    private int GetIndex(TreasureChestType treasureChestType)
    {
        for (int i = 0; i < chestTypeColorDataModel.chestTypeColorDatas.Length; i++)
        {
            if (chestTypeColorDataModel.chestTypeColorDatas[i].treasureChestType == treasureChestType)
            {
                return i;
            }
        }

        return 0;
    }

    /// <summary>
    /// Every image field must be assigned, because each one is coloured without a check.
    /// </summary>
    public void SetChestColor(TreasureChestType treasureChestType)
    {
        ChestTypeColorData chestTypeColorData = chestTypeColorDataModel.chestTypeColorDatas[GetIndex(treasureChestType)];

        //FrontView
        _frontView_leftPart.color = chestTypeColorData._frontView_leftPart_color;
        _frontView_frontPart.color = chestTypeColorData._frontView_frontPart_color;
        _frontView_woodCracks.color = chestTypeColorData._frontView_woodCracks_color;
        _frontView_metal_rim_left.color = chestTypeColorData._frontView_metal_rim_left_color;
        _frontView_metal_rim_right.color = chestTypeColorData._frontView_metal_rim_right_color;
        _frontView_stroke.color = chestTypeColorData._frontView_stroke_color;
        
        //BackView
        _backView_metal_rim.color = chestTypeColorData._backView_metal_rim_color;
        _backView_inside.color = chestTypeColorData._backView_inside_color;
        _backView_stroke.color = chestTypeColorData._backView_stroke_color;
        
        //Lids
        _lid1_metal_rim.color = chestTypeColorData._lid_metal_rim_color;
        _lid1_wood.color = chestTypeColorData._lid_wood_color;
        _lid1_wood_shade.color = chestTypeColorData._lid_wood_shade_color;
        _lid1_cracks.color = chestTypeColorData._lid_cracks_color;
        _lid1_stroke.color = chestTypeColorData._lid_stroke_color;
        _lid1_studs.color = chestTypeColorData._lid_studs_color;

        _lid2_metal_rim.color = chestTypeColorData._lid_metal_rim_color;
        _lid2_wood.color = chestTypeColorData._lid_wood_color;
        _lid2_wood_shade.color = chestTypeColorData._lid_wood_shade_color;
        _lid2_cracks.color = chestTypeColorData._lid_cracks_color;
        _lid2_stroke.color = chestTypeColorData._lid_stroke_color;

        _lid3_metal_rim.color = chestTypeColorData._lid_metal_rim_color;
        _lid3_wood.color = chestTypeColorData._lid_wood_color;
        _lid3_wood_shade.color = chestTypeColorData._lid_wood_shade_color;
        _lid3_cracks.color = chestTypeColorData._lid_cracks_color;
        _lid3_stroke.color = chestTypeColorData._lid_stroke_color;

        _lid4_metal_rim.color = chestTypeColorData._lid_metal_rim_color;
        _lid4_wood.color = chestTypeColorData._lid_wood_color;
        _lid4_wood_shade.color = chestTypeColorData._lid_wood_shade_color;
        _lid4_cracks.color = chestTypeColorData._lid_cracks_color;
        _lid4_stroke.color = chestTypeColorData._lid_stroke_color;

        _lid5_metal_rim.color = chestTypeColorData._lid_metal_rim_color;
        _lid5_wood.color = chestTypeColorData._lid_wood_color;
        _lid5_wood_shade.color = chestTypeColorData._lid_wood_shade_color;
        _lid5_cracks.color = chestTypeColorData._lid_cracks_color;
        _lid5_stroke.color = chestTypeColorData._lid_stroke_color;
        
        _lid6_metal_rim.color = chestTypeColorData._lid_metal_rim_color;
        _lid6_wood.color = chestTypeColorData._lid_wood_color;
        _lid6_wood_shade.color = chestTypeColorData._lid_wood_shade_color;
        _lid6_cracks.color = chestTypeColorData._lid_cracks_color;
        _lid6_stroke.color = chestTypeColorData._lid_stroke_color;
        
        // Visibility is set after colouring, so crack images hidden here still carry this type's
        // colours.
        SetWoodCracks(chestTypeColorData.showWoodCracks);
    }

    /// <summary>
    /// Besides every crack image, this also toggles the first lid's studs. Metal rims, wood, shades
    /// and strokes stay visible.
    /// </summary>
    private void SetWoodCracks(bool show)
    {
        _frontView_woodCracks.gameObject.SetActive(show);

        _lid1_studs.gameObject.SetActive(show);

        _lid1_cracks.gameObject.SetActive(show);
        _lid2_cracks.gameObject.SetActive(show);
        _lid3_cracks.gameObject.SetActive(show);
        _lid4_cracks.gameObject.SetActive(show);
        _lid5_cracks.gameObject.SetActive(show);
        _lid6_cracks.gameObject.SetActive(show);
    }
}

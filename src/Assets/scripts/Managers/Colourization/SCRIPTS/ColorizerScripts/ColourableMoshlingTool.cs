/*
 * Component holding the source texture, the target baked clip, the source colours and the editable
 * replacement maps used for recolouring; it requires a GAFBakedMovieClip on the same object. On
 * quit it puts the original texture back on every shared material of the clip, so a recoloured
 * texture is not left on shared materials.
 */
using System.Collections.Generic;
using GAF.Core;
using UnityEngine;

[RequireComponent(typeof(GAFBakedMovieClip))]
public class ColourableMoshlingTool : MonoBehaviour
{
#region Members

    public Texture2D originalTexture;
    public GAFBakedMovieClip targetMovieClip;
    public List<Color> originalColors = new List<Color>();

    public int replacementMapIndex = 0;
    public List<string> mapOptions = new List<string>() {"Original", "Create New Map..."};
    public List<ColorList> replacementMaps = new List<ColorList>();

    public int interpolation = 10;

#endregion Members

#region Methods

    public void ClearMaps()
    {
        mapOptions = new List<string>() {"Original", "Create New Map..."};
        replacementMaps = new List<ColorList>();
    }

#endregion Methods

    private void OnApplicationQuit()
    {
        Dictionary<string, Material> materialMap = targetMovieClip.getSharedMaterials();
        foreach (Material material in materialMap.Values)
        {
            material.mainTexture = originalTexture;
        }
    }
}

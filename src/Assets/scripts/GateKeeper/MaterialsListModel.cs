using UnityEngine;

/// <summary>
/// A list of materials kept as an asset, whose shaders are set again once the bundles are loaded: the font materials
/// (PlayAreaController) and the drawing materials with the name of the shader each one uses (GoogenheimDrawingController).
/// </summary>
[CreateAssetMenu(fileName = "MaterialsListModel", menuName = "MaterialsListModel", order = 1)]
public class MaterialsListModel : ScriptableObject
{
   public Material[] materials;
   public string[] shaderName;
}

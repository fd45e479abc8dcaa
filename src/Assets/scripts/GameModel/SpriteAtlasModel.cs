/*
 * Defines an asset holding an array of sprites, which can be created from Unity's create menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SpriteAtlasModel", menuName = "SpriteAtlasModel", order = 1)]
public class SpriteAtlasModel : ScriptableObject
{
    public Sprite[] spriteNames;
}

/*
 * Asset that maps each monstar level type to its star icon and star piece sprites.
 * MonstarRatingView looks entries up by type.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MonstarsSpritesModel", menuName = "MonstarsSpritesModel", order = 2)]
public class MonstarsSpritesModel : ScriptableObject
{
    public MonstarsSpritesData[] monstarsSpritesData;
}

[System.Serializable] public class MonstarsSpritesData
{
    public MonstarLevelType monstarLevelType;
    public Sprite starIcon;
    public Sprite[] starPieces;
}

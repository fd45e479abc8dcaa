using UnityEngine;

/// <summary>
/// The seed pictures of the moshling codes: seedSprites[n] shows the digit n of an artist's code.
/// </summary>
[CreateAssetMenu(fileName = "SpriteSeedModel", menuName = "SpriteSeedModel", order = 1)]
public class SpriteSeedModel : ScriptableObject
{
    public Sprite[] seedSprites;
}

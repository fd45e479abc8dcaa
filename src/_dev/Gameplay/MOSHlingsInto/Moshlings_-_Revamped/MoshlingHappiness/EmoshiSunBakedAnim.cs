/*
 * Sun effect that can move all of its sprites onto one sorting layer and order, so it draws just
 * behind the moshling.
 */
using UnityEngine;

public class EmoshiSunBakedAnim : BakedAnim
{
    [Header("Sprites")]
    [SerializeField] private SpriteRenderer[] _sprites;
    
    public void SetLayersPosition(string sortingLayerName, int sortingOrder)
    {
        for (int i = 0; i < _sprites.Length; i++)
        {
            _sprites[i].sortingLayerName = sortingLayerName;
            _sprites[i].sortingOrder = sortingOrder;
        }
    }
}

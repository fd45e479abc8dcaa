/*
 * Moves every assigned fire sprite renderer between the "Foreground" and "Default" sorting layers,
 * so the fire draws in front while ingredients drop in; Awake starts them on "Default".
 */
using UnityEngine;

public class FireView : MonoBehaviour
{
    [SerializeField] private SpriteRenderer[] _spriteRenderers;

    public void Awake()
    {
        ResetLayerPosition();
    }

    public void SetLayerPositionForIngredientsDrop()
    {
        for (int i = 0; i < _spriteRenderers.Length; i++)
        {
            _spriteRenderers[i].sortingLayerName = "Foreground";
        }
    }

    public void ResetLayerPosition()
    {
        for (int i = 0; i < _spriteRenderers.Length; i++)
        {
            _spriteRenderers[i].sortingLayerName = "Default";
        }
    }
}

/*
 * Shows one decoration on the tree: Setup stores a tap callback that runs when the pointer is
 * released over its collider, and three tweens animate it when hooked, hit or falling.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class BaubleOnTree : MonoBehaviour
{
    [SerializeField] private SpriteRenderer _spriteRenderer;
    private Action _OnTapCallback;

    public void SetDecorationSprite(Sprite sprite)
    {
        _spriteRenderer.sprite = sprite;
    }

    public void Setup(Action onTapCallback)
    {
        _OnTapCallback = onTapCallback;
    }

    private void OnMouseUp()
    {
        Debug.Log("[BaubleOnTree] OnMouseUp");
        // A bauble that was never set up ignores taps.
        if (_OnTapCallback != null)
        {
            _OnTapCallback();
        }
    }

    public void OnHookedRotationAnim()
    {
        // Spins three full turns over 1.8 s, easing out.
        transform.DOLocalRotate(new Vector3(0f, 0f, 1080f), 1.8f, RotateMode.FastBeyond360).SetEase(Ease.OutExpo);
    }

    public void OnFallAnim()
    {
        // After dropping 10 units, the sprite is cleared and the object goes back to its origin,
        // which leaves the slot empty at its place.
        transform.DOLocalMoveY(-10f, 0.8f).OnComplete(() =>
        {
            _spriteRenderer.sprite = null;
            transform.localPosition = Vector3.zero;
        });
    }

    public void OnHitAnim()
    {
        transform.DOLocalRotate(new Vector3(0f, 0f, 15f), .3f, RotateMode.Fast).SetEase(Ease.Linear).OnComplete(() =>
        {
            transform.DOLocalRotate(new Vector3(0f, 0f, 0f), 2f, RotateMode.Fast).SetEase(Ease.OutElastic);
        });
    }
}

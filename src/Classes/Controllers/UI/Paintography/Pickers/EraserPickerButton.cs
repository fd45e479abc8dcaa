/*
 * While the eraser is selected, the icon tweens between its x position and 19 in an endless yoyo
 * loop; picking another brush after the eraser kills that tween and moves the icon back to 32.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class EraserPickerButton : MonoBehaviour
{
    [SerializeField] RectTransform _img;

    const float START_POX_X = 32f;
    const float MIN_POX_X = 19f;

    bool _isEraserSelected;
    Tweener _tween;

    public void SetBrush(PaintCraft.Tools.Brush brush)
    {
        if (brush.name == "Eraser Tool")
        {
            _isEraserSelected = true;
            _tween = _img.DOLocalMoveX(MIN_POX_X, 0.4f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad);
        }
        else
        {
            if (_isEraserSelected)
            {
                ResetPos();
                _isEraserSelected = false;
            }
        }
    }

    private void ResetPos()
    {
        _tween.Kill();
        _img.DOLocalMoveX(START_POX_X, 0.5f);
    }
}

using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The icon that pops up over a customer's place at the counter: happy for the right ice cream, angry for a wrong one.
/// </summary>
public class CustomFeedbackIcon : MonoBehaviour
{
    [SerializeField] private Image _iconImage;
    [SerializeField] private Sprite _happySprite;
    [SerializeField] private Sprite _angrySprite;
    [SerializeField] private float _showTime = 1.5f;

    private IEnumerator _hideRoutine;

    public void PlayHappy()
    {
        Play(_happySprite);
    }

    public void PlayAngry()
    {
        Play(_angrySprite);
    }

    private void Play(Sprite iconSprite)
    {
        _iconImage.sprite = iconSprite;
        gameObject.SetActive(true);
        transform.localScale = Vector3.zero;
        transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack);

        if (_hideRoutine != null)
        {
            StopCoroutine(_hideRoutine);
        }
        _hideRoutine = HideAfterShowTime();
        StartCoroutine(_hideRoutine);
    }

    private IEnumerator HideAfterShowTime()
    {
        yield return new WaitForSeconds(_showTime);
        _hideRoutine = null;
        gameObject.SetActive(false);
    }
}

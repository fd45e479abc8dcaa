using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The reveal of what hatched from an egg: a white flash fades over the coloured background, then the reward (on
/// _rewardTarget, with its name and description) appears while _animationSequence, filled by the subclass with its
/// timed steps, plays; the reward's flash colour (_rewardFlashColour) fades from white as it appears.
/// </summary>
public abstract class HatchAnimation : MonoBehaviour
{
    private const float FLASH_FADE_DELAY = 1f;
    private const float FLASH_FADE_DURATION = 4f;

    [SerializeField] protected GameObject _rewardTarget;
    [SerializeField] protected Text _rewardName;
    [SerializeField] protected Text _rewardDescription;
    [SerializeField] protected GameObject _colouredBackground;
    [SerializeField] protected Image _whiteBackground;
    [SerializeField] private float _flashDuration = 0.5f;

    protected Sequence _animationSequence;
    protected float _rewardFlashColour;

    public virtual void StartReveal()
    {
        _colouredBackground.SetActive(true);
        _whiteBackground.gameObject.SetActive(true);
        _whiteBackground.color = Color.white;
        _whiteBackground.DOFade(0f, _flashDuration).OnComplete(StartRewardAppear);
    }

    protected virtual void StartRewardAppear()
    {
        _whiteBackground.gameObject.SetActive(false);
        _rewardName.gameObject.SetActive(true);
        _rewardDescription.gameObject.SetActive(true);

        _animationSequence = DOTween.Sequence();
        _animationSequence.OnComplete(OnSequenceComplete);
        StartCoroutine(FadeRewardFlash());
    }

    protected abstract void OnSequenceComplete();

    private IEnumerator FadeRewardFlash()
    {
        yield return new WaitForSeconds(FLASH_FADE_DELAY);
        for (float time = 0f; time < FLASH_FADE_DURATION; time += Time.deltaTime)
        {
            _rewardFlashColour = 1f - time / FLASH_FADE_DURATION;
            yield return null;
        }
        _rewardFlashColour = 0f;
    }
}

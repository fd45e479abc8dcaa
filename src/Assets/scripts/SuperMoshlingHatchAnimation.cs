/*
 * Adapts the moshling reveal for super moshlings. Setup stores the model and scale, shifts the
 * reward target and fills then hides the name and species text. After the tap animation, a
 * one-second coroutine fires the Bumbletron animator's trigger.
 */
using System.Collections;
using UnityEngine;

public class SuperMoshlingHatchAnimation : MoshlingHatchAnimation
{
    [SerializeField]
    private Animator _bumbletronAnimator;

    public void Setup(MoshlingModel moshlingModel, float moshlingScale)
    {
        _moshlingModel = moshlingModel;
        _moshlingScale = moshlingScale;

        _rewardTarget.transform.Translate(-100.0f, 0.0f, 0.0f);
        _rewardName.text = moshlingModel.moshlingInfo.moshlingName;
        // Adds a "The " prefix unless the species already starts with "The", so "Owl" becomes "The
        // Owl" while "The Owl" stays unchanged.
        _rewardDescription.text = (_moshlingModel.moshlingInfo.species.StartsWith("The")) ? _moshlingModel.moshlingInfo.species : string.Format("The {0}", _moshlingModel.moshlingInfo.species);
        _rewardName.gameObject.SetActive(false);
        _rewardDescription.gameObject.SetActive(false);
    }

    protected override void OnSequenceComplete()
    {
        if (_moshlingParticles != null)
        {
            // Play cute particles
            _moshlingParticles.Play();
        }
    }

    protected override void AnimateMoshling()
    {
        // Immediately animate to celebration
        _moshlingView.PlayTapAnimation(() => {
            StartCoroutine(DelayAnimateOut());
        }, 0.7f);
    }
    
    private IEnumerator DelayAnimateOut() {
        yield return new WaitForSeconds(1f);

        _bumbletronAnimator.SetTrigger("HatchComplete");
    }
}

/*
 * Back face of a friended tile that shows a claimed message. The owning tile sets the label and
 * drives the Animator through the FlipAndShow and FlipAndHide triggers and the IsVisible bool.
 */
using UnityEngine;
using UnityEngine.UI;

public class MailBoxPopUpClaimedTile : MonoBehaviour
{
    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private Text _claimedLabel;

    public void SetClaimedLabel(string value)
    {
        _claimedLabel.text = value;
    }

    public void AnimationTriggerShow()
    {
        _animator.SetTrigger("FlipAndShow");
    }

    public void AnimationTriggerHide()
    {
        _animator.SetTrigger("FlipAndHide");
    }

    public void AnimationSetVisibily(bool isVisible)
    {
        _animator.SetBool("IsVisible", isVisible);
    }
}

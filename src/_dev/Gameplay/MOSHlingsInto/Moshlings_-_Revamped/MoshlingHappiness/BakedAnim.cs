using System;
using UnityEngine;

/// <summary>
/// A one-shot effect baked into an Animator clip (sun, hearts, smoke puffs...).
/// The clip's last frame raises the animation event OnAnimationEnd.
/// </summary>
public class BakedAnim : MonoBehaviour
{
    [SerializeField] protected Animator _animator;
    [SerializeField] protected string _stateName = "Play";
    [SerializeField] protected bool _autoDestoyOnEnd;

    private Action _onAnimationEnd;

    public void Play()
    {
        Play(_autoDestoyOnEnd);
    }

    public void Play(bool autoDestroyOnEnd)
    {
        _autoDestoyOnEnd = autoDestroyOnEnd;
        gameObject.SetActive(true);
        _animator.Play(_stateName, 0, 0f);
    }

    public void AddCallback(Action onAnimationEnd)
    {
        _onAnimationEnd += onAnimationEnd;
    }

    public void RemoveCallback()
    {
        _onAnimationEnd = null;
    }

    // Animation event at the end of the clip.
    public void OnAnimationEnd()
    {
        if (_onAnimationEnd != null)
        {
            _onAnimationEnd();
        }

        if (_autoDestoyOnEnd)
        {
            Destroy(gameObject);
        }
    }
}

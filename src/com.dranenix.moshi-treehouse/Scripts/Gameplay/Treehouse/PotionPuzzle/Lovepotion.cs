/*
 * Sends a heart animation to the other moshlings in the room in turn. Each time the heart
 * finishes, the moshling under it walks up beside the potion moshling, and the heart moves on to
 * the next one, wrapping round to the first. ResetEffects removes the heart's callback and hides
 * it.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using DG.Tweening;

//THAT IS NOT BAKED MOVIECLIP
public class LovePotion : AbstractPotion {
    private TreehouseMoshlingsView _moshlingsView;
    private List<WanderingMoshlingController> _otherMoshlings;
    private BakedAnim _heartMovieClip;
    private int _moshlingIndex;

    protected override void ResetEffects(TweenCallback onComplete) {
        _heartMovieClip.RemoveCallback();
        _heartMovieClip.gameObject.SetActive(false);
        onComplete();
    }

    public override void ApplyEffects() {
        _moshlingsView = GameObject.Find("TreehouseMoshlings(Clone)").GetComponent<TreehouseMoshlingsView>();
        _otherMoshlings = _moshlingsView.GetMoshlingsInRoom();

        // Takes the potion moshling out of the list so it is never sent toward itself.
        if (_otherMoshlings.Contains(_wanderingMoshling))
        {
            _otherMoshlings.Remove(_wanderingMoshling);
        }

        _heartMovieClip = _moshlingsView.GetHeartAnimation();

        _heartMovieClip.transform.position = GetHeartPosition();
        _heartMovieClip.AddCallback(PlayOnNextMoshling);
        _heartMovieClip.gameObject.SetActive(true);
        _heartMovieClip.Play();
    }

    /// <summary>
    /// Heart-finished callback: moves the current moshling, advances the index, then replays the
    /// heart at the next one, repeating until ResetEffects removes it.
    /// </summary>
    private void PlayOnNextMoshling()
    {
        MoveTowardsPotionMoshling();

        _moshlingIndex++;
        // With three others the index runs 0, 1, 2, 0; with none it stays 0.
        if (_moshlingIndex >= _otherMoshlings.Count)
        {
            _moshlingIndex = 0;
        }

        _heartMovieClip.transform.position = GetHeartPosition();
        _heartMovieClip.Play();
    }

    private void MoveTowardsPotionMoshling()
    {
        if (_moshlingIndex < _otherMoshlings.Count && _otherMoshlings[_moshlingIndex] != null)
        {
            WanderingMoshlingController movingMoshling = _otherMoshlings[_moshlingIndex];
            float moonMoshlingXPosition = _wanderingMoshling.transform.position.x;
            float otherMoshlingXPosition = _otherMoshlings[_moshlingIndex].transform.position.x;
            // Positive when the potion moshling is to the right; its width is taken off so the
            // mover stops beside it: target 5, mover 1 and width 2 give a move of 2, ending at 3.
            float xMoveDistance = moonMoshlingXPosition - otherMoshlingXPosition;

            if (xMoveDistance > 0) //target on left need moshling move to right
            {
                _otherMoshlings[_moshlingIndex].GetComponentInChildren<MoshlingView>().ChangeAnimation(MoshlingAnimation.RIGHT);
                xMoveDistance -= _wanderingMoshling.GetComponentInChildren<GAF.Core.GAFBakedMovieClip>().cachedRenderer.bounds.size.x;
            }
            else if (xMoveDistance < 0) //target on right, moshling move left
            {
                _otherMoshlings[_moshlingIndex].GetComponentInChildren<MoshlingView>().ChangeAnimation(MoshlingAnimation.LEFT);
                xMoveDistance += _wanderingMoshling.GetComponentInChildren<GAF.Core.GAFBakedMovieClip>().cachedRenderer.bounds.size.x;
            }

            // The tween lasts half the distance in seconds, so 2 units take 1 s; at the end the
            // mover is set idle if it still exists.
            _otherMoshlings[_moshlingIndex].transform.DOMoveX(otherMoshlingXPosition + xMoveDistance, Mathf.Abs(xMoveDistance * 0.5f)).OnComplete(() =>
            {
                if (movingMoshling != null)
                {
                    movingMoshling.ForceIdle();
                }
            });
        }
    }

    private Vector3 GetHeartPosition() {
        Vector3 position;

        // With no other moshlings, the heart shows at a random offset of up to 2 units on each
        // axis around the potion moshling.
        if (_moshlingIndex < _otherMoshlings.Count) {
            position = _otherMoshlings[_moshlingIndex].transform.position;
        } else {
            position = _wanderingMoshling.transform.position;
            position.x += UnityEngine.Random.Range(-2f, 2f);
            position.y += UnityEngine.Random.Range(-2f, 2f);
        }
       
        return position;
    }
}

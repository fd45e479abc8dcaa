/*
 * Runs the egg-picking step: the player taps eggs until three are chosen, then a sucker rig pulls
 * them up one at a time and the choice is announced through the shared EventManager. setup starts
 * the factory loop sound, restores any previous picks, enables tapping and starts idle shake
 * animations, and Update turns taps into picks. At the third pick EggsSelected lowers the sucker,
 * and its SuckerLowered animation event starts AnimateEggSucker. That coroutine chains itself
 * through each egg's SuckUpEgg animation event and tween callbacks, and after the last egg the
 * SuckerUp event sends IntroEggsChosenEvent with the egg views. _selectedEggs is the shared state
 * that all these steps read in pick order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class EggSelectionView : MonoBehaviour
{
    [SerializeField]
    private Button _restoreBackupButton;
    [SerializeField]
    private List<EggSelectionEgg> _eggs = default;

    [Header("Sucker")]
    [SerializeField]
    private GameObject _sucker;
    [SerializeField]
    private Animator _suckerAnimator;
    [SerializeField]
    private AnimationEventReciever _suckerAnimEventReciever;

    [Header("Audio")]
    [SerializeField]
    private AudioClip _factoryClip;
    [SerializeField]
    private AudioClip[] _selectEggClips;
    [SerializeField]
    private AudioClip _eggJumpClip;
    [SerializeField]
    private AudioClip _suckerMoveDownAudioClip;
    [SerializeField]
    private AudioClip _suckerMoveUpAudioClip;
    [SerializeField]
    private AudioClip _suckerSuckAudioClip;
    [SerializeField]
    private AudioClip _eggEnterPipeClip;
    [SerializeField]
    private AudioClip _stageCompleteClip;

    /// <summary>
    /// Eggs in the order they were tapped; the sucker later pulls them up in this same order, and
    /// the list's Count selects the pick sound.
    /// </summary>
    private List<EggSelectionEgg> _selectedEggs = new List<EggSelectionEgg>();
    /// <summary>
    /// Gates tap handling in Update and decides whether the idle shake coroutine starts itself
    /// again.
    /// </summary>
    private bool _isSelectable;
    private IEnumerator _requestTutorialAferDelayCoroutine;

    public void setup()
    {
		Singleton<EventManager>.Instance.TriggerEvent(new PlayLoopingSfxEvent(_factoryClip, 0.6f));

		CleanUpOldSelection();

        _isSelectable = true;

        // The sucker animation raises SuckerLowered once it is down, which starts the egg-sucking
        // chain; EggsSelected is what triggers that animation.
        _suckerAnimEventReciever.AddEventListener("SuckerLowered", () => SuckerLowered());

        StartCoroutine(AnimateWaitingEggs());
        StartCoroutine(AnimateWaitingEggs());
    }

    public void EnableClickOnEggs(bool value)
    {
        _isSelectable = value;
    }

    private void CleanUpOldSelection()
    {
        // Returns each egg from the last run through RestoreEggSelectionEgg before the list is
        // emptied, so a repeated setup starts with no picks.
        for (int i = _selectedEggs.Count, c = 0; c < i; c++)
        {
            _selectedEggs[c].RestoreEggSelectionEgg();
        }
        _selectedEggs.Clear();
    }

    /// <summary>
    /// Waits a random 0.6 to 2 seconds, shakes one random egg (picked or not), then starts itself
    /// again, so it forms a chain that stops once selection is disabled or StopAllCoroutines runs.
    /// </summary>
    private IEnumerator AnimateWaitingEggs()
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(0.6f, 2f));

        GameObject egg = _eggs[UnityEngine.Random.Range(0, _eggs.Count)].gameObject;
        float duration = 0.5f;
        float strength = 0.2f;
        int vibrato = 10;
        float randomness = 90;

        egg.transform.DOShakeScale(duration, strength, vibrato, randomness, true);
        egg.transform.DOShakeRotation(duration / 2f, 15, 25, randomness, true);

        if (_isSelectable)
        {
            StartCoroutine(AnimateWaitingEggs());
        }
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0) && _isSelectable)
        {
            // A 2D raycast with a zero direction only reports the collider under the tapped world
            // point.
            RaycastHit2D hit = Physics2D.Raycast((Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

            if (hit && hit.transform.gameObject.GetComponent<EggSelectionEgg>() != null)
            {
                EggSelectionEgg egg = hit.transform.gameObject.GetComponent<EggSelectionEgg>();

                // Tapping an egg that is already picked adds nothing, but the count checks below
                // still run.
                if (!_selectedEggs.Contains(egg))
                {
                    egg.SaveEggSelectionEgg();
                    egg.eggView.GetComponent<Animator>().SetBool("Selected", true);
                    egg.shadow.transform.rotation = Quaternion.Euler(0, 0, -egg.transform.rotation.z);
                    egg.transform.eulerAngles = Vector3.zero;
                    // The clip is chosen by how many eggs were picked before this one, so
                    // _selectEggClips needs at least three entries for indexes 0, 1 and 2.
                    Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _selectEggClips[_selectedEggs.Count], 1));

                    _selectedEggs.Add(egg);
                    egg.EggSelected(PlayJumpClip);
                }

                // After the first pick the running tutorial ends and a new hint is scheduled for
                // five seconds later.
                if (_selectedEggs.Count == 1)
                {
					Singleton<EventManager>.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());
					_requestTutorialAferDelayCoroutine = RequestTutorialAferDelay();
					StartCoroutine(_requestTutorialAferDelayCoroutine);
                }

                // The third pick ends selection: the restore button is hidden, taps are disabled,
                // and StopAllCoroutines halts the shake chains and the pending hint before the
                // sucker is lowered.
                if (_selectedEggs.Count == 3)
                {
                    _restoreBackupButton.gameObject.SetActive(false);
                    _isSelectable = false;
                    StopAllCoroutines();

                    Singleton<EventManager>.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());

                    EggsSelected();
                }
            }
        }
    }

    private IEnumerator RequestTutorialAferDelay()
    {
        yield return new WaitForSeconds(5.0f);
        // Shows the keep-tapping tutorial with a random argument from 1 to 4, because the int
        // overload of Random.Range excludes its upper bound.
        Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_keep_tapping_top", () => new object[] { UnityEngine.Random.Range(1, 5) }, null, false, true, 5.0f, true));
    }


    private void EggsSelected()
    {
		Singleton<EventManager>.Instance.TriggerEvent(new EndTutorialEvent());
		Singleton<EventManager>.Instance.TriggerEvent(new ClearTutorialEvent());

		// The SuckerDown animation ends by raising the SuckerLowered event registered in setup.
		_suckerAnimator.SetTrigger("SuckerDown");

        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _suckerMoveDownAudioClip, 1f));
    }

    private void SuckerLowered()
    {
        // Clearing the receiver keeps SuckerLowered from firing a second time; the SuckerUp
        // listener is added to the same receiver later.
        _suckerAnimEventReciever.RemoveAllListeners();


        StartCoroutine(AnimateEggSucker(0, 0.8f));
    }

    /// <summary>
    /// Handles one egg per call: it turns the sucker's parent toward _selectedEggs[eggIndex] over
    /// duration seconds, then triggers the egg's Sucked animation, whose SuckUpEgg event pulls the
    /// egg into the sucker and starts the call for the next index.
    /// </summary>
    private IEnumerator AnimateEggSucker(int eggIndex, float duration)
    {
        Vector3 start = _sucker.transform.parent.up;
        float elapsed = 0f;

        yield return new WaitForEndOfFrame();

        while (elapsed < duration)
        {
            // The target vector runs from the egg to the sucker, so the parent's up axis turns
            // away from the egg and its down axis toward it; elapsed / duration grows from 0
            // toward 1, over about 48 frames for 0.8 s at 60 fps.
            _sucker.transform.parent.up = Vector3.Lerp(start, (_selectedEggs[eggIndex].transform.position - _sucker.transform.position) * -1f, elapsed / duration);

            // Increment timer
            elapsed += Time.deltaTime;

            yield return null;
        }

        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _suckerSuckAudioClip, 0.2f));

        // The listener is registered before the Sucked trigger below, so it is already in place
        // when the SuckUpEgg event fires.
        _selectedEggs[eggIndex].eggView.GetComponent<AnimationEventReciever>().AddEventListener("SuckUpEgg", () =>
        {
            _selectedEggs[eggIndex].shadow.transform.DOScale(Vector3.zero, .6f).SetEase(Ease.InBack);

            _selectedEggs[eggIndex].eggView.transform.parent.DOMove(_sucker.transform.position, .5f).SetEase(Ease.InBack)
            .OnComplete(() =>
            {
                Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _eggEnterPipeClip, 0.4f));

                // With three eggs, indexes 0 and 1 start the next egg and index 2 raises the
                // sucker.
                if (eggIndex < _selectedEggs.Count - 1)
                {
                    StartCoroutine(AnimateEggSucker(eggIndex + 1, duration));
                }
                else
                {
                    // When the SuckerUp animation raises its event, the egg views are passed on in
                    // pick order and the stage ends.
                    _suckerAnimEventReciever.AddEventListener("SuckerUp", () =>
                    {
                        List<GameObject> chosenEggs = new List<GameObject>();

                        for (int i = 0; i < _selectedEggs.Count; i++)
                        {
                            chosenEggs.Add(_selectedEggs[i].eggView.gameObject);
                        }

                        Singleton<EventManager>.Instance.TriggerEvent(new StopLoopingSfxEvent());
                        Singleton<EventManager>.Instance.TriggerEvent(new IntroEggsChosenEvent(chosenEggs));
                        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _stageCompleteClip, 1f));
                    });

                    _sucker.transform.rotation = Quaternion.identity;
                    _suckerAnimator.SetTrigger("SuckerUp");

                    Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _suckerMoveUpAudioClip, 1f));
                }
            });

        });

        // Points the egg's parent up axis toward the sucker along the line between them.
        _selectedEggs[eggIndex].eggView.transform.parent.up = (_selectedEggs[eggIndex].transform.position - _sucker.transform.position) * -1f;
        _selectedEggs[eggIndex].shadow.transform.rotation = Quaternion.Euler(0, 0, -_selectedEggs[eggIndex].eggView.transform.rotation.z);
        _selectedEggs[eggIndex].eggView.GetComponent<Animator>().SetTrigger("Sucked");

        _suckerAnimator.SetTrigger("SuckerSuck");
    }

    private void PlayJumpClip()
    {
        // Given to each egg through EggSelected as its jump sound callback.
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _eggJumpClip, 3.5f));
    }
}

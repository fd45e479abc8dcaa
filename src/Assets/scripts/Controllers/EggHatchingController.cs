/*
 * Drives the intro scene where three eggs drop from a sucker, hatch into moshlings and one
 * moshling is picked. SetupWithEggs copies the hatch controllers, loads the moshlings and parents
 * each egg to its controller; SuckerDown starts the drop, taps crack eggs, and after the third
 * hatch the copies replace the used controllers and the moshling buttons appear. Picking a
 * moshling slides the others off screen and sucks the chosen one up before
 * IntroMoshlingChosenEvent is raised. The back button slides every moshling away and calls the
 * repick callback. Slot indexes 0, 1 and 2 (left, centre, right) are shared by the holders,
 * shadows, eggs, moshlings and hatch controllers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class EggHatchingView : MonoBehaviour
{
    /// <summary>
    /// Handed to each hatch controller's Setup as its last argument.
    /// </summary>
    private const int TAPS_TO_HATCH_EGG = 1;
    /// <summary>
    /// Seconds to wait after the third hatch before the moshling buttons are enabled.
    /// </summary>
    private const float MOSHLING_INTERACTION_DELAY = 0.5f;

    [Header("Sucker")]
    [SerializeField] private GameObject _sucker;
    [SerializeField] private Animator _suckerAnimator;
    [SerializeField] private AnimationEventReciever _suckerAnimEventReciever;

    [Header("Eggs")]
    [SerializeField] private List<IntroEggHatchController> _hatchControllers;
    /// <summary>
    /// Inactive copies made by BackupHatchControllers; RestoreHacthControllers puts them in place
    /// of the used controllers so the next round starts from unplayed ones.
    /// </summary>
    private List<IntroEggHatchController> _hatchControllersDuplicates = new List<IntroEggHatchController>();

    [Header("Moshlings")]
    [SerializeField] private List<Transform> _moshlingHolders;
    [SerializeField] private Button _leftMoshlingButton;
    [SerializeField] private Button _centreMoshlingButton;
    [SerializeField] private Button _rightMoshlingButton;

    [Header("Shadow")]
    [SerializeField] private List<GameObject> _shadows;

    [Header("Audio")]
    [SerializeField] private AudioClip _eggDroppedClip;
    [SerializeField] private AudioClip _eggHatchedClip;
    [SerializeField] private AudioClip _moshlingLandClip;
    [SerializeField] private AudioClip _moshlingSelectedClip;
    [SerializeField] private AudioClip[] _moshlingsChattering;
    [SerializeField] private AudioClip _pipeEnterClip;
    [SerializeField] private AudioClip _pipeDownClip;
    [SerializeField] private AudioClip _hooverClip;

    [Header("UI")]
    [SerializeField] private Button _backButton;

    private List<GameObject> _moshlings;
    private List<int> _moshlingIds;
    private List<GameObject> _eggs;

    private int _eggsHatched;
    /// <summary>
    /// Holds the chosen moshling's id from _moshlingIds, not its slot index.
    /// </summary>
    private int _chosenMoshling;
    private bool _hasTappedEgg;

    private Action _onEggCrackingComplete;
    private Action _onRepickEggs;

    /// <summary>
    /// Selects which rejection tutorial RepickClicked shows.
    /// </summary>
    private int _currentPickCycle;

    /// <summary>
    /// Egg i and moshling id i share slot i. The copies are made before SetupEggs so that they
    /// carry none of the listeners and tap handlers SetupEggs attaches to the live controllers.
    /// </summary>
    public void SetupWithEggs(List<GameObject> eggs, List<int> moshlingIds, Action onEggCrackingComplete, Action onRepickEggs, int currentPickCycle)
    {
        _currentPickCycle = currentPickCycle;

        _eggsHatched = 0;
        _hasTappedEgg = false;

        // Drops sucker animation listeners left from an earlier round before SuckerDown adds new
        // ones.
        _suckerAnimEventReciever.RemoveAllListeners();

        BackupHatchControllers();

        _eggs = eggs;
        _moshlingIds = moshlingIds;
        _onEggCrackingComplete = onEggCrackingComplete;
        _onRepickEggs = onRepickEggs;

        _backButton.gameObject.SetActive(false);
        // The back button is hidden until DelayAndActivateMoshlings shows it after all three eggs
        // hatch.
        _backButton.onClick.AddListener(RepickClicked);

        ResetSucker();
        LoadSpecificMoshlings();
        SetupEggs();
    }

    private void BackupHatchControllers()
    {
        for (int i = 0; i < _hatchControllers.Count; ++i)
        {
            // Each copy gets the same parent, position and rotation as the controller it copies,
            // and is disabled until restored.
            IntroEggHatchController controller = Instantiate(_hatchControllers[i],
                                                             _hatchControllers[i].gameObject.transform.position,
                                                             _hatchControllers[i].gameObject.transform.rotation,
                                                             _hatchControllers[i].transform.parent);
            controller.gameObject.SetActive(false);
            _hatchControllersDuplicates.Add(controller);
            _hatchControllers[i].gameObject.SetActive(true);

        }
    }

    /// <summary>
    /// Shows the moshlings as clickable straight away, with no eggs or hatching, and with the back
    /// button visible.
    /// </summary>
    public void SetupNoEggs(List<int> moshlingIds, Action onEggCrackingComplete)
    {
        _moshlingIds = moshlingIds;
        LoadSpecificMoshlings();
        SetupClickableMoshlings();

        _backButton.gameObject.SetActive(true);
        _backButton.onClick.AddListener(RepickClicked);
    }

    /// <summary>
    /// Passing -1 to AnimateRejectedMoshlings puts every moshling on the right of the "chosen"
    /// index, so all of them exit right; the tween's completion then calls CleanUpAfterRepick.
    /// </summary>
    private void RepickClicked()
    {
        RemoveListeners();

        Singleton<EventManager>.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());
        Singleton<EventManager>.Instance.TriggerEvent(new StopLoopingSfxEvent());

        string tutorialName;
        // Cycles 0, 1 and 2 each have their own tutorial; any other value, such as 3, uses the
        // cycle 4 tutorial.
        switch (_currentPickCycle)
        {
            case 0: tutorialName = "tutorial_new_user_reject_moshling_cycle1"; break;
            case 1: tutorialName = "tutorial_new_user_reject_moshling_cycle2"; break;
            case 2: tutorialName = "tutorial_new_user_reject_moshling_cycle3"; break;
            default: tutorialName = "tutorial_new_user_reject_moshling_cycle4"; break;
        }
        Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent(tutorialName, null, null, false, false, 5f, true));
        
        AnimateRejectedMoshlings(-1);
    }

    /// <summary>
    /// Moshlings are destroyed and the sucker is returned to Idle before _onRepickEggs runs.
    /// </summary>
    private void CleanUpAfterRepick()
    {
        CleanUpMoshlings();

        _suckerAnimEventReciever.RemoveAllListeners();
        _suckerAnimator.Play("Idle");

        _onRepickEggs();
    }

    private void CleanUpMoshlings()
    {
        // Holder and shadow i are hidden along with moshling i, relying on the shared slot
        // indexing.
        for (int i = 0; i < _moshlings.Count; ++i)
        {
            Destroy(_moshlings[i].gameObject);
            _moshlingHolders[i].gameObject.SetActive(false);
            _shadows[i].SetActive(false);
        }
        _moshlings.Clear();
        // Until LoadSpecificMoshlings builds a new list, GetChosenMoshling and
        // AnimateRejectedMoshlings cannot run.
        _moshlings = null;
    }

    /// <summary>
    /// The DropL, DropC and DropR animation events fire during the SuckerSpitOut animation and
    /// start the drop of controllers 0, 1 and 2. The listeners are added before the trigger is set
    /// so they are in place when those events fire.
    /// </summary>
    public void SuckerDown()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _pipeEnterClip, 0.4f));

        _suckerAnimEventReciever.AddEventListener("DropL", () =>
        {
            _hatchControllers[0].GetComponent<Animator>().SetTrigger("Dropped");
            _hatchControllers[0].GetComponent<Animator>().SetBool("IsHatching", true);
        });
        _suckerAnimEventReciever.AddEventListener("DropC", () =>
        {
            _hatchControllers[1].GetComponent<Animator>().SetTrigger("Dropped");
            _hatchControllers[1].GetComponent<Animator>().SetBool("IsHatching", true);
        });
        _suckerAnimEventReciever.AddEventListener("DropR", () =>
        {
            _hatchControllers[2].GetComponent<Animator>().SetTrigger("Dropped");
            _hatchControllers[2].GetComponent<Animator>().SetBool("IsHatching", true);
        });

        _suckerAnimator.SetTrigger("SuckerSpitOut");

        // Plays one muffled chatter clip for each of the three slots, so _moshlingsChattering
        // needs at least three clips.
        for (int i = 0; i < 3; ++i)
        {
            PlayMoshlingsChatterMuffled(i);
        }
    }

    public GameObject GetChosenMoshling()
    {
        // Maps the chosen id back to its slot; with ids [12, 7, 30] and a chosen id of 7, IndexOf
        // gives 1. With duplicate ids, the first match wins.
        return _moshlings[_moshlingIds.IndexOf(_chosenMoshling)];
    }

    private void ResetSucker()
    {
        _sucker.transform.parent.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Egg i is placed on controller i's spawn point, so there can be no more eggs than
    /// controllers. Local scale, rotation and position are reset so the egg sits exactly on that
    /// point whatever transform it had before.
    /// </summary>
    private void SetupEggs()
    {
        for (int i = 0; i < _eggs.Count; ++i)
        {
            _eggs[i].GetComponent<Animator>().SetBool("Selected", false);
            _eggs[i].transform.SetParent(_hatchControllers[i].EggSpawnPoints);
            _eggs[i].transform.localScale = Vector3.one;
            _eggs[i].transform.localRotation = Quaternion.identity;
            _eggs[i].transform.localPosition = Vector3.zero;

            _hatchControllers[i].GetComponent<AnimationEventReciever>().AddEventListener("EggLand", () =>
            {
                Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _eggDroppedClip, 0.3f));

            });

            // Copies the loop variable so each tap closure cracks its own controller.
            int eggIndex = i;
            _hatchControllers[i].onTap = (mousPos) =>
            {
                if (!_hasTappedEgg)
                {
                    _hasTappedEgg = true;
                }

                _hatchControllers[eggIndex].HandleCracking(mousPos);
            };
            // EggCrackingComplete is the callback each controller receives along with the
            // "Foreground" layer name.
            _hatchControllers[i].Setup(EggCrackingComplete, null, "Foreground", TAPS_TO_HATCH_EGG);
        }
    }

    private void LoadSpecificMoshlings()
    {
        _moshlings = new List<GameObject>();
        for (int i = 0; i < 3; i++)
        {
            //load only if we dont have it
            if (_moshlingHolders[i].transform.childCount == 0)
            {
                // For id 12 the name loaded is "custom12-1". A holder that already has a child
                // adds no entry to _moshlings, so the list can hold fewer than three items.
                MoshlingView moshlingView = MoshlingLoader.Load($"custom{ _moshlingIds[i]}-1", _moshlingHolders[i], 0.4f).GetComponent<MoshlingView>();
                moshlingView.SetLayer(1, "Foreground");
                _moshlings.Add(moshlingView.gameObject);

                // These shadow animators are disabled again in AnimateRejectedMoshlings before the
                // shadows are tweened.
                _shadows[i].GetComponent<Animator>().enabled = true;
            }
        }
    }

    /// <summary>
    /// Each call adds one more listener per button. RemoveListeners clears them, along with the
    /// back button's listener.
    /// </summary>
    private void SetupClickableMoshlings()
    {
        _leftMoshlingButton.gameObject.SetActive(true);
        _centreMoshlingButton.gameObject.SetActive(true);
        _rightMoshlingButton.gameObject.SetActive(true);
        _leftMoshlingButton.onClick.AddListener(() =>
        {
            SelectMoshling(0);
        });
        _centreMoshlingButton.onClick.AddListener(() =>
        {
            SelectMoshling(1);
        });
        _rightMoshlingButton.onClick.AddListener(() =>
        {
            SelectMoshling(2);
        });
    }
    private void RemoveListeners()
    {
        _leftMoshlingButton.onClick.RemoveAllListeners();
        _centreMoshlingButton.onClick.RemoveAllListeners();
        _rightMoshlingButton.onClick.RemoveAllListeners();
        _backButton.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Runs when an egg finishes cracking. _eggsHatched only rises on HatchComplete, so the
    /// tutorial ends when two eggs have fully hatched and another finishes cracking.
    /// </summary>
    private void EggCrackingComplete(IntroEggHatchController hatchedEggController)
    {
        if (_eggsHatched >= 2)
        {
            Singleton<EventManager>.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());
        }

        // The finished controller must be in _hatchControllers; its position there gives the slot
        // for the chatter, holder, shadow and egg.
        int hatchedEggIndex = _hatchControllers.IndexOf(hatchedEggController);
        PlayMoshlingsChatter(hatchedEggIndex);
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _eggHatchedClip, 1f));

        // This listener plays the landing sound when the slot's holder raises MoshlingLand.
        _moshlingHolders[hatchedEggIndex].GetComponent<AnimationEventReciever>().AddEventListener("MoshlingLand", () =>
        {
            Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _moshlingLandClip, 0.02f));
        });

        // HatchComplete destroys the egg and reveals slot i's moshling and shadow. On the third
        // one the eggs list is cleared, the controllers are swapped, _onEggCrackingComplete runs
        // and the delayed button setup starts.
        hatchedEggController.GetComponent<AnimationEventReciever>().AddEventListener("HatchComplete", () =>
        {
            _eggsHatched++;
            Destroy(_eggs[hatchedEggIndex]);
            _moshlingHolders[hatchedEggIndex].gameObject.SetActive(true);
            _shadows[hatchedEggIndex].SetActive(true);

            if (_eggsHatched >= 3)
            {
                _eggs.Clear();
                RestoreHacthControllers();
                _onEggCrackingComplete();
                StartCoroutine(DelayAndActivateMoshlings());
            }
        });

        hatchedEggController.GetComponent<Animator>().SetTrigger("Hatch");
        hatchedEggController.HideAllCracks();
    }

    /// <summary>
    /// Destroys every used controller and refills the list with the copies in the same order, so
    /// slot indexes stay valid. The duplicates list is emptied for the next BackupHatchControllers.
    /// </summary>
    private void RestoreHacthControllers()
    {
        int howMany = _hatchControllers.Count;
        for (int i = 0; i < howMany; ++i)
        {
            Destroy(_hatchControllers[i].gameObject);
        }

        _hatchControllers.Clear();

        for (int i = 0; i < howMany; ++i)
        {
            _hatchControllers.Add(_hatchControllersDuplicates[i]);
        }
        _hatchControllersDuplicates.Clear();
    }

    /// <summary>
    /// After the delay, ends the running tutorial, enables the three moshling buttons and the back
    /// button, and starts the choose tutorial.
    /// </summary>
    private IEnumerator DelayAndActivateMoshlings()
    {
        yield return new WaitForSeconds(MOSHLING_INTERACTION_DELAY);

        Singleton<EventManager>.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());

        SetupClickableMoshlings();

        _backButton.gameObject.SetActive(true);

        Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_new_user_choose_moshling", () =>
        {
            // With int arguments the upper bound of Random.Range is exclusive, so this yields 1 or
            // 2.
            return new object[] { UnityEngine.Random.Range(1, 3) };
        }, null, false, true, 5f, true));
    }

    /// <summary>
    /// Listeners are removed first so a second tap or the back button cannot start another
    /// selection while the animation plays.
    /// </summary>
    private void SelectMoshling(int moshlingIndex)
    {
        Singleton<EventManager>.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());

        _backButton.gameObject.SetActive(false);
        RemoveListeners();

        _chosenMoshling = _moshlingIds[moshlingIndex];
        AnimateRejectedMoshlings(moshlingIndex);
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _moshlingSelectedClip, 1f));
    }

    /// <summary>
    /// chosenMoshling is a slot index, or -1 for a repick. Lower slots exit left and higher slots
    /// exit right; for chosen 1, slot 0 goes left and slot 2 goes right. All the tweens are joined
    /// to run in parallel, and OnComplete runs when the longest one ends.
    /// </summary>
    private void AnimateRejectedMoshlings(int chosenMoshling)
    {
        for (int i = 0; i < _moshlings.Count; ++i)
        {
            _shadows[i].GetComponent<Animator>().enabled = false;
        }

        Vector3 target;
        float duration;
        float shadowTargetX;
        Sequence sequence = DOTween.Sequence();
        for (int i = 0; i < _moshlings.Count; ++i)
        {
            if (i != chosenMoshling)
            {
                if (i < chosenMoshling)
                {
                    // Viewport x -0.1 is just past the left screen edge, and 1.1 below is just
                    // past the right edge; only the x of the result is used.
                    target = Camera.main.ViewportToWorldPoint(Vector3.one * (-0.1f));
                    duration = CalculateMovementDuration(_moshlings[i].transform.position, target);
                    _moshlings[i].GetComponent<MoshlingView>().ChangeAnimation(MoshlingAnimation.LEFT);
                    sequence.Join(_moshlings[i].transform.DOMoveX(target.x, duration));
                
                    // Each shadow moves by the same x offset as its moshling, so it stays
                    // underneath. For a moshling at x 2 heading to -8 and a shadow at 2.1, the
                    // shadow's target is -7.9.
                    shadowTargetX = _shadows[i].transform.position.x + (target.x - _moshlings[i].transform.position.x);
                    sequence.Join(_shadows[i].transform.DOMoveX(shadowTargetX, duration));
                }
                else
                {
                    target = Camera.main.ViewportToWorldPoint(Vector3.one * (1.1f));
                    duration = CalculateMovementDuration(_moshlings[i].transform.position, target);
                    _moshlings[i].GetComponent<MoshlingView>().ChangeAnimation(MoshlingAnimation.RIGHT);
                    sequence.Join(_moshlings[i].transform.DOMoveX(target.x, duration));

                    shadowTargetX = _shadows[i].transform.position.x + (target.x - _moshlings[i].transform.position.x);
                    sequence.Join(_shadows[i].transform.DOMoveX(shadowTargetX, duration));
                }
            }
        }

        sequence.OnComplete(() =>
        {
            if (chosenMoshling == -1)
            {
                CleanUpAfterRepick();
            }
            else
            {
                // Only the chosen moshling survives; the list keeps the destroyed entries, so slot
                // indexes stay unchanged.
                for (int i = 0; i < _moshlings.Count; ++i)
                {
                    if (i != chosenMoshling)
                    {
                        Destroy(_moshlings[i]);
                    }
                }

                // The chosen moshling tilts toward the centre pipe: -25 degrees for left, 0 for
                // centre, 25 for right.
                float rotationAmount = chosenMoshling == 0 ? -25 : chosenMoshling == 1 ? 0 : 25;

                Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _pipeDownClip, 1f));
                _suckerAnimator.SetTrigger("SuckMoshling");
                Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _hooverClip, 0.2f));

                // SuckUpMoshling comes from the SuckMoshling animation. Clearing all sucker
                // listeners first means the suck-up runs only once.
                _suckerAnimEventReciever.AddEventListener("SuckUpMoshling", () =>
                {
                    _suckerAnimEventReciever.RemoveAllListeners();

                    Sequence suckUpSequence = DOTween.Sequence();
                    // The shadow shrinks and the moshling flies to the sucker over 0.6 seconds
                    // while it tilts in 0.2 seconds. One second is then added before CompleteStep.
                    suckUpSequence.Append(_shadows[chosenMoshling].transform.DOScale(Vector3.zero, 0.6f).SetEase(Ease.InQuad));
                    suckUpSequence.Join(_moshlings[chosenMoshling].transform.DORotate(new Vector3(0, 0, rotationAmount), 0.2f).SetEase(Ease.InQuad));
                    suckUpSequence.Join(_moshlings[chosenMoshling].transform.DOMove(_sucker.transform.position, 0.6f).SetEase(Ease.InQuad));
                    suckUpSequence.AppendInterval(1);
                    suckUpSequence.OnComplete(() => CompleteStep());
                    suckUpSequence.Play();
                });
            }
        });
        sequence.Play();
    }

    private float CalculateMovementDuration(Vector3 startPoint, Vector3 endPoint)
    {
        // Moves at 4 world units per second along x; a distance of 8 takes 2 seconds.
        return Mathf.Abs(startPoint.x - endPoint.x) / 4;
    }

    private void CompleteStep()
    {
        // Reports all offered ids together with the chosen id, then stops any looping sound.
        Singleton<EventManager>.Instance.TriggerEvent(new IntroMoshlingChosenEvent(_moshlingIds, _chosenMoshling));
        Singleton<EventManager>.Instance.TriggerEvent(new StopLoopingSfxEvent());
    }

    private void PlayMoshlingsChatterMuffled(int index)
    {
        // index selects the chattering clip for that slot.
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUFFLED_SFX, _moshlingsChattering[index], 6));
    }

    private void PlayMoshlingsChatter(int index)
    {
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _moshlingsChattering[index], 1f));
    }
}

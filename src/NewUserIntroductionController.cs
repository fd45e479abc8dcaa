/*
 * Runs the new-player adoption flow: an intro video, repeatable rounds of egg picking, hatching,
 * colouring and naming, then registration and a reveal. SetupArea must run first to reset the
 * round counters and subscribe to the event manager. StartArea then starts the video, and each
 * later screen is reached through HandleEvent when the matching event arrives. The screens share
 * _currentPickCycle, which picks tutorials and preloaded bundles, and _chosenMoshlingIDs, which
 * tells the hatch screen whether to set up new eggs. Delayed tutorials are tracked so any incoming
 * event can cancel them, and DisposeArea detaches the listeners.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NewUserIntroductionController : AbstractPlayAreaInterface, IEventListener
{
    [SerializeField]
    private IntroLoadingScreenView              _introLoadingScreenView;
    [SerializeField]
    private EggSelectionView                    _eggSelectionView;
    [SerializeField]
    private EggHatchingView                     _eggHatchingView;
    [SerializeField]
    private MoshlingColouringView               _colouringView;
    [SerializeField]
    private IntroRevealAnimation                _revealAnimation;
    [SerializeField]
    private SpriteRenderer                      _introFade;
    [SerializeField]
    private Button                              _restoreBackupButton;

    [Header("Audio")]
    [SerializeField]
    private AudioClip                           _music;
    [SerializeField]
    private AudioClip[]                         _sharedMoshlingSFX;
    [SerializeField]
    private AudioClip                           _suckerDropAudioClip;

    /// <summary>
    /// Type of the chosen moshling, taken from the moshling-chosen event. It is used in bundle
    /// names and, minus one, when registering.
    /// </summary>
    private int                                 _moshlingType;
    /// <summary>
    /// Null until a moshling is chosen. While it is null the hatch screen sets up fresh eggs;
    /// otherwise it reuses these ids with no eggs. OnRepickEggs resets it to null.
    /// </summary>
    private List<int>                           _chosenMoshlingIDs = null;
    private CodeGenerator                       _codeGenerator;
    /// <summary>
    /// Pending delayed tutorial coroutine, kept so EndPendingTutorials can stop it; it is set back
    /// to null once the tutorial fires.
    /// </summary>
    private IEnumerator                         _currentTutorialRoutine;
    /// <summary>
    /// Current egg pick round: 0, 1 or 2, wrapping back to 0 after 2. It selects the tutorial text
    /// and the slice of adoptable moshlings whose bundles are preloaded.
    /// </summary>
    private int                                 _currentPickCycle;
    /// <summary>
    /// Start index into adoptableMoshlings for the next group of three, advanced by
    /// UpdateCurrentCycleMoshlingIds.
    /// </summary>
    private int                                 _moshlingIdsStartIndex;
    /// <summary>
    /// Moshling ids offered to the hatching view in the current round, refilled each round.
    /// </summary>
    private List<int>                           _currentCycleMoshlingIds = new List<int>();

    /// <summary>
    /// Resets both round counters, activates the fade sprite that later screens tween, and
    /// registers listeners before the base setup.
    /// </summary>
    public override void SetupArea()
    {
        _currentPickCycle = 0;
        _moshlingIdsStartIndex = 0;
        _introFade.gameObject.SetActive(true);
        AddListeners();
        base.SetupArea();
    }

    public override void StartArea()
    {
        Debug.Log("[NewUserIntroductionController] StartArea");
        PlayIntro();
    }

    private void PlayIntro()
    {
        // Marks the intro as played in the game model before the video starts.
        _gameModel.introPlayed = true;
        ShowNewUserIntroduction(false);

        // The stored value is compared with the string "false". On a first viewing, the video
        // callback stores the viewed flag and sends analytics before showing egg selection. Any
        // other value goes straight to egg selection after the video.
        if(PersistanceSystem.GetValueFor(PersistanceKey.INTRO_VIEWED) == "false")
        {
            Singleton<EventManager>.Instance.TriggerEvent(new PlayFullScreenVideoEvent(
                "Intro.mp4",
                OnIntroViewed));
        }
        else
        {
            Singleton<EventManager>.Instance.TriggerEvent(new PlayFullScreenVideoEvent(
                "Intro.mp4",
                ShowEggSelectionScreen));
        }
    }

    /// <summary>
    /// Toggles the egg selection view's parent object; the restore backup button is shown in both
    /// cases.
    /// </summary>
    private void ShowNewUserIntroduction(bool enabled)
    {
        _eggSelectionView.gameObject
            .transform.parent.gameObject.SetActive(enabled);
        _restoreBackupButton.gameObject.SetActive(true);
    }

    private void OnIntroViewed()
    {
        PersistanceSystem.PersistData(PersistanceKey.INTRO_VIEWED, "true");
        Singleton<EventManager>.Instance.TriggerEvent(new AnalyticFTUEEvent(FTUEStepName.IntroViewed));
        ShowEggSelectionScreen();
    }

    /// <summary>
    /// Removes the listeners AddListeners registered, so it pairs with SetupArea.
    /// </summary>
    public override void DisposeArea()
    {
        RemoveListeners();
    }

    private void AddListeners()
    {
        Singleton<EventManager>.Instance.AddListener(this, LoadingCompleteEvent.NAME);
        Singleton<EventManager>.Instance.AddListener(this, IntroEggsChosenEvent.NAME);
        Singleton<EventManager>.Instance.AddListener(this, IntroMoshlingChosenEvent.NAME);
        Singleton<EventManager>.Instance.AddListener(this, ColourAndNameChosenEvent.NAME);
        Singleton<EventManager>.Instance.AddListener(this, MoshlingRegisteredEvent.NAME);
        _restoreBackupButton.onClick.AddListener(HandleShowBackupButton);
    }

    private void RemoveListeners()
    {
        Singleton<EventManager>.Instance.DetachListener(this, LoadingCompleteEvent.NAME);
        Singleton<EventManager>.Instance.DetachListener(this, IntroEggsChosenEvent.NAME);
        Singleton<EventManager>.Instance.DetachListener(this, IntroMoshlingChosenEvent.NAME);
        Singleton<EventManager>.Instance.DetachListener(this, ColourAndNameChosenEvent.NAME);
        Singleton<EventManager>.Instance.DetachListener(this, MoshlingRegisteredEvent.NAME);
        // Removes every click listener on the restore button, not only the one added here.
        _restoreBackupButton.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Blocks egg clicks and ends all running tutorials while the save backup popup is open. The
    /// callback passed to the popup's Setup turns egg clicks back on.
    /// </summary>
    private void HandleShowBackupButton()
    {
        _eggSelectionView.EnableClickOnEggs(false);
        Singleton<EventManager>.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());
        Singleton<EventManager>.Instance.TriggerEvent(new EndTutorialEvent());
        Singleton<EventManager>.Instance.TriggerEvent(new ClearTutorialEvent());
        GameObject popupPrefab = Singleton<AssetBundleLibrary>.Instance
            .LoadGameObject(AssetBundleType.SCENES,"shared_base","SaveOptInController");
        // The popup is instantiated under the game controller's constant-ratio pop-up canvas.
        SaveBackupOptInController	popupController = 
            (SaveBackupOptInController)(UnityEngine.GameObject.Instantiate(
            popupPrefab.GetComponent<SaveBackupOptInController>(), 
            _gameController.GetPopUpConstantRatioCanvas().transform));
        popupController.Setup(()=>
            {
                _eggSelectionView.EnableClickOnEggs(true);
            }, true);
    }

    /// <summary>
    /// Every handled event first ends running tutorials and stops any delayed one, so a prompt from
    /// the previous screen does not appear on the next. Each case then records an analytics step
    /// and advances the flow. Returns true for every event.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        EndPendingTutorials();

        switch (evt.GetName())
        {
            case IntroEggsChosenEvent.NAME:
                Singleton<EventManager>.Instance.TriggerEvent(new AnalyticFTUEEvent(FTUEStepName.EggsChosen));
                ShowEggHatchScreen(evt as IntroEggsChosenEvent);
                break;
            case IntroMoshlingChosenEvent.NAME:
                Singleton<EventManager>.Instance.TriggerEvent(new AnalyticFTUEEvent(FTUEStepName.MoshlingChosen));
                ShowMoshlingColouringScreen(evt as IntroMoshlingChosenEvent);
                break;
            case ColourAndNameChosenEvent.NAME:
                Singleton<EventManager>.Instance.TriggerEvent(new AnalyticFTUEEvent(FTUEStepName.MoshlingNamed));
                RegisterMoshlingWithBackend(evt as ColourAndNameChosenEvent);
                break;
            case MoshlingRegisteredEvent.NAME:
                CelebrateMoshlingChosen(evt as MoshlingRegisteredEvent);
                FacebookController.TriggerFacebookEvent_CompletedRegistration("adopted");
                break;
            // Subscribed but needs no action here; it still ends pending tutorials above.
            case LoadingCompleteEvent.NAME:
                break;
        }

        return true;
    }

    /// <summary>
    /// Shows egg selection for the current round, fades the intro fade to transparent over two
    /// seconds, then starts that round's tutorial.
    /// </summary>
    private void ShowEggSelectionScreen()
    {
        Debug.Log("[NewUserIntroductionController] ShowEggSelectionScreen :" + _currentPickCycle);
        // Only the first round enables the parent object; later rounds return here with it still
        // active.
        if (_currentPickCycle == 0)
        {
            ShowNewUserIntroduction(true);
        }

        _eggSelectionView.gameObject.SetActive(true);
        
        _eggSelectionView.setup(); 
  
        //fade in the chosen eggs
        _introFade.DOFade(0,2.0f).OnComplete(()=>
            {
                // Round 0 starts the music and an intro tutorial that chains into the repeating
                // round-one selection hint. Rounds 1 and 2 start their own repeating hint with a
                // 5-second wait delay.
                if(_currentPickCycle == 0)
                {
                    Singleton<EventManager>.Instance.TriggerEvent(
                        new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _music, 0.30f));

                    Singleton<EventManager>.Instance.TriggerEvent(
                        new TutorialEvent("tutorial_new_user_intro",
                            null,
                            ()=>
                            {
                                Singleton<EventManager>.Instance.TriggerEvent(
                                    new TutorialEvent("tutorial_new_user_egg_selection_cycle1", 
                                        null, 
                                        null, 
                                        repeatOnPlayerWait: true, 
                                        repeatWaitDelay: 5.0f));
                            }));
                }
                else if(_currentPickCycle == 1)
                {
                    Singleton<EventManager>.Instance.TriggerEvent(
                        new TutorialEvent("tutorial_new_user_egg_selection_cycle2", 
                            null, 
                            null, 
                            repeatOnPlayerWait: true, 
                            repeatWaitDelay: 5.0f));
                }
                else
                {
                    Singleton<EventManager>.Instance.TriggerEvent(
                        new TutorialEvent("tutorial_new_user_egg_selection_cycle3", 
                            null, 
                            null, 
                            repeatOnPlayerWait: true, 
                            repeatWaitDelay: 5.0f));
                }
            });
    }

    /// <summary>
    /// Takes the next three adoptable ids from _moshlingIdsStartIndex, then moves the start on by
    /// three and wraps to 0 when another full group would pass the end. Example: with 7 ids the
    /// starts go 0, 3, 0, because after the second group 6 + 3 &gt; 7. The list must hold at least
    /// three ids.
    /// </summary>
    private void UpdateCurrentCycleMoshlingIds()
    {
        _currentCycleMoshlingIds.Clear();

        var moshlingGenerator = _gameModel.MoshlingLibrary.MoshlingGenerator;
        for(int index = _moshlingIdsStartIndex; index < _moshlingIdsStartIndex + 3; ++index)
        {
            _currentCycleMoshlingIds.Add(moshlingGenerator.adoptableMoshlings[index]);
        }

        _moshlingIdsStartIndex += 3;
        if(_moshlingIdsStartIndex + 3 > moshlingGenerator.adoptableMoshlings.Count)
        {
            _moshlingIdsStartIndex = 0;
        }
    }

    private void ShowEggHatchScreen(IntroEggsChosenEvent evt)
    {
        Debug.Log("[NewUserIntroductionController] ShowEggHatchScreen :" + _currentPickCycle);
        Singleton<EventManager>.Instance.TriggerEvent(new EndTutorialEvent());
        Singleton<EventManager>.Instance.TriggerEvent(new ClearTutorialEvent());
        _eggSelectionView.gameObject.SetActive(false);
        _colouringView.gameObject.SetActive(false);

        var moshlingGenerator = _gameModel.MoshlingLibrary.MoshlingGenerator;
        // Example: round 1 preloads bundles for adoptableMoshlings[3], [4] and [5]; round 2
        // preloads [6] to [8].
        int moshlingChosenIndex = _currentPickCycle*3;

        List<string> bundlesLoading = new List<string>();
        // Each name is "custom", then the moshling id, then "-1", e.g. custom12-1 for id 12.
        bundlesLoading.Add(string.Format("custom{0}-1", moshlingGenerator.adoptableMoshlings[moshlingChosenIndex]));
        bundlesLoading.Add(string.Format("custom{0}-1", moshlingGenerator.adoptableMoshlings[moshlingChosenIndex+1]));
        bundlesLoading.Add(string.Format("custom{0}-1", moshlingGenerator.adoptableMoshlings[moshlingChosenIndex+2]));

        // The first action is passed to the loading screen as its start action and the second as
        // its completion action.
        Load(()=>
            {
                Debug.Log("[NewUserIntroductionController] Start loading");
                Singleton<AssetBundleManager>.Instance.LoadBundleGroup(AssetBundleType.MOSHLING, bundlesLoading,
                    ()=>
                    {
                        // With no chosen ids this is a fresh pick: the next group of three is
                        // drawn and eggs are set up, with OnRepickEggs as the repick route.
                        // Otherwise the earlier chosen ids are shown without eggs.
                        if(_chosenMoshlingIDs == null)
                        {
                            UpdateCurrentCycleMoshlingIds();
                            _eggHatchingView.SetupWithEggs(evt.chosenEggs, 
                                _currentCycleMoshlingIds, 
                                OnEggsHatched,
                                OnRepickEggs,
                                _currentPickCycle);
                        }
                        else
                        {
                            _eggHatchingView.SetupNoEggs(_chosenMoshlingIDs, OnEggsHatched);
                        }
                        _introLoadingScreenView.Hide();
                    });
            },
            ()=>
            {
                Debug.Log("[NewUserIntroductionController] Load complete");
                _eggHatchingView.gameObject.SetActive(true);

                // For a fresh pick the sucker comes down and a repeating hatch tutorial starts
                // after 3 seconds, with round 0 using its own text. With chosen ids the hatch is
                // treated as done at once.
                if(_chosenMoshlingIDs == null)
                {
                    _eggHatchingView.SuckerDown();
                    if(_currentPickCycle == 0)
                    {
                        StartTutorial("tutorial_new_user_hatch_eggs_cycle1", null, 3.0f, reapeatWaitDelay:4.0f, reapeatOnPlayerWait:true);
                    }
                    else
                    {
                        StartTutorial("tutorial_new_user_hatch_eggs_cycle2", null, 3.0f, reapeatWaitDelay:4.0f, reapeatOnPlayerWait:true);
                    }
                }
                else
                {
                    OnEggsHatched();
                }
            });
    }

    /// <summary>
    /// Clears the hatch tutorials and logs the hatched analytics step; the flow then continues when
    /// the moshling-chosen event arrives.
    /// </summary>
    private void OnEggsHatched()
    {
        Debug.Log("[NewUserIntroductionController] OnEggsHatched");
        Singleton<EventManager>.Instance.TriggerEvent(new EndTutorialEvent());
        Singleton<EventManager>.Instance.TriggerEvent(new ClearTutorialEvent());

        Singleton<EventManager>.Instance.TriggerEvent(new AnalyticFTUEEvent(FTUEStepName.MoshlingsHatched));
    }

    /// <summary>
    /// Advances the pick round, wrapping 2 to 0, so rounds go 0, 1, 2, 0 and the tutorial text
    /// changes each time. Clearing the chosen ids makes the next hatch a fresh pick. The fade is
    /// then tweened back in over one second before the hatch view is hidden and egg selection
    /// returns.
    /// </summary>
    private void OnRepickEggs()
    {
        _currentPickCycle++;
        if (_currentPickCycle > 2)
        {
            _currentPickCycle = 0;
        }

        _chosenMoshlingIDs = null;
        _introFade.DOFade(1,1.0f).OnComplete(()=>
            {
                _eggHatchingView.gameObject.SetActive(false);
                ShowEggSelectionScreen();
            });
    }

    /// <summary>
    /// Stores the chosen ids and type, then loads bundles -2, -3 and -4 for that type before
    /// setting up the colouring view. For type 5 these are custom5-2, custom5-3 and custom5-4. The
    /// colour tutorial starts 2 seconds after loading completes.
    /// </summary>
    private void ShowMoshlingColouringScreen(IntroMoshlingChosenEvent evt)
    {
        _chosenMoshlingIDs = evt.moshlingIds;
        _moshlingType = evt.chosenMoshlingIndex;
        _eggHatchingView.gameObject.SetActive(false);

        List<string> bundlesLoading = new List<string>();
        bundlesLoading.Add(string.Format("custom{0}-2", _moshlingType));
        bundlesLoading.Add(string.Format("custom{0}-3", _moshlingType));
        bundlesLoading.Add(string.Format("custom{0}-4", _moshlingType));

        Load(()=>
            {
                Singleton<AssetBundleManager>.Instance.LoadBundleGroup(AssetBundleType.MOSHLING, bundlesLoading,
                    ()=>
                    {
                        // The colouring view takes the hatching view's chosen moshling, so the
                        // hatching view must still hold it even though it was hidden above.
                        _colouringView.Setup(_eggHatchingView.GetChosenMoshling(), _moshlingType, _gameModel.MoshlingLibrary);
                        _introLoadingScreenView.Hide();
                    });
            },
            ()=>
            {
                _colouringView.gameObject.SetActive(true);
                StartTutorial("tutorial_new_user_choose_colour", null, 2.0f, reapeatWaitDelay:5.0f, reapeatOnPlayerWait:true);
            });
    }

    /// <summary>
    /// Registers the named, coloured moshling through a CodeGenerator component added to this
    /// object. Pick-round and design analytics are sent straight away without waiting for the
    /// result. On failure, the offline prompt's retry reuses this generator.
    /// </summary>
    private void RegisterMoshlingWithBackend(ColourAndNameChosenEvent evt)
    {
        _codeGenerator = gameObject.AddComponent<CodeGenerator>();
        int chosenColour = evt.chosenColour;
        // The type sent is one less than the stored type; for example, a stored 4 is registered
        // and logged as 3.
        int moshlingType = _moshlingType - 1;
        string chosenName = evt.chosenName;
        _codeGenerator.GenerateCustomMoshling(chosenName,
            moshlingType, 
            chosenColour , 
            _gameModel.MoshlingLibrary,
            (bool success) =>
            {
                if (!success)
                {
                   ShowOffline();
                }
            });

        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.AdoptionPickCycle,
            new Dictionary<string, object>()
            {
                {"pick-cycle",_currentPickCycle}
            }));
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.DesigningMoshling,
            new Dictionary<string, object>()
            {
                {"moshling-type", moshlingType},
                {"colour", chosenColour}
            }));
    }

    /// <summary>
    /// Runs on the registered event. It persists the custom-moshling unlock flag and plays the
    /// reveal on the colouring view's moshling. It also lowers the music to 0.10, unlocks the new
    /// moshling and resets the daily wheel timer.
    /// </summary>
    private void CelebrateMoshlingChosen(MoshlingRegisteredEvent evt)
    {
        // unlock custom moshling for browsing
        PersistanceSystem.PersistData(PersistanceKey.UNLOCKED_CUSTOM_MOSHLING,"true");

        // play celebration sequence
        var moshlingModel = _gameModel.MoshlingLibrary.GetMoshlingModel(evt.moshlingID);
        _revealAnimation.StartRevealAnimation(
            _colouringView.GetChosenMoshlingView(),
            moshlingModel.moshlingInfo as CustomMoshlingInfo, 0.35f, _gameModel.AssetBundleManager);

        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _music, 0.10f));

        _gameModel.MoshlingLibrary.UnlockNewMoshling(evt.moshlingID, _gameModel, true);
        WheelDateTimeController.ResetDailyWheelTimer();

        //Add previous favorite to protected list if exists
        if(_gameModel.MoshlingLibrary.favouriteMoshling != null)
            Singleton<AssetBundleLibrary>.Instance
                .AddMoshlingToProtectedBundle(_gameModel.MoshlingLibrary.favouriteMoshling.moshlingInfo.filename);

        _gameModel.GoogenheimModel.SetCustomMoshlingModel(_gameModel);
    }

    private void PlaySharedMoshlingSound()
    {
        // Random.Range with int bounds excludes the upper bound, so any index from 0 to Length - 1
        // can be chosen.
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _sharedMoshlingSFX[UnityEngine.Random.Range(0, _sharedMoshlingSFX.Length)], 1.0f));
    }

    /// <summary>
    /// Passes both actions to the intro loading screen and runs its Show coroutine on this
    /// behaviour.
    /// </summary>
    private void Load(Action StartLoading, Action LoadComplete)
    {
        _introLoadingScreenView.Setup(
            StartLoading,
            LoadComplete);

        StartCoroutine(_introLoadingScreenView.Show());
    }

    /// <summary>
    /// Shows the missing-assets offline prompt; its action retries registration on the same
    /// CodeGenerator.
    /// </summary>
    private void ShowOffline()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new OffLineEvent(
            "offline_missing_assets",
            ()=>
            {
                _codeGenerator.Retry();
            }));
    }

    /// <summary>
    /// Starts a delayed tutorial as a coroutine and keeps the reference so EndPendingTutorials can
    /// cancel it before it fires.
    /// </summary>
    private void StartTutorial(string tutorialID, Tutorials.TutorialParamsGenerator tutorialsParams, float delay, Action onComplete = null, bool reapeatOnPlayerWait = false, float reapeatWaitDelay = 3.0f)
    {
        _currentTutorialRoutine = TriggerTutorial( tutorialID,  tutorialsParams,  delay, onComplete,  reapeatOnPlayerWait,  reapeatWaitDelay);
       StartCoroutine(_currentTutorialRoutine);
    }

    /// <summary>
    /// After the delay, it ends any repeating tutorial so only this one repeats, then fires it and
    /// clears the pending reference.
    /// </summary>
    private IEnumerator TriggerTutorial(string tutorialID, Tutorials.TutorialParamsGenerator tutorialsParams, float delay, Action onComplete, bool reapeatOnPlayerWait = false, float reapeatWaitDelay = 3.0f)
    {
        yield return new WaitForSeconds(delay);
        Singleton<EventManager>.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());
        Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent(tutorialID, tutorialsParams, onComplete, repeatOnPlayerWait: reapeatOnPlayerWait, repeatWaitDelay: reapeatWaitDelay));
        _currentTutorialRoutine = null;
    }

    /// <summary>
    /// Ends and clears the active tutorial, then stops a delayed one that has not fired yet.
    /// </summary>
    private void EndPendingTutorials()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new EndTutorialEvent());
        Singleton<EventManager>.Instance.TriggerEvent(new ClearTutorialEvent());
        if (_currentTutorialRoutine != null)
        {
            StopCoroutine(_currentTutorialRoutine);
            _currentTutorialRoutine = null;
        }
    }
}

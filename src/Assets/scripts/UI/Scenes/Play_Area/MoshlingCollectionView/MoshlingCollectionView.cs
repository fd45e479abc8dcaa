/*
 * Drives the moshling collection screen. CreateSet builds one set view per set, picking a single
 * or stacked layout, and stores it by set name in _setViews; the scroll, unlock and returned-egg
 * animations, refreshes and online status then look sets up by that name. Setup wires the exit
 * button, the hardware back button, the scroll listener and two EventManager listeners, and
 * RemoveListeners detaches the EventManager ones on exit or destroy. The exit button stays scaled
 * to zero until an unlock animation finishes and unlocks it. Scroll speed drives a start sound, a
 * loop and an end sound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MoshlingCollectionView : MonoBehaviour
{
    [SerializeField] private GameObject _friendliesBannerContainer;

    [Header("Prefabs")]
    [SerializeField] private MoshlingCollectionSingleSetView _setViewPrefab;
    [SerializeField] private MoshlingCollectionStackedSetView _specialSetViewPrefab;
    [SerializeField] private MoshlingCollectionMoshlingView _moshlingViewPrefab;
    [SerializeField] private MoshlingCollectionAdoptedMoshlingView _adoptedMoshlingPrefab;
    [SerializeField] private MoshlingCollectionSuperMoshlingView _superMoshlingPrefab;
    [SerializeField] private SuperMoshlingEggFoundAnimation _superMoshlingEggAnimation;

    [Header("Instances")]
    [SerializeField] private Button _exitButton;
    [SerializeField] private VerticalLayoutGroup _setViewTarget;
    [SerializeField] private ScrollRect _scrollRect;
    [SerializeField] private Text _moshlingsCountLabel;
    [SerializeField] private MoshlingCollectionInfoPopup _popup;
    [SerializeField] private CurrencyCounter _currencyCounter;
    [SerializeField] private ItemUnlockedInShopPopUp _newWallpaperPopUp;
    
    [Header("Audio")]
    [SerializeField] private AudioClip _scrollStart;
    [SerializeField] private AudioClip _scrollLoop;
    [SerializeField] private AudioClip _scrollEnd;
    [SerializeField] private AudioClip _uiScroll;

    [Header("Animation")]
    [SerializeField] private Animator _suckerAnimation;
    [SerializeField] private Transform _animationEggHolder;

    public MoshlingCollectionInfoPopup moshlingCollectionInfoPopup { get { return _popup; } }

    /// <summary>
    /// Unlocked total shown by RefreshMoshlingCounter, and also passed to the info listener when
    /// Setup runs.
    /// </summary>
    private int _unlockedMoshlingsCount;
    private bool _playingScrollSFX = false;
    private LockedContentManager _contentManager;
    private ShowMoshlingInfoEventListener _showInfoListener;
    private SuperMoshlingEggTappedEventListener _eggTappedListener;    
    private GameModel _gameModel;
    private GameObject _friendliesSetView;
    private GameObject _artiesSetView;
    /// <summary>
    /// Set views keyed by set name. CreateSet may add each name only once, since Dictionary.Add
    /// throws on a repeated key.
    /// </summary>
    private Dictionary<string, MoshlingCollectionSetView> _setViews = new Dictionary<string, MoshlingCollectionSetView>();
    /// <summary>
    /// When true, unlocking a moshling the player did not already own finishes without the egg
    /// award event.
    /// </summary>
    private bool _setCompleteSequence;
    private string _previousSceneName;
    private EggInventory _eggInventory;
    
    /// <summary>
    /// Call this after SetGameModel, because SetupListeners hands the current _gameModel value and
    /// the unlocked count to the info listener.
    /// </summary>
    public void Setup(int totalMoshlings, int unlockedMoshlings, LockedContentManager contentManager, MoshlingModel adoptedMoshling, 
        EggInventory eggInventory, MoshlingLibrary moshlingLibrary, Action onOnlineRetry)
    {
        _eggInventory = eggInventory;
        _unlockedMoshlingsCount = unlockedMoshlings;
        _contentManager = contentManager;

        SetupListeners(adoptedMoshling, moshlingLibrary, onOnlineRetry);

        if (!_contentManager.IsUnlocked(LockedContentType.MoshlingCollectionBackButton))
        {
            // Hidden by scale rather than deactivation, so HandleAllIntroAnimationsCompleted can
            // tween it back to full size.
            _exitButton.transform.localScale = Vector3.zero;
        }

        _currencyCounter.gameObject.SetActive(!moshlingLibrary.IsVisiting);

        // In visiting mode the currency counter is hidden, and a banner loaded from the shared
        // asset bundle shows the adopted moshling that was passed in.
        if (moshlingLibrary.IsVisiting)
        {
            MoshlingFriendBanner moshlingFriendBanner = Instantiate(Singleton<AssetBundleLibrary>.Instance
                .LoadGameObject(AssetBundleType.SCENES, "shared_miscellaneous", "FriendliesBanner")
                .GetComponent<MoshlingFriendBanner>());
            moshlingFriendBanner.transform.SetParent(_friendliesBannerContainer.transform, false);
            moshlingFriendBanner.Show(adoptedMoshling);
        }

        _currencyCounter.RefreshCurrencyLabel();
        _currencyCounter.HideRoxCounter();
    }

    public void SetPreviousScene(string previousSceneName)
    {
        _previousSceneName = previousSceneName;
    }

    public void SetGameModel(GameModel gameModel)
    {
        _gameModel = gameModel;
    }

    public void EnableSetCompleteSequence()
    {
        _setCompleteSequence = true;
    }

    private void OnDestroy()
    {
        RemoveListeners();
    }

    /// <summary>
    /// Disables manual scrolling and tweens the content over 0.5 s to the named set, offset by
    /// eight times the layout spacing. Scrolling stays off until something re-enables it.
    /// </summary>
    public void ScrollToMoshlingSet(MoshlingInfo moshlingInfo, Action onComplete)
    {
        _scrollRect.enabled = false;
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _uiScroll));
        float yDelta = -(_setViews[moshlingInfo.setName].GetScrollPosition() + _setViewTarget.spacing * 8);
        _setViewTarget.GetComponent<RectTransform>().DOAnchorPos(new Vector2(0, yDelta), 0.5f)
            .OnComplete(() => onComplete());
    }

    public void PlayUnlockAnimation(MoshlingInfo moshlingInfo)
    {
        // Read before any animation runs: a count above one means the player already had this
        // moshling.
        bool isDuplicate = _gameModel.MoshlingLibrary.GetMoshlingCount(moshlingInfo.moshlingID) > 1;

        _scrollRect.enabled = false;
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _uiScroll));
        float yDelta = Mathf.Max(0, -(_setViews[moshlingInfo.setName].GetScrollPosition()
            + _setViewTarget.spacing * 8)); //determine value needed to scroll only to end of content region
        _setViewTarget.GetComponent<RectTransform>().DOAnchorPos(new Vector2(0, yDelta), 0.5f)
            .OnComplete(() =>
            {
                // Wallpaper item for this set, handed to the set view with the new-wallpaper popup
                // for its unlock sequence.
                ItemModel wallpaper = _gameModel.InventoryModel.GetWallpaperItemModel(ItemType.DECORATION_WALL, moshlingInfo.setName);
                _setViews[moshlingInfo.setName].PlayUnlockAnimation(moshlingInfo, _setCompleteSequence, RefreshMoshlingCounter,
                    _superMoshlingEggAnimation, _newWallpaperPopUp, wallpaper, () =>
                {
                    // A new moshling during the set-complete sequence skips the egg award.
                    // Duplicates and other unlocks go through the award unless the moshling is
                    // custom. Every branch hands control to HandleAllIntroAnimationsCompleted,
                    // either directly or as the award event's callback.
                    if (_setCompleteSequence && !isDuplicate)
                    {
                        HandleAllIntroAnimationsCompleted();
                    }
                    else
                    {
                        if (!moshlingInfo.isCustomMoshling)
                        {
                            Singleton<EventManager>.Instance.TriggerEvent(new AwardMonstarEvent((int)MonstarAwards.THEEGG,
                                "HatchingAnEgg", HandleAllIntroAnimationsCompleted));
                        }
                        else
                        {
                            HandleAllIntroAnimationsCompleted();
                        }
                    }
                }, isDuplicate);
            });
    }

    /// <summary>
    /// Re-enables scrolling after an unlock. The first time it runs, it also shows the collection
    /// tutorial, unlocks the back-button content and scales the exit button in. The null check also
    /// catches a destroyed ScrollRect, because Unity's == treats destroyed objects as null, so a
    /// late callback after the scene is gone does nothing.
    /// </summary>
    private void HandleAllIntroAnimationsCompleted()
    {
        if (_scrollRect != null)
        {
            _scrollRect.enabled = true;
            
            //exit button unlock
            if (!_contentManager.IsUnlocked(LockedContentType.MoshlingCollectionBackButton))
            {
                Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_collection_popup"));
                _contentManager.UnlockContent(LockedContentType.MoshlingCollectionBackButton);
                _exitButton.transform.DOScale(Vector3.one, 0.3f);
            }
        }
    }

    /// <summary>
    /// Moves the returned super moshling, or its cleaned egg if it has not hatched, into the
    /// animation holder and fires the DropEgg trigger. On the animator's Complete event it puts the
    /// object back under its old parent and re-enables scrolling. The scroll tween runs alongside
    /// and is not waited for.
    /// </summary>
    public void PlayReturnedFromBumbletronAnimation(int moshlingID)
    {
        SuperMoshlingEggModel egg = _eggInventory.GetSuperMoshlingEgg(moshlingID);
        MoshlingModel moshling = _gameModel.MoshlingLibrary.GetMoshlingModel(moshlingID);
        MoshlingCollectionSuperMoshlingView superMoshlingView =  _setViews[moshling.moshlingInfo.setName].GetSuperMoshlingView(moshlingID);
        
        _scrollRect.enabled = false;
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _uiScroll));
        float yDelta = -(_setViews[moshling.moshlingInfo.setName].GetScrollPosition() + _setViewTarget.spacing * 8);
        _setViewTarget.GetComponent<RectTransform>().DOAnchorPos(new Vector2(0, yDelta), 0.5f);
        Transform origionalTransform;

        if (egg.isHatched)
        {
            Image supermoshling = superMoshlingView.GetMoshling();
            origionalTransform = supermoshling.transform.parent;
            // Passing false for worldPositionStays makes it take the holder's local layout instead
            // of keeping its on-screen position.
            supermoshling.transform.SetParent(_animationEggHolder, false);
        }
        else
        {
            GameObject cleanedEgg = superMoshlingView.GetCleanedEgg();
            origionalTransform = cleanedEgg.transform.parent;
            cleanedEgg.transform.SetParent(_animationEggHolder, false);
        }

        _suckerAnimation.SetTrigger("DropEgg");
        _suckerAnimation.gameObject.GetComponent<AnimationEventReciever>().AddEventListener("Complete", () =>
        {
            // Clears the receiver's listeners first so this one-shot handler does not run again on
            // a later Complete.
            _suckerAnimation.gameObject.GetComponent<AnimationEventReciever>().RemoveAllListeners();
            // GetComponentsInChildren includes the holder's own Transform at index 0, so index 1
            // is the holder's first child: the object moved in above, as long as it is the first
            // child.
            _animationEggHolder.GetComponentsInChildren<Transform>()[1].SetParent(origionalTransform, false);
            _scrollRect.enabled = true;

            if (egg.isHatched)
            {
                // Only a hatched super moshling gets the new super moshling tutorial.
                Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_collection_supermoshling_new"));
            }
        });
    }

    public void RefreshMoshlingCounter(bool animating = false)
    {
        // While a new unlock is animating, the label shows one less, so 12 unlocked shows "11"
        // until the refresh without the flag.
        float count = animating ? _unlockedMoshlingsCount - 1 : _unlockedMoshlingsCount;
        _moshlingsCountLabel.text = count.ToString("0");
    }

    /// <summary>
    /// Friendlies always uses the stacked view. Other sets use the single view when they have at
    /// most four moshlings or contain a super moshling, and the stacked view otherwise; a
    /// six-moshling set is single with a super moshling and stacked without one.
    /// </summary>
    public void CreateSet(string setName, Color setColour, Color textColour, List<MoshlingModel> moshlings, int unlockedMoshlingID, bool completedSet, 
        Dictionary<string, Sprite> moshlingsThumbnails, MoshlingModel adoptedMoshling, MoshlingLibrary moshlingLibrary, 
        MonstarModel monstarModel, Action onReturnOnlineRetry)
    {
        MoshlingModel superMoshling = moshlings.Find((MoshlingModel m) => { return m.moshlingInfo.isSuperMoshling; });
        bool containsSuperMoshling = superMoshling != null;
        bool isFriendlies = setName == "Friendlies";

        if ((moshlings.Count <= 4 || containsSuperMoshling) && !isFriendlies)
        {
            //Single collection view    
            SuperMoshlingEggModel superMoshlingEgg = null;                        
            // The super moshling is moved to index floor(count / 2), for example index 2 of five,
            // and its egg model is fetched for the single view.
            if (containsSuperMoshling)
            {
                //don't really need the list to stay sorted so putting in the center
                moshlings.Move(superMoshling, (int)Mathf.Floor(moshlings.Count / 2f));
                superMoshlingEgg = _eggInventory.GetSuperMoshlingEgg(superMoshling.moshlingInfo.moshlingID);
            }
            MoshlingCollectionSingleSetView setView = Instantiate(_setViewPrefab);
            setView.name = setName;
            setView.transform.SetParent(_setViewTarget.transform, false);

            setView.Setup(_moshlingViewPrefab, _superMoshlingPrefab, setName, setColour, textColour, moshlings, 
                unlockedMoshlingID, completedSet, moshlingsThumbnails, moshlingLibrary, isFriendlies, monstarModel, superMoshlingEgg,
                onReturnOnlineRetry);
            _setViews.Add(setName, setView);
        }
        else
        {
            //Stacked collection view
            MoshlingCollectionStackedSetView setView = Instantiate(_specialSetViewPrefab);
            setView.transform.SetParent(_setViewTarget.transform, false);

            setView.name = setName;
            setView.Setup(_moshlingViewPrefab, _adoptedMoshlingPrefab, setName, setColour, textColour, moshlings, unlockedMoshlingID, 
                adoptedMoshling, moshlingsThumbnails, moshlingLibrary, isFriendlies, monstarModel, onReturnOnlineRetry);
            _setViews.Add(setName, setView);
        }
    }

    public void SetOffLineStatus(bool isOnline)
    {
        foreach (KeyValuePair<string, MoshlingCollectionSetView> kvp in _setViews)
        {
            kvp.Value.SetOffLineStatus(isOnline);
        }
    }

    /// <summary>
    /// Moves the Friendlies set view to the top of the layout. A set named Friendlies must already
    /// exist, or the lookup throws.
    /// </summary>
    public void OrderSpecialSets()
    {
        _setViews["Friendlies"].transform.SetAsFirstSibling();
    }

    public void RefreshSetViews()
    {
        foreach (KeyValuePair<string, MoshlingCollectionSetView> kvp in _setViews)
        {
            kvp.Value.Refresh();
        }
    }

    /// <summary>
    /// The info listener gets StopPlayingScrollSFX and RefreshSetViews as callbacks, along with the
    /// current game model and unlocked count.
    /// </summary>
    private void SetupListeners(MoshlingModel adoptedMoshling, MoshlingLibrary moshlingLibrary, Action onOnlineRetry)
    {
        _exitButton.onClick.AddListener(OnExitPressed);
        BackButtonManager.Instance.AddReceiver(OnExitPressed);
        _scrollRect.onValueChanged.AddListener(OnScrollListChanged);
        _showInfoListener = new ShowMoshlingInfoEventListener(_popup, _gameModel, _unlockedMoshlingsCount, adoptedMoshling, StopPlayingScrollSFX, 
            RefreshSetViews, moshlingLibrary, onOnlineRetry);
        Singleton<EventManager>.Instance.AddListener(_showInfoListener, typeof(ShowMoshlingInfoEvent).FullName);
        _eggTappedListener = new SuperMoshlingEggTappedEventListener(this, _suckerAnimation);
        Singleton<EventManager>.Instance.AddListener(_eggTappedListener, typeof(SuperMoshlingEggTappedEvent).FullName);
    }

    private void RemoveListeners()
    {
        Singleton<EventManager>.Instance.DetachListener(_showInfoListener, typeof(ShowMoshlingInfoEvent).FullName);
        Singleton<EventManager>.Instance.DetachListener(_eggTappedListener, typeof(SuperMoshlingEggTappedEvent).FullName);
    }

    /// <summary>
    /// Uses two thresholds on vertical scroll speed. The start sound fires once when the speed goes
    /// above 300. The end sound fires once when it drops below 50, and that step also zeroes the
    /// velocity so the list stops at once.
    /// </summary>
    private void OnScrollListChanged(Vector2 position)
    {
        float currentScrollVelocity = Mathf.Abs(_scrollRect.velocity.y);

        if (currentScrollVelocity > 300f && !_playingScrollSFX)
        {
            _playingScrollSFX = true;
            Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _scrollStart, 0.4f));
            StartCoroutine(DelayScrollSounds());
        }
        else if (currentScrollVelocity < 50f && _playingScrollSFX)
        {
            StopPlayingScrollSFX();
            Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _scrollEnd));
            _scrollRect.velocity = Vector2.zero;
        }
    }

    /// <summary>
    /// Starts the loop 0.2 s after the start sound, but only if scrolling has not already slowed
    /// and stopped the sound in the meantime.
    /// </summary>
    private IEnumerator DelayScrollSounds()
    {
        yield return new WaitForSeconds(0.2f);
        if (_playingScrollSFX)
        {
            Singleton<EventManager>.Instance.TriggerEvent(new PlayLoopingSfxEvent(_scrollLoop, 0.2f));
        }
    }

    private void StopPlayingScrollSFX()
    {
        _playingScrollSFX = false;
        Singleton<EventManager>.Instance.TriggerEvent(new StopLoopingSfxEvent());
    }

    /// <summary>
    /// Detaches the event listeners and stops the scroll loop before loading the previous scene. It
    /// then removes the back-button receiver so a second back press does not run this again.
    /// </summary>
    private void OnExitPressed()
    {
        RemoveListeners();
        Singleton<EventManager>.Instance.TriggerEvent(new StopLoopingSfxEvent());
        Singleton<EventManager>.Instance.TriggerEvent(new AnalyticFTUEEvent(FTUEStepName.CollectionExited, ""));
        Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent(_previousSceneName));
        BackButtonManager.Instance.RemoveReceiver(OnExitPressed);
    }
}

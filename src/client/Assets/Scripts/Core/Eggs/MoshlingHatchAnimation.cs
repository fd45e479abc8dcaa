/*
 * Plays the reveal of a hatched moshling and then settles where it goes. Setup stores the models
 * and outcome callbacks, and StartRewardAppear shows the moshling view and schedules timed
 * callbacks on the base animation sequence. AnimateMoshling waits for both a tap animation and a
 * two-second delay before ShouldKeepMoshling runs. A moshling not yet obtained flies to the zoo.
 * An obtained one gets a KeepDuplicatePopup, whose result leads to the zoo flight, the gift
 * callback, or a trade-in prize that reaches the swap callback when the popup closes. The zoo
 * flight ends in _onMoshlingKeptInZoo once its move-and-shrink tween completes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class MoshlingHatchAnimation : HatchAnimation
{
    [SerializeField] private SanctuaryPlayArea _playArea;
    [SerializeField] protected ParticleSystem _moshlingParticles;
    [SerializeField] protected Transform _zooAnimationEndTarget;
    [SerializeField] protected AudioClip _moshlingFlyToZooSfx;

    //objects
    protected GameModel _gameModel;
    protected ItemLibrary _itemLibrary;
    protected MoshlingModel _moshlingModel;
    protected MoshlingView _moshlingView;
    /// <summary>
    /// Scale used only when StartRewardAppear has to load the view itself; a preloaded view keeps
    /// its own scale.
    /// </summary>
    protected float _moshlingScale;
    
    //state trackers
    protected bool _animatingColor;
    /// <summary>
    /// The two completion flags form a join: each side sets its own flag and then checks the other,
    /// so whichever finishes second calls ShouldKeepMoshling exactly once.
    /// </summary>
    protected bool _moshlingAnimationComplete;
    protected bool _cameraResetComplete;

    //callbacks
    protected Action _onMoshlingKeptInZoo;
    protected Action _onMoshlingSendToFriend;
    protected Action<ItemModel> _onMoshlingSwapForItem;

    public void Setup(GameModel gameModel, ItemLibrary itemLibrary, MoshlingModel moshlingModel, float moshlingScale, Action onMoshlingKeptInZoo, Action<ItemModel> onMoshlingSwapForItem, Action onMoshlingSendToFriend)
    {
        _gameModel = gameModel;
        _itemLibrary = itemLibrary;
        _moshlingModel = moshlingModel;
        _moshlingScale = moshlingScale;
        _onMoshlingKeptInZoo = onMoshlingKeptInZoo;
        _onMoshlingSwapForItem = onMoshlingSwapForItem;
        _onMoshlingSendToFriend = onMoshlingSendToFriend;

        // Shifts the reward target 100 units left in its local space. The callback at second 1 of
        // the sequence shifts it back, so the two translations must stay paired.
        _rewardTarget.transform.Translate(-100, 0, 0);

        _rewardName.text = moshlingModel.moshlingInfo.moshlingName;
        // 'The ' is prepended unless the species already starts with "The", so Foo becomes The
        // Foo. A species such as Thespian also counts as already prefixed.
        _rewardDescription.text = _moshlingModel.moshlingInfo.species.StartsWith("The") ? _moshlingModel.moshlingInfo.species : string.Format("The {0}", _moshlingModel.moshlingInfo.species);

        _rewardName.gameObject.SetActive(false);
        _rewardDescription.gameObject.SetActive(false);
    }

    /// CASE 267211970-48
    /// Rendering glitch: the moshlingView was being loaded and setup after the animation was played. 
    /// Whenever the moshling faulted, it would "glitch" in the animation, displaying the moshling for 1 frames.
    /// Now, we preload the moshlingView at the same time the animation is preparihing to start.
    public void PreloadMoshling(MoshlingInfo moshlingInfo)
    {
        // Loaded at a fixed scale of 0.035 rather than _moshlingScale, and kept inactive until
        // StartRewardAppear enables it.
        _moshlingView = MoshlingLoader.Load(moshlingInfo, _rewardTarget.transform, 0.035f).GetComponent<MoshlingView>();
        _moshlingView.gameObject.SetActive(false);
    }

    /// This sets the preloaded moshling. Preloading the moshling is only useful if the moshling is declared and set before the animation starts.
    public void SetPreloadMoshling(MoshlingView moshlingView)
    {
        // A view supplied here makes StartRewardAppear skip its own load.
        _moshlingView = moshlingView;
    }

    /// This returns the Eggcontroller's RewardTransform. 
    /// This is useful when we want to preload a moshling object, because the rewardTransform of an animation is not relevant until the animation has started.
    public Transform GetMoshlingContainer()
    {
        return _rewardTarget.transform;
    }
    //use reward target for moshling

    protected override void StartRewardAppear()
    {
        base.StartRewardAppear();

        // if the moshling doesn't exist (created element by element) then don't bother about preloading it.
        if (_moshlingView == null)
            _moshlingView = MoshlingLoader.Load(_moshlingModel.moshlingInfo, _rewardTarget.transform, _moshlingScale).GetComponent<MoshlingView>();

        // A preloaded view is reused; otherwise one is loaded at _moshlingScale. Either way, it
        // becomes visible only at this point.
        _moshlingView.gameObject.SetActive(true);
        _moshlingView.SetLayer(-25, "Foreground");
        _moshlingView.SetPivotToCentre();

        //start colour shift at 1 for suspense
        _rewardFlashColour = 1;
        // Update pushes _rewardFlashColour to the view only while _animatingColor is true, which
        // is from second 1 to second 5 of the sequence.
        _moshlingView.SetFlashColor(Color.white);

        //Load Moshling Idle animation
        _moshlingView.ChangeAnimation(MoshlingAnimation.IDLE);

        _rewardTarget.GetComponent<Animator>().enabled = true;

        // Callbacks are inserted at absolute times: at 1 the colour shift starts and the Setup
        // offset is undone, at 5 the shift stops, at 6 the intro loads, and at 12 AnimateMoshling
        // runs.
        _animationSequence.InsertCallback(1, () =>
        {
            _animatingColor = true;
            _rewardTarget.transform.Translate(100, 0, 0);
        });

        _animationSequence.InsertCallback(5, () =>
        {
            _animatingColor = false;
        });

        _animationSequence.InsertCallback(6, () =>
        {
            MoshlingLoader.LoadMoshlingIntro(_moshlingModel.moshlingInfo);
        });

        _animationSequence.InsertCallback(12, AnimateMoshling);
       

        // SpecialHatchAnimation inserts another callback after this call returns and then calls
        // Play again.
        _animationSequence.Play();
    }

    private void Update() {
        if (_animatingColor) {
            _moshlingView.AdjustFlashColor(_rewardFlashColour);
        }
    }

    protected override void OnSequenceComplete()
    {
        _moshlingParticles.Play();
    }

    
    //animation before popup
    protected virtual void AnimateMoshling()
    {
        _rewardName.gameObject.SetActive(false);
        _rewardDescription.gameObject.SetActive(false);

        _colouredBackground.SetActive(false);

        // The play area may be left unset in the inspector; ShouldKeepMoshling looks it up by name
        // later.
        if(_playArea != null)
        {
            _playArea.ResetCamera();
        }

        // Both this coroutine and the tap callback below lead to ShouldKeepMoshling through the
        // completion flags.
        StartCoroutine(DelayCameraReset());

        _moshlingView.PlayTapAnimation(() =>
        {
            _moshlingAnimationComplete = true;
            if (_cameraResetComplete)
                ShouldKeepMoshling();
        }, 0.7f);
    }


    private System.Collections.IEnumerator DelayCameraReset()
    {
        yield return new WaitForSeconds(2);
        _cameraResetComplete = true;
        if (_moshlingAnimationComplete)
            ShouldKeepMoshling();
    }

    protected virtual void ShouldKeepMoshling()
    {
        //get play area for continued use
        if (_playArea == null)
        {
            // The lookup is by object name and throws NullReferenceException if no such object
            // exists. The zoo target is only replaced when the play area was missing.
            _playArea = GameObject.Find("SanctuaryPlayArea").GetComponent<SanctuaryPlayArea>();
            _zooAnimationEndTarget = _playArea.GetZooTargetTransform();
        }

        // Obtained marks a duplicate, which gets the keep, gift or swap choice instead of going
        // straight to the zoo.
        if (_moshlingModel.Obtained)
        {
            KeepDuplicatePopup keepDuplicatePopup = GameObject.Instantiate(
                Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_eggcontroller", "KeepDuplicatePopup").GetComponent<KeepDuplicatePopup>()
            );
            
            // Passing false keeps the popup's local layout under the play area's grandparent
            // instead of preserving its world position.
            keepDuplicatePopup.transform.SetParent(_playArea.transform.parent.parent, false);

            // Hides the moshling's container while the popup is open; MoveMoshlingToZoo re-enables
            // it.
            _moshlingView.transform.parent.gameObject.SetActive(false);
            keepDuplicatePopup.Setup(_moshlingModel.moshlingInfo, OnKeepDuplicatePopUpResult);
        }
        else
            MoveMoshlingToZoo();
    }

    protected void OnKeepDuplicatePopUpResult(KeepDuplicatePopup keepDuplicatePopup, bool swapForItem, bool giftToFriend)
    {
        if (swapForItem)
        {
            // BASIC moshlings swap for COMMON items, and every other rarity swaps for RARE.
            ItemRarety rarity = _moshlingModel.moshlingInfo.rarity == MoshlingRarity.BASIC ? ItemRarety.COMMON : ItemRarety.RARE;
            ItemModel prizeItem = _itemLibrary.GetRandomPrizeItemWithRarity(rarity);
            // The popup stays alive and later hands the prize to _onMoshlingSwapForItem from its
            // OK button; the moshling never flies to the zoo on this branch.
            keepDuplicatePopup.ShowTradeInPrize(prizeItem, _onMoshlingSwapForItem);
        }
        else
        {
            GameObject.Destroy(keepDuplicatePopup.gameObject);

            if (!giftToFriend)
                MoveMoshlingToZoo();
            else
                _onMoshlingSendToFriend();
        }
    }

    protected virtual void MoveMoshlingToZoo()
    {
        // Needs _playArea to be set, either from the inspector or by the lookup in
        // ShouldKeepMoshling.
        _playArea.OpenZooDoor();
        MoshlingFlyToZooAnimation();

        _moshlingView.transform.parent.gameObject.SetActive(true);

        // The GoToDoor animation event raised during FlyToZoo fires the listener registered just
        // above, so that registration must come before this trigger.
        _rewardTarget.GetComponent<Animator>().SetTrigger("FlyToZoo");
    }

    protected void MoshlingFlyToZooAnimation()
    {
        //Play Sound (see zoo icon popping)
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(
                AudioEventTypeEnum.SFX,
                _moshlingFlyToZooSfx,
                1f
        ));

        // Moves the view and particles to the target over 0.4s. After a 0.2s gap both shrink to
        // zero from 0.6s to 1.35s, and after a further 0.4s interval OnMoshlingInsideZoo fires at
        // 1.75s.
        _rewardTarget.GetComponent<AnimationEventReciever>().AddEventListener("GoToDoor", () =>
        {
            Sequence moveAndShrink = DOTween.Sequence();
            moveAndShrink.Insert(0.0f, _moshlingView.transform.DOMove(_zooAnimationEndTarget.position, 0.4f));
            moveAndShrink.Insert(0.0f, _moshlingParticles.transform.DOMove(_zooAnimationEndTarget.position, 0.4f));
            moveAndShrink.AppendInterval(0.2f);
            moveAndShrink.Insert(0.6f,_moshlingView.transform.DOScale(Vector3.zero, 0.75f));
            moveAndShrink.Insert(0.6f,_moshlingParticles.transform.DOScale(Vector3.zero, 0.75f));
            moveAndShrink.AppendInterval(0.4f).OnComplete(OnMoshlingInsideZoo);
        });
    }

    protected void OnMoshlingInsideZoo()
    {
        _onMoshlingKeptInZoo();
    }
}

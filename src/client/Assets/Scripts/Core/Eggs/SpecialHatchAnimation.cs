/*
 * Plays a celebration variant of the moshling hatch, with a blimp, timed fireworks and shrinking
 * backgrounds, and sends the moshling to a zoo icon rather than the play area door. It reuses the
 * base reveal timeline and adds ContinueCelebration at second 13. Its AnimateMoshling plays a tap
 * animation that triggers nothing. The celebration's own sequence therefore calls
 * ShouldKeepMoshling eight seconds later. The duplicate popup is skipped when forced off or when
 * the id is 10000 or more.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SpecialHatchAnimation : MoshlingHatchAnimation
{
    [SerializeField] private GameObject _zooIcon;
    [SerializeField] private Animator _zooIconAnimator;

    [Header("Special")]
    //flowing water -scale from small -> big
    //blimp background -move across
    //fire works -activate
    [SerializeField] private GameObject _swirl;
    [SerializeField] private GameObject _blimp;
    [SerializeField] private Text _blimpNameLabel;
    [SerializeField] private GameObject _EWTWDD;
    [SerializeField] private Image _greenBackground;
    [SerializeField] private List<GameObject> _fireworks;

    [Header("Audio")]
    [SerializeField] private AudioClip _fireworksClip;

    /// <summary>
    /// When true, every hatch skips the duplicate popup and goes straight to the zoo.
    /// </summary>
    private bool _forceNoDuplicatePopUp = false;

    /// <summary>
    /// This duplicates the base Setup rather than calling it. Under C# overload rules, a
    /// seven-argument call binds to the base Setup and never sets the blimp label, so the flag must
    /// be passed explicitly to reach this overload.
    /// </summary>
    public void Setup(GameModel gameModel, ItemLibrary itemLibrary, MoshlingModel moshlingModel, float moshlingScale, Action onMoshlingKeptInZoo, Action<ItemModel> onMoshlingSwapForItem, Action onMoshlingSendToFriend, bool forceNoDuplicatePopUp = false)
    {
        _gameModel = gameModel;
        _itemLibrary = itemLibrary;
        _moshlingModel = moshlingModel;
        _moshlingScale = moshlingScale;
        _onMoshlingKeptInZoo = onMoshlingKeptInZoo;
        _onMoshlingSwapForItem = onMoshlingSwapForItem;
        _onMoshlingSendToFriend = onMoshlingSendToFriend;
        _forceNoDuplicatePopUp = forceNoDuplicatePopUp;

        // Same paired offset as the base; it is undone by the base callback at second 1.
        _rewardTarget.transform.Translate(-100, 0, 0);

        if(_blimpNameLabel != null)
        {
            _blimpNameLabel.text = moshlingModel.moshlingInfo.moshlingName;
        }

        _rewardName.text = moshlingModel.moshlingInfo.moshlingName;
        _rewardDescription.text = _moshlingModel.moshlingInfo.species.StartsWith("The") ? _moshlingModel.moshlingInfo.species : string.Format("The {0}", _moshlingModel.moshlingInfo.species);

        _rewardName.gameObject.SetActive(false);
        _rewardDescription.gameObject.SetActive(false);
    }

    public override void StartReveal()
    {
        if (_swirl != null)
        {
            // The swirl is hidden and the white background shown before the base reveal starts.
            _swirl.SetActive(false);
        }

        _whiteBackground.gameObject.SetActive(true);

        base.StartReveal();
    }

    protected override void StartRewardAppear()
    {
        if (_EWTWDD != null)
        {
            // Doubled so that ContinueCelebration can shrink these to zero over 5 seconds.
            _EWTWDD.transform.localScale = Vector3.one * 2;
        }
        if (_greenBackground != null)
        {
            _greenBackground.transform.localScale = Vector3.one * 2;
        }

        base.StartRewardAppear();

        // Second 13 falls after the base's AnimateMoshling at 12. Play is called again because the
        // base already started the sequence.
        _animationSequence.InsertCallback(13, ContinueCelebration);

        _animationSequence.Play();
    }

    protected override void AnimateMoshling()
    {
        _rewardName.gameObject.SetActive(false);
        _rewardDescription.gameObject.SetActive(false);

        // The empty callback sets no completion flag and starts no delay, so the base join never
        // runs and ContinueCelebration decides the outcome.
        _moshlingView.PlayTapAnimation(() =>
        {
        }, 0.7f);
    }

    //special specific sequence kicks off these to fire after 13s
    private void ContinueCelebration()
    {
        _colouredBackground.SetActive(false);
        _moshlingView.transform.DOScale(Vector3.one, 4);

        if (_EWTWDD != null)
        {
            _EWTWDD.transform.DOScale(Vector3.zero, 5);
        }
        if (_greenBackground != null)
        {
            _greenBackground.transform.DOScale(Vector3.zero, 5);
        }
        

        // Relative to this call, the backgrounds are hidden at 2s and ShouldKeepMoshling runs at
        // 8s, which is about 21s into the reveal.
        Sequence ICC = DOTween.Sequence();
        ICC.AppendInterval(2);
        ICC.AppendCallback(() =>
        {
            if (_EWTWDD != null)
            {
                _EWTWDD.SetActive(false);
            }
            if (_greenBackground != null)
            {
                _greenBackground.gameObject.SetActive(false);
            }
        });
        ICC.AppendInterval(6);
        ICC.AppendCallback(() =>
        {
            ShouldKeepMoshling();
        });
        ICC.Play();

        if (_blimp != null)
        {
            // The blimp slides to local x of -750 over 20 seconds at constant speed.
            _blimp.transform.DOLocalMoveX(-750, 20).SetEase(Ease.Linear);
        }

        // Fireworks switch on at 3, 4.5, 5.3, 6.1 and 6.4 seconds, with sound only on the first.
        // The list needs at least five entries, or an index exception stops the sequence.
        Sequence FFC = DOTween.Sequence();
        FFC.AppendInterval(3);
        FFC.AppendCallback(() =>
        {
            _fireworks[0].SetActive(true);
            Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent( AudioEventTypeEnum.SFX, _fireworksClip, 1.0f));
        });
        FFC.AppendInterval(1.5f);
        FFC.AppendCallback(() =>
        {
            _fireworks[1].SetActive(true);
        });
        FFC.AppendInterval(0.8f);
        FFC.AppendCallback(() =>
        {
            _fireworks[2].SetActive(true);
        });
        FFC.AppendInterval(0.8f);
        FFC.AppendCallback(() =>
        {
            _fireworks[3].SetActive(true);
        });
        FFC.AppendInterval(0.3f);
        FFC.AppendCallback(() =>
        {
            _fireworks[4].SetActive(true);
        });
        FFC.Play();
    }

    protected override void ShouldKeepMoshling()
    {
        Debug.Log("[SpecialHatchAnimation] ShouldKeepMoshling ");
        // Special moshling ids are all greater than 10,000
        if (!_forceNoDuplicatePopUp && _moshlingModel.Obtained && _moshlingModel.moshlingInfo.moshlingID < 10000)
        {
            // Unlike the base, the popup is parented to this object's grandparent, and the view
            // itself is hidden rather than its container.
            KeepDuplicatePopup keepDuplicatePopup = GameObject.Instantiate(
                Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_eggcontroller", "KeepDuplicatePopup").GetComponent<KeepDuplicatePopup>()
            );
            keepDuplicatePopup.transform.SetParent(transform.parent.parent, false);

            _moshlingView.gameObject.SetActive(false);
            keepDuplicatePopup.Setup(_moshlingModel.moshlingInfo, OnKeepDuplicatePopUpResult);
        }
        else
        {
            MoveMoshlingToZoo();
        }
    }

    protected override void MoveMoshlingToZoo()
    {
        // Re-shows the view that the duplicate popup branch hid.
        _moshlingView.gameObject.SetActive(true);
        
        // The fly target is always overridden to the zoo icon, whatever the inspector or play area
        // supplied.
        _zooAnimationEndTarget = _zooIcon.transform;

        // This opens the private zoo icon door rather than the play area's, so no play area is
        // needed on this path.
        OpenZooDoor();
        MoshlingFlyToZooAnimation();

        _rewardTarget.GetComponent<Animator>().SetTrigger("FlyToZoo");
    }

    private void OpenZooDoor()
    {
        _zooIcon.SetActive(true);
        
        _zooIconAnimator.enabled = true;
        // The animator is enabled first so that the DoorOpen trigger is processed.
        _zooIconAnimator.SetTrigger("DoorOpen");
    }

}

/*
 * Shows the monstar points award and, when the award crossed a level, a level-up animation, then
 * destroys itself. The caller runs Init, then InitPreRewardStatus to snapshot points, level and
 * level type before the reward reaches the MonstarModel, then PlayAwardAnimation once the model
 * holds the new values. During and after the triggered animations, the _ChangeValues methods swap
 * labels from the snapshot to the model's current values. The Finished methods choose the next
 * step, raise tutorial events, may open the tutorial popup, and invoke the completion callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Tutorials;
using TMPro;

public class MonstarRatingView : MonoBehaviour
{
    [SerializeField] private Animator _animator;
    [SerializeField] private MonstarsSpritesModel _monstarsSpritesModel;

    [Header("Points Award")]
    [SerializeField] private Image _pointsStarIcon;
    [SerializeField] private TextMeshProUGUI _pointsAwarded;
    [SerializeField] private TextMeshProUGUI _totalPoints;

    [Header("LevelUp")]
    [SerializeField] private TextMeshProUGUI _levelUpLabel;
    [SerializeField] private TextMeshProUGUI _levelNumberLabel;
    [SerializeField] private Image _previousStarIcon;
    [SerializeField] private Image _newStarIcon;
    [SerializeField] private Image[] _starPieces;

    private GameModel _gameModel;
    private MonstarModel _monstarModel;
    private Action _onComplete;

    /// <summary>
    /// Pre-reward snapshot. Comparing it with the model is the only way this view detects a
    /// level-up, so it must be taken before the model changes.
    /// </summary>
    private int _previousMonstars;
    private int _previousMonstarsLevel;
    private MonstarLevelType _previousMonstarsLevelType;
    /// <summary>
    /// Set by PlayAwardAnimation and read by OnPointsAwardAnimFinished. An advanced level-up is a
    /// level change that also changes the level type.
    /// </summary>
    private bool _isNewLevel;
    private bool _isAdavancedLevel;

    public void Init(GameModel gameModel, Action onComplete)
    {
        _gameModel = gameModel;
        _monstarModel = gameModel.MonstarModel;
        _onComplete = onComplete;
        
        _isNewLevel = false;
        _isAdavancedLevel = false;
    }

    public void InitPreRewardStatus()
    {
        _previousMonstars = _monstarModel.monstars;
        _previousMonstarsLevel = _monstarModel.monstarsLevel;
        _previousMonstarsLevelType = _monstarModel.monstarsLevelType;
    }

    /// <summary>
    /// Example with MonstarModel's level types: going from level 4 to 6 changes BASIC to BRONZE and
    /// takes the advanced path. Going from 6 to 7 stays BRONZE and gives a basic level-up. Staying
    /// at 6 gives none.
    /// </summary>
    public void PlayAwardAnimation(int amount)
    {
        if(_monstarModel.monstarsLevel != _previousMonstarsLevel)
        {
            _isNewLevel = true;
            if (_monstarModel.monstarsLevelType != _previousMonstarsLevelType)
            {
                _isAdavancedLevel = true;
            }
        }

        // The previous type's icon is used because the award is shown before any level-up.
        var currentMonstarsSpritesData = GetMonstarsSpritesData(_previousMonstarsLevelType);
        _pointsStarIcon.sprite = currentMonstarsSpritesData.starIcon;
        _pointsAwarded.text = amount.ToString();
        _totalPoints.text = _previousMonstars.ToString();

        _animator.SetTrigger("play_pointsAward");

        PlayCollectStarsSound();
    }

    public void OnAwardPointsAnim_ChangeValues()
    {
        _totalPoints.text = _monstarModel.monstars.ToString();
    }

    public void OnPointsAwardAnimFinished()
    {
        Debug.Log("[MonstarRatingView] OnPointsAwardAnimFinished");

        // This event is raised on every award until the tutorial controller reports the tutorial
        // completed.
        if (!TutorialController.HasCompletedTutorial("tutorial_monstars_first_collection"))
        {
            Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_monstars_first_collection"));
        }

        if (_isNewLevel)
        {
            if (_isAdavancedLevel)
            {
                PlayAdvancedLevelUpAnimation();
                PlayLevelUpAdvancedSound();
            }
            else
            {
                PlayBasicLevelUpAnimation();
                PlayLevelUpBasicSound();
            }
        }
        else
        {
            // With no level-up the flow ends here. The popup is parented outside this object, so
            // it survives the Destroy below.
            if (_monstarModel.showTutorialPopUp)
            {
                ShowMonstarTutorialPopUp();
            }

            Destroy(gameObject);

            if (_onComplete != null)
            {
                _onComplete();
            }
        }
    }

    /// <summary>
    /// Shared by both level-up paths. It shows the previous level and star, and the _ChangeValues
    /// callbacks later replace the level with the model's current level.
    /// </summary>
    private void BasicLevelUpAnimSetup()
    {
        _levelUpLabel.text = LocalizationManager.GetText("ui_monstar_level_up");
        _levelNumberLabel.text = _previousMonstarsLevel.ToString();
        var previousMonstarsSpritesData = GetMonstarsSpritesData(_previousMonstarsLevelType);
        _previousStarIcon.sprite = previousMonstarsSpritesData.starIcon;
    }

    /// <summary>
    /// Linear search by level type that falls back to entry 0 when nothing matches. An empty sprite
    /// array therefore throws IndexOutOfRangeException.
    /// </summary>
    private MonstarsSpritesData GetMonstarsSpritesData(MonstarLevelType monstarLevelType)
    {
        for (int i = 0; i < _monstarsSpritesModel.monstarsSpritesData.Length; i++)
        {
            if(_monstarsSpritesModel.monstarsSpritesData[i].monstarLevelType == monstarLevelType)
            {
                return _monstarsSpritesModel.monstarsSpritesData[i];
            }
        }

        return _monstarsSpritesModel.monstarsSpritesData[0];
    }

    private void PlayBasicLevelUpAnimation()
    {
        BasicLevelUpAnimSetup();
        _animator.SetTrigger("play_basicLevelUp");
    }

    public void OnLevelUpBasicAnim_ChangeValues()
    {
        _levelNumberLabel.text = _monstarModel.monstarsLevel.ToString();
    }

    private void PlayAdvancedLevelUpAnimation()
    {
        BasicLevelUpAnimSetup();
        var newMonstasSpritesData = GetMonstarsSpritesData(_monstarModel.monstarsLevelType);
        _newStarIcon.sprite = newMonstasSpritesData.starIcon;
        // The new type's starPieces are indexed by image index, so each sprite entry needs at
        // least as many pieces as there are _starPieces images.
        for(int i = 0; i < _starPieces.Length; i++)
        {
            _starPieces[i].sprite = newMonstasSpritesData.starPieces[i];
        }
        _animator.SetTrigger("play_advancedLevelUp");
    }

    public void OnLevelUpAdvancedAnim_ChangeValues()
    {
        _levelNumberLabel.text = _monstarModel.monstarsLevel.ToString();
    }

    /// <summary>
    /// Level-up end of the flow. Here the callback runs before the object is destroyed, which is
    /// the reverse of the no-level-up branch.
    /// </summary>
    public void OnLevelUpAnimFinished()
    {
        Debug.Log("[MonstarRatingView] OnLevelUpAnimFinished");

        PlayLevelUpTutorial();

        if (_monstarModel.showTutorialPopUp)
        {
            ShowMonstarTutorialPopUp();
        }

        if (_onComplete != null)
        {
            _onComplete();
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// The first-level-up tutorial is raised until it is completed. After that, one of two level-up
    /// tutorial events is picked, each about half the time.
    /// </summary>
    private void PlayLevelUpTutorial()
    {
        if (!TutorialController.HasCompletedTutorial("tutorial_monstars_first_level_up"))
        {
            Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_monstars_first_level_up"));
        }
        else
        {
            if (UnityEngine.Random.value <= 0.5f)
            {
                Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_monstars_level_up_1"));
            }
            else
            {
                Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_monstars_level_up_2"));
            }
        }
    }

    /// <summary>
    /// The popup is instantiated under this view's parent so it outlives this object. Marking the
    /// tutorial seen clears showTutorialPopUp, so later awards using the same model skip it.
    /// </summary>
    private void ShowMonstarTutorialPopUp()
    {
        var adoptedMoshlingName = _gameModel.MoshlingLibrary.GetAdoptedMoshling().moshlingInfo.moshlingName;
        var abl = Singleton<AssetBundleLibrary>.Instance;
        var tutorialPopUp = Instantiate(abl.LoadGameObject(AssetBundleType.SCENES, "shared_monstarrating", "MonstarTutorialPopUp").GetComponent<MonstarTutorialPopUpView>(), transform.parent);
        tutorialPopUp.Setup(adoptedMoshlingName);
        tutorialPopUp.gameObject.SetActive(true);

        _monstarModel.MarkMonstarsTutorialAsSeen();
    }

    /// <summary>
    /// Each sound is loaded from the same bundle scene and sent as an SFX audio event through the
    /// event manager.
    /// </summary>
    private void PlayCollectStarsSound()
    {
        var clip = Singleton<AssetBundleLibrary>.Instance.LoadSound(AssetBundleType.SCENES, "shared_monstarrating", "collect_stars");
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, clip, 1f));
    }

    private void PlayLevelUpBasicSound()
    {
        var clip = Singleton<AssetBundleLibrary>.Instance.LoadSound(AssetBundleType.SCENES, "shared_monstarrating", "Star_levelup_basic");
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, clip, 1f));
    }

    private void PlayLevelUpAdvancedSound()
    {
        var clip = Singleton<AssetBundleLibrary>.Instance.LoadSound(AssetBundleType.SCENES, "shared_monstarrating", "Star_levelup_advanced");
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, clip, 1f));
    }
}

/*
 * Runs the results screen after a recipe is played. Setup wires the dependencies and listeners
 * once and hides the view. Show resets the visuals, turns the score into 0 to 3 stars, awards the
 * recipe item or the fail item, plays sounds, saves any better rating and starts the results
 * animation. The animator's "OnResultsShown" event sets _updatingProgress. After that, each
 * UpdateResults call grows the bar by 0.01 and reveals stars as thresholds are passed. At the end
 * the star message appears and the continue button scales in. Continue hides the view and returns
 * to level select.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FlickNMixCompleteView : MonoBehaviour
{
    /// <summary>
    /// Score thresholds as fractions of 1: at least 0.96 gives three stars, 0.85 two and 0.70 one;
    /// a score of 0.9 earns two stars.
    /// </summary>
    private const float THREE_STAR_PROGRESS = .96f;
    private const float TWO_STAR_PROGRESS = .85f;
    public const float ONE_STAR_PROGRESS = .70f;

    [Header("Recipe Result")]

    [SerializeField]
    private Text _recipeNameLabel;


    [SerializeField]
    private Image _recipeImage;


    [SerializeField]
    private Image[] _stars;


    [SerializeField]
    private Button _continueBtn;


    [SerializeField]
    private Color _unobtainedStarColour;


    [SerializeField]
    private Animator _resultAnimator;


    [SerializeField]
    private AnimationEventReciever _animationEventReceiver;


    [Header("Progress Bar")]

    [SerializeField]
    private GameObject _progressGroup;


    [SerializeField]
    private Text _progressBarFeedbackLabel;


    [SerializeField]
    private Image _progressBar;


    [SerializeField]
    private Image _progressBarTop;


    private FlickNMixPersistance _persistanceController;
    private FlickNMixSoundEffects _soundController;

    private UnityAction _onShowLevelSelect;

    private ItemModel _failItemModel;


    private ItemModel _itemObtained;


    /// <summary>
    /// Set by the "OnResultsShown" animation event and cleared when the bar reaches _percentScore;
    /// UpdateResults does nothing while it is false.
    /// </summary>
    private bool _updatingProgress = false;


    private float _percentScore;


    /// <summary>
    /// Listeners are added on every call, so Setup should run once per view to avoid duplicate
    /// handlers.
    /// </summary>
    public void Setup(FlickNMixPersistance persistanceController, ItemModel failItemModel, FlickNMixSoundEffects soundController, UnityAction onShowLevelSelect)
    {
        _persistanceController = persistanceController;
        _failItemModel = failItemModel;
        _soundController = soundController;
        _onShowLevelSelect = onShowLevelSelect;

        _continueBtn.onClick.AddListener(OnContinuePressed);
        _animationEventReceiver.AddEventListener("OnResultsShown", AnimateProgressBar);

        gameObject.SetActive(false);
    }


    public void Show(RecipeModel recipeModel, float percentScore)
    {
        // Resets everything the previous result revealed, so the bar, the stars and the continue
        // button animate in again from empty.
        _progressBar.fillAmount = 0f;

        // The fixed count of 3 requires _stars to hold at least three images.
        for (int i = 0; i < 3; i++)
        {
            _stars[i].enabled = false;
        }
        _continueBtn.transform.localScale = Vector3.zero;
        _progressGroup.SetActive(false);
        _progressBarFeedbackLabel.text = "";

        gameObject.SetActive(true);

        int starsObtained = CalculateObtainedStars(percentScore);
        // Zero stars awards the fail item instead of the recipe.
        _itemObtained = starsObtained == 0 ? _failItemModel : recipeModel.recipe;
        Singleton<EventManager>.Instance.TriggerEvent(new AwardItemEvent(ItemType.FOOD, _itemObtained.itemID));
        PlayResultSound(starsObtained);
        // Only a better rating than the stored one is persisted.
        if (recipeModel.SetStarRating(starsObtained))
        {
            _persistanceController.PersistStars();
        }
        _percentScore = percentScore;
        ShowObtainedFood(_itemObtained);
        _resultAnimator.SetBool("ShowResults", true);
    }


    /// <summary>
    /// Does one step per call, so the bar fills over repeated calls made by the owner; a score of
    /// 0.9 takes about 90 calls from zero.
    /// </summary>
    public void UpdateResults()
    {
        if (_updatingProgress)
        {
            // Stars follow the current fill, not the final score, so each star appears when the
            // bar crosses its threshold.
            if (_progressBar.fillAmount < _percentScore)
            {
                _progressBar.fillAmount += 0.01f;
                // Moving the pivot's y to the fill fraction keeps the bar-top graphic at the
                // current fill level.
                _progressBarTop.rectTransform.pivot = new Vector2(0.5f, _progressBar.fillAmount);

                int starsObtained = CalculateObtainedStars(_progressBar.fillAmount);
                ShowObtainedStars(starsObtained);
            }
            else
            {
                // Stars are recalculated from the final score, so the key ends in 0 to 3, for
                // example "ui_flick_n_mix_results_stars_2".
                _progressBarFeedbackLabel.text = LocalizationManager.GetText($"ui_flick_n_mix_results_stars_{CalculateObtainedStars(_percentScore)}");
                _updatingProgress = false;
                _continueBtn.transform.DOScale(Vector3.one, .5f);
            }
        }
    }


    private void AnimateProgressBar()
    {
        _progressGroup.SetActive(true);
        _updatingProgress = true;
    }


    private void Hide()
    {
        gameObject.SetActive(false);
        // Clearing the bool lets the next Show set it again and replay the results animation.
        _resultAnimator.SetBool("ShowResults", false);
    }


    #region Event Handlers

    private void OnContinuePressed()
    {
        Hide();
        _onShowLevelSelect.Invoke();
    }

    #endregion


    private int CalculateObtainedStars(float percentScore)
    {
        int obtainedStars = 0;
        if (percentScore >= THREE_STAR_PROGRESS)
        {
            obtainedStars = 3;
        }
        else if (percentScore >= TWO_STAR_PROGRESS)
        {
            obtainedStars = 2;
        }
        else if (percentScore >= ONE_STAR_PROGRESS)
        {
            obtainedStars = 1;
        }
        return obtainedStars;
    }


    private void ShowObtainedFood(ItemModel itemObtained)
    {
        // D2 pads the ID to two digits, so item 7 reads "room_food_07".
        _recipeNameLabel.text = LocalizationManager.GetText($"room_food_{itemObtained.itemID:D2}");

        _recipeImage.sprite = ItemLoader.GetSprite(itemObtained.GetSpriteFilePath());
    }


    private void ShowObtainedStars(int obtainedStars)
    {
        for (int i = 0; i < 3; ++i)
        {
            // The enabled check makes each star pop and sound only once, even though this runs on
            // every progress step.
            if (i < obtainedStars && !_stars[i].enabled)
            {
                _stars[i].transform.localScale = Vector3.zero;
                _stars[i].enabled = true;
                _stars[i].transform.DOScale(Vector3.one, 0.5f);

                // The loop variable of a for statement is shared across iterations, so the lambda
                // captures a copy to play the sound for this star.
                var soundIndex = i;
                StartCoroutine(DelayedAction(.28f, () => _soundController.PlayStarUnlockedSound(soundIndex)));
            }
        }
    }


    private void PlayResultSound(int starsObtained)
    {
        if (starsObtained == 0)
        {
            StartCoroutine(DelayedAction(.45f, _soundController.PlayRecipeFailedSound));
        }
        else
        {
            StartCoroutine(DelayedAction(.45f, _soundController.PlayRecipeSuccessSound));
        }

        StartCoroutine(DelayedAction(1.5f, () => TriggerCompleteTutorial(starsObtained)));
    }


    private IEnumerator DelayedAction(float delay, Action action)
    {
        yield return new WaitForSeconds(delay);
        action.Invoke();
    }


    private void TriggerCompleteTutorial(int stars)
    {
        // Each star count picks one of two lines with equal chance; a count outside 0 to 3 leaves
        // this null and sends no event.
        string textID = null;
        switch (stars)
        {
            case 0:
                textID = UnityEngine.Random.value > .5 ? "that_looks_edible" : "didnt_go_to_plan";
                break;

            case 1:
                textID = UnityEngine.Random.value > .5 ? "scrumptious" : "what_a_treat";
                break;

            case 2:
                textID = UnityEngine.Random.value > .5 ? "that_looks_yummy" : "that_looks_delicious";
                break;

            case 3:
                textID = UnityEngine.Random.value > .5 ? "that_looks_goopendous" : "buster_wants_some";
                break;
        }

        if (!string.IsNullOrEmpty(textID))
        {
            textID = $"tutorial_flick_n_mix_{textID}";
            Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent(textID, null, null, false, repeatOnPlayerWait: true));
        }
    }
}

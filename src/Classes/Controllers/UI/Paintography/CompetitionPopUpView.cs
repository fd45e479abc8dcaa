/*
 * Fills a competition invitation pop-up from the game model, showing the days left, the
 * upper-cased topic, a localized start label and an externally loaded image, then wires its two
 * buttons. Both buttons hide the pop-up, and only the validate button also runs the caller's
 * action. Listeners added in Init are removed in OnDestroy.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class CompetitionPopUpView : MonoBehaviour
{
    [SerializeField] ExternalImageLoader _externalImageLoader;
    [SerializeField] CompetitionIcon _competitionIcon;
    [SerializeField] TextMeshProUGUI _competitionName;
    [SerializeField] Text _validateLabel;

    [SerializeField] Button _closeButton;
    [SerializeField] Button _validateButton;

    public void Init(GameModel gameModel, Action onCallToAction, MonoBehaviour routineGameObject)
    {
        _competitionIcon.Init(gameModel.GoogenheimModel.competitionModel.daysLeft);
        _competitionName.text = gameModel.GoogenheimModel.competitionModel.topic.ToUpper();
        _validateLabel.text = LocalizationManager.GetText("competition_popup_start_painting");

        _externalImageLoader.LoadImage(gameModel.ExternalImagesName["competition"], routineGameObject);

        _closeButton.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });

        _validateButton.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
            onCallToAction.Invoke();
        });
    }

    void OnDestroy()
    {
        _closeButton.onClick.RemoveAllListeners();
        _validateButton.onClick.RemoveAllListeners();
    }
}

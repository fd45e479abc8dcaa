/*
 * Shows the pop-up for a player who placed in a competition, using the winner image for first
 * place and the runner-up image for any other place. The validate button hides the pop-up and
 * raises a parental gate event whose success callback sends the prize email, while its second
 * callback does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class CompetitionWinnerPopUpView : MonoBehaviour
{
    [SerializeField] ExternalImageLoader _externalImageLoader;
    [SerializeField] Text _title;

    [SerializeField] Button _closeButton;
    [SerializeField] Button _validateButton;

    GameModel _gameModel;

    int _place;

    /// <summary>
    /// Show.
    /// </summary>
    public void Show(GameModel gameModel, MonoBehaviour routineGameObject)
    {
        Debug.Log("[CompetitionWinnerPopUpView] Show");

        _gameModel = gameModel;

        _title.text = LocalizationManager.GetText("googen_winner_title");

        // Cached here because claiming the prize resets the model's place to -1, while SendEmail
        // still needs it afterwards to pick the email text.
        _place = _gameModel.GoogenheimModel.competitionModel.winningCompetitionPlace;

        string imgName = (_place == 1) ? "competition-winner" : "competition-runner-up";
        _externalImageLoader.LoadImage(gameModel.ExternalImagesName[imgName], routineGameObject);

        _closeButton.onClick.AddListener(() => 
        {
            gameObject.SetActive(false);
        });

        _validateButton.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
            Singleton<EventManager>.Instance.TriggerEvent(new ParentalGateEvent(() => { SendEmail(); }, () => { }));
        });

        gameObject.SetActive(true);
    }

    void SendEmail()
    {
        Debug.LogWarning("[CompetitionWinnerPopUpView] SendEmail");

        // The claim runs before the mail app is opened, whatever the player then does there.
        _gameModel.GoogenheimModel.competitionModel.MarkCompetitionPrizeAsClaimed();

        string playerMoshlingCode = _gameModel.MoshlingLibrary.GetAdoptedMoshling().moshlingInfo.code;

        string to = "prizes@competition.example";
        string subject;
        string body;

        if (_place == 1)
        {
            subject = AppUtils.EscapeString(LocalizationManager.GetText("googen_winner_email_subject"));
            // The adopted moshling's code fills the localized body's format slot, and subject and
            // body are escaped before being joined into the mailto URL.
            body = AppUtils.EscapeString(string.Format(LocalizationManager.GetText("googen_winner_email_body"), playerMoshlingCode));
        }
        else
        {
            subject = AppUtils.EscapeString(LocalizationManager.GetText("googen_runner_up_email_subject"));
            body = AppUtils.EscapeString(string.Format(LocalizationManager.GetText("googen_runner_up_email_body"), playerMoshlingCode));
        }
        
        Application.OpenURL("mailto:" + to + "?subject=" + subject + "&body=" + body);
    }
}

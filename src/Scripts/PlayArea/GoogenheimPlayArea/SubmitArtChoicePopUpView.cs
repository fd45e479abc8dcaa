/*
 * Popup that asks where to submit a drawing. Show fills the localized labels, stores the choice
 * callback and wires the close button. The competition button calls the callback with true and the
 * picture-of-week button with false, each after logging analytics and before hiding. Closing hides
 * the popup without calling the callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SubmitArtChoicePopUpView : MonoBehaviour {
    [SerializeField]
    private Button _closeButton;
    [SerializeField]
    private Text _titleLabel;
    [SerializeField]
    private Text _bodyLabel;
    [SerializeField]
    private Text _competitionButtonLabel;
    [SerializeField]
    private Text _picWeekButtonLabel;

    private Action<bool> _onChoice;

    public void Show(string competitionName, Action<bool> onChoice)
    {
        this._titleLabel.text = LocalizationManager.GetText("googenheim_drawing_popup_submit_title");
        this._bodyLabel.text = LocalizationManager.GetText("googen_submit_choice_label");
        // The competition name is prefixed to the localized button text, separated by a space.
        this._competitionButtonLabel.text = competitionName + " " + LocalizationManager.GetText("googen_submit_choice_competition_button");
        this._picWeekButtonLabel.text = LocalizationManager.GetText("googen_submit_choice_picofweek_button");
        this._onChoice = onChoice;

        // Added on every Show. Hide removes all close listeners, so Show and Hide pairs do not
        // pile them up.
        this._closeButton.onClick.AddListener(() =>
        {
            this.Hide();
        });

        this.gameObject.SetActive(true);
    }

    public void Hide()
    {
        this._closeButton.onClick.RemoveAllListeners();
        this.gameObject.SetActive(false);
    }

    public void OnCompetitionClicked()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.GoogenheimSubmitCompetitionClicked, new Dictionary<string, object>()));
        // The callback runs before Hide. Show must have run first so that _onChoice is set.
        this._onChoice(true);
        this.Hide();
    }

    public void OnPicOfWeekClicked()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.GoogenheimSubmitPicOfWeekClicked, new Dictionary<string, object>()));
        this._onChoice(false);
        this.Hide();
    }
}

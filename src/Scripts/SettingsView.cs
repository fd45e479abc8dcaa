/*
 * Settings popup that loads the music, sound-effect and tutorial-text toggles from persistent
 * storage, saves each change, and opens help links and a save-backup dialog. Setup must run first:
 * it stores the close callback and popup canvas, reads stored values, wires listeners and, after a
 * delay, enables closing by clicking outside. The back button, the back receiver and the outside
 * click all go through OnBackPressed, which unwires everything and invokes the close callback.
 * Links and the customer-service email are gated behind a ParentalGateEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SettingsView : MonoBehaviour
{
    #region Variables

    [SerializeField]
    private GameObject _toggleParent = null;
    [Header("Buttons")]
    [SerializeField]
    private Toggle _musicToggle = null;
    [SerializeField]
    private Toggle _sfxToggle = null;
    [SerializeField]
    private Toggle _tutorialTextToggle = null;
    [SerializeField]
    private Button _saveButton = null;
    [SerializeField]
    private Button _contactButton = null;
    [SerializeField]
    private Button _faqButton = null;
    [SerializeField]
    private Button _privacyButton = null;
    [Header("Content")]
    [SerializeField]
    private GameObject _upsellBanner = null;
    [SerializeField]
    private Button _backButton = null;
    [SerializeField]
    private LocaleText _title = null;
    [SerializeField]
    private Button _clickOutside = null;
    [SerializeField]
    private Text _versionText = null;

    private UnityAction _onClosed;
    /// <summary>
    /// Parent for the save-backup dialog created in HandleSaveButtonPressed.
    /// </summary>
    private Canvas _popupCanvas;

    #endregion

    #region Lifecycle methods

    public void Setup(GameModel gameModel, string adoptedMoshlingCode, UnityAction onClosed, Canvas popupCanvas)
    {
        _onClosed = onClosed;
        _popupCanvas = popupCanvas;

        // A stored "1" means off, so a missing or empty value shows the toggle on. isOn is set
        // before AddListeners so these assignments do not trigger the save and sound handlers.
        this._musicToggle.isOn = PersistanceSystem.GetValueFor(PersistanceKey.MUSIC_ON) != "1";
        this._sfxToggle.isOn = PersistanceSystem.GetValueFor(PersistanceKey.SFX_ON) != "1";
        this._tutorialTextToggle.isOn = PersistanceSystem.GetValueFor(PersistanceKey.TUTORIAL_TEXT_ENABLED) != "1";

        this._versionText.text = string.Format("v{0}", Application.version);

        AddListeners();

        //Stop the button clicks coming through from the prevoius screen
        StartCoroutine(TutorialPause(2f));
    }

    public void RemoveListeners()
    {
        _musicToggle.onValueChanged.RemoveListener(this.HandleMusicTogglePressed);
        _sfxToggle.onValueChanged.RemoveListener(this.HandleSFXTogglePressed);
        _tutorialTextToggle.onValueChanged.RemoveListener(this.HandleTutorialTogglePressed);

        _saveButton.onClick.RemoveListener(this.HandleSaveButtonPressed);
        _contactButton.onClick.RemoveListener(this.SendEmailToCustomerServices);
        _backButton.onClick.RemoveListener(this.OnBackPressed);

        BackButtonManager.Instance.RemoveReceiver(OnBackPressed);

        // Removes every listener added by script to these two buttons, not only the ones
        // AddListeners attached.
        _faqButton.onClick.RemoveAllListeners();
        _privacyButton.onClick.RemoveAllListeners();
    }

    #endregion

    #region Adding Event Listeners
    
    private void AddListeners()
    {
        _musicToggle.onValueChanged.AddListener(this.HandleMusicTogglePressed);
        _sfxToggle.onValueChanged.AddListener(this.HandleSFXTogglePressed);
        _tutorialTextToggle.onValueChanged.AddListener(this.HandleTutorialTogglePressed);

        _saveButton.onClick.AddListener(this.HandleSaveButtonPressed);
        _contactButton.onClick.AddListener(this.SendEmailToCustomerServices);
        _faqButton.onClick.AddListener(this.OnFaqPressed);
        _privacyButton.onClick.AddListener(this.OnPrivacyPressed);
        _backButton.onClick.AddListener(this.OnBackPressed);

        BackButtonManager.Instance.AddReceiver(OnBackPressed);
    }

    #endregion

    #region Received Button Actions

    private void OnTermsPressed()
    {
        OpenLink(UrlValues.TERMS_AND_CONDITIONS);
    }

    private void OnFaqPressed()
    {
        OpenLink(UrlValues.FAQ);
    }

    private void OnPrivacyPressed()
    {
        OpenLink(UrlValues.PRIVACY_POLICY);
    }

    private void OpenLink(string url)
    {
        // The URL opens only if the parental gate allows it; cancelling does nothing.
        Action allowAction = () =>
        {
            Application.OpenURL(url);
        };

        Action cancelAction = () =>
        {
        };

        EventManager eventManager = Singleton<EventManager>.Instance;
        eventManager.TriggerEvent(new ParentalGateEvent(allowAction, cancelAction));
    }

    private void HandleMusicTogglePressed(bool toggleValue)
    {
        // After the shrink animation the scale is restored to 1, so repeated taps do not leave the
        // toggle shrunk.
        AppUtils.CreateShrinkAnim(_musicToggle.transform, 0.2f).OnComplete(() =>
            {
                _musicToggle.transform.localScale = Vector3.one;
            });
        // Stores "0" for on and "1" for off, the encoding Setup reads.
        PersistanceSystem.PersistData(PersistanceKey.MUSIC_ON, toggleValue ? "0" : "1");
        // Mute flags are the inverse of the toggle states, and both channels are refreshed from
        // the current toggles whichever one changed.
        Singleton<EventManager>.Instance.TriggerEvent(new MuteAudioEvent(!_musicToggle.isOn, !_sfxToggle.isOn));
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, AudioClipEnum.BUTTON_PRESS_SECONDARY, 1));
    }

    private void HandleSFXTogglePressed(bool toggleValue)
    {
        AppUtils.CreateShrinkAnim(_sfxToggle.transform, 0.2f).OnComplete(() =>
            {
                _sfxToggle.transform.localScale = Vector3.one;
            });
        PersistanceSystem.PersistData(PersistanceKey.SFX_ON, toggleValue ? "0" : "1");
        Singleton<EventManager>.Instance.TriggerEvent(new MuteAudioEvent(!_musicToggle.isOn, !_sfxToggle.isOn));
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, AudioClipEnum.BUTTON_PRESS_SECONDARY, 1));
    }

    private void HandleTutorialTogglePressed(bool toggleValue)
    {
        AppUtils.CreateShrinkAnim(_tutorialTextToggle.transform, 0.2f).OnComplete(() =>
            {
                _tutorialTextToggle.transform.localScale = Vector3.one;
            });
        // Same "0"/"1" encoding; no mute event is sent since this setting is not audio.
        PersistanceSystem.PersistData(PersistanceKey.TUTORIAL_TEXT_ENABLED, toggleValue ? "0" : "1");
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, AudioClipEnum.BUTTON_PRESS_SECONDARY, 1));
    }

    private void HandleSaveButtonPressed()
    {
        // Loads the SaveOptInController object from the shared_base scene bundle and takes its
        // SaveBackupOptInController component.
        SaveBackupOptInController optInController = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_base", "SaveOptInController").GetComponent<SaveBackupOptInController>();
        // Hides this view while the dialog is up; the dialog's callback re-registers the back
        // receiver and shows the view again.
        gameObject.SetActive(false);
        GameObject.Instantiate(optInController, _popupCanvas.transform).Setup(() =>
                {
                    BackButtonManager.Instance.AddReceiver(OnBackPressed);
                    gameObject.SetActive(true);
                }, false);
    }

    private void OnBackPressed()
    {
        // Listeners are removed before the close callback runs; _onClosed must already be set by
        // Setup.
        RemoveListeners();
        _onClosed.Invoke();

        // The outside click is disabled and unhooked here separately because TutorialPause, not
        // AddListeners, wires it.
        _clickOutside.interactable = false;
        _clickOutside.onClick.RemoveListener(OnBackPressed);
    }

    #endregion

    #region Utility Methods
    private IEnumerator TutorialPause(float pauseTime)
    {
        // WaitForSeconds counts scaled time, so the outside click stays disabled while the time
        // scale is zero.
        yield return new WaitForSeconds(pauseTime);
        _clickOutside.interactable = true;
        _clickOutside.onClick.AddListener(OnBackPressed);
    }

    private void SendEmailToCustomerServices()
    {
        Action allowAction = () =>
        {
            // The email is composed only after the parental gate allows it.
            CustomerServiceMail.SendEmail();
        };

        Action cancelAction = () =>
        {
        };

        EventManager eventManager = Singleton<EventManager>.Instance;
        eventManager.TriggerEvent(new ParentalGateEvent(allowAction, cancelAction));
    }
    #endregion
}

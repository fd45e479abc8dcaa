/*
 * Runs the recolour-and-name step for a new moshling. Setup places the chosen moshling and three
 * loaded colour variants under a holder, wires the four colour buttons, and starts looping pulse
 * tweens. A colour click stores the index and starts the spray animation, whose SwitchMoshling
 * event then shows only the matching variant. Confirm slides the UI away and opens the name view;
 * submitting a name raises ColourAndNameChosenEvent with that index. Back either returns from
 * naming to colouring or tears the screen down. Animator events on several objects are turned into
 * sound effects.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MoshlingColouringView : MonoBehaviour
{
    [SerializeField]
    private GameObject _sucker = default;
    [SerializeField]
    private Transform _moshlingHolder = default;

    // Colouring
    [Header("Colouring")]
    [SerializeField]
    private GameObject _colouringUI = default;
    [SerializeField]
    private List<Button> _buttons = default;
    [SerializeField]
    private Button _backButton = default;
    [SerializeField]
    private Button _confirmButton = default;
    [SerializeField]
    private Button _moshlingButton = default;
    /// <summary>
    /// Plays the pipe and spray animations; its animation events drive sounds and the moshling
    /// switch.
    /// </summary>
    [SerializeField]
    private Animator _animator = default;
    [SerializeField]
    private GameObject _paintCloud = default;

    // Naming
    [Header("Naming")]
    [SerializeField]
    private EnterNameView _nameView = default;

    // Audio
    [Header("Audio")]
    [SerializeField]
    private AudioClip _pipesEnterClip = default;
    [SerializeField]
    private AudioClip _pipesOverClip = default;
    [SerializeField]
    private AudioClip _moshlingDropClip = default;
    [SerializeField]
    private AudioClip _sprayClip = default;
    [SerializeField]
    private AudioClip _snozzleClip = default;

    /// <summary>
    /// Has exactly four entries after LoadMoshlingColours: index 0 is the moshling passed to Setup
    /// and 1 to 3 are loaded variants, matching _buttons and _colourIndex.
    /// </summary>
    private List<GameObject> _moshlings;
    /// <summary>
    /// Selected variant in the range 0 to 3; Setup resets it to 0.
    /// </summary>
    private int _colourIndex;
    /// <summary>
    /// Looping pulse on the confirm button; null means none is running.
    /// </summary>
    private Sequence _throbSequence;

    /// <summary>
    /// Looping pulse on colour buttons 1 to 3, killed on the first colour pick or when leaving.
    /// </summary>
    private Sequence _colorButtonSequence;

    /// <summary>
    /// The sucker listener removes itself in SuckerDown, so it fires once per enable; the other
    /// listeners stay registered.
    /// </summary>
    private void OnEnable() {
        _sucker.GetComponent<AnimationEventReciever>().AddEventListener("SuckerLowered", () => {
            SuckerDown();
        });
        _moshlingHolder.GetComponent<AnimationEventReciever>().AddEventListener("MoshlingLand", () => {
            Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _moshlingDropClip, 0.5f));
        });
        _animator.GetComponent<AnimationEventReciever>().AddEventListener("PipeUp", () => {
            Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _pipesEnterClip, 0.5f));
        });
        _animator.GetComponent<AnimationEventReciever>().AddEventListener("PipeOver", () => {
            Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _pipesOverClip, 0.5f));
        });
        _animator.GetComponent<AnimationEventReciever>().AddEventListener("Spray", () => {
            Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _sprayClip, 1.5f));
        });
    }

    /// <summary>
    /// Loading the moshlings must come before SetupButtons so that _moshlings exists when a button
    /// is clicked. Index 0 starts selected, shown by scale 0.6. Thumbnails come from "custom" +
    /// customType + "-1" to "-4" (customType 3 gives "custom3-1" to "custom3-4"), so at least four
    /// buttons are required.
    /// </summary>
    public void Setup(GameObject chosenMoshling, int customType, MoshlingLibrary moshlingLibrary) {
        LoadMoshlingColours(chosenMoshling, customType);
        SetupButtons();
        _colourIndex = 0;
        _buttons[0].transform.localScale = Vector3.one * 0.6f;
        _buttons[1].transform.localScale = Vector3.one;
        _buttons[2].transform.localScale = Vector3.one;
        _buttons[3].transform.localScale = Vector3.one;
        // Unregistered again either once a name is chosen or when backing out of colouring.
        BackButtonManager.Instance.AddReceiver(BackButtonPressed);

        _buttons[0].GetComponent<Image>().sprite = MoshlingLoader.GetThumbnail("custom" + customType + "-1");
        _buttons[1].GetComponent<Image>().sprite = MoshlingLoader.GetThumbnail("custom" + customType + "-2");
        _buttons[2].GetComponent<Image>().sprite = MoshlingLoader.GetThumbnail("custom" + customType + "-3");
        _buttons[3].GetComponent<Image>().sprite = MoshlingLoader.GetThumbnail("custom" + customType + "-4");
    }

    /// <summary>
    /// Only valid after Setup and before backing out, which destroys every moshling.
    /// </summary>
    public MoshlingView GetChosenMoshlingView()
    {
        return _moshlings[_colourIndex].GetComponent<MoshlingView>();
    }

    // Animation Events

    private void SuckerDown() {
        _sucker.GetComponent<Animator>().SetTrigger("SuckerSpitOut");
        _sucker.GetComponent<Animator>().SetBool("SuckerDown", false);
        _sucker.GetComponent<AnimationEventReciever>().RemoveAllListeners();
    }

    /// <summary>
    /// Buttons 1 to 3 pulse together, with Join aligning them to the same start, and SetLoops(-1)
    /// repeats this forever. Button 0 is left out because it starts selected.
    /// </summary>
    private void AnimateColourButtons() {
        _colorButtonSequence = DOTween.Sequence();

        _colorButtonSequence.Append(AppUtils.CreateShrinkAnim(_buttons[1].transform, from: 0.5f));
        _colorButtonSequence.Join(AppUtils.CreateShrinkAnim(_buttons[2].transform, from: 0.5f));
        _colorButtonSequence.Join(AppUtils.CreateShrinkAnim(_buttons[3].transform, from: 0.5f));

        _colorButtonSequence.SetLoops(-1);
        _colorButtonSequence.Play();
    }

    /// <summary>
    /// The null check lets this be called repeatedly. Scales of buttons 1 to 3 are reset because
    /// killing the tween leaves them partly scaled.
    /// </summary>
    private void StopAnimatingColourButtons() {
        if (_colorButtonSequence != null) {
            _colorButtonSequence.Kill();
            _colorButtonSequence = null;
            _buttons[1].transform.localScale = Vector3.one;
            _buttons[2].transform.localScale = Vector3.one;
            _buttons[3].transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// The visible moshling only changes when the spray animation raises SwitchMoshling, not at the
    /// moment of the click.
    /// </summary>
    private void SetupButtons() {
        _animator.GetComponent<AnimationEventReciever>().AddEventListener("SwitchMoshling", () => {
            ToggleMoshlings();
        });

        for (int i = 0; i < _buttons.Count; i++) {
            // Copies i because a lambda captures the single for-loop variable; without the copy,
            // every button would see i equal to _buttons.Count.
            int index = i;

            _buttons[i].onClick.AddListener(() => {
                // The previous selection is restored before _colourIndex changes. The new
                // selection is shrunk last, after StopAnimatingColourButtons, which would
                // otherwise reset it to full size.
                _buttons[_colourIndex].transform.localScale = Vector3.one;
                _colourIndex = index;
                _animator.SetTrigger("SprayPaint");
                StopAnimatingColourButtons();
                _buttons[_colourIndex].transform.localScale = Vector3.one * 0.6f;
            });
        }

        _confirmButton.onClick.AddListener(ConfirmButtonPressed);
        // Tapping the moshling acts the same as pressing confirm.
        _moshlingButton.onClick.AddListener(ConfirmButtonPressed);
        _backButton.onClick.AddListener(BackButtonPressed);
        AnimateColourButtons();
        AnimateConfirmButton();
    }

    /// <summary>
    /// Clears only button clicks; animator event listeners stay registered.
    /// </summary>
    private void RemoveListeners() {
        _confirmButton.onClick.RemoveAllListeners();
        _moshlingButton.onClick.RemoveAllListeners();
        _backButton.onClick.RemoveAllListeners();
        for (int i = 0; i < _buttons.Count; i++) {
            _buttons[i].onClick.RemoveAllListeners();
        }
    }

    private void ToggleColourButtons(bool interactable) {
        for (int i = 0; i < _buttons.Count; i++) {
            _buttons[i].interactable = interactable;
        }
    }

    /// <summary>
    /// Shows only the moshling at _colourIndex and hides the other three.
    /// </summary>
    private void ToggleMoshlings() {
        for (int i = 0; i < _moshlings.Count; i++) {
            _moshlings[i].SetActive(i == _colourIndex);
        }
    }

    // Moshlings

    private void LoadMoshlingColours(GameObject chosenMoshling, int customType) {
        ClearPreexistingMoshlings();
        _moshlings = new List<GameObject>();
        _moshlings.Add(chosenMoshling);
        chosenMoshling.transform.SetParent(_moshlingHolder, false);
        chosenMoshling.transform.localPosition = Vector3.zero;
        chosenMoshling.transform.eulerAngles = Vector3.zero;
        chosenMoshling.GetComponent<MoshlingView>().SetLayer(0, "Default");

        for (int i = 1; i < 4; i++) {
            _moshlings.Add(MoshlingLoader.Load("custom" + customType + "-" + (i + 1), _moshlingHolder, scale: 0.4f).gameObject);
            _moshlings[i].SetActive(false);
            _moshlings[i].GetComponent<MoshlingView>().SetLayer(0, "Default");
        }

        _moshlings[0].SetActive(true);
    }

    /// <summary>
    /// Assumes the four entries built by LoadMoshlingColours.
    /// </summary>
    private void ClearPreexistingMoshlings() {
        if (_moshlings != null) {
            for (int i = 0; i < 4; i++) {
                Destroy(_moshlings[i]);
            }
        }
    }

    // Button Pressed below

    private void ConfirmButtonPressed() {
        Singleton<EventManager>.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());
        _animator.SetTrigger("SprayDown");
        _confirmButton.interactable = false;
        _moshlingButton.interactable = false;
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _pipesOverClip, 0.5f));
        Singleton<EventManager>.Instance.TriggerEvent(new AnalyticFTUEEvent(FTUEStepName.RecolourComplete, ""));

        StopAnimatingColourButtons();
        ToggleColourButtons(false);

        // Slides the colouring UI to local y 180 over 0.8 seconds. Only after that does naming
        // start: the confirm button's old listeners are cleared because the same button is handed
        // to the name view.
        _colouringUI.transform.DOLocalMoveY(180f, 0.8f).OnComplete(() => {
            if (_throbSequence != null) {
                _throbSequence.Kill();
                _throbSequence = null;
            }
            _nameView.gameObject.SetActive(true);
            _confirmButton.onClick.RemoveAllListeners();
            _moshlingButton.onClick.RemoveAllListeners();
            Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_new_user_choose_name", null, null, false, false, 5f, true));
            _nameView.Setup(_confirmButton, (string chosenName) => {
                // Sends the final name together with the selected colour index.
                Singleton<EventManager>.Instance.TriggerEvent(new ColourAndNameChosenEvent(chosenName, _colourIndex));
                BackButtonManager.Instance.RemoveReceiver(BackButtonPressed);
            });
        });
    }

    /// <summary>
    /// Whether the name view is open decides the action. If it is, back returns to colouring: the
    /// UI slides to y 0 and ConfirmButtonPressed is re-attached only when the slide ends. If it is
    /// not, the screen is torn down and IntroEggsChosenEvent is raised.
    /// </summary>
    private void BackButtonPressed() {
        if (_nameView.gameObject.activeSelf) {
            _nameView.Close();
            _backButton.interactable = false;
            _confirmButton.onClick.RemoveAllListeners();
            _moshlingButton.onClick.RemoveAllListeners();
            _animator.SetTrigger("SprayUp");
            _colouringUI.transform.DOLocalMoveY(0f, 0.8f).OnComplete(() => {
                // Buttons were disabled by ConfirmButtonPressed and the back press, so they are
                // all re-enabled here.
                _backButton.interactable = true;
                _confirmButton.interactable = true;
                _moshlingButton.interactable = true;
                ToggleColourButtons(true);
                _confirmButton.onClick.AddListener(ConfirmButtonPressed);
                _moshlingButton.onClick.AddListener(ConfirmButtonPressed);
            });
        } else {
            RemoveListeners();
            // Destroys the passed-in chosen moshling as well as the three loaded variants.
            for (int i = 0; i < 4; i++) {
                Destroy(_moshlings[i]);
            }
            Singleton<EventManager>.Instance.TriggerEvent(new EndTutorialEvent());
            Singleton<EventManager>.Instance.TriggerEvent(new IntroEggsChosenEvent());
            if (_throbSequence != null) {
                _throbSequence.Kill();
                _throbSequence = null;
            }
            StopAnimatingColourButtons();
            BackButtonManager.Instance.RemoveReceiver(BackButtonPressed);
            _paintCloud.SetActive(false);
        }
    }

    /// <summary>
    /// The null guard stops repeated setups from stacking pulses. Each loop scales to 1.3 over 0.5
    /// seconds and back to 1 over 0.5 seconds, a one-second cycle repeated indefinitely.
    /// </summary>
    private void AnimateConfirmButton() {
        if (_throbSequence == null) {
            _throbSequence = DOTween.Sequence();

            _throbSequence.Append(_confirmButton.transform.DOScale(Vector3.one * 1.3f, duration: 0.5f));
            _throbSequence.Append(_confirmButton.transform.DOScale(Vector3.one, duration: 0.5f));

            _throbSequence.SetLoops(-1);
            _throbSequence.Play();
        }
    }
}

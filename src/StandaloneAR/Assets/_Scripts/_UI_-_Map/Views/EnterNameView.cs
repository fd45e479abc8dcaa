/*
 * Collects a player name in a UI input field, strips it to letters, checks it against a blacklist
 * and passes an accepted name to the callback given to Setup. Setup must run first: it stores the
 * continue button and callback, configures the field and starts loading the blacklist. The
 * continue handler is attached only after the blacklist arrives and the view's scale tween to one
 * finishes. Edits toggle the button, and ending an edit with text starts a looping pulse on it. A
 * press validates the lower-cased name and either completes or shows a tinted error for one second
 * before clearing the field.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

public class EnterNameView : MonoBehaviour
{
    /// <summary>
    /// Applied to the input field as its characterLimit in Setup, so names are at most 12
    /// characters.
    /// </summary>
    private const int CHARACTER_LIMIT = 12;

    [SerializeField] private InputField _nameInputField;
    [SerializeField] private RectTransform _nameInputTransform;

    [SerializeField] private GameObject _invalidTint;
    [SerializeField] private GameObject _errorMessage;

    private Button _continueButton;
    /// <summary>
    /// Filled later by BlacklistLoader and read by ValidateName; the continue listener that leads
    /// there is added only after this is set.
    /// </summary>
    private List<string> _blacklist;

    /// <summary>
    /// Holds the current looping scale tween, either on the input field or on the continue button;
    /// Update and StopAnimatingContinueButton each kill whatever it holds and reset their own
    /// transform's scale to one.
    /// </summary>
    private Sequence _throbSequence;
    private Action<string> _onCompleted;

    private void Awake()
    {
    }

    /// <summary>
    /// Every other handler dereferences the button and field configured here, so this must run
    /// before the view is used. The button starts disabled and input edits decide when it is
    /// enabled.
    /// </summary>
    public void Setup(Button continueButton, Action<string> onCompleted)
    {
        _continueButton = continueButton;
        _continueButton.interactable = false;

        _onCompleted = onCompleted;
            
        _nameInputField.characterLimit = CHARACTER_LIMIT;
        _nameInputField.contentType = InputField.ContentType.Alphanumeric;
        _nameInputField.keyboardType = TouchScreenKeyboardType.ASCIICapable;
        _nameInputField.characterValidation = InputField.CharacterValidation.Alphanumeric;
            
        _nameInputField.onValueChanged.AddListener(OnInputChanged);
        _nameInputField.onEndEdit.AddListener(OnEndInput);
            
        // Replaces the serialized reference with the field's own RectTransform, which Update uses
        // for the tap hit test.
        _nameInputTransform = _nameInputField.GetComponent<RectTransform>();
        // The loader is added as a component and calls OnBlacklistLoaded when done; Setup does not
        // wait for it.
        gameObject.AddComponent<BlacklistLoader>().Load(OnBlacklistLoaded);

        _nameInputField.text = "";
        _invalidTint.SetActive(false);
    }

    public void RemoveListeners()
    {
        _continueButton.onClick.RemoveAllListeners();
    }
        
    private void OnBlacklistLoaded(List<string> blacklist)
    {
        _blacklist = blacklist;
            
        // Scales the view to one over 0.4 s. Only then does the continue button get its click
        // listener and the input field start a 1.05x pulse (0.5 s up, 0.5 s down); a loop count of
        // -1 repeats it indefinitely.
        transform.DOScale(Vector3.one, 0.4f).OnComplete(() =>
        {
            _continueButton.onClick.AddListener(OnContinuePressed);
            
            _throbSequence = DOTween.Sequence();
            _throbSequence.Append(_nameInputField.transform.DOScale(Vector3.one * 1.05f, 0.5f));
            _throbSequence.Append(_nameInputField.transform.DOScale(Vector3.one, 0.5f));
            _throbSequence.SetLoops(-1);
            _throbSequence.Play();
        });
    }

    private void Update()
    {
        // A left click or touch inside the input field's rect, tested against the main camera,
        // kills the pulse and restores scale one, so the hint stops once the player taps the
        // field.
        if (Input.GetMouseButtonDown(0) && RectTransformUtility.RectangleContainsScreenPoint(_nameInputTransform, Input.mousePosition, Camera.main))
        {
            if (_throbSequence != null)
            {
                _throbSequence.Kill();
                _throbSequence = null;
                _nameInputField.transform.localScale = Vector3.one;
            }
        }
    }

    private void ToggleEnabled(bool enabled)
    {
        _continueButton.interactable = enabled;
    }

    /// <summary>
    /// The button is disabled first so a second press cannot run validation again while this one is
    /// handled. Validation runs on the lower-cased text, while _onCompleted receives the text as
    /// typed.
    /// </summary>
    private void OnContinuePressed()
    {
        _continueButton.interactable = false;
        _errorMessage.SetActive(false);
        var name = _nameInputField.text;
        var result = ValidateName(name.ToLower());
        
        StopAnimatingContinueButton();

        // ValidateName returns an empty string when the name passes.
        if (string.IsNullOrEmpty(result))
        {
            _onCompleted(name);
            ToggleEnabled(false);
        }
        else
        {
            StartCoroutine(HandleBadWordEntered());
        }
    }

    /// <summary>
    /// Shows the tint and error message, then after one second clears the field and hides the tint;
    /// the error message stays visible until the next press or an end edit with text.
    /// </summary>
    private System.Collections.IEnumerator HandleBadWordEntered()
    {
        _invalidTint.SetActive(true);
        _errorMessage.SetActive(true);

        // Wait for 1 sec
        yield return new WaitForSeconds(1f);
            
        _nameInputField.text = "";
        _invalidTint.SetActive(false);
    }
        
    private void OnInputChanged(string message)
    {
        // Removes anything that is not an ASCII letter, so digits allowed by the Alphanumeric
        // validation are dropped: "ab12c" becomes "abc". The button state below uses the incoming
        // message's length.
        _nameInputField.text = Regex.Replace(message, @"[^a-zA-Z]", "");

        if (message.Length > 0)
        {
            _continueButton.interactable = true;
        }
        else
        {
            _continueButton.interactable = false;
        }
    }
        
    /// <summary>
    /// Ending an edit with text enables the button and gives it a 1.1x pulse that loops
    /// indefinitely; ending it empty disables the button and stops any pulse.
    /// </summary>
    private void OnEndInput(string message)
    {
        if (message.Length > 0)
        {
            _continueButton.interactable = true;
            
            _throbSequence = DOTween.Sequence();
            _throbSequence.Append(_continueButton.transform.DOScale(Vector3.one * 1.1f, 0.5f));
            _throbSequence.Append(_continueButton.transform.DOScale(Vector3.one, 0.5f));
            _throbSequence.SetLoops(-1);
            _throbSequence.Play();
            
            _errorMessage.SetActive(false);
        }
        else
        {
            StopAnimatingContinueButton();
        }
    }

    private void StopAnimatingContinueButton()
    {
        _continueButton.interactable = false;
        
        if (_throbSequence != null)
        {
            _throbSequence.Kill();
            _throbSequence = null;
            _continueButton.transform.localScale = Vector3.one;
        }
    }
        
    /// <summary>
    /// Returns an empty string on success, otherwise a message. A name fails if it is empty or if
    /// any blacklist entry appears inside it as a substring, so an entry "ab" rejects "crab". Later
    /// matches only set the same message again.
    /// </summary>
    private string ValidateName(string name)
    {
        var message = "";
        if (name.Length < 1)
        {
            message = "Name cannot be empty";
        }
        else
        {
            for (var i = 0; i < _blacklist.Count; i++)
            {
                if (name.Contains(_blacklist[i]))
                {
                    message = "Contains bad words";
                }
            }
        }

        return message;
    }

    /// <summary>
    /// Hides the view and stops any pulse, which also leaves the continue button disabled.
    /// </summary>
    public void Close()
    {
        gameObject.SetActive(false);
        StopAnimatingContinueButton();
    }
}

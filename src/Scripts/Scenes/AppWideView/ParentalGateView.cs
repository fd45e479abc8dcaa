using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The grown-ups' gate in front of links, emails and the save backup: three numbers asked in words, to be tapped in
/// that order on the number pad. The right numbers call onSuccess; a wrong one, the close button or the back button
/// dismiss the gate (onDismissed).
/// </summary>
public class ParentalGateView : MonoBehaviour
{
    private const int NUMBERS_ASKED = 3;

    [SerializeField] private Text _questionLabel = null;
    [SerializeField] private Text _answerLabel = null;
    [SerializeField] private Button[] _numberButtons = null;
    [SerializeField] private Button _closeButton = null;

    private Action _onSuccess;
    private Action _onDismissed;
    private List<int> _numbersAsked = new List<int>();
    private List<int> _numbersTapped = new List<int>();

    public void Setup(Action onSuccess, Action onDismissed)
    {
        _onSuccess = onSuccess;
        _onDismissed = onDismissed;

        string[] words = new string[NUMBERS_ASKED];
        for (int i = 0; i < NUMBERS_ASKED; i++)
        {
            _numbersAsked.Add(UnityEngine.Random.Range(0, _numberButtons.Length));
            words[i] = LocalizationManager.GetText("ui_number_" + _numbersAsked[i]);
        }
        _questionLabel.text = string.Format(LocalizationManager.GetText("ui_parental_gate_question"), string.Join(", ", words));
        _answerLabel.text = "";

        for (int i = 0; i < _numberButtons.Length; i++)
        {
            int number = i;
            _numberButtons[i].onClick.AddListener(() => OnNumberPressed(number));
        }
        _closeButton.onClick.AddListener(Dismiss);
        BackButtonManager.Instance.AddReceiver(Dismiss);
    }

    private void OnNumberPressed(int number)
    {
        _numbersTapped.Add(number);
        _answerLabel.text = new string('*', _numbersTapped.Count);

        if (_numbersTapped.Count < NUMBERS_ASKED)
        {
            return;
        }

        for (int i = 0; i < NUMBERS_ASKED; i++)
        {
            if (_numbersTapped[i] != _numbersAsked[i])
            {
                Dismiss();
                return;
            }
        }

        Close();
        _onSuccess();
    }

    private void Dismiss()
    {
        Close();
        _onDismissed();
    }

    private void Close()
    {
        for (int i = 0; i < _numberButtons.Length; i++)
        {
            _numberButtons[i].onClick.RemoveAllListeners();
        }
        _closeButton.onClick.RemoveAllListeners();
        BackButtonManager.Instance.RemoveReceiver(Dismiss);
        Destroy(gameObject);
    }
}

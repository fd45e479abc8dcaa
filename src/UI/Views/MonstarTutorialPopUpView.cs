/*
 * Tutorial popup that shows a localized title filled in with the given moshling name, plus
 * localized instructions. Either button closes and destroys it.
 */
using UnityEngine;
using UnityEngine.UI;

public class MonstarTutorialPopUpView : MonoBehaviour
{
    [SerializeField] private Button _closeButton;
    [SerializeField] private Button _continueButton;
    [SerializeField] private Text _titleText;
    [SerializeField] private Text _instructionsText;

    public void Setup(string moshlingName)
    {
        _titleText.text = string.Format(LocalizationManager.GetText("monstar_tuto_popup_title"), moshlingName);
        _instructionsText.text = LocalizationManager.GetText("monstar_tuto_popup_instruction");

        _closeButton.onClick.AddListener(ClosePopUp);
        _continueButton.onClick.AddListener(ClosePopUp);
    }

    /// <summary>
    /// Removes the listeners that Setup added, then destroys the popup.
    /// </summary>
    private void ClosePopUp()
    {
        _closeButton.onClick.RemoveAllListeners();
        _continueButton.onClick.RemoveAllListeners();

        Destroy(gameObject);
    }
}

/*
 * Exit confirmation for the drawing screen, with its labels localized on Awake. Save asks the
 * drawing controller to save and then hides the pop-up, while discard hides it and returns to the
 * main menu without saving.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExitDrawingPopUpView : MonoBehaviour
{
    [SerializeField] GoogenheimDrawingController _googenheimDrawingController;
    [SerializeField] Text _titleLabel;
    [SerializeField] Text _okButtonLabel;
    [SerializeField] Text _cancelButtonLabel;

    private void Awake()
    {
        _titleLabel.text = LocalizationManager.GetText("googenheim_drawing_popup_exit");
        _okButtonLabel.text = LocalizationManager.GetText("googenheim_drawing_popup_save");
        _cancelButtonLabel.text = LocalizationManager.GetText("googenheim_drawing_popup_discard");
    }

    public void OnCloseButtonClicked()
    {
        gameObject.SetActive(false);
    }

    public void OnSaveButtonClicked()
    {
        _googenheimDrawingController.SaveDrawing();
        OnCloseButtonClicked();
    }

    public void OnDiscardButtonClicked()
    {
        gameObject.SetActive(false);
        _googenheimDrawingController.ReturnToMainMenu();
    }
}

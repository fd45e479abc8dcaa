/*
 * A popup that asks whether to swap the favourite moshling. It shows the current favourite and the
 * candidate as thumbnails, and on confirm it changes the favourite in the library. It reports the
 * choice through the callback as true or false, then removes its button listeners and hides
 * itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ChangeFavouritePromptView : MonoBehaviour {

    [SerializeField]
    Button _confirmButton;

    [SerializeField]
    Button _cancelButton;

    [SerializeField]
    Image _previousMoshlingImage;

    [SerializeField]
    Image _newMoshlingImage;

    MoshlingLibrary _moshlingLibrary;
    MoshlingInfo _newMoshling;
    Action<bool> _onClosedCallback;

    public void SetupAndShow(MoshlingLibrary moshlingLibrary, MoshlingInfo newMoshling, Action<bool> onClosedCallback)
    {
        _moshlingLibrary = moshlingLibrary;
        _newMoshling = newMoshling;
        _onClosedCallback = onClosedCallback;

        // Listeners are added on every show and removed in ClosePopUp, so repeated show and close
        // cycles do not stack handlers. SetupAndShow must run before each showing.
        _confirmButton.onClick.AddListener(OnConfirmPressed);
        _cancelButton.onClick.AddListener(OnCancelPressed);

        SetupMoshling(_previousMoshlingImage, moshlingLibrary.favouriteMoshling.moshlingInfo);
        SetupMoshling(_newMoshlingImage, newMoshling);

        gameObject.SetActive(true);
    }

    void SetupMoshling(Image target, MoshlingInfo moshlingInfo)
    {
        MoshlingLoader.LoadThumbnail(moshlingInfo, target);
    }

    void OnConfirmPressed()
    {
        _moshlingLibrary.ChangeFavouriteMoshling(_newMoshling);
        // The callback runs after the favourite has changed and before the popup closes.
        _onClosedCallback(true);
        ClosePopUp();
    }

    void OnCancelPressed()
    {
        _onClosedCallback(false);
        ClosePopUp();
    }

    void ClosePopUp()
    {
        _confirmButton.onClick.RemoveListener(OnConfirmPressed);
        _cancelButton.onClick.RemoveListener(OnCancelPressed);

        gameObject.SetActive(false);
    }
}

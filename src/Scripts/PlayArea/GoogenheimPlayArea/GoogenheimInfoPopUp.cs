/*
 * Modal message box: Show fills the title and body, stores an optional callback and activates the
 * object, and OnOkClicked hides it and then runs the stored callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GoogenheimInfoPopUp : MonoBehaviour {
    [SerializeField]
    private Text _titleLabel;
    [SerializeField]
    private Text _bodyLabel;

    private Action _onOk;

    public void Show(string title, string body, Action onOk = null)
    {
        this._titleLabel.text = title;
        this._bodyLabel.text = body;
        this._onOk = onOk;
        this.gameObject.SetActive(true);
    }

    public void OnOkClicked()
    {
        // Hiding comes before the callback, so a callback that calls Show again leaves the popup
        // visible.
        this.gameObject.SetActive(false);
        if (_onOk != null)
        {
            _onOk();
        }
    }
}

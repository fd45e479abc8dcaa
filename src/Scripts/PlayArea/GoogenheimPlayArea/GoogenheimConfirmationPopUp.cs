using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A question with OK and cancel: each calls its callback, which hides the popup when it is done with it.
/// </summary>
public class GoogenheimConfirmationPopUp : MonoBehaviour {
    [SerializeField]
    private Text _titleLabel;
    [SerializeField]
    private Text _bodyLabel;

    private Action _onOk;
    private Action _onCancel;

    public void Show(string title, string body, Action onOk, Action onCancel)
    {
        this._titleLabel.text = title;
        this._bodyLabel.text = body;
        this._onOk = onOk;
        this._onCancel = onCancel;
        this.gameObject.SetActive(true);
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    public void OnOkClicked()
    {
        _onOk();
    }

    public void OnCancelClicked()
    {
        _onCancel();
    }
}

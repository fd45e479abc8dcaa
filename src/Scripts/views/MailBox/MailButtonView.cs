/*
 * Shows one mail's icon button in the news list. Setup loads the icon from the asset folder, shows
 * the unread dot when the mail is unread, and adds a click listener that reports the button's
 * index. Each Setup call adds another listener, which RemoveListeners clears. Selecting a button
 * swaps its shadow for an outline and hides the unread dot.
 */
using UnityEngine;
using UnityEngine.UI;

public class MailButtonView : MonoBehaviour
{
    [SerializeField] private RawImageFromFile _rawImageFromFile;
    [SerializeField] private GameObject _iconNotification;
    [SerializeField] private GameObject _counterNotification;
    [SerializeField] private Text _counterLabel;
    [SerializeField] private AudioButton _audioButton;
    [SerializeField] private Shadow _shadow;
    [SerializeField] private Outline _outline;

    public void Setup(MoshiMailData moshiMailData, string moshiMailAssetsDir, MailBoxPopUpNewsView.MailPopUpButtonCallback mailPopUpButtonCallback, int buttonId)
    {
        _rawImageFromFile.LoadImageFileFromDisk(moshiMailAssetsDir + moshiMailData.iconImageName);
        UpdateNotificationStatus(moshiMailData.isRead);
        _counterNotification.SetActive(false);

        _audioButton.onClick.AddListener(() =>
        {
            mailPopUpButtonCallback(buttonId);
        });
    }

    public void RemoveListeners()
    {
        _audioButton.onClick.RemoveAllListeners();
    }

    public void Selected()
    {
        _outline.enabled = true;  
        _shadow.enabled = false;
        UpdateNotificationStatus(true);
    }

    public void Deselected()
    {
        _outline.enabled = false;
        _shadow.enabled = true;
    }

    private void UpdateNotificationStatus(bool isRead)
    {
        _iconNotification.SetActive(!isRead);
    }

    /// <summary>
    /// Shows a counter in place of the unread dot.
    /// </summary>
    public void UpdateCounterNotification(string amount)
    {
        _counterLabel.text = amount;
        _counterNotification.SetActive(true);
        _iconNotification.SetActive(false);
    }
}

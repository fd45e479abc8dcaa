/*
 * Shows one friend in the gift picker: name, thumbnail, bond progress bar and a "sent/limit" count
 * for today. The picker controls it through UpdateLimits, Refresh, Enable, Disable and Dispose.
 * The button's click reports this entry's moshling to the callback given to Setup.
 */
using UnityEngine;
using UnityEngine.UI;

public class GiftRoomFriendView : MonoBehaviour
{
    [SerializeField]
    private Text _nameLabel = null;

    [SerializeField]
    private Text _sendCountLabel = null;

    [SerializeField]
    private Image _thumbnailImage = null;

    [SerializeField]
    private Image _bondProgressBar = null;

    [SerializeField]
    protected Button _selectButton = null;

    [SerializeField]
    protected Color _invalidColour = Color.white;

    private MoshlingBondModel _bondModel;
    private int _sendLimit;

    public void Setup(MoshlingInfo moshlingInfo, MoshlingBondModel bondModel, int sendLimit, System.Action<MoshlingInfo> onSelected)
    {
        _bondModel = bondModel;
        _sendLimit = sendLimit;
        _nameLabel.text = moshlingInfo.moshlingName;
        _bondProgressBar.fillAmount = bondModel.bondProgress;
        UpdateSendCountLabel();
        MoshlingLoader.LoadThumbnail(moshlingInfo, _thumbnailImage);

        // The count turns _invalidColour once today's gifts reach the limit, e.g. 3 sent with a
        // limit of 3. This colour is set only in Setup, not by UpdateLimits or Refresh.
        _sendCountLabel.color = bondModel.giftsSentToday < sendLimit ? Color.black : _invalidColour;
        // Each Setup adds another listener. Dispose removes all of them.
        _selectButton.onClick.AddListener(() => onSelected(moshlingInfo));
        Enable();
    }

    public void UpdateLimits(int sendLimit)
    {
        _sendLimit = sendLimit;
        UpdateSendCountLabel();
    }

    public virtual void Dispose()
    {
        _selectButton.onClick.RemoveAllListeners();
    }

    public virtual void Enable()
    {
        _selectButton.interactable = true;
    }

    public virtual void Disable()
    {
        _selectButton.interactable = false;
    }

    /// <summary>
    /// Re-reads the stored bond model, so changes made to it since Setup show on the bar and label.
    /// </summary>
    public void Refresh()
    {
        _bondProgressBar.fillAmount = _bondModel.bondProgress;
        UpdateSendCountLabel();
    }

    private void UpdateSendCountLabel()
    {
        // E.g. 2 gifts sent today with a limit of 3 reads "2/3".
        _sendCountLabel.text = string.Format("{0}/{1}", _bondModel.giftsSentToday, _sendLimit);
    }    
}

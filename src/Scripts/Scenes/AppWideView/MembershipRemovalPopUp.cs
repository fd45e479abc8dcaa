/*
 * Shows a message pop-up with a play button and a contact button before the game finishes loading.
 * Setup stores the model and the accept callback, picks the text and wires both buttons. Pressing
 * play either finishes straight away or, on the old-member branch, hides the message, hands out
 * every potion through the gift controller and then awards monstar points before finishing.
 * FinishLoadingGame is the single exit: it writes the persistence key, runs the accept callback
 * and destroys the pop-up.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MembershipRemovalPopUp : MonoBehaviour
{
    [SerializeField] RectTransform _mainPanel;

    [Header("Message Panel")] 
    [SerializeField] RectTransform _messagePanel;
    [SerializeField] Button _playButton;
    [SerializeField] Button _contactButton;
    [SerializeField] Text _headerLabel;
    [SerializeField] Text _mainTxt;

    [Header("Gift Panel")]
    [SerializeField] RectTransform _giftPanel;
    [SerializeField] OldMembersPotionsGiftController _potionsGiftController;

    bool _isOldMember;
    GameModel _gameModel;
    Action _onAccepted;


    public void Setup(GameModel gameModel, Action onAccepted)
    {
        _gameModel = gameModel;
        _onAccepted = onAccepted;
        _isOldMember = false;
        _giftPanel.gameObject.SetActive(false);
        // Starts the panel at zero scale so the later tween grows it into view over 0.5 s.
        _mainPanel.DOScale(Vector3.zero, 0.01f);

        InitText();

        _contactButton.onClick.AddListener(SendEmailToCustomerServices);
        _playButton.onClick.AddListener(OnPlayPressed);
        _mainPanel.DOScale(new Vector3(1.3332f, 1.3332f, 1.3332f), 0.5f);
    }

    private void InitText()
    {
        _headerLabel.text = LocalizationManager.GetText("membership_removal_members_header_text");

        // The flag picks between two localized body texts; the header key is the same for both.
        if (_isOldMember)
        {
            _mainTxt.text = LocalizationManager.GetText("membership_removal_members_scroll_text");
        }
        else
        {
            _mainTxt.text = LocalizationManager.GetText("membership_removal_non_members_scroll_text");
        }
    }

    void OnPlayPressed()
    {
        // Clears both buttons first so a second tap cannot start the finish or gift sequence again
        // while it is running.
        _contactButton.onClick.RemoveAllListeners();
        _playButton.onClick.RemoveAllListeners();
        
        if (_isOldMember)
        {
            AwardOldMemberGifts();
        }
        else
        {
            FinishLoadingGame();
        }
    }

    private void FinishLoadingGame()
    {
        // Stores an empty value under the pop-up's key; the accept callback then runs before the
        // object is destroyed.
        PersistanceSystem.PersistData(PersistanceKey.MEMBERSHIP_REMOVAL_POPUP, "");
        _onAccepted();
        Destroy(gameObject);
    }

    private void AwardOldMemberGifts()
    {
        Debug.Log("[MembershipRemovalPopUp] AwardOldMemberGifts");
        _messagePanel.gameObject.SetActive(false);
        GitftAllPotions();

    }
    void GitftAllPotions()
    {
        Debug.Log("[MembershipRemovalPopUp] GitftAllPotions ");
        _giftPanel.gameObject.SetActive(true);
        // UpgradeToLevelMonstar10 runs only once the gift controller's reward sequence calls back.
        _potionsGiftController.AwardAllPotions(_gameModel, UpgradeToLevelMonstar10);
    }
    
    void UpgradeToLevelMonstar10()
    {
        Debug.Log("[MembershipRemovalPopUp] UpgradeToLevelMonstar10 ");
        var monstarsLevel = _gameModel.MonstarModel.monstarsLevel;
        var level = monstarsLevel + 10;
        // Awards the gap between current points and the points needed for ten levels up: at level
        // 4 with 350 points, if level 14 needs 2000, the event awards 1650.
        var value = _gameModel.MonstarModel.GetMonstarPointsForLevel(level) - _gameModel.MonstarModel.monstars;
        var monstarsToAwardFromServer = value;

        Singleton<EventManager>.Instance.TriggerEvent(new AwardMonstarEvent(monstarsToAwardFromServer,
            "UpgradeToLevel10ForOldMembers", FinishLoadingGame));
        // Shrinks the panel out while the award event runs; FinishLoadingGame is handed to the
        // event as its completion callback rather than called here.
        _mainPanel.DOScale(Vector3.zero, 0.3f);
    }

    private void SendEmailToCustomerServices()
    {
        // Everything inside runs only if the parental gate's success callback fires; the cancel
        // callback does nothing.
        Singleton<EventManager>.Instance.TriggerEvent(new ParentalGateEvent(() =>
        {
            var saveDataJson = PersistanceSystem.SerializeSaveDataAsJSON();
            // The save data is serialized to JSON, encrypted, and appended last to the mail body
            // so it travels with the report.
            var encryptedData = MCCrypto.BinaryFormartEncrypt(saveDataJson);
            //send email to customer services here
            var email = "support@game-help.example";
            var subject = AppUtils.EscapeString("MM: Egg Hunt support");
            var body = AppUtils.EscapeString($"Please provide details of the problem : \r\n\n\n");
            var systemInfo = AppUtils.EscapeString(
                $"\r\n\r\n\r\n\r\nOperating system: {SystemInfo.operatingSystem} \n Device model: {SystemInfo.deviceModel} \n Device type: {SystemInfo.deviceType} \n");
            var saveData = AppUtils.EscapeString($"\r\n\rGame info (DON'T DELETE) :\r\n");

            // Each part is escaped separately before being joined into a mailto URL, so spaces and
            // line breaks survive in the opened mail client.
            Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body + systemInfo + saveData +
                                AppUtils.EscapeString(encryptedData));
        }, () =>
        {
        }));
    }
}

/*
 * Opens the mail box pop-up under the pop-up canvas and brackets its lifetime with two "mail_view"
 * analytics events: true when it opens and false when it closes.
 */
using UnityEngine;

public class ShowMailPopUpEventListener : IEventListener
{
    private GameModel _gameModel;
    private Canvas _popUpCanvas;
    private MailBoxController _mailBoxController;

    public ShowMailPopUpEventListener(GameModel gameModel, Canvas popUpCanvas, MailBoxController mailBoxController)
    {
        _gameModel = gameModel;
        _popUpCanvas = popUpCanvas;
        _mailBoxController = mailBoxController;
    }

    public bool HandleEvent(IEvent evt)
    {
        var showMailPopUpEvent = evt as ShowMailPopUpEvent;

        var go = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_mailbox", "MailBoxPopUp");
        var mailBoxPopUpPrefab = go.GetComponent<MailBoxPopUpView>();
        
        _popUpCanvas.worldCamera = Camera.main;
        var mailBoxPopUpViewInstance = GameObject.Instantiate(
            mailBoxPopUpPrefab,
            _popUpCanvas.transform
        );
        // On close, the callback destroys the pop-up, sends the closing analytics event, then runs
        // the event's dismissed callback. That callback is invoked with no null check, so the
        // event must supply one.
        mailBoxPopUpViewInstance.Setup(_gameModel, _mailBoxController, () => {
            GameObject.Destroy(mailBoxPopUpViewInstance.gameObject);
            Singleton<EventManager>.Instance.TriggerEvent(new AnalyticViewEvent("mail_view", false));
            showMailPopUpEvent.onDismissed();
        });
        // Sent after Setup, so the opening event follows the pop-up's creation.
        Singleton<EventManager>.Instance.TriggerEvent(new AnalyticViewEvent("mail_view", true));
        return true;
    }
}

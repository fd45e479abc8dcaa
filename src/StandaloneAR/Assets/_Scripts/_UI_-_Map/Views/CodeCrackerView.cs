/*
 * Init must run before any press. It attaches a RedemptionCodeProcessor, wires the crack, close
 * and back buttons, and logs the popup view. A press trims the input and picks a redeemer
 * component, added to this object on demand. Both redeemers report to OnCodeRedeemed, which turns
 * the result into a reward or a message. Close unhooks everything, calls onDismiss and destroys
 * the object, so the view serves a single visit.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The code cracker: a code typed in and redeemed. A retail code opens its chest (RetailerCodeRedeemer); any other
/// code is looked up online (ShapeCodeRedeemer: a moshling, furniture or food). A reward goes through the
/// RedemptionCodeProcessor and closes the cracker; a used or unknown code says so and another can be typed.
/// </summary>
public class CodeCrackerView : MonoBehaviour
{
    [SerializeField] private InputField _codeInput;
    [SerializeField] private Button _crackButton;
    [SerializeField] private Button _closeButton;
    [SerializeField] private Text _messageLabel;
    [SerializeField] private GameObject _loadingSpinner;

    private GameModel _gameModel;
    private RedemptionCodeProcessor _redemptionCodeProcessor;
    private Action _onDismiss;
    /// <summary>
    /// Kept so a retry after going offline and the reward processing both use the code that was
    /// pressed.
    /// </summary>
    private string _currentCode;

    public void Init(GameModel gameModel, FriendedController friendedController, Action onDismiss)
    {
        _gameModel = gameModel;
        _onDismiss = onDismiss;
        _redemptionCodeProcessor = gameObject.AddComponent<RedemptionCodeProcessor>();
        _redemptionCodeProcessor.Init(gameModel, friendedController);

        _messageLabel.text = "";
        _loadingSpinner.SetActive(false);
        _crackButton.onClick.AddListener(OnCrackPressed);
        _closeButton.onClick.AddListener(Close);
        BackButtonManager.Instance.AddReceiver(Close);
        Singleton<EventManager>.Instance.TriggerEvent(new AnalyticViewEvent("code_entry_popup", true));
    }

    private void OnCrackPressed()
    {
        _currentCode = _codeInput.text.Trim();
        // A blank input is ignored, and any earlier message stays on screen.
        if (_currentCode.Length == 0)
        {
            return;
        }
        _messageLabel.text = "";

        RetailerCodeRedeemer retailerCodeRedeemer = GetRedeemer<RetailerCodeRedeemer>();
        if (retailerCodeRedeemer.IsRetailCode(_currentCode))
        {
            // Retail codes are checked on the device, with no spinner and no online check, and
            // their result is tagged ONE_USE_CARD.
            retailerCodeRedeemer.RedeemCode(_currentCode, _gameModel, result => OnCodeRedeemed(result, CodeEntryType.ONE_USE_CARD));
        }
        else if (OffLineController.isOnline)
        {
            // The button stays disabled until OnCodeRedeemed runs, so a second lookup cannot start
            // in the meantime.
            _crackButton.interactable = false;
            _loadingSpinner.SetActive(true);
            // The method group is passed as is, so ShapeCodeRedeemer supplies the code type
            // itself.
            GetRedeemer<ShapeCodeRedeemer>().RequestFile(_currentCode, _gameModel, OnCodeRedeemed);
        }
        else
        {
            // Retrying calls OnCrackPressed again, which reads the input afresh; cancelling does
            // nothing.
            Singleton<EventManager>.Instance.TriggerEvent(new OffLineEvent("offline_code_cracker", OnCrackPressed, () => { }));
        }
    }

    private void OnCodeRedeemed(RedemptionResult result, CodeEntryType codeType)
    {
        _crackButton.interactable = true;
        _loadingSpinner.SetActive(false);

        switch (result.status)
        {
            case RedemptionStatus.SUCCESS:
                // Close is passed as the completion, so the cracker shuts only after the reward
                // has been processed.
                _redemptionCodeProcessor.ProcessReward(result, codeType, _currentCode, Close);
                break;
            // Every kind of used code shares one message.
            case RedemptionStatus.ALREADY_REDEEMED_CODE:
            case RedemptionStatus.ALREADY_REDEEMED_BY_PLAYER:
            case RedemptionStatus.ALREADY_REDEEMED_BY_OTHER:
            case RedemptionStatus.ALREADY_REDEEMED_MOSHLING:
                _messageLabel.text = LocalizationManager.GetText("ui_scan_error_already_used");
                break;
            // Every other status, including SERVICE_ERROR and a bad format, reads as not
            // recognised.
            default:
                _messageLabel.text = LocalizationManager.GetText("ui_scan_error_not_recognised");
                break;
        }
    }

    private T GetRedeemer<T>() where T : Component
    {
        T redeemer = GetComponent<T>();
        // Reusing an attached redeemer, or adding one on first use, means repeated presses share
        // one component of each kind.
        return redeemer != null ? redeemer : gameObject.AddComponent<T>();
    }

    private void Close()
    {
        _crackButton.onClick.RemoveAllListeners();
        _closeButton.onClick.RemoveAllListeners();
        BackButtonManager.Instance.RemoveReceiver(Close);
        if (_onDismiss != null)
        {
            _onDismiss();
        }
        Destroy(gameObject);
    }
}

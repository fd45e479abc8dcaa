/*
 * Runs a QR scanning screen: once camera permission is granted it plays a tutorial video, then
 * shows the scan window and listens to QrScanWebcamTexture for codes. Init must be called first;
 * it adds a RedemptionCodeProcessor, wires the on-screen and device back handling and starts the
 * permission check. A scanned code loses its "[QR]:" prefix and goes to a RetailerCodeRedeemer if
 * it is a retail code, otherwise to a TradingCardCodeRedeemer when online. The redemption status
 * then chooses between reward processing and a retry popup. OnClose tears everything down and
 * destroys this object.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ScanWindowView : MonoBehaviour
{
    /// <summary>
    /// Optional prefix stripped from scanned text before it is treated as a redemption code.
    /// </summary>
    const string QR_PREFIX = "[QR]:";

    [SerializeField] private Image _darkBackground;
    [SerializeField] private Button _backButton;
    [SerializeField] private GameObject _loadingSpinner;
    [SerializeField] private RectTransform _scanWindow;

    [Header("Camera Scanning")]
    [SerializeField] private RawImage _cameraHolder;
    [SerializeField] private QrScanWebcamTexture _cameraManager;

    [Header("Instructions")]
    [SerializeField] private Text _header;
    [SerializeField] private Text _qrLabelLeft;
    [SerializeField] private Text _qrLabelRight;

    private TradingCardCodeRedeemer _tradingCardCodeRedeemer;
    private RetailerCodeRedeemer _retailerCodeRedeemer;

    private RedemptionCodeProcessor _redemptionCodeProcessor;
    private GameModel _gameModel;
    private Action _onBackPressed;
    /// <summary>
    /// Code currently being redeemed, kept so the reward processor receives it when the redeemer
    /// responds.
    /// </summary>
    private string _currentCode;
    
    /// <summary>
    /// Shows the spinner and hides the scan window until SetupCameraListeners runs after the
    /// tutorial video; onBackPressed may be null.
    /// </summary>
    public void Init(GameModel gameModel, FriendedController friendedController ,Action onBackPressed = null)
    {
        _gameModel = gameModel;
        _onBackPressed = onBackPressed;
        
        _loadingSpinner.gameObject.SetActive(true);
        _scanWindow.gameObject.SetActive(false);

        // Added as a component, so it is destroyed with this object in OnClose.
        _redemptionCodeProcessor = gameObject.AddComponent<RedemptionCodeProcessor>();
        _redemptionCodeProcessor.Init(_gameModel, friendedController);

        EnableBackButton();
        ShowBackButton(true);
        
        TryShowScanCodeView();
            
        EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_codes_scan"));
    }

    /// <summary>
    /// With camera permission already held, goes straight to the video. Otherwise it requests
    /// permission, and both deny callbacks fire the no-camera tutorial event and show an error
    /// popup that closes into OnClose.
    /// </summary>
    private void TryShowScanCodeView()
    {
        Debug.Log("[ScanWindowView] TryShowScanCodeView");

        if (UniAndroidPermission.IsPermitted(AndroidPermission.CAMERA))
        {
            ShowScanCodeView();
            return;
        }

        Action onDeny = () =>
        {
            EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_no_camera"));
            HandleNoCameraAccess();
        };
        UniAndroidPermission.RequestPremission(AndroidPermission.CAMERA, () =>
        {
            ShowScanCodeView();
        }, onDeny, onDeny);
    }

    private IEnumerator RequestCameraAccess()
    {
        Debug.Log("[ScanWindowView] RequestCameraAccess");

        if (Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            ShowScanCodeView();
        }
        else
        {
            EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_no_camera"));

            yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
            if (Application.HasUserAuthorization(UserAuthorization.WebCam))
            {
                ShowScanCodeView();
            }
            else
            {
                HandleNoCameraAccess();
                Debug.Log("no permissions");
            }
        }
    }

    private void HandleNoCameraAccess()
    {
        // Parented to this view's parent with worldPositionStays false, so the popup keeps its own
        // layout and is not destroyed along with this view.
        var errorPopupPrefab = Instantiate(AssetBundleLibrary.Instance.LoadErrorPopUpPrefab());
        errorPopupPrefab.transform.SetParent(transform.parent, false);

        errorPopupPrefab.Setup("ui_info_no_camera", "ui_info_no_camera_desc", OnClose);
    }

    private void ShowScanCodeView()
    {
        Debug.Log("[ScanWindowView] ShowScanCodeView");

        // The scan window appears and the scan listener is attached only when the video event
        // calls SetupCameraListeners.
        EventManager.Instance.TriggerEvent(new PlayFullScreenVideoEvent("ScanCodeTutorialV2.mp4", SetupCameraListeners, true, true, false));
    }

    private void ShowOfflinePopUp()
    {
        EventManager.Instance.TriggerEvent(new OffLineEvent("offline_treasure_codescan", OnClose, OnClose));
    }

    private void ShowBackButton(bool value)
    {
        _backButton.gameObject.SetActive(value);
    }

    private void EnableBackButton()
    {
        // The on-screen button and BackButtonManager both route to OnClose, and DisableBackButton
        // removes that same delegate from the manager.
        BackButtonManager.Instance.AddReceiver(OnClose);
        _backButton.onClick.AddListener(OnClose);
    }

    private void DisableBackButton()
    {
        BackButtonManager.Instance.RemoveReceiver(OnClose);
        _backButton.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// The camera is stopped and listeners removed before the caller's callback runs and the object
    /// is destroyed, so no further decode is delivered to this view.
    /// </summary>
    private void OnClose()
    {
        Debug.Log("[ScanWindowView] OnClose");

        _cameraManager.Destroy();
        ShowBackButton(false);

        _cameraManager.onCodeScanned.RemoveAllListeners();

        DisableBackButton();

        if (_onBackPressed != null)
        {
            _onBackPressed();
        }

        Destroy(gameObject);
    }

    private void SetupCameraListeners()
    {
        _cameraManager.onCodeScanned.AddListener(OnCodeScanned);

        _cameraHolder.gameObject.SetActive(true);
        _loadingSpinner.gameObject.SetActive(false);
        _scanWindow.gameObject.SetActive(true);
    }

    /// <summary>
    /// The listener is removed at once so only one code is processed; Retry adds it back. For
    /// example, "[QR]:ABC123" becomes "ABC123" before redemption.
    /// </summary>
    private void OnCodeScanned(string code)
    {
        _cameraManager.onCodeScanned.RemoveAllListeners();
        _cameraHolder.gameObject.SetActive(false);
        ShowBackButton(false);

        if (code.StartsWith(QR_PREFIX))
        {
            code = code.Substring(QR_PREFIX.Length);
        }

        Debug.LogWarningFormat("Scanning {0}", code);
        _currentCode = code;

        // Redeemers are created on the first scan and reused by later scans after a retry.
        if (_retailerCodeRedeemer == null)
        {
            _retailerCodeRedeemer = gameObject.AddComponent<RetailerCodeRedeemer>();
        }

        if (_tradingCardCodeRedeemer == null)
        {
            _tradingCardCodeRedeemer = gameObject.AddComponent<TradingCardCodeRedeemer>();
        }

        // Retail codes are redeemed without checking connectivity; only trading-card redemption is
        // gated on OffLineController.isOnline.
        if (_retailerCodeRedeemer.IsRetailCode(code))
        {
            _retailerCodeRedeemer.RedeemCode(code, _gameModel, OnQRCodeRedeemerResponse);
            return;
        }

        if (OffLineController.isOnline)
        {
            _tradingCardCodeRedeemer.RedeemCode(code, _gameModel, OnQRCodeRedeemerResponse);
        }
        else
        {
            // When offline, the popup receives OnReturnOnlineRetry and Retry as its two callbacks.
            EventManager.Instance.TriggerEvent(new OffLineEvent("offline_treasure_codescan", OnReturnOnlineRetry, Retry));
        }
    }

    /// <summary>
    /// If connectivity has returned, forces a return to the map and closes this window instead of
    /// redeeming the stored code; otherwise it restarts scanning.
    /// </summary>
    private void OnReturnOnlineRetry()
    {
        Debug.LogWarning("[ScanWindowView] OnReturnOnlineRetry");

        if (OffLineController.isOnline)
        {
            EventManager.Instance.TriggerEvent(new LoadPlayAreaEvent("force_return_map", null));
            OnClose();
        }
        else
        {
            Retry();
        }
    }
    
    private void OnQRCodeRedeemerResponse(RedemptionResult result)
    {
        Debug.Log("[ScanWindowView] OnQRCodeRedeemerResponse : " + result.status);

        // SUCCESS and ALREADY_REDEEMED_MOSHLING both go to reward processing, which is given
        // OnClose as its callback. Already-used and invalid statuses show a retry popup and send
        // an analytics event, and SERVICE_ERROR shows a retry popup without one. A status not
        // listed here does nothing, leaving the camera hidden and the back button off.
        switch (result.status)
        {
            case RedemptionStatus.SUCCESS:
            case RedemptionStatus.ALREADY_REDEEMED_MOSHLING:
                _redemptionCodeProcessor.ProcessReward(result, CodeEntryType.ONE_USE_CARD, _currentCode, OnClose);
                break;
            case RedemptionStatus.ALREADY_REDEEMED_BY_PLAYER:
            case RedemptionStatus.ALREADY_REDEEMED_BY_OTHER:
                ShowCodeAlreadyUsedView();
                SendTradingCardErrorAnalytic(result.status);
                break;
            case RedemptionStatus.INVALID_CODE_CORRECT_FORMAT:
            case RedemptionStatus.INVALID_CODE_INCORRECT_FORMAT:
                ShowCodeInvalidView();
                SendTradingCardErrorAnalytic(result.status);
                break;
            case RedemptionStatus.SERVICE_ERROR:
                ShowServiceErrorView();
                break;
        }
    }

    private void ShowCodeAlreadyUsedView()
    {
        ShowRetryErrorPopUp("ui_scan_try_another", "ui_scan_error_already_used");

        EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_codes_already_used"));
    }

    private void ShowCodeInvalidView()
    {
        ShowRetryErrorPopUp("ui_scan_try_another", "ui_scan_error_not_recognised");

        EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_codes_wrong"));
    }

    private void ShowServiceErrorView()
    {
        ShowRetryErrorPopUp("ui_scan_try_another", "ui_scan_error_service_down");
    }

    /// <summary>
    /// Every retry popup closes into Retry, which shows the camera and the back button again.
    /// </summary>
    private void ShowRetryErrorPopUp(string headingKey, string messageKey)
    {
        var errorPopupPrefab = Instantiate(AssetBundleLibrary.Instance.LoadErrorPopUpPrefab());
        errorPopupPrefab.transform.SetParent(transform.parent, false);

        errorPopupPrefab.Setup(headingKey, messageKey, Retry);
    }

    private void SendTradingCardErrorAnalytic(RedemptionStatus errorType)
    {
        Debug.Log("Failed Card because - " + errorType);
        // The status is sent as its enum name under the "error-type" key.
        EventManager.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.RetailerCodeScanFailed, new System.Collections.Generic.Dictionary<string, object>
        {
            {"error-type", errorType.ToString() }
        }));
    }
    
    /// <summary>
    /// Re-adds the scan listener removed in OnCodeScanned and restarts the decode loop, which
    /// stopped itself after the last successful decode.
    /// </summary>
    private void Retry()
    {
        Debug.Log("[ScanWindowView] Retry : ");

        _cameraHolder.gameObject.SetActive(true);

        _cameraManager.onCodeScanned.AddListener(OnCodeScanned);
        _cameraManager.RestartScanning();
        ShowBackButton(true);
    }
}

/*
 * Base map button that gates its click behind an online-or-cached check and tints itself when
 * offline. AddListener stores the click callback, the retry action and the offline text, and wires
 * OnButtonClicked. SetOffLineStatus only changes the look, while the click itself reads
 * OffLineController's flags. Subclasses override HasSceneBundleInCache to say whether their
 * content works offline.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MapButton : MonoBehaviour
{
    [SerializeField] protected Button _button;
    [SerializeField] protected bool _availableOffLine;
    [SerializeField] protected Image _mainImage;
    [SerializeField] protected Color _offLineColor;
    [SerializeField] protected GameObject _offLineIcon;
    private Action _onClickCallback;
    protected Action _onReturnOnlineRetry;
    private string _customOffLineText;

    protected bool _isOnline = true;


    public void DisableButton()
    {
        this._button.interactable = false;
    }

    public void EnableButton()
    {
        this._button.interactable = true;
    }

    public void RemoveListeners()
    {
        this._button.onClick.RemoveAllListeners();
    }
    /// <summary>
    /// Each call adds another click listener; RemoveListeners clears them all, including ones
    /// subclasses added.
    /// </summary>
    public void AddListener(Action onClickCallback, string customOffLineText, Action onReturnOnlineRetry)
    {
        _customOffLineText = customOffLineText;
        _onClickCallback = onClickCallback;
        _onReturnOnlineRetry = onReturnOnlineRetry;
        this._button.onClick.AddListener(OnButtonClicked);
    }

    private void OnButtonClicked()
    {
        // The callback runs if the player was and still is online, or if this button is allowed
        // offline and its bundle is cached; in the base class the cache check is always true, so
        // _availableOffLine alone is enough.
        var conditionWhenPlayerIsOffLineDuringGameplay = OffLineController.previousIsOnlineStatus && OffLineController.isOnline;
        var conditionWhenPlayerIsOffLineDuringHomeOrNavigateToMap = _availableOffLine && HasSceneBundleInCache();
        if (conditionWhenPlayerIsOffLineDuringHomeOrNavigateToMap || conditionWhenPlayerIsOffLineDuringGameplay)
        {
            _onClickCallback.Invoke();
        }
        else
        {
            // Otherwise an offline prompt is raised with the custom text, and the retry action is
            // given for both of its callbacks.
            Singleton<EventManager>.Instance.TriggerEvent(new OffLineEvent(_customOffLineText, _onReturnOnlineRetry,
                _onReturnOnlineRetry));
        }
    }

    public void SetOffLineStatus(bool isOnline)
    {
        if (isOnline)
        {
            SetOnLineMode();
            return;
        }

        // While offline, a button keeps its normal look only if it is allowed offline and its
        // content is cached.
        if (_availableOffLine)
        {
            // check if the bundlle has been cached and is available for offline play
            if (HasSceneBundleInCache())
            {
                SetOnLineMode();
            }
            else
            {
                SetOffLineMode();
            }
        }
        else
        {
            SetOffLineMode();
        }
    }

    protected virtual bool HasSceneBundleInCache()
    {
        return true;
    }

    private void SetOnLineMode()
    {
        _isOnline = true;
        _offLineIcon.gameObject.SetActive(false);
        _mainImage.color = Color.white;
    }

    private void SetOffLineMode()
    {
        _isOnline = false;
        _offLineIcon.gameObject.SetActive(true);
        _mainImage.color = _offLineColor;
    }
}

/*
 * Drives the mailbox button. A tap plays a press animation, waits a quarter second, then runs the
 * registered callback, and a lock flag ignores taps while one is in progress. Other calls switch
 * the online look and the unread-mail animation.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

public class MailBoxButtonView : MonoBehaviour
{
    [SerializeField]
    private GameObject _offLineIcon;

    [SerializeField]
    private Color _offLineColor = Color.white;

    [SerializeField]
    private SpriteRenderer _mainImg;

    [SerializeField]
    private Animator _buttonAnimator;  // tap

    [SerializeField]
    private Animator _onOffAnimator;   // hasUnreadMail

    [SerializeField]
    private Button _button;

    private Action _onTapCallBack;
    private bool _lock;


    /// <summary>
    /// Each call adds another listener to the button, and DisableOnClick removes them all.
    /// </summary>
    public void EnableOnClick(Action onTapCallBack)
    {
        _onTapCallBack = onTapCallBack;

        _button.onClick.AddListener(() => {
            if (!_lock) {
                _lock = true;
                StartCoroutine(OnTap());
            }
        });
    }

    /// <summary>
    /// True restores the white tint and hides the offline icon; false applies the serialized
    /// offline color and shows the icon.
    /// </summary>
    public void SetOffLineStatus(bool isOnline)
    {
        if (isOnline) {
            _mainImg.color = Color.white;
            _offLineIcon.SetActive(false);
        } else {
            _mainImg.color = _offLineColor;
            _offLineIcon.SetActive(true);
        }
    }

    public void DisableOnClick()
    {
        _button.onClick.RemoveAllListeners();
    }

    private IEnumerator OnTap()
    {
        _buttonAnimator.SetTrigger("buttonPressed");
        yield return new WaitForSeconds(0.25f);

        if (_onTapCallBack != null) {
            _onTapCallBack();
            _lock = false;
        }
    }

    public void HasUnreadMail(bool value)
    {
        _onOffAnimator.SetBool("hasUnreadMail", value);
    }
}

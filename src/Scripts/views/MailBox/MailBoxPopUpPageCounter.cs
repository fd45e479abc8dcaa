/*
 * Switches a mailbox page indicator between its active and inactive sprites.
 */
using UnityEngine.UI;
using UnityEngine;

public class MailBoxPopUpPageCounter : MonoBehaviour
{
    [SerializeField] private Image _pageCounterImg;
    [Header("On_Off params")]
    [SerializeField] private Sprite _pageActiveCounterImg;
    [SerializeField] private Sprite _pageInactiveCounterImg;

    public void SetActive(bool isActive)
    {
        if(isActive)
        {
            _pageCounterImg.sprite = _pageActiveCounterImg;
        }
        else
        {
            _pageCounterImg.sprite = _pageInactiveCounterImg;
        }
    }
}

/*
 * Popup that shows how many rox are needed and fires the matching tutorial line each time it
 * opens. Its confirm button closes it, and Close removes the listener that Show added.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotEnoughtRoxPopUpView : MonoBehaviour
{
    [SerializeField]
    private Text _roxLabel;


    [SerializeField]
    private AudioButton _confirmButton;

   
    public void Show(int roxNeeded)
    {
        _roxLabel.text = roxNeeded.ToString();
        _confirmButton.onClick.AddListener(Close);

        gameObject.SetActive(true);
        Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_flick_n_mix_need_rox", null, null, false, repeatOnPlayerWait: true));
    }


    public void Close()
    {
        _confirmButton.onClick.RemoveAllListeners();
        gameObject.SetActive(false);
    }

}

/*
 * On Awake, sets the reconnect popup's label to the localized text if LocalizationManager is
 * ready, and to a fixed English string otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReconnectPopUpView : MonoBehaviour {

    [SerializeField] private Text _reconnectingLabel;

	void Awake () 
	{
        if (LocalizationManager.IsInitialised())
        {
            _reconnectingLabel.text = LocalizationManager.GetText("ui_info_reconnecting");  
        }
        else
        {
            _reconnectingLabel.text =  "TRYING TO RECONNECT...";
        }
	}
}

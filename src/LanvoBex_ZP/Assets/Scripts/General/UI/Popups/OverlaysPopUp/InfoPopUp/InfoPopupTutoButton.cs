/*
 * Public methods that each fire a tutorial event with a fixed key. The moshling-number method asks
 * the linked info popup whether the shown moshling is adopted, and picks the adopted key or the
 * friend key from the answer.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoPopupTutoButton : MonoBehaviour
{
	[SerializeField] private MoshlingCollectionInfoPopup _moshlingCollectionInfoPopup;
	
	public void PlayMonstarTuto()
	{
		Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_zoo_infopanel_monstars"));
	}
	
	public void PlayInventoryTuto()
	{
		Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_zoo_infopanel_chest"));
	}
	
	public void PlayMoshlingNumberTuto()
	{
		if (_moshlingCollectionInfoPopup.IsAdoptedMoshling())
		{
			Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_zoo_infopanel_moshling_number"));
		}
		else
		{
			Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_zoo_infopanel_friend_moshling_number"));
		}
	}
}

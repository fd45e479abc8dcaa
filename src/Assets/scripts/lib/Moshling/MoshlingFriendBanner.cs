/*
 * Shows a friend banner by loading the given moshling's thumbnail and name into its serialized UI
 * fields, then activating its GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MoshlingFriendBanner : MonoBehaviour
{
	[SerializeField] private Image _moshlingThumbnail;
	[SerializeField] private Text _moshlingName;

	public void Show( MoshlingModel adoptedMoshling ) {
		MoshlingLoader.LoadThumbnail(adoptedMoshling.moshlingInfo, _moshlingThumbnail);
		_moshlingName.text = adoptedMoshling.moshlingInfo.moshlingName;
		gameObject.SetActive(true);
	}

}

/*
 * Spawns the spider animation from the shared halloween bundle under its holder when the overlay
 * starts.
 */
using UnityEngine;
using GAF.Core;

public class MapHalloweenOverlayView : MonoBehaviour {

	[SerializeField] private GameObject _spiderHolders;

	private void Start() {	
		Singleton<AssetBundleLibrary>.Instance.LoadAndInstantiateGAFAnim(AssetBundleType.SCENES, "shared_halloween", "spider", _spiderHolders.transform, 1, "Foreground", 20);	
	}
}

/*
 * Loads ghost animations from the shared halloween scene bundle once, when the overlay starts.
 * Each animation is instantiated under its own serialized holder transform, all on the same
 * sorting layer with identical numeric arguments.
 */
using UnityEngine;
using GAF.Core;

public class ArcadeHalloweenOverlayView : MonoBehaviour
{
	[SerializeField] private GameObject _ghostHolders_1;
	[SerializeField] private GameObject _ghostHolders_2;
	[SerializeField] private GameObject _ghostHolders_3;
	[SerializeField] private GameObject _ghostHolders_4;
	[SerializeField] private GameObject _ghostHolders_2_bis;

	private void Start()
	{
		Singleton<AssetBundleLibrary>.Instance.LoadAndInstantiateGAFAnim(AssetBundleType.SCENES, "shared_halloween", "ghost_01", _ghostHolders_1.transform, 1, "Midground", 0);
		Singleton<AssetBundleLibrary>.Instance.LoadAndInstantiateGAFAnim(AssetBundleType.SCENES, "shared_halloween", "ghost_02", _ghostHolders_2.transform, 1, "Midground", 0);
		Singleton<AssetBundleLibrary>.Instance.LoadAndInstantiateGAFAnim(AssetBundleType.SCENES, "shared_halloween", "ghost_03", _ghostHolders_3.transform, 1, "Midground", 0);
		Singleton<AssetBundleLibrary>.Instance.LoadAndInstantiateGAFAnim(AssetBundleType.SCENES, "shared_halloween", "ghost_04", _ghostHolders_4.transform, 1, "Midground", 0);
		// The extra holder reuses the ghost_02 animation, so two copies of that ghost appear.
		Singleton<AssetBundleLibrary>.Instance.LoadAndInstantiateGAFAnim(AssetBundleType.SCENES, "shared_halloween", "ghost_02", _ghostHolders_2_bis.transform, 1, "Midground", 0);
	}
}

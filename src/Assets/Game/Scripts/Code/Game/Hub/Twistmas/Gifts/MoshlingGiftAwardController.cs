/*
 * Awards a fixed moshling from the gift and plays its reveal. AwardPresentMoshling unlocks it in
 * the model, shows a loader spinner and downloads its bundle. The completion callback hides the
 * spinner and gift, spawns the moshling view, waits briefly and plays a tap animation, then raises
 * a tutorial event and tweens the moshling left before destroying it and deactivating this object.
 * _moshlingInfo and _moshlingView are filled along this chain and read by later steps, so the
 * steps only work in this order.
 */
using UnityEngine;
using DG.Tweening;

public class MoshlingGiftAwardController : MonoBehaviour
{
	private const int PRESENT_MOSHLING_ID = 270;
	/// <summary>
	/// Horizontal speed in local units per second, used by CalculateDuration so the walk time
	/// scales with distance.
	/// </summary>
	private const float MOSHLING_SPEED = 150f;

	[SerializeField] private GameObject _moshlingGift = null;
	[SerializeField] private GameObject _moshlingSpawnContainer = null;
	[SerializeField] private Transform _leaveScreenPosition = null;
	[SerializeField] private Animator _sparkleGiftAnimator = null;

	private MoshlingInfo _moshlingInfo = null;
	private MoshlingView _moshlingView = null;
	private Vector3 _centerPosition = Vector3.zero;

	public void SetSparkleGiftAsReady()
	{
		Debug.Log("[MoshlingGiftAwardController] SetSparkleGiftAsReady");
		_sparkleGiftAnimator.SetBool("isReady", true);
	}

	public void AwardPresentMoshling(GameModel gameModel)
	{
		Debug.Log("[MoshlingGiftAwardController] AwardPresentMoshling");
		gameModel.MoshlingLibrary.UnlockNewMoshling(PRESENT_MOSHLING_ID, gameModel, true);
		_moshlingInfo = gameModel.MoshlingLibrary.GetMoshlingInfo(PRESENT_MOSHLING_ID);

		// The spinner stays on until OnMoshlingDownloadComplete turns it off.
		Singleton<EventManager>.Instance.TriggerEvent(new TreehouseShowLoaderSpinnerEvent(true));

		new BundleDownloadTask(gameModel, new AssetBundleRequester(AssetBundleType.MOSHLING, _moshlingInfo.filename)).RunTask(OnMoshlingDownloadComplete);
	}

	private void OnMoshlingDownloadComplete()
	{
		Debug.Log("[MoshlingGiftAwardController] OnMoshlingDownloadComplete");
		Singleton<EventManager>.Instance.TriggerEvent(new TreehouseShowLoaderSpinnerEvent(false));
		_moshlingGift.SetActive(false);
		CreateSparkle();
	}

	private void CreateSparkle()
	{
		_moshlingView = MoshlingLoader.Load(_moshlingInfo, _moshlingSpawnContainer.transform, 1f).GetComponent<MoshlingView>();
		_moshlingView.SetLayer(-7, "Default");
		StartCoroutine(ChangeBehaviour());
	}

	private System.Collections.IEnumerator ChangeBehaviour()
	{
		// A quarter-second pause after spawning before the tap animation starts.
		yield return new WaitForSeconds(0.25f);
		_moshlingView.PlayTapAnimation(OnMoshlingAnimFinished, 0.7f);
	}
		
	private void OnMoshlingAnimFinished()
	{
		Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_tree_home_sparkle_present", null, null, false, false, 5, true));
		WalkLeft();
	}

	private void WalkLeft()
	{
		_moshlingView.ChangeAnimation(MoshlingAnimation.LEFT);
		// Only the local x is tweened, so the moshling keeps its height while walking off.
		_moshlingView.transform.DOLocalMoveX(_leaveScreenPosition.localPosition.x, CalculateDuration(_leaveScreenPosition.localPosition)).SetEase(Ease.InOutSine).OnComplete(OnMoshlingLeftScreen);
	}

	private float CalculateDuration(Vector3 endPoint)
	{
		// Distance over speed: starting at x = 0 with the leave point at x = -300 gives 300 / 150
		// = 2 seconds.
		return Mathf.Abs(_moshlingView.transform.localPosition.x - endPoint.x) / MOSHLING_SPEED;
	}

	private void OnMoshlingLeftScreen()
	{
		Debug.Log("[MoshlingGiftAwardController] OnMoshlingLeftScreen");
		Destroy(_moshlingView.gameObject);
		// The whole award object is hidden once the moshling is gone.
		gameObject.SetActive(false);
	}
}

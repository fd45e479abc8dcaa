/*
 * Hosts the holiday hall canvas. Awake binds the canvas to the main camera, fetches the game model
 * and initializes the gifts view and tree once. Each enable reruns the gifts Setup and raises an
 * entry tutorial, and each disable stops coroutines and strips gift listeners so the next Setup
 * does not stack them.
 */
using UnityEngine;

public class TwistmasHallView : MonoBehaviour
{
	[SerializeField] private Canvas _canvasRenderer = null;
	[SerializeField] private TwistmasGiftsView _twistmasGiftsView = null;
	[SerializeField] private TwistmasTreeItem _twistmasTreeItem = null;

	private GameModel _gameModel = null;

	private void Awake()
	{
		Camera mainCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
		_canvasRenderer.worldCamera = mainCamera;

		_gameModel = GameObject.Find("GameController").GetComponent<GameController>().GameModel;
		_twistmasGiftsView.Init(_gameModel);
		_twistmasTreeItem.Init();
	}

	private void OnEnable()
	{
		Debug.Log("[TwistmasHallView] OnEnable");
		_twistmasGiftsView.Setup();
		ShowFirstSeenTutorial();
	}

	private void OnDisable()
	{
		StopAllCoroutines();
		_twistmasGiftsView.OnExitHallEntrance();
	}

	private void ShowFirstSeenTutorial()
	{
		Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_tree_home_enter_member", null, null, false, false, 5, true));
	}
}

/*
 * Loading task that instantiates the named house prefab from the houses asset bundle and gives the
 * instance to the play area controller. The prefab is cached after the first run, so reruns make a
 * new instance without reloading. Progress jumps straight to 1 before onComplete is invoked
 * synchronously.
 */
using Debug = UnityEngine.Debug;
using UnityEngine;
using UnityEngine.UI;

public class SetupHouseViewTask : ITask {
	public const string FILENAME = "House_{0}";

	private HouseView _prefab;
	private TreehousePlayAreaController _controller;
	private string _houseName;
	private float _progress;

	public SetupHouseViewTask(TreehousePlayAreaController controller, string houseName) {
		_houseName = houseName;
		_controller = controller;
	}

	public void RunTask(System.Action onComplete) {
		if(_prefab == null) {
			_prefab = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(
						AssetBundleType.HOUSES, 
						_houseName.ToLower(),
						_houseName).GetComponent<HouseView>();
		}

		// change houses prefab
		_controller.SetHouseViewInstance( Object.Instantiate(_prefab) );

		_progress = 1f;
		onComplete.Invoke();
	}

	public float GetTaskProgress() {
		return _progress;
	}
}

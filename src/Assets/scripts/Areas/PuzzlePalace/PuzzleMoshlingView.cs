using UnityEngine;

/// <summary>
/// The player's favourite moshling, standing on the ice slab beside the questions while a round is played.
/// </summary>
public class PuzzleMoshlingView : MonoBehaviour
{
	[SerializeField] private Transform _moshlingHolder;
	[SerializeField] private float _moshlingScale = 0.0125f;

	private MoshlingView _moshling;

	public void Setup(MoshlingModel moshlingModel)
	{
		if (_moshling != null)
		{
			Destroy(_moshling.gameObject);
		}
		_moshling = MoshlingLoader.Load(moshlingModel.moshlingInfo.filename, _moshlingHolder, _moshlingScale);
	}

	public void SetActive(bool active)
	{
		gameObject.SetActive(active);
	}
}

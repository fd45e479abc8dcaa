using UnityEngine;
using DG.Tweening;

// Kept on an object a tutorial animates: holds the looping sequence and the scale it started from,
// so that the animation can be reset and is killed with the object
public class TweenKiller : MonoBehaviour
{
	public Vector3 originalScale;

	private Sequence _sequence;

	public void SetSequence(Sequence sequence, Vector3 scale)
	{
		KillSequence();
		_sequence = sequence;
		originalScale = scale;
	}

	public void KillSequence()
	{
		if (_sequence != null)
		{
			_sequence.Kill(false);
			_sequence = null;
		}
	}

	private void OnDestroy()
	{
		KillSequence();
	}
}

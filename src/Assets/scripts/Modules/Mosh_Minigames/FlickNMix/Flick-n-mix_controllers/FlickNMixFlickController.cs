/*
 * Decides what a tap hits on the belt: trigger callbacks keep the last collider that entered the
 * flick zone, and Flick consumes it, hiding either the food item or a glump's whole container and
 * reporting success and whether it was a glump.
 */
using UnityEngine;
using UnityEngine.Events;

public class FlickNMixFlickController : MonoBehaviour {

	[SerializeField] private Animator _flickAnimator = null;
	[SerializeField] private Animator _glumpAnimator = null;

	[SerializeField] private Transform _target = null;
	[SerializeField] private SpriteRenderer _glumpRenderer = null;

	private GameObject _objectEntered;

	private bool _wasGlump;


	public bool Flick() {
		_flickAnimator.SetTrigger("Flick");

		bool flickSuccess = false;
		_wasGlump = false;

		// Success depends only on something being inside the trigger at tap time; clearing it
		// afterwards means one object can't be flicked twice.
		if(_objectEntered != null) {
			flickSuccess = true;

			if(_objectEntered.GetComponentInChildren<GlumpView>() != null) {
				_wasGlump = true;

				_glumpAnimator.SetTrigger("Glump");

				_glumpRenderer.sprite = GlumpLoader.LoadGlumpThumbnail(_objectEntered.GetComponentInChildren<FlickNMixGlumpView>().glumpName);

				//Hides the glump's container instead of returning it to the pool
				_objectEntered.transform.parent.gameObject.SetActive(false);
			} else {
				_glumpAnimator.SetTrigger("Splat");

				_objectEntered.SetActive(false);
			}
			
			_objectEntered = null;
		}

		return flickSuccess;
	}


	public bool FlickedObjectWasGlump() {
		return _wasGlump;
	}


	private void OnTriggerEnter2D(Collider2D other) {
	    _objectEntered = other.gameObject;
	}

	private void OnTriggerExit2D(Collider2D other) {
		if(_objectEntered == other.gameObject) {
	    	_objectEntered = null;
		}
	}
}

/*
 * Launched bauble: Launch pushes it up with a force and arms it, and trigger contacts with objects
 * tagged "target" or "ground" then raise a BallLandedEvent with success or failure.
 */
using DG.Tweening;
using UnityEngine;

public class TwistmasTreeBall : MonoBehaviour
{
	[SerializeField] private SpriteRenderer _renderer;
	[SerializeField] private Rigidbody2D _rigidbody;

	// cached variables
	private bool _launched;
	private int _targetIndex;

	public void SetBallSprite(Sprite sprite)
	{
		Debug.Log("[TwistmasTreeBall] SetBallSprite"+sprite.name);
		_renderer.sprite = sprite;
	}

	public void Launch(float force)
	{
		Debug.Log("[TwistmasTreeBall] Launch : " +force);
		_rigidbody.AddForce(new Vector2(0, force));
		_launched = true;
	}

    private void Update()
    {
        // A launched ball with zero velocity is treated as stuck; each pointer release then tilts
        // it and nudges it 5 units up and right over 1 s.
        if (_launched && _rigidbody.velocity == Vector2.zero)
        {
			if (Input.GetMouseButtonUp(0))
			{
                Debug.Log("[TwistmasTreeBall] Update : Ball is stuck click ");
                gameObject.transform.localEulerAngles = new Vector3(0, 0, -119.37f);
                gameObject.transform.DOBlendableLocalMoveBy(new Vector3(5, 5, 0), 1);
            }
		}
    }

    private void OnTriggerEnter2D(Collider2D other)
	{
        Debug.Log("[TwistmasTreeBall] OnTriggerEnter2D "+other.name);
		if (_launched && other.gameObject.tag == "target")
		{
			Debug.Log("[TwistmasTreeBall] target");
			// The target's position among its siblings is used as its index, so the order of
			// targets under their parent decides the saved index.
			_targetIndex = other.transform.GetSiblingIndex();
			SaveToTree();
		}
		else if (_launched && other.gameObject.tag == "ground")
		{
			Debug.Log("[TwistmasTreeBall] ground");
			ReturnToInventory();
		}
	}

	private void ReturnToInventory()
	{
		Singleton<EventManager>.Instance.TriggerEvent(new BallLandedEvent(false));
	}

	private void SaveToTree()
	{
		// Physics is switched off so the ball stays where it met the target.
		_rigidbody.simulated = false;
		Singleton<EventManager>.Instance.TriggerEvent(new BallLandedEvent(true, _targetIndex));
	}
}

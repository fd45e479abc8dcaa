/*
 * Drives one shot of the tree minigame. Setup stores the power range and the main camera, and must
 * run before a ball is loaded. LoadBallIntoLauncher creates a ball and starts a coroutine that
 * waits for a press, squeezes the spring while the pointer is held and launches the ball on
 * release with a force set by the drag length. While the ball flies, Update moves the camera after
 * it. ResetCamera and DestroyBall end the shot.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BallLauncher : MonoBehaviour
{
	private const float MIN_SPRING_SCALE_Y = 0.3f;
	private const float MAX_DRAG_DISTANCE = 300f; // max drag distance limit

	[SerializeField] private Transform _minigameTransform;
	[SerializeField] private ScrollRect _scrollRect;

	[SerializeField] private SpriteRenderer _spring;
	[SerializeField] private BoxCollider2D _springCollider;
	[SerializeField] private TwistmasTreeBall _ballPrefab;
	[SerializeField] private GameObject _treeBallContainer;

	[SerializeField] private AudioClip _lever_pull_back;
	[SerializeField] private AudioClip _lever_releaseSound;
	[SerializeField] private AudioClip _baubleDropOnString;



	private float _powerMin;
	private float _powerMax;
	private float _powerRange;
	private TwistmasTreeBall _ballInstance;
	private float _maxDragDistance;
	private float _dragStartPosition;
	private float _dragEndPosition;
	private bool _launched;

	private Transform _cameraTransform;

	public void Setup(float powerMin, float powerMax)
	{
		Debug.Log("[BallLauncher] Setup");
		_powerMin = powerMin;
		_powerMax = powerMax;
		// The range is computed once here, so OnMouseUp only has to scale it by the drag fraction.
		_powerRange = _powerMax - _powerMin;
		_cameraTransform = Camera.main.transform;
	}


	public void LoadBallIntoLauncher(Sprite decorationSprite = null)
	{
		Debug.Log("[BallLauncher] LoadBallIntoLauncher");
		Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.TwistmasTreeGameSpringPulled, new Dictionary<string, object>()));
		Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _baubleDropOnString ,1));

		_springCollider.enabled = true;
		_ballInstance = Instantiate(_ballPrefab, _treeBallContainer.transform, true);
		if (decorationSprite != null)
		{
			_ballInstance.SetBallSprite(decorationSprite);
		}
		_ballInstance.gameObject.SetActive(true);
		// The minigame is taken out of the scroll content and scrolling is switched off while a
		// ball is loaded; ResetCamera puts both back.
		_minigameTransform.parent = null;
		_scrollRect.enabled = false;

		ShowItemLoadedTutorial();

		// Input is polled each frame here: the private OnMouseDown, OnMouseDrag and OnMouseUp
		// methods below are called in that order by this coroutine.
		StartCoroutine(WaitForPullOnString());
	}

	private IEnumerator WaitForPullOnString()
	{
		while (!Input.GetMouseButtonDown(0))
		{
			yield return null;
		}
		OnMouseDown();
		while (!Input.GetMouseButtonUp(0))
		{
			OnMouseDrag();
			yield return null;
		}
		OnMouseUp();
	}
	private void OnMouseDown()
	{
		Debug.Log("[BallLauncher] OnMouseDown");
		Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX,_lever_pull_back,1));
		_dragStartPosition = Input.mousePosition.y;
	}

	private void OnMouseDrag()
	{
		var dragDistance = _dragStartPosition - Input.mousePosition.y;
		// Each pixel of downward drag shrinks the spring by 0.003: a 100 px drag gives 0.7. The
		// result is clamped to 0.3–1, so drags over about 233 px add no more squeeze.
		var springScaleY = 1 - (0.003f * dragDistance);
		if (springScaleY > 1)
		{
			springScaleY = 1;
		}
		if (springScaleY < MIN_SPRING_SCALE_Y)
		{
			springScaleY = MIN_SPRING_SCALE_Y;
		}
		SetSpringScaleY(springScaleY);
	}

	private void SetSpringScaleY(float value)
	{
		var springScale = _spring.transform.localScale;
		springScale.y = value;
		_spring.transform.localScale = springScale;
	}

	private void OnMouseUp()
	{
		Debug.Log("[BallLauncher] OnMouseUp");
		Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _lever_releaseSound, 1));

		_dragEndPosition = Input.mousePosition.y;
		// The drag is capped at 300 px. With a range of 7500–9500, a 150 px drag adds 2000 × 0.5 =
		// 1000 for a force of 8500, and a 400 px drag gives the full 9500.
		var dragDifference = Mathf.Min(_dragStartPosition - _dragEndPosition, MAX_DRAG_DISTANCE);
		var dragAmount = _powerRange * (dragDifference / MAX_DRAG_DISTANCE);
		_ballInstance.Launch(_powerMin + dragAmount);
		ShowItemFiredTutorial();

		_launched = true;
		_springCollider.enabled = false;
		// The spring springs back to full height over 1.2 s with an elastic ease.
		_spring.transform.DOScaleY(1f, 1.2f).SetEase(Ease.OutElastic);
	}

	void Update()
	{
		// make camera follow the ball if ball is launched and in viewing distance
		if (_launched)
		{
			// The camera follows only while the ball is above its parent's origin, so it stays put
			// when the ball is at or below y 0.
			var ballY = _ballInstance.transform.localPosition.y;
			if (ballY > 0)
			{
				_cameraTransform.SetLocalY(ballY);
			}
		}
	}

	public void ResetCamera()
	{
		// The camera goes back to world y 0 and the scroll view to its bottom, since a normalized
		// vertical position of 0 is the bottom.
		_cameraTransform.SetY(0);
		_minigameTransform.SetParent(_scrollRect.content);
		_minigameTransform.SetLocalY(0);
		_scrollRect.verticalNormalizedPosition = 0;
		_scrollRect.enabled = true;
	}
	private void ShowItemLoadedTutorial()
	{
		Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_tree_game_item_placed"));
	}

	private void ShowItemFiredTutorial()
	{
		Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_tree_game_item_fired"));
	}

	public void DestroyBall()
	{
		// _launched is cleared first so Update stops reading the ball that is destroyed here.
		_launched = false;
		Destroy(_ballInstance.gameObject);
		_ballInstance = null;
	}
}

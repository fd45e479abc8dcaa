/*
 * Runs the cleaning mini-game. While running, the sponge follows the held mouse in world space,
 * and coroutines shake random bubbles under _bubbleHolder. The sponge's target is 90% of the
 * bubbles, truncated: 25 bubbles give (int)22.5 = 22. On completion the remaining bubbles pop, and
 * 0.2 seconds later all are reset, the view hides and the Setup callback runs.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TreehouseCleaningView : MonoBehaviour
{
	[SerializeField] TreehouseCleaningSponge _sponge;
	[SerializeField] Transform _bubbleHolder;
	
	List<GameObject> _bubbles;
	private System.Action _onComplete;
	private bool _running;

	void Update ()
	{
		if(_running)
		{
			if(Input.GetMouseButton(0))
			{		
				Vector2 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
				_sponge.gameObject.SetActive(true);
				_sponge.transform.position = mousePosition;
			}
			if(Input.GetMouseButtonUp(0))
			{
				_sponge.gameObject.SetActive(false);
			}
		}
	}
	public void Setup(System.Action onComplete)
	{
		_onComplete = onComplete;
		// Bubbles are collected and the sponge configured only on the first Setup; later calls
		// reuse both and replace only the callback.
		if(_bubbles == null)
		{
			GetBubbles();
			_sponge.Setup((int)(_bubbles.Count * 0.9f), CleaningComplete);
		}
		_running = true;
		gameObject.SetActive(true);
		StartCoroutine(AnimateBubbles());
		// Each started chain picks a random bubble every 0.2 to 0.5 seconds and restarts itself
		// while _running is true.
		StartCoroutine(AnimateBubbles());
	}

	private void GetBubbles()
	{
		_bubbles = new List<GameObject>();
		foreach (Transform child in _bubbleHolder)
		{
			_bubbles.Add(child.gameObject);
		}
	}

	private IEnumerator AnimateBubbles()
	{
		yield return new WaitForSeconds(Random.Range(0.2f, 0.5f));
		int index = Random.Range(0, _bubbles.Count);
		GameObject bubble = _bubbles[index];
		bubble.transform.DOShakeScale(0.5f, 15, 10, 90, true);
		bubble.transform.DOShakePosition(0.4f, 7, 10, 90, false, true);
		// The check comes after the shake, so a chain that was already waiting still shakes once
		// after cleaning ends.
		if(_running)
		{
			StartCoroutine(AnimateBubbles());
		}
	}

	private void CleaningComplete()
	{
		_running = false;
		_sponge.gameObject.SetActive(false);
		StartCoroutine(PopRemainingBubbles());
	}

	private IEnumerator PopRemainingBubbles()
	{
		for (int i = 0; i < _bubbles.Count; i++)
		{
			if(_bubbles[i].activeSelf)
			{
				_bubbles[i].GetComponent<Animator>().SetTrigger("pop");
			}
		}
		_sponge.PlayPopAudio();
		yield return new WaitForSeconds(0.2f);
		ResetBubbles();
	}

	private void ResetBubbles()
	{
		for (int i = 0; i < _bubbles.Count; i++)
		{
			_bubbles[i].SetActive(true);
			_bubbles[i].GetComponent<Animator>().SetTrigger("reset");
		}
		gameObject.SetActive(false);
		_onComplete();
	}
}

/*
 * Slides one page of the gift grid sideways with DOTween. A page moving in snaps 612 units to the
 * side and then eases back to x 0 over 0.5 seconds. A page moving out slides 612 units away in
 * 0.25 seconds and then deactivates itself.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MailBoxPopUpGridPage : MonoBehaviour 
{
	private const float SCROLL_AMOUNT = 612f;
	private const float SCROLL_SPEED = 0.5f;

	[SerializeField] private RectTransform _rectTransform;
	[SerializeField] private GridLayoutGroup _gridLayoutGroup;

	public void ResetPositon()
	{
		// A tween with zero duration snaps the page straight to x 0.
		_rectTransform.DOLocalMoveX(0, 0f);
	}

	public void EnableGrid()
	{
		_gridLayoutGroup.enabled = true;
	}

	public void DisableGrid()
	{
		_gridLayoutGroup.enabled = false;
	}

	public void MoveInFromRight()
	{
		gameObject.SetActive(true);
		_rectTransform.DOLocalMoveX(SCROLL_AMOUNT, 0f);
		_rectTransform.DOLocalMoveX(0, SCROLL_SPEED).SetEase(Ease.OutElastic);
	}

	public void MoveInFromLeft()
	{
		gameObject.SetActive(true);
		_rectTransform.DOLocalMoveX(-SCROLL_AMOUNT, 0f);
		_rectTransform.DOLocalMoveX(0, SCROLL_SPEED).SetEase(Ease.OutElastic);
	}

	public void MoveOutToLeft()
	{
		_rectTransform.DOLocalMoveX(-SCROLL_AMOUNT, 0.25f).OnComplete(()=> {gameObject.SetActive(false);});
	}

	public void MoveOutToRight()
	{
		_rectTransform.DOLocalMoveX(SCROLL_AMOUNT, 0.25f).OnComplete(()=> {gameObject.SetActive(false);});
	}
}

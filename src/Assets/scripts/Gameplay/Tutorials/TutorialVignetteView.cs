/*
 * Dims the screen around a highlighted viewport rectangle using four black panels laid out around
 * it, and fades them in or out. A region comes either from a named scene object, whose 2D collider
 * bounds are projected through the main camera, or directly from a viewport rect. Hide fades all
 * panels out together and then runs the caller's callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Tutorials
{
	public class TutorialVignetteView : MonoBehaviour
	{
		[SerializeField] private RawImage _top;
		[SerializeField] private RawImage _bottom;
		[SerializeField] private RawImage _left;
		[SerializeField] private RawImage _right;
		[SerializeField] private Image _highlight;

		/// <summary>
		/// Panel alpha when fully shown.
		/// </summary>
		private const float _transparency = 0.8f;

		private const float FADE_IN_SPEED = 1.0f;
		private const float FADE_OUT_SPEED = 0.5f;

		public Image Highlight { get { return _highlight; } }

		/// <summary>
		/// Adds a BoxCollider2D when the target has none so its bounds can be read, and that
		/// collider stays on the object. The bounds corners are projected to viewport coordinates;
		/// a box mapping to viewport x 0.4 to 0.6 gives a rect at x 0.4 with width 0.2.
		/// </summary>
		public void HighlightRegion(string targetName, bool fadeIn)
		{
			GameObject target = GameObject.Find(targetName);
			BoxCollider2D targetCollider = target.GetComponent<BoxCollider2D>();
			if(targetCollider == null)
			{
				targetCollider = target.AddComponent<BoxCollider2D>();
			}

			var bounds = targetCollider.bounds;
			Vector2 regionMin = new Vector3(bounds.center.x - bounds.extents.x, bounds.center.y - bounds.extents.y);
			Vector2 regionMax = new Vector3(bounds.center.x + bounds.extents.x, bounds.center.y + bounds.extents.y);

			Vector2 screenPosMin = Camera.main.WorldToViewportPoint(regionMin);
			Vector2 screenPosMax = Camera.main.WorldToViewportPoint(regionMax);
			Rect regionRect = new Rect(screenPosMin.x, screenPosMin.y, screenPosMax.x - screenPosMin.x, screenPosMax.y - screenPosMin.y);

			HighlightRegion(regionRect, fadeIn);
		}

		/// <summary>
		/// Top and bottom panels span the full width above and below the rect, while left and right
		/// fill only its height, so no panels overlap. Without fadeIn the panels appear at 0.8
		/// alpha immediately; with it they start transparent and fade in over one second.
		/// </summary>
		public void HighlightRegion(Rect regionRect, bool fadeIn)
		{
			_highlight.rectTransform.anchorMin = regionRect.min;
			_highlight.rectTransform.anchorMax = regionRect.max;

			_top.rectTransform.anchorMin = new Vector2(0.0f, regionRect.yMax);
			_top.rectTransform.anchorMax = new Vector2(1.0f, 1.0f);

			_bottom.rectTransform.anchorMin = new Vector2(0.0f, 0.0f);
			_bottom.rectTransform.anchorMax = new Vector2(1.0f, regionRect.yMin);

			_left.rectTransform.anchorMin = new Vector2(0.0f, regionRect.yMin);
			_left.rectTransform.anchorMax = new Vector2(regionRect.xMin, regionRect.yMax);

			_right.rectTransform.anchorMin = new Vector2(regionRect.xMax, regionRect.yMin);
			_right.rectTransform.anchorMax = new Vector2(1.0f, regionRect.yMax);

			Color col = Color.black;
			col.a = fadeIn ? 0.0f : _transparency;

			_top.color = col;
			_bottom.color = col;
			_left.color = col;
			_right.color = col;

			if (fadeIn)
			{
				_top.DOFade(_transparency, FADE_IN_SPEED);
				_bottom.DOFade(_transparency, FADE_IN_SPEED);
				_left.DOFade(_transparency, FADE_IN_SPEED);
				_right.DOFade(_transparency, FADE_IN_SPEED);
			}

			Show();
		}

		/// <summary>
		/// The four fades are joined so the callback fires once, after every panel reaches zero
		/// alpha in 0.5 seconds; the panels remain active.
		/// </summary>
		public void Hide(Action onFadeOutComplete)
		{
			Sequence seq = DOTween.Sequence();

			seq.Join(_top.DOFade(0.0f, FADE_OUT_SPEED));
			seq.Join(_bottom.DOFade(0.0f, FADE_OUT_SPEED));
			seq.Join(_left.DOFade(0.0f, FADE_OUT_SPEED));
			seq.Join(_right.DOFade(0.0f, FADE_OUT_SPEED));
			seq.OnComplete(() =>
			{
				onFadeOutComplete();
			});
			seq.Play();
		}

		public void Show()
		{
			ToggleShown(true);
		}

		private void ToggleShown(bool shown)
		{
			_highlight.gameObject.SetActive(shown);
			_top.gameObject.SetActive(shown);
			_bottom.gameObject.SetActive(shown);
			_left.gameObject.SetActive(shown);
			_right.gameObject.SetActive(shown);
		}
	}
}

/*
 * Drives one tutorial step at a time. ShowTutorialStep clears whatever the previous step left,
 * then may dim the screen around a highlight and show an image, a rotating talking character,
 * localized text, a voice-over clip and a pulsing target object. Coroutines hide the text after
 * the clip length or 3 seconds, and for timed steps they raise OnDismissPressed automatically.
 * Otherwise Update raises it on a left click once the input delay has passed. Hide fades the
 * vignette and destroys this object when the fade ends, and ExportCurrentStep writes the current
 * layout as a JSON-shaped string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Tutorials
{
	public class TutorialView : MonoBehaviour
	{
		[SerializeField] private TutorialVignetteView _vignetteView;
		[SerializeField] private RectTransform _imageGroup;
		[SerializeField] private RectTransform _customImageGroup;
		[SerializeField] private RectTransform _messageGroup;
		[SerializeField] private BusterTalk _busterTalkPrefab;
		[SerializeField] private LocaleText _messageText;
		[SerializeField] private Image _customImage;
		/// <summary>
		/// Seconds after a step appears before a click can dismiss it, so a click aimed at the
		/// previous step does not also skip this one.
		/// </summary>
		private const float INPUT_DELAY = 1.0f;

		/// <summary>
		/// Raised by a click in Update or when a timed step's delay elapses; it is invoked without
		/// a null check, so a handler must be assigned before any step is shown.
		/// </summary>
		public Action OnDismissPressed;

		private bool _active;
		/// <summary>
		/// True while a timed step's auto-progress coroutine is pending; this decides whether
		/// clicks count when the step is not interruptable.
		/// </summary>
		private bool _autoProgress;
		private bool _interruptable;

		private TutorialStep _currentStep;

		private DateTime _nextInteractionTime;
		private IEnumerator _hideTextRoutine;
		private Sequence _animatedObjectSequence;
		private BusterTalk _busterTalk;

		private IEnumerator _autoProgressRoutine;

		private AudioClip _activeSoundClip;

		private void Update()
		{
			// All four conditions must hold; the time check enforces INPUT_DELAY, measured from
			// when the current step was shown.
			if (_active && Input.GetMouseButtonDown(0) && _interruptable && DateTime.Now >= _nextInteractionTime)
			{
				OnDismissPressed();
			}
		}

		/// <summary>
		/// Undoes the previous step's visuals before a new step is shown or the view hides. Images
		/// of _currentStep animate out with that step's transition, and groups it did not use are
		/// just deactivated. Pending hide-text and auto-progress coroutines are stopped so they
		/// cannot fire against the next step.
		/// </summary>
		private void Clear()
		{
			if (_currentStep != null && _currentStep.HasAnImage)
			{
				HideImage(_currentStep.GetImage(), _imageGroup);
			}
			else
			{
				_imageGroup.gameObject.SetActive(false);
			}

			if(_currentStep != null && _currentStep.HasCustomImage)
			{
				HideImage(_currentStep.GetCustomImage(), _customImageGroup);
			}
			else
			{
				_customImageGroup.gameObject.SetActive(false);
			}

			_messageGroup.gameObject.SetActive(false);

			if (_hideTextRoutine != null)
			{
				StopCoroutine(_hideTextRoutine);
				_hideTextRoutine = null;
			}
			if (_autoProgressRoutine != null)
			{
				StopCoroutine(_autoProgressRoutine);
				_autoProgressRoutine = null;
				// Reset here because a stopped coroutine never reaches its own reset.
				_autoProgress = false;
			}

			StopAnimatingObject();
		}

		private void SetupVignette(string highlightTarget, bool fadeIn)
		{
			_vignetteView.HighlightRegion(highlightTarget, fadeIn);
		}

		private void ShowImage(TutorialImage tutorialImage, RectTransform imageGroup)
		{
			// Completing running tweens fires a pending hide's OnComplete, which deactivates the
			// group, before the next line reactivates it.
			imageGroup.transform.DOKill(true);
			imageGroup.gameObject.SetActive(true);

			imageGroup.anchorMin = tutorialImage.PositionRect.min;
			imageGroup.anchorMax = tutorialImage.PositionRect.max;
			imageGroup.eulerAngles = new Vector3(0.0f, 0.0f, tutorialImage.Rotation);

			// A zero TransitionVector means grow from zero scale over 0.4s; otherwise the group
			// slides in from an offset of TransitionVector times its size.
			if (tutorialImage.TransitionVector == Vector2.zero)
			{
				imageGroup.transform.localScale = Vector3.zero;
				imageGroup.transform.DOScale(Vector3.one, 0.4f);
			}
			else
			{
				Vector2 groupSize = imageGroup.rect.size;
				Vector3 targetPosition = imageGroup.transform.localPosition;
				// For example, a 200 by 100 group at (0,0) with TransitionVector (1,0) starts at
				// (200,0), one width to the right, and moves back to (0,0) over 0.5s.
				Vector3 sourcePosition = new Vector2(targetPosition.x + groupSize.x * tutorialImage.TransitionVector.x, targetPosition.y + groupSize.y * tutorialImage.TransitionVector.y);

				imageGroup.transform.localPosition = sourcePosition;
				imageGroup.transform.DOLocalMove(targetPosition, 0.5f);
			}
		}

		/// <summary>
		/// Mirrors ShowImage. It either shrinks to zero and then deactivates and restores unit
		/// scale, so a later slide-in is not stuck at zero scale, or slides out by TransitionVector
		/// times the group size and deactivates.
		/// </summary>
		private void HideImage(TutorialImage tutorialImage, RectTransform imageGroup)
		{
			if (tutorialImage.TransitionVector == Vector2.zero)
			{
				imageGroup.transform.DOScale(Vector3.zero, 0.4f).OnComplete(() => 
				{
					imageGroup.gameObject.SetActive(false);
					imageGroup.transform.localScale = Vector3.one;
				});
			}
			else
			{
				Vector2 groupSize = imageGroup.rect.size;
				Vector3 sourcePosition = imageGroup.transform.localPosition;
				Vector3 targetPosition = new Vector2(sourcePosition.x + groupSize.x * tutorialImage.TransitionVector.x, sourcePosition.y + groupSize.y * tutorialImage.TransitionVector.y);

				imageGroup.transform.localPosition = sourcePosition;
				imageGroup.transform.DOLocalMove(targetPosition, 0.5f).OnComplete(() =>
				{
					imageGroup.gameObject.SetActive(false);
				});
			}
		}

		/// <summary>
		/// Spawns the talking character once, using the seasonal replacement prefab while a season
		/// is active, and reuses it on later calls. It is placed near the bottom-right of the main
		/// camera's viewport, then swings from -30 to 57 degrees before its talk animation starts.
		/// </summary>
		private void ShowGAFAnimation()
		{
			Debug.Log("[TutorialView] ShowGAFAnimation");
			Vector2 gafScreenPosition = new Vector2(0.97f, 0.18f);
			float rotation = 57.0f;

			if (_busterTalk == null)
			{
				if (SeasonalEventManager.Instance.IsSeasonActive)
				{
					_busterTalk = Instantiate(SeasonalEventManager.Instance.GetReplacementPrefab(_busterTalkPrefab.gameObject).GetComponent<BusterTalk>());
				}
				else
				{
					_busterTalk = Instantiate(_busterTalkPrefab);
				}
			}
			_busterTalk.gameObject.SetActive(true);

			var targetPosition = Camera.main.ViewportToWorldPoint(gafScreenPosition);
			// The Vector2 viewport point carries a z of 0, so the world depth is replaced with a
			// fixed 10.
			targetPosition.z = 10.0f;

			_busterTalk.transform.position = targetPosition;
			_busterTalk.transform.eulerAngles = new Vector3(0.0f, 0.0f, -30.0f);

			_busterTalk.transform.DOLocalRotate(new Vector3(0.0f, 0.0f, rotation), 1.3f).SetEase(Ease.OutBack).OnComplete(() =>
			{
				_busterTalk.StartTalkAnim();
			});
		}

		private void ShowText(TutorialText tutorialText, object[] tutorialParams)
		{
			string messageKey = tutorialText.MessageKey;
			// Only keys containing {0} are formatted with the step parameters; the same parameters
			// then go to RefreshLabel as well.
			if (tutorialText.MessageKey.Contains("{0}"))
			{
				messageKey = string.Format(tutorialText.MessageKey, tutorialParams);
			}

			_messageText.SetKey(messageKey);
			_messageText.RefreshLabel(tutorialParams);

			_messageGroup.anchorMin = tutorialText.PositionRect.min;
			_messageGroup.anchorMax = tutorialText.PositionRect.max;

			_messageGroup.gameObject.SetActive(true);

			if (_busterTalk != null)
			{
				_busterTalk.StartTalkAnim();
			}
		}

		/// <summary>
		/// The formatted name is split on '#', and the first two parts are passed to LoadSound; for
		/// example "a#b" gives "a" and "b". A name without '#' leaves the clip null, and the
		/// voice-over event is still raised, carrying null. ShowTutorialStep reads _activeSoundClip
		/// afterwards to time the text.
		/// </summary>
		private void PlaySound(string soundName, object[] tutorialParams)
		{
			soundName = string.Format(soundName, tutorialParams);
			Debug.Log("[TutorialView] PlaySound + " + soundName);
			string[] soundData = soundName.Split(new [] { '#' });
			
			// Reset so a clip from an earlier step never decides this step's text duration.
			_activeSoundClip = null;

			if (soundData.Length > 1)
			{
				_activeSoundClip = Singleton<AssetBundleLibrary>.Instance.LoadSound(AssetBundleType.SCENES, soundData[0], soundData[1]);
			}

			Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.VOICE_OVER, _activeSoundClip, 1.0f));
		}

		/// <summary>
		/// Finds the object by name and pulses its scale between its current size and 1.2 times
		/// that, 0.5s each way, indefinitely. A TweenKiller records the sequence and the base
		/// scale. Looping calls reuse an existing one and reset a running pulse first, so the base
		/// scale is not read mid-pulse. A missing object is skipped.
		/// </summary>
		private void AnimateObject(string objectName, bool isLooping = false)
		{
			// Try to find object to animate
			GameObject targetObject = GameObject.Find(objectName);
			if (targetObject != null)
			{
				TweenKiller tweenKiller;
				if (isLooping)
				{
					tweenKiller = targetObject.GetComponent<TweenKiller>();
					if (tweenKiller != null)
					{
						// If Object is still animating, reset it
						tweenKiller.KillSequence();
						targetObject.transform.localScale = tweenKiller.originalScale;
					}
					else
					{
						tweenKiller = targetObject.AddComponent<TweenKiller>();
					}
				}
				else
				{
					tweenKiller = targetObject.AddComponent<TweenKiller>();
				}

				_animatedObjectSequence = DOTween.Sequence();
				_animatedObjectSequence.SetEase(Ease.Linear);
				tweenKiller.SetSequence(_animatedObjectSequence, targetObject.transform.localScale);
				// Both targets are read from the scale at this point, so a 1x object pulses to
				// 1.2x and back.
				_animatedObjectSequence.Append(targetObject.transform.DOScale(targetObject.transform.localScale * 1.2f, 0.5f));
				_animatedObjectSequence.Append(targetObject.transform.DOScale(targetObject.transform.localScale, 0.5f));
				// -1 loops indefinitely until the sequence is killed.
				_animatedObjectSequence.SetLoops(-1);
				_animatedObjectSequence.Play();

				// Stop animation on click
				if(!isLooping)
				{
					Button btn = targetObject.GetComponent<Button>();
					if (btn == null)
					{
						btn = targetObject.GetComponentInChildren<Button>();
					}
					if (btn != null)
					{
						btn.onClick.AddListener(() =>
						{
							StopAnimatingObject();
							targetObject.transform.localScale = tweenKiller.originalScale;
						});
					}
				}
			}
		}

		/// <summary>
		/// Kill(false) stops the pulse without completing it, so the object keeps its current
		/// scale; the button listener restores the original scale separately.
		/// </summary>
		private void StopAnimatingObject()
		{
			if (_animatedObjectSequence != null)
			{
				_animatedObjectSequence.Kill(false);
				_animatedObjectSequence = null;
			}
		}

		/// <summary>
		/// Ends the tutorial. It clears the step's visuals, swings the character away, and destroys
		/// this whole GameObject once the vignette fade-out finishes. _active is cleared first so
		/// Update ignores clicks during the fade.
		/// </summary>
		public void Hide()
		{
			_active = false;
			Clear();

			_vignetteView.Hide(() => 
			{
				GameObject.Destroy(gameObject);
			});

			HideGAFAnimation();

			_currentStep = null;
		}

		/// <summary>
		/// Stops talking and rotates back to -30 degrees before destroying the character; the check
		/// skips a character that is missing or inactive.
		/// </summary>
		private void HideGAFAnimation()
		{
			if (_busterTalk && _busterTalk.gameObject.activeSelf)
			{
				_busterTalk.StopTalkAnim();
				_busterTalk.transform.DOLocalRotate(new Vector3(0.0f, 0.0f, -30.0f), 1.0f).SetEase(Ease.InBack).OnComplete(() =>
				{
					Destroy(_busterTalk.gameObject);
				});
			}
		}

		/// <summary>
		/// The order matters. The sound plays before the text timing is computed, because that
		/// timing reads _activeSoundClip, and auto-progress is set up before _interruptable is
		/// derived from it. Image, character and text appear only when the tutorial-text setting is
		/// "1" or the step forces subtitles; sound, target pulse and timing apply either way.
		/// </summary>
		public void ShowTutorialStep(TutorialStep currentStep, bool fadeIn, object[] tutorialParams, bool isLooping = false, bool repeatLastStepOnly = true)
		{
			_active = true;
			_nextInteractionTime = DateTime.Now.AddSeconds(INPUT_DELAY);
			Clear();
			_currentStep = currentStep;

			if (currentStep.IsScreenDimmed)
			{
				_vignetteView.gameObject.SetActive(true);
				SetupVignette(currentStep.GetHighlightTarget(), fadeIn);
			}
			else
			{
				_vignetteView.gameObject.SetActive(false);
			}

			if (PersistanceSystem.GetValueFor(PersistanceKey.TUTORIAL_TEXT_ENABLED) == "1" || currentStep.ForceSubtitlesShow)
			{
				if (currentStep.HasAnImage)
				{
					ShowImage(currentStep.GetImage(), _imageGroup);
				}
				if (currentStep.HasGAFAnimation)
				{
					ShowGAFAnimation();
				}
				if (currentStep.HasText)
				{
					ShowText(currentStep.GetText(), tutorialParams);
				}
			}

			if (currentStep.HasSound)
			{
				PlaySound(currentStep.GetSound(), tutorialParams);
			}

			if (currentStep.HasAnimatedTarget)
			{
				AnimateObject(string.Format(currentStep.GetAnimatedTargetName(), tutorialParams), isLooping);
			}
			
			if (currentStep.HasTimedProgression)
			{
				_autoProgress = true;
				_autoProgressRoutine = AutoProgressAfterDelay(currentStep.GetAutoProgressTime());
				StartCoroutine(_autoProgressRoutine);
			}

			// Example: a timed step that is not interruptable sets _autoProgress, so clicks are
			// ignored until the coroutine dismisses it; an untimed step is clickable after the
			// input delay.
			_interruptable = currentStep.IsInterruptable || !_autoProgress;

			if (currentStep.HasText)
			{
				// Show text for a minimal amount of time according to its sound. Only shown for 3 sec if no sound or if the sound file is missing
				float textTime;
				if(currentStep.HasSound)
				{
					if (_activeSoundClip != null)
					{
						textTime = _activeSoundClip.length;
					}
					else
					{
						Debug.LogWarning("[TutorialView] activeSoundClip Missing !");
						textTime = 3.0f;
					}
				}
				else
				{
					textTime = 3.0f;
				}

				// Timed steps hide their text in AutoProgressAfterDelay, using the step's progress
				// time instead of textTime.
				if (!currentStep.HasTimedProgression)
				{
					_hideTextRoutine = HideText(textTime);
					StartCoroutine(_hideTextRoutine);
				}
			}
		}

		/// <summary>
		/// Builds the string by concatenation. The highlight rect is always present, while the
		/// image and text entries appear only when their groups are active, e.g.
		/// {"highlight":{"rect":{...}},"text":{"message":"key","rect":{...}}}.
		/// </summary>
		public string ExportCurrentStep()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("{\"highlight\":{" + SerializeRectTransform(_vignetteView.Highlight.rectTransform) + "}");

			if (_imageGroup.gameObject.activeSelf)
			{
				sb.Append(",\"image\":{" + SerializeRectTransform(_imageGroup) + "}");
			}

			if (_messageGroup.gameObject.activeSelf)
			{
				sb.Append(",\"text\":{\"message\":\"" + _messageText.Key + "\"," + SerializeRectTransform(_messageGroup) + "}");
			}

			sb.Append("}");

			return sb.ToString();
		}

		private string SerializeRectTransform(RectTransform rectTransform)
		{
			// Writes anchorMin as x,y and the anchor span as w,h; anchors (0.25,0.5) to (0.75,1)
			// give x 0.25, y 0.5, w 0.5, h 0.5.
			Vector2 size = rectTransform.anchorMax - rectTransform.anchorMin;
			return "\"rect\":{" + string.Format("\"x\":{0},\"y\":{1},\"w\":{2},\"h\":{3}", rectTransform.anchorMin.x, rectTransform.anchorMin.y, size.x, size.y) + "}";
		}

		/// <summary>
		/// Hides the text box and swings the character away after the delay, then clears its own
		/// handle so Clear does not try to stop a finished routine.
		/// </summary>
		private IEnumerator HideText(float hideDelay)
		{
			yield return new WaitForSeconds(hideDelay);

			_messageGroup.gameObject.SetActive(false);
			HideGAFAnimation();

			_hideTextRoutine = null;
		}

		/// <summary>
		/// Starts a text hide with the same delay, then waits that delay plus one second when the
		/// step has a character, so the character outlasts the text. For a 4-second step with a
		/// character, the text hides at 4s and the step is dismissed at 5s.
		/// </summary>
		private IEnumerator AutoProgressAfterDelay(float delay)
		{
			_hideTextRoutine = HideText(delay);
			StartCoroutine(_hideTextRoutine);

			// Show GIF a little longer than the text if it exists
			if (_currentStep.HasGAFAnimation)
			{
				delay += 1.0f; // For the speaking GIF
			}

			yield return new WaitForSeconds(delay);

			// Cleared before the callback, because the handler may show the next step, whose Clear
			// would otherwise stop this same routine.
			_autoProgress = false;
			_autoProgressRoutine = null;

			OnDismissPressed();
		}
	}
}

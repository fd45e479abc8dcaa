/*
 * Builds and drives the grabber controls. Setup instantiates the claw button and the claw, using
 * seasonal replacements where they exist. Enable wires the buttons, measures the drag bar and
 * centres the drag handle. UpdateUI then tweens the claw group and the handle toward the first
 * touch, according to the current drag mode. ToggleDragging switches mode and the drag sounds, and
 * pressing the claw button ends dragging and starts the grab; both are ignored while the claw is
 * busy.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GrabberUI : MonoBehaviour
{
  public const float DRAG_SPEED = 0.2f;

  [SerializeField]
  private GameObject _clawPrefab;
  [SerializeField]
  private Transform _clawGroup;
  [SerializeField]
  private GrabberButton _dragButton;
  [SerializeField]
  private GrabberButton _barButton;
  [SerializeField]
  private Sprite _dragUpSprite;
  [SerializeField]
  private Sprite _dragDownSprite;
  [SerializeField]
  private GameObject _clawButtonPrefab;
  [SerializeField]
  private RectTransform _clawButtonTarget;
  [SerializeField]
  private Canvas _canvas;
  [SerializeField]
  private Button _pauseButton;

  [Header("Audio")]
  [SerializeField]
  private AudioClip _dragStartSound;
  [SerializeField]
  private AudioClip _dragLoopSound;
  [SerializeField]
  private AudioClip _dragEndSound;
  [SerializeField]
  private AudioClip _clawDropSound;
  [SerializeField]
  private AudioClip _clawButtonSound;

  private bool _dragging;
  private RectTransform[] _buttonRects;
  private Vector2 _dragButtonPosition;
  private float _barWidth;
  private float _dragButtonOffset;
  private float _dragBarMin;
  private float _dragBarMax;
  private IEnumerator _loopSoundRoutine;

  private DragMode _dragMode = DragMode.NONE;
  private Button _clawButton;
  private GrabberClaw _claw;

  public void Setup(GrabberMiniGame game)
  {
    GameObject clawButtonPrefab = SeasonalEventManager.Instance.GetReplacementPrefab(_clawButtonPrefab);

    _clawButton = Instantiate(clawButtonPrefab).GetComponent<Button>();
    _clawButton.transform.SetParent(_clawButtonTarget, false);

    _clawPrefab = SeasonalEventManager.Instance.GetReplacementPrefab(_clawPrefab);
    _claw = Instantiate(_clawPrefab).GetComponent<GrabberClaw>();
    _claw.transform.SetParent(_clawGroup, false);
    _claw.Setup(game);
  }

  public void Enable()
  {
    _pauseButton.enabled = true;
    _clawButton.enabled = true;
    // Disable removes only this listener. The drag listeners added below stay attached, so each
    // Enable adds another set.
    _clawButton.onClick.AddListener(OnDownPressed);

    // Pressing either the handle or the bar starts BUTTON mode, and releasing it ends that mode.
    _dragButton.onPointerDown.AddListener(delegate () { ToggleDragging(DragMode.BUTTON); });
    _dragButton.onPointerUp.AddListener(delegate () { ToggleDragging(DragMode.NONE); });
    _barButton.onPointerDown.AddListener(delegate () { ToggleDragging(DragMode.BUTTON); });
    _barButton.onPointerUp.AddListener(delegate () { ToggleDragging(DragMode.NONE); });

    _buttonRects = new RectTransform[] {
      _clawButton.GetComponent<RectTransform>(),
      _pauseButton.GetComponent<RectTransform>(),
      _dragButton.rectTransform,
      _barButton.rectTransform
    };

    _claw.enabled = true;

    // _barWidth is in screen pixels, matching the touch positions in UpdateUI. For example, a
    // scale factor of 2, a bar 500 wide and a handle 100 wide give a _barWidth of 1000, an offset
    // of 44, a min of 64, a max of 1034 and a starting handle x of 50 + 485 = 535.
    _barWidth = _canvas.scaleFactor * _barButton.rectTransform.rect.width;
    _dragButtonOffset = _dragButton.rectTransform.rect.width * 0.44f;
    _dragBarMin = _barWidth * 0.02f + _dragButtonOffset;
    _dragBarMax = _barWidth * 0.99f + _dragButtonOffset;
    _dragButtonPosition = new Vector2(_dragButton.rectTransform.sizeDelta.x / 2 + (_dragBarMax - _dragBarMin) / 2, _dragButton.rectTransform.anchoredPosition.y);
    _dragButton.rectTransform.anchoredPosition = _dragButtonPosition;
  }

  public void Disable()
  {
    _clawButton.enabled = false;
    _clawButton.onClick.RemoveListener(OnDownPressed);

    _claw.enabled = false;
  }

  public RectTransform[] GetButtonRects()
  {
    return _buttonRects;
  }

  public void ToggleDragging(DragMode dragMode)
  {
    if (_claw.IsBusy == false)
    {
      // The up sprite shows when released and the down sprite while dragging.
      _dragButton.sprite = dragMode == DragMode.NONE ? _dragUpSprite : _dragDownSprite;

      if (dragMode == DragMode.NONE)
      {
        if (_loopSoundRoutine != null)
        {
          StopCoroutine(_loopSoundRoutine);
        }

        Singleton<EventManager>.Instance.TriggerEvent(new StopLoopingSfxEvent());

        // The end sound plays only when a drag was actually in progress.
        if (_dragMode != DragMode.NONE)
        {
          Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _dragEndSound, 0.6f));
        }
      }
      else
      {
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _dragStartSound, 0.6f));

        // The loop sound starts after DRAG_SPEED seconds. Releasing before then stops the routine,
        // so the sound never plays.
        _loopSoundRoutine = PlayClawLoopSound();
        StartCoroutine(_loopSoundRoutine);


      }

      _dragMode = dragMode;
    }
  }

  /**
   * Movement should be done in Update so it can go smoothly
   * we need to stop the clawGroup from moving when the claw is busy.
   * we also need to update the bar when it's in the button drag mode
   **/
  public void UpdateUI()
  {

    if (!_claw.IsBusy)
    {
      // Only the first touch is read; mouse input is not used here.
      if (Input.touchCount > 0)
      {
        Vector3 touchPosition = Input.touches[0].position;

        if (_dragMode == DragMode.BUTTON)
        {
          // The position is clamped in pixels and then shifted by the offset. With the numbers
          // above, a touch at x 10 places the handle at 64 − 44 = 20.
          _dragButtonPosition.x = Mathf.Clamp(touchPosition.x, _dragBarMin, _dragBarMax) - _dragButtonOffset;
          _dragButton.rectTransform.DOAnchorPos(_dragButtonPosition, DRAG_SPEED);
          // This is the fraction along the bar: a touch at x 500 on a 1000-pixel bar gives 0.5,
          // the viewport centre. It is clamped to the range 0 to 1 before conversion.
          float barPosition = touchPosition.x / _barWidth;
          _clawGroup.transform.DOMoveX(Camera.main.ViewportToWorldPoint((Vector2)new Vector2(Mathf.Clamp(barPosition, 0, 1), 0)).x, DRAG_SPEED);
        }
        else if (_dragMode == DragMode.POINTER)
        {
          // The claw follows the touch's world x directly, and the handle is placed at the same
          // fraction of the bar by lerping over the viewport x.
          var ray = Camera.main.ScreenToWorldPoint(touchPosition);
          _clawGroup.transform.DOMoveX(ray.x, DRAG_SPEED);

          var viewPoint = Camera.main.ScreenToViewportPoint(touchPosition);
          _dragButtonPosition.x = Mathf.Lerp(_dragBarMin, _dragBarMax, viewPoint.x) - _dragButtonOffset;
          _dragButton.rectTransform.DOAnchorPos(_dragButtonPosition, DRAG_SPEED);
        }
      }
    }
  }

  private void OnDownPressed()
  {
    if (_claw.IsBusy == false)
    {
      AppUtils.CreateShrinkAnim(_clawButton.transform, DRAG_SPEED);
      // Dragging is ended first, so the loop sound stops before the grab.
      ToggleDragging(DragMode.NONE);
      Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _clawButtonSound, 0.6f));
      Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _clawDropSound, 0.6f));
      _claw.PlayGrabAnimation();
    }
  }

  private IEnumerator PlayClawLoopSound()
  {
    yield return new WaitForSeconds(DRAG_SPEED);

    Singleton<EventManager>.Instance.TriggerEvent(new PlayLoopingSfxEvent(_dragLoopSound, 0.5f));
    // Cleared so that ToggleDragging only stops a routine that is still waiting.
    _loopSoundRoutine = null;
  }
}

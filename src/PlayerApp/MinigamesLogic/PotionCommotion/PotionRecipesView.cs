/*
 * Cauldron behaviour for the shaking step. PrepareForShake lifts the cauldron and stores its
 * airborne position. WaitForPlayerShake arms swipe and/or device-tilt checks, which Update polls
 * and each of which adds shakes. At 30 shakes the cauldron returns to the airborne spot and the
 * coffee-cup animation starts. When the receiver reports "PotionCreationFinished", the stored
 * callback runs. DropCauldronOnFloor sends the cauldron back to its ground position and resets the
 * counters. The calls go in this order: prepare, wait, then drop.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CauldronView : MonoBehaviour
{
    /// <summary>
    /// This is the total number of shakes needed, counted from swipes and tilts together.
    /// </summary>
    private const int SHAKE_AMOUNT_NEEDED = 30;
    /// <summary>
    /// This is the pointer travel, in screen pixels, that counts as one swipe shake.
    /// </summary>
    private const float SWIPE_SHAKE_MAGNITUDE = 100f;
    private const float DEVICE_SHAKE_SPEED = 1.2f;
    /// <summary>
    /// This is the half-width of the allowed horizontal range in world units. It also sets the tilt
    /// needed per shake: 2 × 3.87 = 7.74 of accumulated |acceleration.x|.
    /// </summary>
    private const float DEVICE_SHAKE_CAULDRON_MAX_MOVE = 3.87f;
    private const float CAULDRON_AIRLIFT_POS_Y = 1.8f;

    [SerializeField] private Animator _cauldronMagicAnimator;
    [SerializeField] private Animator _cauldronCoffeeAnimator;
    [SerializeField] private BoxCollider2D _boxCollider2D;
    [SerializeField] private PotionCommotionSoundController _soundController;
    [SerializeField] private AnimationEventReciever _eventReciever;
    [SerializeField] private FireView _fireView;
    [SerializeField] private SpriteRenderer _cauldronTopSpriteRenderer;

    private Vector3 _groundStartPostion;
    private Vector3 _airStartPostion;

    private int _shakeRecorded = 0;
    private System.Action _shakeFinishedCallback;
    private bool _checkForSwipeShake = false;
    private bool _checkForDeviceShake = false;
    private bool _isDragging = false;
    private Vector3 _mouseStartPoint;
    private float _deviceShakeAmount;

    public void Awake()
    {
        _shakeRecorded = 0;
        _checkForSwipeShake = false;
        _checkForDeviceShake = false;
        _isDragging = false;

        // The ground position is captured once here, and DropCauldronOnFloor returns the cauldron
        // to it.
        _groundStartPostion = transform.position;
        _cauldronMagicAnimator.SetBool("magicOn", false);
        _cauldronCoffeeAnimator.SetBool("coffeeCupDown", false);
        ResetCauldronLayerPosition();

        // The listener is removed in OnDestroy.
        _eventReciever.AddEventListener("PotionCreationFinished", OnPotionCreationFinished);
    }

    public void SetCauldronLayerPositionForIngredientsDrop()
    {
        _cauldronTopSpriteRenderer.sortingLayerName = "Foreground";
        // The sorting order stays 15 in both states; only the layer changes.
        _cauldronTopSpriteRenderer.sortingOrder = 15;

        _fireView.SetLayerPositionForIngredientsDrop();
    }

    public void ResetCauldronLayerPosition()
    {
        _cauldronTopSpriteRenderer.sortingLayerName = "Default";
        _cauldronTopSpriteRenderer.sortingOrder = 15;

        _fireView.ResetLayerPosition();
    }

    public void PrepareForShake(System.Action onAnimFinished)
    {
        _cauldronMagicAnimator.SetBool("magicOn", true);
        transform.DOLocalMoveY(CAULDRON_AIRLIFT_POS_Y, 1.5f).SetEase(Ease.Linear).OnComplete(() => 
        {
            // The airborne position is taken after the lift finishes, and RecenterCauldronInAir
            // moves back to it.
            _airStartPostion = transform.position;
            onAnimFinished();
        });
    }

    public void WaitForPlayerShake(System.Action shakeFinishedCallback, bool allowSwipeShake = true, bool allowDeviceShake = true)
    {
        // The counters are reset on each call; every input allowed here is polled until
        // CheckShakeCount clears both flags.
        _shakeFinishedCallback = shakeFinishedCallback;
        _shakeRecorded = 0;
        _deviceShakeAmount = 0;
        if (allowSwipeShake) _checkForSwipeShake = true;
        if (allowDeviceShake) _checkForDeviceShake = true;
    }

    public void Update()
    {
        if (_checkForSwipeShake) ProcessCauldronSwipeShake();
        if (_checkForDeviceShake) ProcessCauldronDeviceShake();
    }

    private void ProcessCauldronDeviceShake()
    {
        float move = Input.acceleration.x;
        // At the left edge negative tilt is zeroed, and at the right edge positive tilt is zeroed.
        // The edge check comes before the move, so one frame's step can pass the limit.
        if (transform.position.x <= -DEVICE_SHAKE_CAULDRON_MAX_MOVE)
        {
            if (move < 0) move = 0;
        }
        else if (transform.position.x >= DEVICE_SHAKE_CAULDRON_MAX_MOVE && move > 0)
        {
            move = 0;
        }

        // Zeroed tilt adds nothing. At a steady 0.5, each frame moves 0.6 units and 16 frames pass
        // 7.74 (8.0), counting one shake.
        _deviceShakeAmount += Mathf.Abs(move);
        transform.Translate(move * DEVICE_SHAKE_SPEED, 0, 0);

        if (_deviceShakeAmount >= (DEVICE_SHAKE_CAULDRON_MAX_MOVE * 2))
        {
            _deviceShakeAmount = 0;
            _shakeRecorded++;
            CheckShakeCount();
        }

    }

    private void ProcessCauldronSwipeShake()
    {
        // A drag starts only when the press lands on the collider, and the release ends it.
        if (Input.GetMouseButtonDown(0) && !_isDragging)
        {
            if (IsMouseOverCauldron())
            {
                _isDragging = true;
                _mouseStartPoint = Input.mousePosition;
            }
        }
        else if (Input.GetMouseButtonUp(0) && _isDragging)
        {
            _isDragging = false;
        }

        if (_isDragging)
        {
            Vector3 mousePositionInWorld = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mousePositionInWorld.z = 0f;
            // While dragging, the cauldron follows the pointer at z 0.
            transform.position = mousePositionInWorld;

            CalculateMoveByDragAmount();
        }
    }

    private bool IsMouseOverCauldron()
    {
        Vector2 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        return _boxCollider2D != null && _boxCollider2D.OverlapPoint(mousePos);
    }

    private void CalculateMoveByDragAmount()
    {
        // Each stretch of more than 100 px from the last counted point adds one shake and moves
        // that point, so a long continuous drag counts several shakes.
        if ((_mouseStartPoint - Input.mousePosition).magnitude > SWIPE_SHAKE_MAGNITUDE)
        {
            _mouseStartPoint = Input.mousePosition;
            _shakeRecorded++;
            CheckShakeCount();
        }
    }

    private void CheckShakeCount()
    {
        // The shake sound gets the current count on every shake, before the threshold check.
        _soundController.ShakeSound(_shakeRecorded);

        if (_shakeRecorded >= SHAKE_AMOUNT_NEEDED)
        {
            // Clearing both flags stops Update from polling either input.
            _checkForSwipeShake = false;
            _checkForDeviceShake = false;
            RecenterCauldronInAir();
        }
    }

    private void RecenterCauldronInAir()
    {
        transform.DOMove(_airStartPostion, 0.5f).SetEase(Ease.OutExpo).OnComplete(() =>
        {
            // The tutorial ends and the coffee cup comes down only once the cauldron is back in
            // place.
            EventManager.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());
            _cauldronCoffeeAnimator.SetBool("coffeeCupDown", true);
        });
    }

    private void OnPotionCreationFinished()
    {
        _cauldronCoffeeAnimator.SetBool("coffeeCupDown", false);
        // This runs the callback stored by WaitForPlayerShake.
        _shakeFinishedCallback();
    }

    public void DropCauldronOnFloor()
    {
        _soundController.DropCauldronSound();
        // The fall tween is not awaited; the magic stops and Reset runs at once.
        transform.DOMove(_groundStartPostion, 0.5f).SetEase(Ease.InExpo);

        _cauldronMagicAnimator.SetBool("magicOn", false);

        Reset();
    }

    public void StopMagic()
    {
        _cauldronMagicAnimator.SetBool("magicOn", false);
    }

    private void Reset()
    {
        ResetCauldronLayerPosition();

        _cauldronMagicAnimator.SetBool("magicOn", false);
        _cauldronCoffeeAnimator.SetBool("coffeeCupDown", false);
        _shakeRecorded = 0;
        // Both counters restart so the next WaitForPlayerShake begins from zero.
        _deviceShakeAmount = 0;
        _isDragging = false;
    }

    private void OnDestroy()
    {
        _eventReciever.RemoveEventListener("PotionCreationFinished", OnPotionCreationFinished);
    }
}

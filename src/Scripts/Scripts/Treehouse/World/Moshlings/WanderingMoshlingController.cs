/*
 * Drives one moshling in the treehouse. Load brings in its view, synchronously or asynchronously
 * behind a loading spinner, then HandleMoshlingLoaded attaches the drag controller, shows any need
 * bubble and starts an endless random wander loop. The _busy flag is shared by that loop, need
 * requests, clicks, moves and some potions, and stops wandering while set. At most one potion
 * effect is held at a time and is ticked from Update until it expires.
 */
using System;
using System.Collections;
using GAF.Core;
using UnityEngine;
using DG.Tweening;

public class WanderingMoshlingController : MonoBehaviour
{
    public int layerIndex { get; private set; }
    /// <summary>
    /// Seconds of travel per world unit: a 4-unit walk at 0.5 takes 2 seconds.
    /// </summary>
    public float moveSpeedModifier = 0.5f;

    /// <summary>
    /// Exclusive upper bound of the integer wait range, so the default gives pauses of 3 to 9
    /// seconds.
    /// </summary>
    public int maxWaitTime = 10;

    [SerializeField] private GameObject _feedBubblePrefab;
    [SerializeField] private GameObject _cleanBubblePrefab;
    [SerializeField] private MoshlingLoadingSpinner _loadingSpinner;
    [SerializeField] private AudioClip _toughtBubbleAudio;
    private GameObject _feedBubbleInstance;
    private GameObject _cleanBubbleInstance;
    private MoshlingView _moshlingView;
    private Tweener _tween;
    /// <summary>
    /// World x of the right screen edge minus the collider's half width; MoveRight uses it as the
    /// right limit and MoveLeft its negative as the left.
    /// </summary>
    private float _maxDistance;
    /// <summary>
    /// While true the wander loop skips its turn.
    /// </summary>
    private bool _busy;
    private int _dirtSpawnCounter;
    private TreehouseModel _treehouseModel;
    private MoshlingModel _moshlingModel;
    private AbstractPotion _currentPotionEffect;
    private AudioClip _potionDrink;
    private RuntimeAnimatorController _flyingAnimation;
    private MoshlingAsynchLoader _moshlingAsynchLoader;
    private MoshlingDragController _moshlingDragController;

    /// <summary>
    /// Reflects the model's current need, whether or not a bubble is shown.
    /// </summary>
    public bool isHungry => _moshlingModel.moshlingNeed == MoshlingNeed.HUNGRY;
    public bool isDirty => _moshlingModel.moshlingNeed == MoshlingNeed.DIRTY;

    /// <summary>
    /// Before the view has loaded this falls back to the controller's own transform.
    /// </summary>
    public Transform GetMoshlingTransform()
    {
        if (_moshlingView != null)
        {
            return _moshlingView.gameObject.transform;
        }

        return transform;
    }
    public ItemModel foodRequested { get; private set; }
    public bool isFavorite { get; private set; }

    /// <summary>
    /// startPoint becomes the layer index later passed to SetLayer; the same 0.0125 argument is
    /// used on both load paths.
    /// </summary>
    public void Load(MoshlingModel moshlingModel, int startPoint, Vector3 startPosition, TreehouseModel treehouseModel, RuntimeAnimatorController flyingAnimation, bool isFavorite,
        bool loadAsynch = true)
    {
        this.isFavorite = isFavorite;
        _moshlingModel = moshlingModel;
        _treehouseModel = treehouseModel;
        _flyingAnimation = flyingAnimation;
        layerIndex = startPoint;
        transform.position = startPosition;

        if (loadAsynch)
        {
            _loadingSpinner.gameObject.SetActive(true);
            _moshlingAsynchLoader = MoshlingLoader.LoadAsynch(
                moshlingModel.moshlingInfo.filename, 
                transform, 
                0.0125f,
                (MoshlingView moshlingView) =>
                {
                    _moshlingView = moshlingView;
                    _loadingSpinner.gameObject.SetActive(false);
                    HandleMoshlingLoaded();
                    // Clearing the loader after completion stops Destroy from cancelling a load
                    // that has already finished.
                    _moshlingAsynchLoader = null;
                });
            _loadingSpinner.Setup(_moshlingAsynchLoader, moshlingModel.moshlingInfo);
        }
        else
        {
            _moshlingView = MoshlingLoader.Load(moshlingModel.moshlingInfo.filename, transform, 0.0125f).GetComponent<MoshlingView>();
            HandleMoshlingLoaded();
        }
    }

    private void HandleMoshlingLoaded()
    {
        GameObject moshling = _moshlingView.gameObject;
        var moshlingSettings = moshling.GetComponent<GAFBakedMovieClip>().settings;
        moshlingSettings.pivotOffset = new Vector2(moshlingSettings.pivotOffset.x, moshlingSettings.pivotOffset.y * 0.5f);

        // The emoshi view is added only for a favourite moshling while IsVisiting is false.
        if (isFavorite && _treehouseModel.IsVisiting == false)
        {
            _moshlingView.AddEmoshiView();
        
            if (_treehouseModel.needsActive) {
                _moshlingView.ShowEmoshiViewMood(1f);
            }
        }

        _moshlingView.SetLayer(layerIndex, "Foreground");
        _moshlingDragController = moshling.AddComponent<MoshlingDragController>();
        _moshlingDragController.Init(_moshlingView, _moshlingModel, _flyingAnimation);

        // Needs the collider that Init just created, so it must follow the drag controller setup.
        _maxDistance = Camera.main.ViewportToWorldPoint(Vector2.one).x -
                       _moshlingDragController.Getcollider().bounds.extents.x;

        Resources.UnloadUnusedAssets();

        if (_treehouseModel.needsActive && _treehouseModel.IsVisiting == false) {
            ShowNeeds();
        }

        // The loop reads _moshlingView without a null check, so it starts only here, once the view
        // exists.
        StartCoroutine(ChangeBehaviour());
    }

    private void ShowNeeds()
    {
        if (_moshlingView != null)
        {
            var moshlingNeed = _moshlingModel.moshlingNeed;
            if (moshlingNeed == MoshlingNeed.HUNGRY)
            {
                RequestFood();
            }
            else if (moshlingNeed == MoshlingNeed.DIRTY)
            {
                RequestCleaning();
            }
        }
    }

    /// <summary>
    /// _busy is set before the null check, so the moshling stops wandering even when no food is
    /// requested and no bubble appears.
    /// </summary>
    private void RequestFood()
    {
        _busy = true;
        foodRequested = _moshlingModel.foodRequested;
        if (foodRequested != null)
        {
            _feedBubbleInstance = CreateNeedBubble(_feedBubblePrefab);
            _feedBubbleInstance.GetComponent<FeedBubbleView>()
                .SetFoodImage(ItemLoader.GetSprite(foodRequested.GetSpriteFilePath()));
            // Each shown food request lowers the treehouse's available food.
            _treehouseModel.ReduceAvailableFood();

            EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _toughtBubbleAudio, 1));
            EventManager.Instance.TriggerEvent(new MoshlingAudioEvent(MoshlingAudioClipEnum.Hungry));
        }
    }

    private void RequestCleaning()
    {
        _busy = true;
        _cleanBubbleInstance = CreateNeedBubble(_cleanBubblePrefab);
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _toughtBubbleAudio, 1));
    }

    /// <summary>
    /// Any item satisfies a favourite moshling or one with no request; otherwise the ids must
    /// match, e.g. a request for 42 refuses item 7 and keeps the bubble. A true result clears _busy
    /// even when no bubble existed; the tutorial event fires only when one is removed.
    /// </summary>
    public bool TryFeed(int itemID)
    {
        if (isFavorite || foodRequested == null || foodRequested.itemID == itemID)
        {
            _busy = false;
            if (_feedBubbleInstance != null)
            {
                EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_treehouse_request_complete", null));
                Destroy(_feedBubbleInstance);
                _feedBubbleInstance = null;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Always clears _busy, but reports success only while the model is still dirty and the clean
    /// bubble exists, which is then removed.
    /// </summary>
    public bool HandleClean()
    {
        _busy = false;
        if (_moshlingModel.moshlingNeed == MoshlingNeed.DIRTY && _cleanBubbleInstance != null)
        {
            Destroy(_cleanBubbleInstance);
            _cleanBubbleInstance = null;
            return true;
        }

        return false;
    }

    private void Update()
    {
        // DOTween's Kill skips OnComplete, so the move's own reset of _busy never runs and it is
        // cleared here; the wander loop still waits while the view reports busy.
        if (_moshlingView != null && _moshlingView.isBusy)
        {
            _tween.Kill();
            _busy = false;
        }

        if (_currentPotionEffect != null)
        {
            // Ticked once per frame, which is what counts down the potion's frame timer.
            _currentPotionEffect.UpdateEffects();
        }
    }

    public void ForceIdle()
    {
        _tween.Kill();
        _busy = false;
        if (_moshlingView != null)
        {
            _moshlingView.ChangeAnimation(MoshlingAnimation.IDLE);
        }
    }

    /// <summary>
    /// With a clean bubble the click starts cleaning and _busy stays set until HandleClean.
    /// Otherwise the current move stops, the food inventory opens if a feed bubble shows, music
    /// drops to 0.1 during the tap animation and returns to 0.3 afterwards; the animation's
    /// callback is what clears _busy.
    /// </summary>
    public void HandleClick()
    {
        Debug.Log("[WanderingMoshlingController] HandleClick");
        // cleaning
        if (_cleanBubbleInstance != null)
        {
            _busy = true;
            _tween.Kill();
            EventManager.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());
            EventManager.Instance.TriggerEvent(new StartCleaningEvent());
        }
        else
        {
            // feeding
            _busy = true;
            _tween.Kill();
            if (_feedBubbleInstance != null)
            {
                EventManager.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());
                EventManager.Instance.TriggerEvent(new ChangeInventoryEvent(InventoryType.FOOD));
            }

            EventManager.Instance.TriggerEvent(new ChangeMusicVolumeEvent(0.1f, 0.5f));
            if (_moshlingView != null)
            {
                _moshlingView.PlayTapAnimation(() =>
                {
                    if (isFavorite)
                    {
                        EventManager.Instance.TriggerEvent(new MoshlingAudioEvent(MoshlingAudioClipEnum.Giggle));
                    }
                    _busy = false;
                    EventManager.Instance.TriggerEvent(new ChangeMusicVolumeEvent(0.3f, 0.5f));
                }, 0.7f);
            }
        }
    }

    public bool HitTest(Vector3 point)
    {
        // The view is tested first; a need bubble only counts when the view itself was missed.
        bool result = _moshlingView != null && AppUtils.IsPositionOverTarget(point, _moshlingView.gameObject);
        if (result == false)
        {
            if (_cleanBubbleInstance != null)
            {
                result = AppUtils.IsPositionOverTarget(point, _cleanBubbleInstance);
            }

            if (_feedBubbleInstance != null)
            {
                result = AppUtils.IsPositionOverTarget(point, _feedBubbleInstance);
            }
        }

        return result;
    }

    public void ToggleRigidBodySimulated(bool isSimulated)
    {
        if (_moshlingDragController != null) {
            _moshlingDragController.ToggleRigidBodySimulated(isSimulated);
        }
    }

    public void StartDragging()
    {
        if (_moshlingDragController != null)
        {
            _moshlingDragController.StartDragging();
        }
    }

    public void HandleDragging()
    {
        if (_moshlingDragController != null)
        {
            _moshlingDragController.HandleDragging();
        }
    }

    /// <summary>
    /// After a 3 to maxWaitTime-1 second pause, an idle moshling rolls a value in 0..1: above 0.75
    /// it walks left, above 0.5 right, otherwise it stays; e.g. 0.6 walks right. It then starts a
    /// new copy of itself, so the loop runs for the component's lifetime.
    /// </summary>
    private IEnumerator ChangeBehaviour()
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(3, maxWaitTime));

        // Handle behaviour loop
        if (_moshlingView.isBusy == false && _busy == false)
        {
            float chance = UnityEngine.Random.value;
            if (chance > 0.5f)
            {
                _busy = true;
                if (chance > 0.75f)
                {
                    MoveLeft();
                }
                else
                {
                    MoveRight();
                }
            }
        }

        StartCoroutine(ChangeBehaviour());
    }

    public void DoAPoo()
    {
        // Shifts the drop half a sprite width toward the room centre and half a height down; at x
        // 3 with a 2 by 4 sprite and y 1 the drop lands at (2, -1).
        var dropPos = transform.position;
        Vector3 spriteBounds = GetComponentInChildren<GAF.Core.GAFBakedMovieClip>().cachedRenderer.bounds.size;

        // This fixes the edge case issue where a moshling is overlapping with the corner wall this resulting in a bug where the poop spawns 
        // on the other side of the wall
        if (transform.position.x > 0)
        {
            dropPos.x -= spriteBounds.x / 2;
        }
        else
        {
            dropPos.x += spriteBounds.x / 2;
        }
        dropPos.y -= spriteBounds.y / 2;

        EventManager.Instance.TriggerEvent(new MoshlingDropItemEvent(dropPos, false));
    }

    private void MoveLeft()
    {
        _moshlingView.ChangeAnimation(MoshlingAnimation.LEFT);
        // Target is anywhere between the left limit and the current x; e.g. from x 1 to -3 is 4
        // units, taking 2 seconds at the default modifier.
        float xPosition = UnityEngine.Random.Range(-_maxDistance, transform.position.x);
        float travelTime = CalculateMoveSpeed(Mathf.Abs(xPosition - transform.position.x));
        _tween = transform.DOMoveX(xPosition, travelTime).SetEase(Ease.Linear).OnComplete(() =>
        {
            // Only reached when the move finishes without being killed.
            _moshlingView.ChangeAnimation(MoshlingAnimation.IDLE);
            _busy = false;
        });
    }

    private void MoveRight()
    {
        _moshlingView.ChangeAnimation(MoshlingAnimation.RIGHT);
        // Mirror of MoveLeft between the current x and the right limit.
        float xPosition = UnityEngine.Random.Range(transform.position.x, _maxDistance);
        float travelTime = CalculateMoveSpeed(Mathf.Abs(transform.position.x - xPosition));
        _tween = transform.DOMoveX(xPosition, travelTime).SetEase(Ease.Linear).OnComplete(() =>
        {
            _moshlingView.ChangeAnimation(MoshlingAnimation.IDLE);
            _busy = false;
        });
    }

    private float CalculateMoveSpeed(float distance)
    {
        return distance * moveSpeedModifier;
    }

    private GameObject CreateNeedBubble(GameObject needPrefab)
    {
        var instance = Instantiate(needPrefab);
        // Parented with worldPositionStays false, so the prefab's local values place the bubble
        // relative to the view.
        instance.transform.SetParent(_moshlingView.transform, false);
        return instance;
    }

    public bool IsDragged()
    {
        return _moshlingDragController != null && _moshlingDragController.IsDragged();
    }

    public bool UsePotion(int potionID)
    {
        bool success = false;
        // Only one effect at a time: a new potion is accepted when none is held or the current one
        // has expired.
        if (_currentPotionEffect == null || _currentPotionEffect.expired)
        {
            // Ids 0 to 14 map to potion types; only ids 0 and 4 also set _busy, stopping
            // wandering. Any other id clears the held effect and fails.
            switch (potionID)
            {
                case 0: // glumpifyPotion
                    _currentPotionEffect = new GlumpifyPotion();
                    _busy = true;
                    break;
                case 1:
                    _currentPotionEffect = new TwinPeaksPotion();
                    break;
                case 2: // growPotion
                    _currentPotionEffect = new GrowPotion();
                    break;
                case 3:
                    _currentPotionEffect = new HeavyPotion();
                    break;
                case 4:
                    _currentPotionEffect = new MoonwalkPotion();
                    _busy = true;
                    break;
                case 5: // speedPotion
                    _currentPotionEffect = new SpeedPotion();
                    break;
                case 6:
                    _currentPotionEffect = new SlowPotion();
                    break;
                case 7:
                    _currentPotionEffect = new RocketPotion();
                    break;
                case 8: // fartPotion
                    _currentPotionEffect = new FartPotion();
                    break;
                case 9: // discoPotion
                    _currentPotionEffect = new DiscoPotion();
                    break;
                case 10: // springPotion
                    _currentPotionEffect = new BouncyPotion();
                    break;
                case 11:
                    _currentPotionEffect = new LovePotion();
                    break;
                case 12: // dropPotion
                    _currentPotionEffect = new GiantPoopPotion();
                    break;
                case 13: // upsidedownPotion
                    _currentPotionEffect = new UpsideDownPotion();
                    break;
                case 14: // shrinkPotion
                    _currentPotionEffect = new ShrinkPotion();
                    break;
                default:
                    _currentPotionEffect = null;
                    break;
            }

            if (_currentPotionEffect != null)
            {
                EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_potion_used_", () => new object[] {potionID}));
                // Setup applies the effect immediately; Update then ticks it until it expires.
                _currentPotionEffect.Setup(this);
                success = true;

                // The drink sound is loaded on first use and cached for later potions.
                if (_potionDrink == null)
                {
                    _potionDrink = Singleton<AssetBundleLibrary>.Instance.LoadSound(AssetBundleType.SCENES,
                        "shared_treehouse", "potion_drink");
                }

                EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _potionDrink, 1));
            }
            else
            {
                Debug.LogErrorFormat("The potion you used with ID {0} is not recognised as a valid potion!", potionID);
            }
        }
        else
        {
            EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_potion_already_on"));
            Debug.LogWarning(
                "You can't mix potions! Wait until the current one wears off! Or give it to a different Moshling!");
        }

        return success;
    }

    /// <summary>
    /// Cancels a still-pending asynchronous view load and ends any held potion without its tutorial
    /// notice.
    /// </summary>
    public void Destroy()
    {
        Debug.LogWarning("[WanderingMoshlingController]  Destroy ");
        if (_moshlingAsynchLoader != null)
        {
            _moshlingAsynchLoader.Cancel();
        }

        ForcePotionReset();
    }

    public void ForcePotionReset()
    {
        if (_currentPotionEffect != null)
        {
            _currentPotionEffect.ForceReset();
        }
    }
}

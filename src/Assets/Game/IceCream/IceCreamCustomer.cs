/*
 * Drives one pooled ice cream customer from walking in to leaving. Setup runs once to cache
 * references and add a disabled click collider. Activate resets the customer, generates a random
 * order and tweens the customer to X 0, where ShowOrder spawns the order view, enables the
 * collider and fires onOrderShown. HandleInput reports a press to the owner, which can use
 * IsCorrectOrder and GetRoxEarned. ExitShop walks the customer off, and Deactivate hands it back
 * through the removal callback.
 */
using System;
using DG.Tweening;
using UnityEngine;
using GAF.Core;
using UnityEngine.Events;

public class IceCreamCustomer : MonoBehaviour
{
    public UnityEvent onOrderShown = new UnityEvent();

    public int TargetPosition { get; private set; }
    
	public IceCreamConeModel _orderModel;

	private const float ORDER_DECREMENT_PER_SEC = 0.1f;
	private IceCreamAssetManager _assetManager;
	private IceCreamOrder _orderPrefab;
	private IceCreamOrder _orderView;
	private MoshlingView _moshlingView;
	private float _offscreenPoint;
	private float _orderTime;
	private Action<IceCreamCustomer> _onPressedCallback;
	private Action<IceCreamCustomer> _onCustomerNeedsRemovingFromPool;
	private float _maxEarnableRox;
	private Tween _movementTween;
	private bool _handlingInteraction;

	public void Setup(IceCreamAssetManager assetManager, IceCreamOrder orderPrefab, Action<IceCreamCustomer> onPressedCallback, Action<IceCreamCustomer> onCustomerNeedsRemovingFromPool)
	{
		_assetManager = assetManager;
		_orderPrefab = orderPrefab;
		_moshlingView = GetComponent<MoshlingView>();
		_onPressedCallback = onPressedCallback;
		_onCustomerNeedsRemovingFromPool = onCustomerNeedsRemovingFromPool;
		// orthographicSize times aspect is half the camera's visible width, so this start point
		// lies one unit beyond that half-width.
		_offscreenPoint = 1f + Camera.main.orthographicSize * Camera.main.aspect;
        var collider = gameObject.AddComponent<BoxCollider2D>();
        // Adjust the pivot to line the shadow with the feet
        GetComponent<GAFBakedMovieClip>().settings.pivotOffset = new Vector2(-collider.size.x / 2f, collider.size.y);
        // The pivot above reads the collider's automatic size, so it has to be computed before the
        // size is overridden here.
        collider.size = new Vector2(collider.size.x, 340);
        collider.offset = new Vector2(0, 195);
        collider.enabled = false;
	}
	
	public void Activate(IceCreamDifficultyConfig config, int targetPosition)
	{
		TargetPosition = targetPosition;
		transform.SetX(_offscreenPoint);
        // The walk time is shorter at the ends: positions 0 to 3 give 4, 6, 6 and 4 seconds.
        float walkTime = (targetPosition+1)*(4-targetPosition);
        _movementTween = transform.DOLocalMoveX(0, walkTime).OnComplete(ShowOrder);
		_moshlingView.ChangeAnimation(MoshlingAnimation.LEFT);
		GetComponent<BoxCollider2D>().enabled = false;
		GetComponent<MoshlingView>().SetLayer(-targetPosition, "Midground");
		GenerateOrder(config);
		_orderTime = 1f;
		_handlingInteraction = false;
		_maxEarnableRox = CalculateMaxEarnableRox(config);
	}

	private void Start()
	{
		_moshlingView.ChangeAnimation(MoshlingAnimation.LEFT);
	}

	public int GetRoxEarned()
	{
		// With 30 max rox and _orderTime at 1 this returns 30; an _orderTime of 0.55 would give
		// ceil(16.5) = 17.
		return Mathf.CeilToInt(_orderTime * _maxEarnableRox);
	}

	int CalculateMaxEarnableRox(IceCreamDifficultyConfig config)
	{
		return config.scorePerIceCream * _orderModel.CalculateComplexity();
	}

	void ShowOrder()
	{
		_moshlingView.ChangeAnimation(MoshlingAnimation.IDLE);
		_orderView = Instantiate(_orderPrefab);
		_orderView.transform.SetParent(transform.parent, false);
		_orderView.DisplayOrder(_assetManager, _orderModel);
		GetComponent<BoxCollider2D>().enabled = true;
		_movementTween = null;

        onOrderShown.Invoke();
	}

	public void ExitShop()
	{
		Destroy(_orderView.gameObject);
		_orderView = null;
		GetComponent<BoxCollider2D>().enabled = false;
		_moshlingView.ChangeAnimation(MoshlingAnimation.LEFT);
		_movementTween = transform.DOMoveX(-_offscreenPoint,3f).SetEase(Ease.Linear).OnComplete(Deactivate);
	}

	public void Deactivate()
	{
		if (_movementTween != null)
		{
			_movementTween.Kill();
		}
		if (_orderView != null)
		{
			Destroy(_orderView.gameObject);
			_orderView = null;
		}
		_onCustomerNeedsRemovingFromPool(this);
	}

	public bool IsCorrectOrder(IceCreamConeModel fedOrderModel)
	{
		return fedOrderModel.Equals(_orderModel);
	}

	void GenerateOrder(IceCreamDifficultyConfig config)
	{
		_orderModel = new IceCreamConeModel();
		// Integer Random.Range excludes the maximum, so IDs run from 0 to available minus one,
		// matching the asset manager's indexes. A chance of 0 never adds a sauce or topping.
		_orderModel.SetIceCream(UnityEngine.Random.Range(0, config.iceCreamsAvailable));
		
		if (config.saucesAvailable > 0 && config.chanceOfSauce > UnityEngine.Random.value)
		{
			_orderModel.SetSauce(UnityEngine.Random.Range(0, config.saucesAvailable));
		}
		
		if (config.toppingsAvailable > 0 && config.chanceOfTopping > UnityEngine.Random.value)
		{
			_orderModel.SetTopping(UnityEngine.Random.Range(0, config.toppingsAvailable));
		}
	}

	public void HandleInput()
	{
		// _handlingInteraction is reset only by Activate, so a customer reports at most one press
		// per visit, and only after its order is shown.
		if (Input.GetMouseButtonDown(0) && !_handlingInteraction && AppUtils.IsPositionOverTarget(Input.mousePosition, gameObject) && _orderView != null)
		{
			_handlingInteraction = true;
			_onPressedCallback(this);
		}
	}
}

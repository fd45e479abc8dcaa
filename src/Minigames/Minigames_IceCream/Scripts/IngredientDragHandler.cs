/*
 * Holds the one cone being built and tracks at most one drag at a time: either an ingredient
 * picked up from a spawner or a clone of the cone. The controller polls UpdateDragging each frame
 * and withholds other input while it returns true. Dropping an ingredient applies it when the cone
 * model accepts that type. Dropping the cone or tapping a customer hands the model to the release
 * callback, and the cone is reset only if that callback reports a customer took it. After every
 * cone hand-off a cone slides back in, whether or not it was accepted.
 */
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class IngredientDragHandler
{
    /// <summary>
    /// Returns true when the cone was handed to a customer, which tells the handler to clear the
    /// cone.
    /// </summary>
    public delegate bool IceCreamReleasedEvent(IceCreamConeModel coneModel);

    //iceCrem Models
    private IceCreamConeModel _iceCreamModel;
    
    private IceCreamConeView _iceCreamView;
    private IceCreamAssetManager _assetManager;
    private DraggableIngredient _draggableIngredient;
    private IceCreamConeView _selectedIceCreamView;
    private IceCreamReleasedEvent _onIceCreamGivenToCustomer;

    /// <summary>
    /// Spawners check this before starting a drag, so a new drag can't begin while an ingredient or
    /// a cone is already being dragged.
    /// </summary>
    public bool CanDragObject => _draggableIngredient == null && _selectedIceCreamView == null;

    public IngredientDragHandler(IceCreamAssetManager assetManager, IceCreamConeView iceCreamView,IceCreamReleasedEvent onIceCreamGivenToCustomer)
    {
        _assetManager = assetManager;
        _onIceCreamGivenToCustomer = onIceCreamGivenToCustomer;
        _iceCreamModel = new IceCreamConeModel();
        _iceCreamView = iceCreamView;
    }

    public void SetDraggingIngredient(DraggableIngredient draggableIngredient)
    {
        _draggableIngredient = draggableIngredient;
    }

    /// <summary>
    /// Drags a clone created under the same parent, leaving the original cone view in place on the
    /// counter.
    /// </summary>
    public void SetDraggingIceCream(IceCreamConeView iceCreamView)
    {
        _selectedIceCreamView = UnityEngine.Object.Instantiate<IceCreamConeView>(iceCreamView);
        _selectedIceCreamView.transform.SetParent(iceCreamView.transform.parent, false);
    }

    /// <summary>
    /// Ingredient drags take precedence over cone drags. The dragged object follows the mouse in
    /// world space with z forced to 0 and is enlarged (2x for an ingredient, 1.5x for the cone). On
    /// left-button release the drag is finished, and true is returned for the whole frame.
    /// </summary>
    public bool UpdateDragging()
    {
        if (_draggableIngredient != null)
        {
            var pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            pos.z = 0;
            _draggableIngredient.transform.position = pos;
            _draggableIngredient.transform.localScale = Vector2.one * 2f;
            if (Input.GetMouseButtonUp(0))
            {
                _draggableIngredient.gameObject.SetActive(false);
                // Type and id are read before the reference is cleared on the next line.
                HandleIngredientRelease(_draggableIngredient.ingredientType, _draggableIngredient.id);
                _draggableIngredient = null;
            }

            return true;
        }
        else  if (_selectedIceCreamView != null)
        {
            var pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            pos.z = 0;
            _selectedIceCreamView.transform.position = pos;
            _selectedIceCreamView.transform.localScale =  Vector2.one * 1.5f;
            if (Input.GetMouseButtonUp(0))
            {
                UnityEngine.Object.Destroy(_selectedIceCreamView.gameObject);
                //Drop on customer
                if (_onIceCreamGivenToCustomer(_iceCreamModel))
                {
                    _iceCreamModel.Reset();
                    _iceCreamView.ResetView();
                    
                }
                
                // Runs even on a miss: the unreset cone slides back in from below.
                AnimateNewConeAppear();

                _selectedIceCreamView = null;
            }

            return true;
        }

        return false;
      
    }

    /// <summary>
    /// Cancels either kind of drag without applying it and discards the cone contents. It also
    /// reactivates the cone view, which HandleCustomerTapped may have hidden.
    /// </summary>
    public void StopDragging()
    {
        if (_draggableIngredient != null)
        {
            _draggableIngredient.gameObject.SetActive(false);
            _draggableIngredient = null;
        }

        if (_selectedIceCreamView != null)
        {
            UnityEngine.Object.Destroy(_selectedIceCreamView.gameObject);
            _selectedIceCreamView = null;
        }

        _iceCreamModel.Reset();
        _iceCreamView.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shared by drag release and by a plain tap on a spawner. Each type is applied only when the
    /// model's matching Can flag allows it; otherwise the release is ignored and no sound plays.
    /// </summary>
    public void HandleIngredientRelease(IngredientType ingredientType, int ingredientID)
    {
        switch (ingredientType)
        {
            case IngredientType.ICE_CREAM:

                if (_iceCreamModel.CanSetIceCream)
                {
                    _iceCreamModel.SetIceCream(ingredientID);
                    _iceCreamView.SetIceCream(_assetManager.GetPlacedIceCream(ingredientID));

                    var audioClip = AssetBundleLibrary.Instance.LoadSound(AssetBundleType.SCENES, "shared_icecream", "ScoopDown");
                    EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, audioClip));
                }

                break;
            case IngredientType.SAUCE:
                if (_iceCreamModel.CanSetSauce)
                {
                    _iceCreamModel.SetSauce(ingredientID);
                    _iceCreamView.SetSauce(_assetManager.GetPlacedSauce(ingredientID));
                    var audioClip = AssetBundleLibrary.Instance.LoadSound(AssetBundleType.SCENES, "shared_icecream", "SauceDown");
                    EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, audioClip));
                }

                break;
            case IngredientType.TOPPING:
                if (_iceCreamModel.CanSetTopping)
                {
                    _iceCreamModel.SetTopping(ingredientID);
                    _iceCreamView.SetTopping(_assetManager.GetTopping(ingredientID));
                    var audioClip = AssetBundleLibrary.Instance.LoadSound(AssetBundleType.SCENES, "shared_icecream", "ToppingDown");
                    EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, audioClip));
                }

                break;
        }
    }

    /// <summary>
    /// Hides the real cone and tweens a copy to the tapped customer over 0.2 s while halving its
    /// scale. On completion the model goes to the same release callback as a drop, which picks the
    /// customer from the mouse position at that moment rather than from this argument.
    /// </summary>
    public void HandleCustomerTapped(IceCreamCustomer customer)
    {
        Debug.Log("HandleCustomerTapped +" + customer.name);
        IceCreamConeView animatedIceCream = UnityEngine.Object.Instantiate<IceCreamConeView>(_iceCreamView);
        animatedIceCream.transform.SetParent(_iceCreamView.transform.parent, false);
        animatedIceCream.gameObject.transform.position = _iceCreamView.transform.position;
        _iceCreamView.gameObject.SetActive(false);

        var sequence = DOTween.Sequence();
        sequence.Append( animatedIceCream.gameObject.transform.DOMove(customer.transform.position, 0.2f));
        sequence.Join(animatedIceCream.gameObject.transform.DOScale(Vector3.one * 0.5f, 0.2f));
        
        sequence.OnComplete(delegate
        {
            Debug.Log("CustomerTappedComplete");
            UnityEngine.Object.Destroy(animatedIceCream.gameObject);
            if (_onIceCreamGivenToCustomer(_iceCreamModel))
            {
                _iceCreamView.ResetView();
                _iceCreamModel.Reset();
            }
            AnimateNewConeAppear();
        });
        
        //Make new cone appear on dispenser
    }

    /// <summary>
    /// Moves the cone view down 3 units, shows it, and tweens its y up by 3 from the lowered
    /// position, so it rises back to where it started.
    /// </summary>
    private void AnimateNewConeAppear()
    {
        Debug.Log("AnimateNewConeAppear");
        _iceCreamView.transform.Translate(new Vector3(0,-3,0));
        _iceCreamView.gameObject.SetActive(true);
        _iceCreamView.transform.DOMoveY(_iceCreamView.transform.position.y + 3f, 0.2f);
    }
}

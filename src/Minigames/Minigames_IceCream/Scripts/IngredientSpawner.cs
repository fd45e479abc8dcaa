/*
 * Acts as a UI ingredient button for one type and id that feeds the shared IngredientDragHandler.
 * Pointer down inside its collider registers the preset DraggableIngredient as the current drag
 * and starts a 0.1 s delay, after which the draggable is shown only if the drag is still going.
 * Pointer up inside the collider while no drag is registered applies the ingredient at once as a
 * tap. SetActive switches between enabled and disabled looks per level, and Init must run before
 * any of this.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(UnityEngine.UI.Image), typeof(BoxCollider2D))]
public class IngredientSpawner : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public IngredientType type;
    /// <summary>
    /// Zero-based index compared with the config's available count, and the key used to look up
    /// this ingredient's sprites.
    /// </summary>
    public int id;
    
    [SerializeField]private DraggableIngredient _draggableInstance;
    [SerializeField]private Sprite _enabledSprite;
    [SerializeField]private Sprite _disabledSprite;
    /// <summary>
    /// When set, the disabled look mirrors the spawner horizontally.
    /// </summary>
    [SerializeField]private bool _flipDisabledSprite = true;
    
    
    private IceCreamAssetManager _assetManager;
    private IngredientDragHandler _dragHandler;
    private IEnumerator _showEnumerator;
    private Vector3 _originalScale;
    private bool _active;
    private BoxCollider2D _boxCollider;

    #region Setup
    /// <summary>
    /// The original scale is cached so that SetActive(true) can undo a mirrored disabled look.
    /// </summary>
    public void Init(IceCreamAssetManager assetManager, IngredientDragHandler dragHandler)
    {
        _assetManager = assetManager;
        _dragHandler = dragHandler;
        _originalScale = transform.localScale;
        _boxCollider = GetComponent<BoxCollider2D>();
    }

    /// <summary>
    /// Without a disabled sprite a disabled spawner is hidden; with one it stays visible but, with
    /// _active false, ignores pointer events.
    /// </summary>
    public void SetActive(bool active)
    {
        _active = active;

        if (active)
        {
            gameObject.SetActive(true);
            GetComponent<UnityEngine.UI.Image>().sprite = _enabledSprite;
            transform.localScale = _originalScale;
        }
        else
        {
            if (_disabledSprite == null)
            {
                gameObject.SetActive(false);
            }
            else
            {
                GetComponent<UnityEngine.UI.Image>().sprite = _disabledSprite;
                if (_flipDisabledSprite)
                {
                    transform.localScale = new Vector3(-_originalScale.x, _originalScale.y, _originalScale.z);
                }
            }
        }
    }
    
    #endregion

    #region Draging
    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        Vector3 mousePos = Camera.main.ScreenToWorldPoint(eventData.position);
        // Bounds.Contains tests all three axes, so the z coordinate is replaced before the bounds
        // check.
        mousePos.z = 90;
        if (_active && _dragHandler.CanDragObject)
        {
            if (_boxCollider.bounds.Contains(mousePos))
            {
                // Kept so that OnPointerUp can cancel the delayed reveal on a quick tap.
                _showEnumerator = PauseAndShow();
                StartCoroutine(_showEnumerator);
                _draggableInstance.Setup(type, id, GetSprite());
                _dragHandler.SetDraggingIngredient(_draggableInstance);
            }
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Vector3 mousePos = Camera.main.ScreenToWorldPoint(eventData.position);
        mousePos.z = 90;
        if (_active && _dragHandler.CanDragObject)
        {
            if (_boxCollider.bounds.Contains(mousePos))
            {
                _dragHandler.HandleIngredientRelease(type, id);
                if (_showEnumerator != null)
                {
                    StopCoroutine(_showEnumerator);
                    _showEnumerator = null;
                }
            }
        }
    }

    
    /// <summary>
    /// After 0.1 s, shows the draggable and plays the pick-up sound only if a drag is still
    /// registered; a tap released sooner shows nothing. The enumerator clears its own reference
    /// once it runs.
    /// </summary>
    private IEnumerator PauseAndShow()
    {
        yield return new WaitForSeconds(0.1f);
        _showEnumerator = null;
        if (!_dragHandler.CanDragObject)
        {
            _draggableInstance.gameObject.SetActive(true);
            var audioClip = AssetBundleLibrary.Instance.LoadSound(AssetBundleType.SCENES, "shared_icecream", "PickUp");
            EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, audioClip));
        }
    }

    /// <summary>
    /// Ice cream and sauce use their dragged sprites, while a topping uses the same sprite the cone
    /// shows once it is placed; any other type gives null.
    /// </summary>
    private Sprite GetSprite()
    {
        Sprite sprite = null;
        switch (type)
        {
            case IngredientType.ICE_CREAM:
                sprite = _assetManager.GetDraggedIceCream(id);
                break;
            case IngredientType.SAUCE:
                sprite = _assetManager.GetDraggedSauce(id);
                break;
            case IngredientType.TOPPING:
                sprite = _assetManager.GetTopping(id);
                break;
        }

        return sprite;
    }
    
    #endregion
}

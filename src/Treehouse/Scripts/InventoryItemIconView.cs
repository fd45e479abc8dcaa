/*
 * Drives one inventory icon that can be dragged and tapped. Setup or InitByCopy binds it to an
 * item model and an owning inventory view, and the stored quantity controls a counter that shows
 * only when the quantity is above one. Tapping needs both the icon's own flag and the owning
 * view's flag. The base class's per-frame drag handling runs only while the owning view allows
 * tapping. Listeners on the drag and tap events are cleared when the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class InventoryItemIconView : DraggableObject
{
    [SerializeField]
    private RectTransform _rectTransform;
    [SerializeField]
    public Image _itemIcon;

    [Header("InventoryItemView decorations")]
    [SerializeField]
    private Shadow _shadow;
    [SerializeField]
    private LayoutElement _layoutElement;

    [Header("InventoryItemView amount indicator")]
    [SerializeField]
    private GameObject _itemAmountHolder;
    [SerializeField]
    private Text _itemAmountText;

    public ItemModel itemModel { get; private set; }
    public InventoryView inventoryView { get; private set; }

    /// <summary>
    /// This is only the local half of the tap check; canBeTapped also consults the owning view.
    /// </summary>
    public bool _canBeTapped;

    public bool canBeTapped
    {
        get
        {
            // Stays false until Setup or InitByCopy has assigned a view.
            if(inventoryView == null)
            {
                return false;
            }
            return _canBeTapped && inventoryView.canBeTapped;
        }
    }

    private int quantity;


    public RectTransform ObjectRectTransform { get { return _rectTransform; } }

    public void Setup (ItemModel itemModel, Sprite itemSprite, InventoryModel inventoryModel, InventoryView inventoryView)
    {
        
        this.itemModel = itemModel;
        
        _itemIcon.sprite = itemSprite;
        
        // This overload looks the quantity up in the inventory model, while the other overload
        // takes a count directly.
        SetQuantity(inventoryModel.ItemQuantity(itemModel));

        this.inventoryView = inventoryView;
        _canBeTapped = true;
    }

    public void Setup (ItemModel itemModel, Sprite itemSprite, int count, InventoryView inventoryView)
    {
        
        this.itemModel = itemModel;
        
        _itemIcon.sprite = itemSprite;

        SetQuantity(count);
        
        this.inventoryView = inventoryView;

        _canBeTapped = true;
    }

    /// <summary>
    /// Copies the binding, count and drag and pointer switches from another icon. The sprite is not
    /// copied here, so the icon keeps whatever image it already has.
    /// </summary>
    public void InitByCopy (InventoryItemIconView inventoryItemView)
    {
        this.inventoryView = inventoryItemView.inventoryView;
        this.itemModel = inventoryItemView.itemModel;
        this.quantity = inventoryItemView.quantity;

        SetQuantity(quantity);

        localDraggingEnabled = inventoryItemView.localDraggingEnabled;
        pointerEnabled = inventoryItemView.pointerEnabled;

        gameObject.name = inventoryItemView.gameObject.name + " DUPE";

        // Moving it to the last sibling makes it draw above the other children of the same parent.
        gameObject.transform.SetAsLastSibling();

        _canBeTapped = true;
    }

    public void RemoveDecorations ()
    {
        // Unity's Destroy is deferred to the end of the frame.
        Destroy (_shadow);
        Destroy (_layoutElement);
        Destroy (_itemAmountHolder);
    }

    public void GreyOutIcon ()
    {
        // The tint multiplies the sprite, so black at half alpha leaves a dark, translucent
        // silhouette.
        _itemIcon.color = new Color(0f,0f,0f,0.5f);
        _canBeTapped = false;

        // The shadow may already be gone after RemoveDecorations, and Unity's null check treats a
        // destroyed component as null.
        if (_shadow != null)
        {
            _shadow.enabled = false;
        }
    }

    public void RestoreIconColor()
    {
        _itemIcon.color = Color.white;
        _canBeTapped = true;

        if (_shadow != null)
        {
            _shadow.enabled = true;
        }
    }


    public void SetEnabled (bool enabled)
    {
        localDraggingEnabled = enabled;
        pointerEnabled = enabled;
        // Disabling the component also stops Update from running.
        this.enabled = enabled;
    }
        
    public void IncreaseQuantity ()
    {
        quantity++;
        SetQuantity(quantity);
    }

    public void DecreaseQuantity ()
    {
        // There is no lower bound, so decreasing from 0 gives -1, and the counter stays hidden
        // because it is not above 1.
        quantity--;
        SetQuantity(quantity);
    }

    public void SetQuantity (int value)
    {
        quantity = value;
        _itemAmountText.text = quantity.ToString();
        RefreshShowCounter();

    }

    private void RefreshShowCounter ()
    {
        // For example, a quantity of 1 hides the counter, and a quantity of 2 shows "2".
        if (quantity > 1)
        {
            ShowAmountCounter (true);
        }
        else
        {
            ShowAmountCounter (false);
        }
    }

    private void ShowAmountCounter (bool value)
    {
        _itemAmountHolder.SetActive(value);
    }

	public void RemoveAllListeners()
	{
		onStartDrag.RemoveAllListeners();
		onUpdateDrag.RemoveAllListeners();
		onStopDrag.RemoveAllListeners();
        onTap.RemoveAllListeners();
	}

	private void OnDestroy()
	{
		RemoveAllListeners();
	}

    public override void Update()
    {
        // Skips the base per-frame logic entirely while there is no owning view or that view is
        // not tappable.
        if (inventoryView != null && inventoryView.canBeTapped)
        {
            base.Update();
        }
    }

}

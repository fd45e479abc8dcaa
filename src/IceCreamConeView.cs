/*
 * Shows an ice cream cone built from three stacked images (ice cream, sauce, topping) and starts a
 * drag when the cone is clicked. Setup must run first: it stores the drag handler and the collider
 * and clears all layers. Sauce and topping toggle, so setting the same sprite twice removes it,
 * while ice cream is simply replaced.
 */
using UnityEngine;
using UnityEngine.UI;

public class IceCreamConeView : MonoBehaviour
{
    [SerializeField]
    private Image                       _iceCreamImage;
    [SerializeField]
    private Image                       _sauceImage;
    [SerializeField]
    private Image                       _toppingImage;

    private IngredientDragHandler       _dragHandler;
    private BoxCollider2D               _boxCollider;

    /// <summary>
    /// Meant to be called each frame. On a left click inside the collider while the handler allows
    /// dragging, it hands this cone to the handler, hides it and returns true.
    /// </summary>
    public bool UpdateDragging()
    {
        if(Input.GetMouseButtonDown(0))
        {
            Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // Bounds.Contains tests z as well, so the camera-derived z is replaced with a fixed
            // depth before the check.
            mousePos.z = 90.0f;
            if (_dragHandler.CanDragObject && _boxCollider.bounds.Contains(mousePos))
            {
                _dragHandler.SetDraggingIceCream(this);
                gameObject.SetActive(false);
                return true;
            }
        }

        return false;
    }

    public void Setup(IngredientDragHandler dragHandler)
    {
        _dragHandler = dragHandler;
        _boxCollider = GetComponent<BoxCollider2D>();
        ResetView();
    }

    public void ResetView()
    {
        _iceCreamImage.enabled = false;
        _sauceImage.enabled = false;
        _toppingImage.enabled = false;
        _iceCreamImage.sprite = null;
        _sauceImage.sprite = null;
        _toppingImage.sprite = null;
    }

    public void SetIceCream(Sprite iceCreamSprite)
    {
        _iceCreamImage.sprite = iceCreamSprite;
        _iceCreamImage.enabled = true;
    }

    public void SetSauce(Sprite sauceSprite)
    {
        SwitchIngredient(_sauceImage, sauceSprite);
    }

    public void SetTopping(Sprite toppingSprite)
    {
        SwitchIngredient(_toppingImage, toppingSprite);
    }

    private void SwitchIngredient(Image image, Sprite sprite)
    {
        // Example: calling SetSauce twice with the same sprite shows it and then hides it again; a
        // different sprite just replaces the current one.
        if (sprite == image.sprite)
        {
            image.sprite = null;
            image.enabled = false;
        }
        else
        {
            image.sprite = sprite;
            image.enabled = true;
        }
    }
}

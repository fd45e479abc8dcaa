/*
 * Displays a customer's order on a cone view that cannot be dragged. It clears the view, disables
 * its collider, and sets the ice cream plus any sauce or topping.
 */
using UnityEngine;

public class IceCreamOrder : MonoBehaviour
{
    [SerializeField]
    private IceCreamConeView                   _orderView;

    public void DisplayOrder(IceCreamAssetManager assetManager, IceCreamConeModel model)
    {
        _orderView.ResetView();
        _orderView.GetComponent<BoxCollider2D>().enabled = false;
        _orderView.SetIceCream(assetManager.GetPlacedIceCream(model.iceCreamType));

        // A type of -1 means the order has no sauce; the same value means no topping below.
        if (model.sauceType != -1)
        {
            _orderView.SetSauce(assetManager.GetPlacedSauce(model.sauceType));
        }

        if (model.toppingType != -1)
        {
            _orderView.SetTopping(assetManager.GetTopping(model.toppingType));
        }

        _orderView.enabled = false;
    }
}

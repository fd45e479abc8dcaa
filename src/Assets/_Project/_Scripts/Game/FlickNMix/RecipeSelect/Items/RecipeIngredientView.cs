/*
 * Draws one ingredient slot of a recipe line. It has the item sprite, a discovered or undiscovered
 * look, a has-item or missing marker, and a plus sign that is shown and hidden together with the
 * slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class RecipeIngredientView : MonoBehaviour
{
    [SerializeField]
    private Image _item;


    [SerializeField]
    private GameObject _hasItem;


    [SerializeField]
    private GameObject _itemMissing;


    [SerializeField]
    private GameObject _plusSignLabel;


    public void SetItemImage(Sprite sprite)
    {
        _item.sprite = sprite;
    }


    public void ToggleDiscovered(bool discovered)
    {
        // An undiscovered item is drawn as a half-transparent black silhouette, and Color.clear
        // hides both markers while keeping their active state.
        _item.color = discovered ? Color.white : new Color(0, 0, 0, 0.5f);
        _hasItem.GetComponent<Image>().color = discovered ? Color.white : Color.clear;
        _itemMissing.GetComponent<Image>().color = discovered ? Color.white : Color.clear;
    }


    public void HasItem(bool value)
    {
        // Exactly one of the two markers is active after this call.
        if(value)
        {
            _hasItem.SetActive(true);
            _itemMissing.SetActive(false);
        }
        else
        {
            _hasItem.SetActive(false);
            _itemMissing.SetActive(true);
        }
    }


    public void Hide()
    {
        gameObject.SetActive(false);
        _plusSignLabel.SetActive(false);
    }


    public void Show()
    {
        gameObject.SetActive(true);
        _plusSignLabel.SetActive(true);
    }
}

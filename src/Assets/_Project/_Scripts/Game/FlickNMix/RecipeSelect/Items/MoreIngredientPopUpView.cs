/*
 * Popup that lists a recipe's missing ingredients and their total price. Confirm closes it and
 * passes the stored ingredients, price and recipe to the purchase callback; cancel just closes it.
 * Both button listeners are added on each Show and removed in Close, so repeated openings do not
 * stack handlers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MoreIngredientPopUpView : MonoBehaviour
{
    [SerializeField]
    private Image[] _ingredients;


    [SerializeField]
    private Text _roxLabel;


    [SerializeField]
    private AudioButton _cancelButton;


    [SerializeField]
    private AudioButton _confirmButton;

    
    private List<ItemModel> _missingIngredients;
    private int _totalPrice;
    private UnityAction<List<ItemModel>, int, RecipeModel> _onPurchaseMissingIngredients;
    private RecipeModel _recipeModel;


    public void Show(RecipeModel recipeModel, List<ItemModel> missingIngredients, int totalPrice, UnityAction<List<ItemModel>, int, RecipeModel> onPurchaseMissingIngredients, string tutorialName)
    {
        _missingIngredients = missingIngredients;
        _totalPrice = totalPrice;
        _onPurchaseMissingIngredients = onPurchaseMissingIngredients;
        _recipeModel = recipeModel;

        SetupIngredientsImage();

        _roxLabel.text = totalPrice.ToString();

        _confirmButton.onClick.AddListener(Buy);
        _cancelButton.onClick.AddListener(Close);

        gameObject.SetActive(true);

        // Any non-null tutorialName triggers the same fixed tutorial event; its value is not used.
        if (tutorialName != null)
        {
            Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_flick_n_mix_missing_ingredients", null, null, false, repeatOnPlayerWait: true));
        }
    }

    private void SetupIngredientsImage()
    {
        // Every slot is hidden first, then one slot is shown per missing ingredient in list order,
        // so slots left over from an earlier, longer list stay hidden.
        HideAllIngredients();
        for (int i = 0; i < _missingIngredients.Count; i++)
        {
            _ingredients[i].sprite = GetSprite(_missingIngredients[i]);
            _ingredients[i].gameObject.SetActive(true);
        }
    }

    private void HideAllIngredients()
    {
        for (int i = 0; i < _ingredients.Length; i++)
        {
            _ingredients[i].gameObject.SetActive(false);
        }
    }


    private Sprite GetSprite(ItemModel itemModel)
    {
        return ItemLoader.GetSprite(itemModel.GetSpriteFilePath());
    }

    private void Buy()
    {
        // Close runs before the callback, so the popup is hidden and its listeners are removed
        // before the purchase is handled.
        Close();
        _onPurchaseMissingIngredients.Invoke(_missingIngredients, _totalPrice, _recipeModel);
    }


    public void Close()
    {
        _cancelButton.onClick.RemoveAllListeners();
        _confirmButton.onClick.RemoveAllListeners();
        gameObject.SetActive(false);
    }

}

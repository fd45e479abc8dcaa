/*
 * One row of the recipe-select list. Init supplies the game model and recipe. Setup takes the
 * player's total stars and builds either the greyscale locked view or the unlocked view, which
 * shows the result item, the earned stars and an ingredient check against the inventory.
 * EnableClickListener then sets where a click goes: a locked recipe sends a tutorial hint, a
 * recipe with every ingredient goes to the selection callback, and otherwise the missing list goes
 * to the missing-ingredients callback. Dispose removes the button listener and destroys the row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RecipeLineView : MonoBehaviour 
{
    [SerializeField]
    private AudioButton _button;
    

    [SerializeField]
    private Image _background;


    [SerializeField]
    private Material _greyScaleMaterial;


    [SerializeField]
    private List<Image> _stars;


    [Header("Unlocked")]

    [SerializeField]
    private GameObject _unlockedView;


    [SerializeField]
    private Text _recipeName;


    [SerializeField]
    private Image _itemResult;



    [Header("Locked")]

    [SerializeField]
    private GameObject _lockedView;


    [SerializeField]
    private Text _unlockText1;


    private Boolean _playerHasAllIngredients = true;
    private List<ItemModel> _missingIngredients = new List<ItemModel>();
    /// <summary>
    /// Rebuilt on each Setup; holds a working copy of each distinct ingredient's inventory count,
    /// which SetupIngredients uses up.
    /// </summary>
    private Dictionary<ItemModel, int> _ingredientsQuantityInInventory = new Dictionary<ItemModel, int>();

    private GameModel _gameModel;
    private int _playerTotalObtainedStars;
    private RecipeModel _recipeModel;
    private UnityAction<RecipeModel> _onRecipeSelected;
    private UnityAction<List<ItemModel>, RecipeModel> _onMissingIngredients;

    public void Init(GameModel gameModel, RecipeModel recipeModel)
    {
        _gameModel = gameModel;
        _recipeModel = recipeModel;
    }


    public void Setup(int playerTotalObtainedStars)
    {
        _playerTotalObtainedStars = playerTotalObtainedStars;

        if (IsRecipeLocked())
        {
            SetupLockedView();
        }
        else
        {
            SetupUnLockedView();
        }
    }


    public void EnableClickListener(UnityAction<RecipeModel> onRecipeSelected, UnityAction<List<ItemModel>, RecipeModel> onMissingIngredients)
    {
        _onRecipeSelected = onRecipeSelected;
        _onMissingIngredients = onMissingIngredients;
        _button.onClick.AddListener(OnClick);
    }


    private bool IsRecipeLocked()
    {
        // Strictly greater: with 10 stars required, a player with 9 is locked and a player with 10
        // is not.
        return _recipeModel.starsRequiredForLevel > _playerTotalObtainedStars;
    }


    private void SetupLockedView()
    {
        _unlockedView.SetActive(false);
        _lockedView.SetActive(true); 
        SetImageGreyscale(_background, true);
        for(int i = 0; i < _stars.Count; i++)
        {
            SetImageGreyscale(_stars[i], true);
        }
        _unlockText1.text = LocalizationManager.GetText("ui_flicknmix_recipe_select_locked_1") + " " + _recipeModel.starsRequiredForLevel;
    }


 
    private void SetupUnLockedView()
    {
        _unlockedView.SetActive(true);
        _lockedView.SetActive(false);
        SetupIngredients();
        SetupRecipe();
        SetupStarsObtained();
        SetupBackground();
    }


    /// <summary>
    /// Uses one unit per occurrence, so repeated ingredients need that many copies: with recipe
    /// [egg, egg, milk] and 1 egg, 0 milk, the second egg and the milk are recorded as missing.
    /// </summary>
    private void SetupIngredients()
    {
        // Clearing the list and resetting the flag matter because Setup can run again on the same
        // row as the inventory changes.
        _missingIngredients.Clear();
        _playerHasAllIngredients = true;
        RetrieveIngredientsQuantityInInventory();

        ItemModel[] ingredients = _recipeModel.ingredients;
        for (int i = 0; i < ingredients.Length; i++)
        {
            if (_ingredientsQuantityInInventory[ingredients[i]] >= 1)
            {
                _ingredientsQuantityInInventory[ingredients[i]] -= 1;
            }
            else
            {
                _missingIngredients.Add(ingredients[i]);
                _playerHasAllIngredients = false;
            }
        }
    }


    private void RetrieveIngredientsQuantityInInventory()
    {
        _ingredientsQuantityInInventory.Clear();
        for (int i = 0; i < _recipeModel.ingredients.Length; i++)
        {
            ItemModel item = _recipeModel.ingredients[i];
            // Each distinct item is counted once; duplicates in the recipe share the same entry.
            if (!_ingredientsQuantityInInventory.ContainsKey(item))
            {
                _ingredientsQuantityInInventory.Add(item, _gameModel.InventoryModel.ItemQuantity(item));
            }
        }
    }


    private void SetupRecipe()
    {
        _itemResult.sprite = GetSprite(_recipeModel.recipe);
        _recipeName.text = _recipeModel.recipe.name;
    }


    private void SetupStarsObtained()
    {
        for (int i = 0; i < _stars.Count; i++)
        {
            // Greyscale is removed first because an earlier locked Setup may have applied it.
            SetImageGreyscale(_stars[i],  false);
            // Star i is lit when more than i stars were earned: with 2 earned, stars 0 and 1 are
            // white and star 2 is greyed.
            if (_recipeModel.starsObtained > i)
            {
                _stars[i].color = ResetColor();
            }
            else
            {
                _stars[i].color = GreyedOutColor();
            }
        }
    }


    private void SetupBackground()
    {
        SetImageGreyscale(_background, false);
    }


    private void SetImageGreyscale(Image image, bool value)
    {
        if (value)
        {
            image.material = _greyScaleMaterial;
        }
        else
        {
            // A null material returns the Image to the default UI material.
            image.material = null;
        }
    }


    public Color GreyedOutColor()
    {
        return new Color(0, 0, 0, .34117648f);
    }


    public Color ResetColor()
    {
        return Color.white;
    }


    private Sprite GetSprite(ItemModel itemModel)
    {
        return ItemLoader.GetSprite(itemModel.GetSpriteFilePath());
    }


    private void OnClick()
    {
        // Uses the total passed to the last Setup.
        if(IsRecipeLocked())
        {
            Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_flick_n_mix_need_stars", null, null, false, repeatOnPlayerWait: true));
            return;
        }
        
        if (_playerHasAllIngredients)
        {
            _onRecipeSelected.Invoke(_recipeModel);
        }
        else
        {
            // Passes the row's own list instance, which the next Setup clears and refills.
            _onMissingIngredients.Invoke(_missingIngredients, _recipeModel);
        }

    }


    public void Dispose()
    {
        _button.onClick.RemoveAllListeners();
        Destroy(gameObject);
    }
}

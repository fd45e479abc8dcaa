/*
 * Shows one potion recipe as a row: the potion's icon and name, one slot per ingredient, and a
 * greyed or plain background. Init stores the models. Setup then draws the row from the inventory
 * as it stands at that moment. EnableClickListener wires the button so that a click on a
 * discovered recipe either selects it or reports the missing ingredients. The missing list and the
 * all-ingredients flag are computed by SetupIngredients and read later by SetupBackground and
 * OnClick, so Setup must run before the first click.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PotionRecipeLineView : MonoBehaviour
{
    [SerializeField]
    private AudioButton _button;
    [SerializeField]
    private Image _background;
    [SerializeField]
    private Material _greyScaleMaterial;
    [SerializeField]
    private List<RecipeIngredientView> _itemsNeeded;
    [SerializeField]
    private Image _potionResult;
    [SerializeField]
    private Text _potionName;

    private GameModel _gameModel;
    private PotionRecipeModel _recipeModel;
    private UnityAction<PotionRecipeModel> _onRecipeSelected;
    private UnityAction<List<ItemModel>> _onMissingIngredients;

    /// <summary>
    /// Starts true, and SetupIngredients resets it on every Setup before any ingredient can clear
    /// it.
    /// </summary>
    private bool _playerHasAllIngredients = true;
    private List<ItemModel> _missingIngredients = new List<ItemModel>();
    /// <summary>
    /// Holds a working copy of the stock of each distinct ingredient, which SetupIngredients uses
    /// up slot by slot.
    /// </summary>
    private Dictionary<ItemModel, int> _ingredientsQuantityInInventory = new Dictionary<ItemModel, int>();

    public void Init(GameModel gameModel, PotionRecipeModel recipeModel)
    {
        _gameModel = gameModel;
        _recipeModel = recipeModel;
    }

    /// <summary>
    /// Requires Init first. SetupIngredients must run before SetupBackground, because the
    /// background reads the flag that SetupIngredients sets.
    /// </summary>
    public void Setup()
    {
        SetupRecipe();
        SetupIngredients();
        
        if(_recipeModel.isDicovered)
        {
            ShowDiscoveredView(true);
            SetupBackground();
        }
        else
        {
            ShowDiscoveredView(false);
            // An undiscovered recipe always gets a grey background, whatever the inventory holds.
            SetImageGreyscale(_background, true);
        }
    }

    private void ShowDiscoveredView(bool isDiscovered)
    {
        for(int i = 0; i < _itemsNeeded.Count; ++i)
        {
            _itemsNeeded[i].ToggleDiscovered(isDiscovered);
        }

        if(isDiscovered)
        {
            RestorePotionIconColor();
        }
        else
        {
            GreyOutPotionIcon();
        }
    }

    private void GreyOutPotionIcon()
    {
        _potionResult.color = new Color(0f, 0f, 0f, 0.5f);
    }

    private void RestorePotionIconColor()
    {
        _potionResult.color = Color.white;        
    }

    private void SetupIngredients()
    {
        _missingIngredients.Clear();
        _playerHasAllIngredients = true;
        RetrieveIngredientsQuantityInInventory();
        // Every slot is hidden first, so slots beyond this recipe's ingredient count stay hidden.
        // The recipe needs at least as many slots in _itemsNeeded as it has ingredients, because
        // slots are indexed by ingredient position.
        HideAllIngredients();

        var ingredients = _recipeModel.ingredients;

        for(var ingredient = 0; ingredient < ingredients.Length; ++ingredient)
        {
            _itemsNeeded[ingredient].Show();
            _itemsNeeded[ingredient].SetItemImage(GetSprite(ingredients[ingredient]));

            // Each slot takes one unit from the working copy, so repeated ingredients are checked
            // against the real stock. For example, a recipe listing X twice with one X in the
            // inventory marks the first slot as held and the second as missing, and X is added to
            // the missing list once.
            if(_ingredientsQuantityInInventory[ingredients[ingredient]] >= 1)
            {
                _ingredientsQuantityInInventory[ingredients[ingredient]] -= 1;
                _itemsNeeded[ingredient].HasItem(true);
            }
            else
            {
                _missingIngredients.Add(ingredients[ingredient]);   
                _itemsNeeded[ingredient].HasItem(false);
                _playerHasAllIngredients = false;
            }
        }
    }

    private void RetrieveIngredientsQuantityInInventory()
    {
        // Each distinct item is read once, and duplicates in the recipe are skipped by
        // ContainsKey, so the stock is not fetched twice.
        _ingredientsQuantityInInventory.Clear();
        for(var ingredient = 0; ingredient < _recipeModel.ingredients.Length; ++ingredient)
        {
            var item = _recipeModel.ingredients[ingredient];
            if(!_ingredientsQuantityInInventory.ContainsKey(item))
            {
                _ingredientsQuantityInInventory.Add(item,
                    _gameModel.InventoryModel.ItemQuantity(item));
            }
        }
    }

    private void HideAllIngredients()
    {
        for(int i = 0; i < _itemsNeeded.Count; ++i)
        {
            _itemsNeeded[i].Hide();
        }
    }
    
    private void SetupRecipe()
    {
        _potionResult.sprite = GetSprite(_recipeModel.potion);
        _potionName.text = _recipeModel.potion.name;
    }

    private void SetupBackground()
    {
        if(_playerHasAllIngredients)
        {
            SetImageGreyscale(_background, false);
        }
        else
        {
            SetImageGreyscale(_background, true);
        }
    }

    private void SetImageGreyscale(Image image, bool value)
    {
        if(value)
        {
            image.material = _greyScaleMaterial;    
        } 
        else
        {
            // A null material makes the Image use its default material, which removes the
            // greyscale.
            image.material = null;
        }
    }
    
    private Sprite GetSprite(ItemModel itemModel)
    {
        return ItemLoader.GetSprite(itemModel.GetSpriteFilePath());
    }

    /// <summary>
    /// The list given to onMissingIngredients is this row's own _missingIngredients instance, so
    /// the next Setup clears and refills what the callback received.
    /// </summary>
    public void EnableClickListener(UnityAction<PotionRecipeModel> onRecipeSelected, UnityAction<List<ItemModel>> onMissingIngredients)
    {
        _onRecipeSelected = onRecipeSelected;
        _onMissingIngredients = onMissingIngredients;
        _button.onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        // Clicks on undiscovered recipes do nothing.
        if(_recipeModel.isDicovered)
        {
            if(_playerHasAllIngredients)
            {
                _onRecipeSelected(_recipeModel);
            }
            else
            {
                _onMissingIngredients(_missingIngredients);
            }
        }
    }
    
    public void Dispose()
    {
        // Listeners are removed before the object is destroyed.
        _button.onClick.RemoveAllListeners();
        Destroy(gameObject);
    }
}

/*
 * Shared recipe-screen logic for buying missing ingredients with Rox: prices are looked up in the
 * shop list parsed in Setup, and a purchase either spends currency per item and adds it to the
 * saved inventory or shows a shortfall popup. Derived screens override Show, UpdateCurencyView and
 * BuyAllMissingIngredients to add their own steps, such as starting the game after buying.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BaseRecipeSelectController : MonoBehaviour {

	[SerializeField] protected AudioClip _buySound;

	[SerializeField] protected MoreIngredientPopUpView _moreIngredientPopUpView = null;

	[SerializeField] protected NotEnoughtRoxPopUpView _notEnoughtRoxPopUpView = null;
    
    [SerializeField] protected CurrencyCounter _currencyCounter = null;

	protected GameModel _gameModel;
	protected ShopItemList _foodList;

	/// <summary>
	/// Setup the recipe select controller
	/// </summary>
	/// <param name="gameModel">Game model</param>
	/// <param name="shopTypeID">Shop type id</param>
	protected void Setup(GameModel gameModel, VersionID shopTypeID) {
		_gameModel = gameModel;

		// Setup must run before Show or any purchase, because the price lookups read _foodList and
		// the counter needs its currency model to refresh.
		_foodList = ShopItemParser.Parse(shopTypeID, gameModel);
        _currencyCounter.SetCurrencyModel(_gameModel.CurrencyModelRox);
        UpdateCurencyView();
	}

	/// <summary>
	/// Show the popup.
	/// Should be overriden to setup anything before showing the popup
	/// </summary>
	public virtual void Show() {
		// Both popups are hidden first, so calling Show after a purchase also closes the popup
		// that started it.
		_moreIngredientPopUpView.gameObject.SetActive(false);
		_notEnoughtRoxPopUpView.gameObject.SetActive(false);

        _currencyCounter.gameObject.SetActive(true);
		gameObject.SetActive(true);
        
        UpdateCurencyView();
	}
    
    protected virtual void UpdateCurencyView() {
        _currencyCounter.RefreshCurrencyLabel();
    }


	private void ConsumeRecipeIngredients(RecipeModel recipeModel) {
		for(int i=0; i<recipeModel.ingredients.Length; i++) {
			_gameModel.InventoryModel.ConsumeItem(ItemType.FOOD, recipeModel.ingredients[i].itemID);
		}
	}

	
	protected void OnMissingIngredients(List<ItemModel> missingIngredients, RecipeModel recipeModel) {
		_moreIngredientPopUpView.Show(recipeModel, missingIngredients, GetFoodListPrice(missingIngredients), 
			OnPurchaseMissingIngredients, "tutorial_flick_n_mix_missing_ingredients");
	}

    protected void OnMissingIngredients(List<ItemModel> missingIngredients) {
		_moreIngredientPopUpView.Show(null, missingIngredients, GetFoodListPrice(missingIngredients), 
			OnPurchaseMissingIngredients, "tutorial_flick_n_mix_missing_ingredients");
	}


	/// <summary>
	/// Sums the shop cost of every missing item; items absent from the shop list count as 0, e.g.
	/// costs 100 and 250 plus one unknown item give 350.
	/// </summary>
	private int GetFoodListPrice(List<ItemModel> foodList) {
		int totalPrice = 0;
		for(int i=0; i<foodList.Count; i++) {
			totalPrice += GetFoodShopItemData(foodList[i]).cost;
		}
		return totalPrice;
	}

	private ShopItemData GetFoodShopItemData(ItemModel foodItem) {
		for(int i=0; i<_foodList.shopItems.Length; i++) {
			if(_foodList.shopItems[i].id == foodItem.itemID) {
				return _foodList.shopItems[i];
			}
		}

		// No match falls back to a placeholder with id -1 and cost 0 rather than null.
		return EmptyShopItemData();
	}

	private ShopItemData EmptyShopItemData() {
		return new ShopItemData() {
			id = -1,
			cost = 0,
			itemType = ItemType.FOOD,
			name_EditorOnly = ""
		};
	}

	private void OnPurchaseMissingIngredients(List<ItemModel> missingIngredients, int totalPrice, RecipeModel recipeModel) {
		// The whole bundle is checked against the balance; if short, the popup gets only the
		// difference, e.g. price 300 with 200 Rox shows 100.
		if(totalPrice <= _gameModel.CurrencyModelRox.totalCurrency) {
			//Purchase items
			BuyAllMissingIngredients(missingIngredients, totalPrice, recipeModel);
		} else {
			_notEnoughtRoxPopUpView.Show(totalPrice - _gameModel.CurrencyModelRox.totalCurrency);
		}
	}

	/// <summary>
	/// Calls on items that the player decided to purchase 
	/// Inheriting class can override this, starting the minigame for instance
	/// </summary>
	/// <param name="missingIngredients">Missing ingredients.</param>
	/// <param name="totalPrice">Total price.</param>
	/// <param name="recipeModel">Recipe model.</param>
	public virtual void BuyAllMissingIngredients(List<ItemModel> missingIngredients, int totalPrice, RecipeModel recipeModel) {
        // Each item re-checks its own cost against the remaining balance inside OnItemPurchased,
        // so an item is skipped if earlier spending left too little.
        for(int i=0; i<missingIngredients.Count; i++) {
			OnItemPurchased(GetFoodShopItemData(missingIngredients[i]));
		}
		EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _buySound));
		PlayMoshlingItemBoughtAudio(totalPrice);
        StartCoroutine(_currencyCounter.AnimateCurrencySpent(totalPrice));
		// Show runs last so the popups close and the currency label refreshes after spending.
		Show();
	}
    
    private void OnItemPurchased(ShopItemData shopItemData) {
        if(shopItemData.cost <= _gameModel.CurrencyModelRox.totalCurrency) {
            EventManager.Instance.TriggerEvent(new AnalyticFTUEEvent(FTUEStepName.ItemBought, ""));
            // Currency is spent before the item is added, and the inventory is saved after every
            // single item.
            _gameModel.CurrencyModelRox.SpendCurrency(shopItemData.cost);
            
            AddItemToInventory(shopItemData);
            EventManager.Instance.TriggerEvent(new FacebookAnalyticEvent(
                AnalyticNames.ItemIngredientAdded, new Dictionary<string, object> {
                    { "item-name", shopItemData.name_EditorOnly },
                    { "rox-speant", shopItemData.cost }},
                    shopItemData.cost
                ));
        }
    }

	private void AddItemToInventory(ShopItemData shopItemData) {
		InventoryModel inventoryModel = _gameModel.InventoryModel;
		inventoryModel.AddItem(shopItemData.itemType, shopItemData.id);
		inventoryModel.SaveInventory();
	}
    
    private void PlayMoshlingItemBoughtAudio(int cost) {
        MoshlingAudioClipEnum soundEnum = MoshlingAudioClipEnum.Ooh;
        // The threshold is on the total price: 1999 plays Ooh, 2000 or more plays Gasp.
        if(cost >= 2000) {
            soundEnum = MoshlingAudioClipEnum.Gasp;
        }
        EventManager.Instance.TriggerEvent(new MoshlingAudioEvent(soundEnum));
    }
    
    public virtual void Dipose() {
		_notEnoughtRoxPopUpView.Close();
		_moreIngredientPopUpView.Close();
		EventManager.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());
	}
}

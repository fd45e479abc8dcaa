/*
 * Recipe screen for Flick-n-Mix: sorts the shared recipe list by stars needed and shows total
 * stars earned. On a choice, made directly or after buying missing ingredients, it consumes the
 * ingredients, ends tutorials, hides itself and hands the recipe to the game controller.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

public class FlickNMixRecipeSelectController : BaseRecipeSelectController {

	[SerializeField] private RecipeSelectView _recipeSelectView = null;

	private List<RecipeModel> _recipes;
	private UnityAction<RecipeModel> _onRecipeSelected;


	public void Setup(GameModel gameModel, List<RecipeModel> recipes, UnityAction<RecipeModel> onRecipeSelected) {
		_recipes = recipes;
		// Sorts in place, so the caller's list and anything else holding it take this order too.
		_recipes.Sort(SortRecipesByStars);
		_onRecipeSelected = onRecipeSelected;

		Setup(gameModel, VersionID.ingredients);

		_recipeSelectView.Setup(gameModel, recipes, OnRecipeSelected, OnMissingIngredients);
	}


	//Override
	public override void Show() {
		base.Show();
		_recipeSelectView.Show(PlayerTotalStars(_recipes));

		// Each Show starts a new hint coroutine that fires the idle tutorial after four seconds.
		StartCoroutine(StartHintTutorial());
	}

	/// <summary>
	/// Sorts the recipes by the stars required for the level. If the recipes require the same stars, sort by difficulty.
	/// </summary>
	private int SortRecipesByStars(RecipeModel left, RecipeModel right) {
		// Fewer stars required sorts first; equal requirements fall back to difficulty, e.g. two
		// 3-star recipes with difficulty 2 and 1 order as 1 then 2.
		int returnVal = left.starsRequiredForLevel.CompareTo(right.starsRequiredForLevel);
		if(returnVal == 0) {
			returnVal = left.difficulty.CompareTo(right.difficulty);
		}
		return returnVal;
	}

	//Override
	protected override void UpdateCurencyView() {
		base.UpdateCurencyView();
		_currencyCounter.RefreshSecondaryCurrencyLabel(PlayerTotalStars(_recipes));
	}

	private IEnumerator StartHintTutorial() {
		yield return new WaitForSeconds(4);
		EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_flick_n_mix_recipe_screen_idle", null,null,false, true, 4.0f,true));
	}

	private int PlayerTotalStars(List<RecipeModel> recipes) {
		int starCount = 0;
		for(int i=0; i<recipes.Count; i++) {
			starCount += recipes[i].starsObtained;
		}
		return starCount;
	}

	private void OnRecipeSelected(RecipeModel recipeModel) {
		// Ingredients are consumed before the callback starts the game; after a purchase this
		// includes the items just bought.
		ConsumeRecipeIngredients(recipeModel);
		EventManager.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());
        EventManager.Instance.TriggerEvent(new EndTutorialEvent());
        EventManager.Instance.TriggerEvent(new ClearTutorialEvent());
		_recipeSelectView.Hide();
		_onRecipeSelected(recipeModel);
		gameObject.SetActive(false);
	}

	//override
	public override void BuyAllMissingIngredients(List<ItemModel> missingIngredients, int totalPrice, RecipeModel recipeModel) {
		base.BuyAllMissingIngredients(missingIngredients, totalPrice, recipeModel);
		// The base call buys the items and re-shows this screen; the recipe is then started right
		// away.
		OnRecipeSelected(recipeModel);
	}

	private void ConsumeRecipeIngredients(RecipeModel recipeModel) {
		for(int i=0; i<recipeModel.ingredients.Length; i++) {
			_gameModel.InventoryModel.ConsumeItem(ItemType.FOOD, recipeModel.ingredients[i].itemID);
		}
	}

	public override void Dipose() {
		_recipeSelectView.Dispose();
		base.Dipose();
	}
}

/*
 * Recipe book controller. Setup gives the view the recipes and callbacks; Show records an
 * analytics event, clears tutorials and opens the book. When the view reports a chosen recipe, its
 * ingredients are taken from the inventory, the book closes, and the recipe goes to the minigame
 * callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PotionRecipeSelectController : BaseRecipeSelectController
{
    [SerializeField] private PotionRecipeSelectView _recipeSelectView;

    private UnityAction<PotionRecipeModel> _onRecipeSelected;

    public void Setup(GameModel gameModel, List<PotionRecipeModel> recipes, UnityAction<PotionRecipeModel> onRecipeSelected, System.Action onCloseBook)
    {
        _onRecipeSelected = onRecipeSelected;
        // This is the base Setup overload, called with VersionID.food; _onRecipeSelected is stored
        // before it.
        Setup(gameModel, VersionID.food);
        _recipeSelectView.Setup(gameModel, recipes, OnRecipeSelected, OnMissingIngredients, onCloseBook);
    }

    public override void Show()
    {
        EventManager.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.PotionCommotionRecipeBookOpened, new Dictionary<string, object>()));
        // This stops coroutines on this component only; the tutorial clearing follows before the
        // book is shown.
        StopAllCoroutines();
        CleanUpTutorials();

        base.Show();
        _recipeSelectView.Show();
        EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_book_intro"));
    }

    private void OnRecipeSelected(PotionRecipeModel recipeModel)
    {
        // Ingredients are consumed before the callback, so the minigame receives a recipe whose
        // foods are already gone: one item per ingredient ID.
        ConsumeRecipeIngredients(recipeModel);
        CleanUpTutorials();
        _recipeSelectView.Hide();

        gameObject.SetActive(false);
        _onRecipeSelected(recipeModel);
    }

    private void ConsumeRecipeIngredients(PotionRecipeModel recipeModel)
    {
        for (int i = 0; i < recipeModel.ingredients.Length; i++)
        {
            _gameModel.InventoryModel.ConsumeItem(ItemType.FOOD, recipeModel.ingredients[i].itemID);
        }
    }

    public override void Dipose()
    {
        _recipeSelectView.Dispose();
        base.Dipose();
    }

    private void CleanUpTutorials()
    {
        // All three events are raised, clearing the shown tutorial and ending both the repeating
        // and the current one.
        EventManager.Instance.TriggerEvent(new ClearTutorialEvent());
        EventManager.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());
        EventManager.Instance.TriggerEvent(new EndTutorialEvent());
    }
}

/*
 * Setup builds one RecipeLineView per recipe and wires its selection and missing-ingredient
 * callbacks; Show refreshes each line against the player's star total before activating the view;
 * Dispose releases the lines and hides it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

// Flick'n'Mix's recipe book: a line per recipe, locked until the player has its stars, showing what is missing.
public class RecipeSelectView : MonoBehaviour
{
    [SerializeField]
    private GameObject _recipesContainer;

    [SerializeField]
    private RecipeLineView _recipeLineViewPrefab;

    /// <summary>
    /// Setup appends to this list, so lines from an earlier Setup stay until Dispose clears them.
    /// </summary>
    private List<RecipeLineView> _recipeLineViews = new List<RecipeLineView>();

    public void Setup(GameModel gameModel, List<RecipeModel> recipes, UnityAction<RecipeModel> onRecipeSelected, UnityAction<List<ItemModel>, RecipeModel> onMissingIngredients)
    {
        for (int i = 0; i < recipes.Count; ++i)
        {
            RecipeLineView recipeLineView = Instantiate(_recipeLineViewPrefab, _recipesContainer.transform);
            recipeLineView.Init(gameModel, recipes[i]);
            recipeLineView.EnableClickListener(onRecipeSelected, onMissingIngredients);
            _recipeLineViews.Add(recipeLineView);
        }
    }

    public void Show(int playerTotalObtainedStars)
    {
        for (int i = 0; i < _recipeLineViews.Count; ++i)
        {
            // Locking depends on the star count, so the lines are refreshed on each Show rather
            // than once in Setup.
            _recipeLineViews[i].Setup(playerTotalObtainedStars);
        }

        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Dispose()
    {
        for (int i = 0; i < _recipeLineViews.Count; ++i)
        {
            _recipeLineViews[i].Dispose();
        }
        // Cleared after each line is disposed, so a later Setup starts from an empty list.
        _recipeLineViews.Clear();

        Hide();
    }
}

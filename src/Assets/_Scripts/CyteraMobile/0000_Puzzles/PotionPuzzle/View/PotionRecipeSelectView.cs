/*
 * Builds the recipe book from a prefab row for each recipe and shows or hides it. Setup creates
 * the rows once and passes each one the selection and missing-ingredient callbacks. Every Show
 * calls Setup on each row again, so the rows match the current inventory. Hide and Close clear the
 * tutorial state and the cancel listener, and Dispose destroys the rows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PotionRecipeSelectView : MonoBehaviour
{
    [SerializeField]
    private GameObject _recipesContainer;
    [SerializeField]
    private PotionRecipeLineView _potionRecipeLineViewPrefab;
    [SerializeField]
    private AudioButton _cancelButton;

    private List<PotionRecipeLineView> _recipeLineViews = new List<PotionRecipeLineView>();

    private Action _onCloseBook;

    /// <summary>
    /// Rows are added and never replaced, so calling this twice without Dispose doubles every row.
    /// </summary>
    public void Setup(GameModel gameModel, List<PotionRecipeModel> recipes, UnityAction<PotionRecipeModel> onRecipeSelected, UnityAction<List<ItemModel>> onMissingIngredients, Action onCloseBook)
    {
        _onCloseBook = onCloseBook;

        for(int i = 0; i < recipes.Count; ++i)
        {
            PotionRecipeLineView recipeLineView = Instantiate(_potionRecipeLineViewPrefab, _recipesContainer.gameObject.transform);
            recipeLineView.Init(gameModel, recipes[i]);
            recipeLineView.EnableClickListener(onRecipeSelected, onMissingIngredients);
            _recipeLineViews.Add(recipeLineView);
        }
    }

    public void Show()
    {
        RefreshLineViews();

        // Hide removes all cancel listeners, so alternating Show and Hide never stacks Close
        // handlers.
        _cancelButton.onClick.AddListener(Close);
        gameObject.SetActive(true);
    }

    private void RefreshLineViews()
    {
        for(int i = 0; i < _recipeLineViews.Count; ++i)
        {
            _recipeLineViews[i].Setup();
        }
    }

    /// <summary>
    /// Runs Hide, then the close callback, then deactivates the parent object as well as this one.
    /// </summary>
    public void Close()
    {
        Hide();
        _onCloseBook();
        transform.parent.gameObject.SetActive(false);
    }

    public void Hide()
    {
        // The three tutorial events are sent each time the book is hidden, including when Dispose
        // runs.
        Singleton<EventManager>.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());
        Singleton<EventManager>.Instance.TriggerEvent(new EndTutorialEvent());
        Singleton<EventManager>.Instance.TriggerEvent(new ClearTutorialEvent());

        _cancelButton.onClick.RemoveAllListeners();
        gameObject.SetActive(false);
    }

    public void Dispose()
    {
        for(int i = 0; i < _recipeLineViews.Count; ++i)
        {
            _recipeLineViews[i].Dispose();
        }
        _recipeLineViews.Clear();

        Hide();
    }
}

/*
 * Runs the potion minigame area through the base area lifecycle. SetupArea loads recipes, wires
 * the recipe book and result popup, and queues bundle downloads. HandleLoadComplete starts the
 * minigame, and StartArea hooks up the buttons and music. Ingredients come either from the
 * player's picks, reported through OnIngredientsSelected, or from a recipe chosen in the book
 * through StartAutomaticRecipe. OnCreationResult looks up the recipe for the two food IDs, records
 * any discovery and happiness, and shows the popup. Closing the popup resets the scene and
 * schedules the start tutorial again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PotionMiniGameController : AbstractMinigameInterface
{
    #region Inspector vars
    [SerializeField] private Button _potionRecipeButton;
    [SerializeField] private Button _shopButton;
    [SerializeField] private PotionRecipeSelectController _recipeBookController;
    [SerializeField] private PotionMiniGame _minigame;
    [SerializeField] private Button _exitButton;
    [SerializeField] private PotionCompleteView _completeView;
    [SerializeField] private PotionCommotionSoundController _soundController;
    #endregion

    private PotionRecipesController _potionRecipesController = new PotionRecipesController();
    private ItemModel _recipeFailItem;
    private bool _isFirstVisit;

    #region Standard methods
    public override void SetupStandaloneParams()
    {
    }
    
    public override void SetupArea()
    {
        // A first visit means the content is still locked. It hides the navigation and swaps the
        // delayed start tutorial for the welcome tutorial.
        _isFirstVisit = !_gameModel.LockedContentManager.IsUnlocked(LockedContentType.PotionCommotion);
        
        // Init game data fields
        _potionRecipesController.Init(_gameModel);
        _recipeBookController.Setup(_gameModel, _potionRecipesController.AllRecipes, StartAutomaticRecipe, OnCloseBook);
        _completeView.Setup(onCloseResultPop);
        // Every failed combination produces this one food item, fetched once here.
        _recipeFailItem = _gameModel.InventoryModel.GetItemModel(ItemType.FOOD, 57);

        // Download assets after setup
        AddSetupTask(new BundleDownloadTask(_gameModel, new AssetBundleRequester(AssetBundleType.MOSHLING, _gameModel.MoshlingLibrary.favouriteMoshling.moshlingInfo.filename)));
        AddSetupTask(new BundleDownloadTask(_gameModel, new AssetBundleRequester(AssetBundleType.MOSHLING, "bigbadbill")));
        
        HideNavigation(_isFirstVisit);

        base.SetupArea();
    }

    public override void HandleLoadComplete()
    {
        _minigame.InitGame(_gameModel, _soundController, OnIngredientsSelected, OnCreationResult, _isFirstVisit);
        _minigame.LoadBigBadBill();
    }

    public override void StartArea()
    {
        // Button listeners
        _exitButton.onClick.AddListener(ShowSettings);
        // The exit button and the back button both open settings; the back receiver is removed in
        // DisposeArea.
        BackButtonManager.Instance.AddReceiver(ShowSettings);
        _potionRecipeButton.onClick.AddListener(OnBookClicked);
        _shopButton.onClick.AddListener(OnShopClicked);

        _soundController.PlayIntroMusic();

        // Start
        if (!_isFirstVisit)
        {
            // Returning players get the start tutorial after 5 s, with the discovered-potion count
            // passed on.
            StartCoroutine(DelayedAction(5f, TriggerStartTutorial));
        }
        else
        {
            EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_potioncommotion_welcome"));
        }
    }

    private void OnCloseBook()
    {
        _minigame.RefreshInventoryView();
        // After the book closes, the inventory is refreshed first so that the tutorial sees the
        // current foods, and the tutorial follows 4.5 s later.
        StartCoroutine(DelayedAction(4.5f, TriggerStartTutorial));
    }

    private void TriggerStartTutorial()
    {
        _minigame.TriggerStartTutorial(_potionRecipesController.GetDiscoveredPotionAmount());
    }

    private IEnumerator DelayedAction(float delay, Action action)
    {
        yield return new WaitForSeconds(delay);
        action();
    }
    #endregion

    #region UI methods
    private void OnBookClicked()
    {
        // This cancels any pending DelayedAction, so a scheduled tutorial cannot fire over the
        // book; OnShopClicked does the same.
        StopAllCoroutines();
        ShowRecipeSelectScreen();
    }

    private void ShowRecipeSelectScreen()
    {
        _minigame.CleanUpTutorials();
        _minigame.SetBookJustVisited();

        _recipeBookController.Show();
    }

    private void HideNavigation(bool value)
    {
        _potionRecipeButton.gameObject.SetActive(!value);
        _shopButton.gameObject.SetActive(!value);
        _exitButton.gameObject.SetActive(!value);
    }
    #endregion

    #region Mini game
    private void StartAutomaticRecipe(PotionRecipeModel potionRecipeModel)
    {
        HideNavigation(true);

        // Only the first two ingredients are passed, so the recipe needs at least two.
        _minigame.PreselectedFoodsInit(potionRecipeModel.ingredients[0], potionRecipeModel.ingredients[1]);
    }

    private void OnIngredientsSelected(int value)
    {
        // After the first pick (value 1) only the book and shop buttons hide and exit stays
        // visible; any other value hides all three.
        if (value == 1)
        {
            _soundController.PlayIngredientMusic(value);
            _potionRecipeButton.gameObject.SetActive(false);
            _shopButton.gameObject.SetActive(false);
        }
        else
        {
            _soundController.PlayIngredientMusic(value);
            HideNavigation(true);
        }
    }

    private void OnCreationResult(int foodID1, int foodID2, bool autoSelected)
    {
        ItemModel result;
        bool potionSuccess;
        PotionRecipeModel recipe = _potionRecipesController.GetPotionRecipeResult(foodID1, foodID2);

        if (recipe != null)
        {
            // Success, get the Potion that was made
            potionSuccess = true;
            // This is checked before AddDiscoveredPotion, which would otherwise make every success
            // look like a repeat.
            bool wasDiscovered = _potionRecipesController.HasDiscoveredPotion(recipe);
            _potionRecipesController.AddDiscoveredPotion(recipe);
            result = recipe.potion;
            _soundController.GoodResultSound();

            // A new potion gives 10 happiness and a repeat gives 5; failures give none.
            int happiness = wasDiscovered ? 5 : 10;
            _gameModel.HappinessModel.HappinessIncreased(HappinessIncreaseType.GAMES_COMPLETE, happiness);
        }
        else
        {
            // Fail, get food that is stinky
            potionSuccess = false;
            result = _recipeFailItem;
            _soundController.BadResultSound();
        }

        _completeView.Show(result);

        EventManager.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.PotionCommotion, new Dictionary<string, object>()
        {
            {"FoodID-1", foodID1},
            {"FoodID-2", foodID2},
            {"AutoSelected", autoSelected},
            {"PotionSuccess", potionSuccess},
            {"Result", result.itemID},
            {"PotionName", result.name}
        }));
        
        
        // The unlock follows the first result, whether or not it succeeded, so later visits count
        // as returning ones.
        if(_isFirstVisit)
        {
            _gameModel.LockedContentManager.UnlockContent(LockedContentType.PotionCommotion);
        }
    }

    private void onCloseResultPop(bool showBook)
    {
        // The showBook flag from the popup is not used here; the book reopens only through its
        // button.
        _minigame.ResetScene();
        _minigame.RefreshInventoryView();
        HideNavigation(false);
        StartCoroutine(DelayedAction(4f, TriggerStartTutorial));
    }

    public override void DisposeArea()
    {
        // If the player leaves mid-selection, the food already taken for the attempt goes back to
        // the inventory and is saved at once.
        if (_minigame.IsPlayerInSelectionProcess())
        {
            ReturnUnusedSelectedIngredientToInventory();
        }

        _potionRecipeButton.onClick.RemoveAllListeners();
        _shopButton.onClick.RemoveAllListeners();

        BackButtonManager.Instance.RemoveReceiver(ShowSettings);
        _recipeBookController.Dipose();
        base.DisposeArea();
        // The controller destroys its own GameObject after the base disposal.
        Destroy(this.gameObject);
    }

    private void ReturnUnusedSelectedIngredientToInventory()
    {
        Debug.Log("Returning unused Food to player");

        InventoryModel inventoryModel = _gameModel.InventoryModel;
        inventoryModel.AddItem(ItemType.FOOD, _minigame.GetUnusedIngredientID());
        inventoryModel.SaveInventory();
    }
    
    private void OnShopClicked()
    {
        StopAllCoroutines();
        EventManager.Instance.TriggerEvent(new LoadPlayAreaEvent("ShopGrossery", new object[] { null, "PotionCommotion" }));
    }
    #endregion
}

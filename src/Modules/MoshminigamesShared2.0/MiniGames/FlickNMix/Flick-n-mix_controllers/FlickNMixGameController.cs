/*
 * Drives the Flick-n-Mix area through its lifecycle: SetupArea loads recipes with saved stars and
 * wires the recipe screen, results view and glump bundle download. Once loading completes the
 * recipe screen shows, picking a recipe starts the minigame, and the minigame's end callback opens
 * the results view. Per-frame updates and the pause state are forwarded to the minigame, and one
 * recipe list instance is shared by the persistence helper and the recipe screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SimpleJSON;

public class FlickNMixGameController : AbstractMinigameInterface {
	
	[SerializeField] private Button _exitButton = null;
	[SerializeField] private Button _backButton = null;
	[SerializeField] FlickNMixRecipeSelectController _recipeSelectController = null;
	[SerializeField] FlickNMixCompleteView _completeView = null;
	[SerializeField] private FlickNMixMiniGame _minigame = null;
	[SerializeField] FlickNMixSoundEffects _soundController = null;

	private FlickNMixPersistance _persistanceController;
	private List<RecipeModel> _allRecipes;
	private RecipeModel _currentRecipe;


	public override void SetupStandaloneParams() {
		PersistanceSystem.Init("flick-n-mix-standalone");
		PersistanceSystem.LoadAllData();
	}


	public override void SetupArea() {
		_allRecipes = new List<RecipeModel>();
		// The persistence keeps a reference to this list, so the stars held by the recipes at save
		// time are what PersistStars writes.
		_persistanceController = new FlickNMixPersistance(_allRecipes);
		// Recipes must be loaded before the recipe screen is set up, since its Setup sorts and
		// displays this list.
		LoadRecipes();
		
		_recipeSelectController.Setup(_gameModel, _allRecipes, StartFlickingGame);
		
		ItemModel milkIngredient = _gameModel.InventoryModel.GetItemModel(ItemType.FOOD, 57);
		_completeView.Setup(_persistanceController, milkIngredient, _soundController, ShowRecipeSelectScreen);
        
        AddSetupTask(new BundleDownloadTask(_gameModel, new AssetBundleRequester(AssetBundleType.MOSHLING, "glumps")));
		
		base.SetupArea();
	}

	public override void HandleLoadComplete() {
		ShowRecipeSelectScreen();
	}


	public override void StartArea() {
		_exitButton.onClick.AddListener(ShowSettings);
		_backButton.onClick.AddListener(OnBackPressed);

		// ShowSettings is registered here and removed in DisposeArea; the same delegate must be
		// used for the removal to match.
		BackButtonManager.Instance.AddReceiver(ShowSettings);
        
        EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_flick_n_mix_welcome",null, null, false, false, 5.0f, true));
	}


	public override void DisposeArea() {
		_exitButton.onClick.RemoveAllListeners();
		_backButton.onClick.RemoveAllListeners();
		BackButtonManager.Instance.RemoveReceiver(ShowSettings);

		_recipeSelectController.Dipose();
		
		base.DisposeArea();

		Destroy(gameObject);
	}


	public override void UpdateArea() {
		_minigame.UpdateGame();
		_completeView.UpdateResults();
	}


	public override void TogglePaused(bool paused) {
		base.TogglePaused(paused);
		// Read after base.TogglePaused so the minigame's belt steps stop or resume with the area's
		// pause flag.
		_minigame.paused = _minigamePaused;
		EventManager.Instance.TriggerEvent(new PauseAudioEvent(paused));
	}


	private void LoadRecipes() {
		Dictionary<int, int> persistedStars = _persistanceController.LoadPersistedStars();
		string jsonString = Singleton<AssetBundleLibrary>.Instance.GetConfigText("flicknmix-recipes");

		// Recipes come from the "recipes" array of the bundled config; seasonal recipes are
		// appended afterwards and flagged seasonal, which the minigame uses to pick its song
		// source.
		JSONArray recipesArray = JSON.Parse(jsonString)["recipes"].AsArray;

		for(int i=0; i<recipesArray.Count; i++) {
			_allRecipes.Add(RecipeModel.Deserialise(recipesArray[i], _gameModel.InventoryModel, persistedStars));
		}
		
		recipesArray = SeasonalEventManager.Instance.GetFlickNMixRecipes();
        if(recipesArray != null) {
            for(int i=0; i<recipesArray.Count; i++) {
                var recipeModel = RecipeModel.Deserialise(recipesArray[i], _gameModel.InventoryModel, persistedStars);
                recipeModel.SetSeasonalRecipe();
                _allRecipes.Add(recipeModel);
            }
        }
	}

	private void ShowRecipeSelectScreen() {
		ShowPauseButton();
		_recipeSelectController.Show();
		_soundController.PlayRecipeScreenMusic();
	}


	private void StartFlickingGame(RecipeModel recipeModel) {
		ShowBackButton();
		_currentRecipe = recipeModel;
		_soundController.StopMusic();
        EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_flick_n_mix_level_intro",null, null, false, false, 5.0f, true));
		// The exit button's world position is turned into screen coordinates because the minigame
		// compares it with the mouse position to block taps near the button.
		_minigame.StartGame(_currentRecipe, _gameModel.MoshlingLibrary, _soundController, ShowResultsScreen, 
			Camera.main.WorldToScreenPoint(_exitButton.transform.position));
        EventManager.Instance.TriggerEvent(new FacebookAnalyticEvent(
            AnalyticNames.FNMMinigameStarted, new Dictionary<string, object> {
                { "recipe", _currentRecipe.recipe.name }}));
	}

	private void ShowResultsScreen(float percentComplete) {
		_completeView.Show(_currentRecipe, percentComplete);
        // Happiness is only granted at 70% or more, e.g. 0.69 gives none; the analytics value is
        // rounded to a whole percent, so 0.876 is sent as 88.
        if(percentComplete >= 0.7f) {
            _gameModel.HappinessModel.HappinessIncreased(HappinessIncreaseType.GAMES_COMPLETE, 3);
        }
        EventManager.Instance.TriggerEvent(new FacebookAnalyticEvent(
            AnalyticNames.FNMMinigameEnded, new Dictionary<string, object> {
                { "recipe", _currentRecipe.recipe.name },
                {"resultPercent", Mathf.RoundToInt(percentComplete * 100) }
            }));
	}


	private void ShowBackButton() {
		_exitButton.gameObject.SetActive(false);
		_backButton.gameObject.SetActive(true);
	}

	private void ShowPauseButton() {
		_exitButton.gameObject.SetActive(true);
		_backButton.gameObject.SetActive(false);
	}


	private void OnBackPressed() {
		EventManager.Instance.TriggerEvent(new LoadPlayAreaEvent(SceneManager.GetActiveScene().name));
	}
}

// Flick'n'Mix: the minigame loaded as the game loads one, a recipe chosen in its book (a missing ingredient
// bought with rox), a round on the belt played by taps, scored, its dish awarded, ended and disposed; and recipes' stars.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

public class FlickNMixTests
{
    public FlickNMixTests()
    {
        // xUnit constructs the class anew for each test, so both start from a fresh host.
        GameHost.FreshStart();
    }

    [Fact]
    public void ARecipeChosenInTheBookIsPlayedOnTheBeltScoredAndItsDishAwardedThenTheGameEnds()
    {
        // The glump bundle and the scene builder are both set up before GameScene.Start, so
        // loading FlickNMix by name finds them.
        ServeGlumps();
        Engine.RegisterScene("FlickNMix", BuildScene);
        GameController game = GameScene.Start(() =>
        {
            GameScene.ReturningPlayer();
            // A separate GameModel reaches the stored inventory; one each of foods 0 and 1 is
            // added and saved before the game runs.
            InventoryModel inventory = new GameModel().InventoryModel;
            inventory.AddItem(ItemType.FOOD, 0);
            inventory.AddItem(ItemType.FOOD, 1);
            inventory.SaveInventory();
        });
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        GameModel model = game.GameModel;
        // Happiness, rox and the apple count are baselines for the deltas checked after the round.
        int happiness = model.HappinessModel.TotalHappiness;
        ItemModel apple = model.InventoryModel.GetItemModel(ItemType.FOOD, 0);
        int apples = model.InventoryModel.ItemQuantity(apple);
        FlickNMixGameController controller = GameScene.LoadPlayArea<FlickNMixGameController>("FlickNMix", null, "Sanctuary");

        // The recipe book: Fruit Salad lacks its cherry, bought for 10 rox; the Cheesecake needs three stars
        RecipeLineView[] lines = controller.GetComponentsInChildren<RecipeLineView>();
        // The second recipe line shows the locked view with its star requirement.
        Assert.Equal("Stars needed: 3", lines[1].transform.Find("Locked/Unlock").GetComponent<Text>().text);
        // The first recipe lacks an ingredient, so clicking it opens the MoreIngredients pop-up
        // instead of starting.
        lines[0].GetComponent<Button>().onClick.Invoke();
        MoreIngredientPopUpView more = controller.GetComponentInChildren<MoreIngredientPopUpView>();
        Assert.Equal("10", more.transform.Find("Rox").GetComponent<Text>().text);
        more.transform.Find("Confirm").GetComponent<Button>().onClick.Invoke();
        // Confirming pays the 10 rox shown and leaves a balance of 10.
        Assert.Equal(10, model.CurrencyModelRox.totalCurrency);
        // The recipe's ingredients are taken when it starts: the bought food 3 is back to zero and
        // one apple is gone.
        Assert.Equal(0, model.InventoryModel.ItemQuantity(model.InventoryModel.GetItemModel(ItemType.FOOD, 3)));
        Assert.Equal(apples - 1, model.InventoryModel.ItemQuantity(apple));

        FlickNMixMiniGame minigame = controller.GetComponentInChildren<FlickNMixMiniGame>();
        Collider2D zone = minigame.GetComponentInChildren<FlickNMixFlickController>().GetComponent<Collider2D>();
        Transform machine = minigame.transform.Find("Machine");
        // The results view starts hidden, so the lookup includes inactive children.
        FlickNMixCompleteView complete = controller.GetComponentInChildren<FlickNMixCompleteView>(true);
        Collider2D inZone = null;
        int foods = 0, glumps = 0;
        // At most 1500 frames; the loop stops as soon as the results view becomes active.
        for (int frame = 0; frame < 1500 && !complete.gameObject.activeSelf; frame++)
        {
            // Releasing before each step turns any Tap from the previous frame into a press of
            // exactly one frame.
            Input.SetMouseButton(0, false);
            Engine.Step();
            // The first collider other than the zone that touches it; null when the flick spot is
            // empty.
            Collider2D touching = Object.FindObjectsOfType<Collider2D>().FirstOrDefault(c => c != zone && c.IsTouching(zone));
            // Acts only when what is in the zone changes, so each item triggers at most one
            // arrival and one departure.
            if (touching != inZone)
            {
                inZone = touching;
                bool isGlump = touching != null && touching.GetComponent<GlumpView>() != null;
                // every food but the third is flicked, and the first glump; as the first food goes a flick at nothing,
                // as the second goes a tap by the exit button (no flick)
                if (touching != null && (isGlump ? ++glumps == 1 : ++foods != 3)) Tap(300f);
                else if (touching == null && foods <= 2 && glumps == 0) Tap(foods == 1 ? 300f : 680f);
            }
            // Every receiver under the minigame, the machine's included, gets "Complete" each
            // frame, so animated texts finish without waiting on clips.
            foreach (AnimationEventReciever text in minigame.GetComponentsInChildren<AnimationEventReciever>()) text.OnAnimationEvent("Complete");
            // Once the machine's Animator has had "End" set, "EndLoop" is sent to its receiver,
            // letting the round close.
            if (machine.GetComponent<Animator>().SetTriggers.Contains("End")) machine.GetComponent<AnimationEventReciever>().OnAnimationEvent("EndLoop");
        }
        // A tap from the final frame is released so it cannot leak into later steps.
        Input.SetMouseButton(0, false);
        Text feedback = minigame.GetComponentInChildren<FlickNMixAnimatedText>().GetComponentInChildren<Text>();
        Assert.Equal(("Good!", Color.yellow), (feedback.text, feedback.color));
        // Results are marked shown, and 120 frames let the awards and star display finish.
        complete.GetComponent<AnimationEventReciever>().OnAnimationEvent("OnResultsShown");
        Engine.Run(120);

        // 5 of 6 foods, a miss and a glump: 77 %, one star
        Assert.Equal((6, 2), (foods, glumps));
        // 5/6 = 0.833, minus 0.01 and 0.05, gives 0.773, the 77 %; the tolerance is 0.011.
        Assert.Equal(5.0 / 6 - 0.01 - 0.05, complete.transform.Find("Progress/Bar").GetComponent<Image>().fillAmount, 0.011);
        Assert.Equal("Not bad!", complete.transform.Find("Progress/Feedback").GetComponent<Text>().text);
        Assert.Equal("Fruit Salad", complete.transform.Find("Name").GetComponent<Text>().text);
        // The dish awarded is food 6, one of it.
        Assert.Equal(1, model.InventoryModel.ItemQuantity(model.InventoryModel.GetItemModel(ItemType.FOOD, 6)));
        Assert.Equal(happiness + 3, model.HappinessModel.TotalHappiness);
        // A new persistence object over an empty list reads the stored stars; recipe key 6 holds
        // the single star.
        Assert.Equal(1, new FlickNMixPersistance(new List<RecipeModel>()).LoadPersistedStars()[6]);
        Assert.Empty(Object.FindObjectsOfType<FlickNMixFoodView>());

        complete.transform.Find("Continue").GetComponent<Button>().onClick.Invoke();
        // Continue returns to the recipe book, whose lines' parent is active again.
        Assert.True(lines[0].transform.parent.gameObject.activeInHierarchy);
        controller.transform.Find("UI/Exit").GetComponent<Button>().onClick.Invoke();
        Engine.Run(10);
        // The game's Exit opens the settings view under CanvasConstantRatio; its Exit leaves the
        // minigame.
        GameObject.Find("CanvasConstantRatio").GetComponentInChildren<MinigameSettingsView>().transform.Find("Panel/Exit").GetComponent<Button>().onClick.Invoke();
        Assert.NotNull(GameScene.WaitForPlayArea<SanctuaryPlayAreaController>());
        Assert.Null(Object.FindObjectOfType<FlickNMixGameController>());
        // Disposal removes the book's lines along with the controller.
        Assert.Empty(Object.FindObjectsOfType<RecipeLineView>());
    }

    [Fact]
    public void ARecipeKeepsOnlyABetterStarRatingAndItsStarsArePersisted()
    {
        GameHost.BootstrapBehindTheLicence();
        GameModel gameModel = new GameModel();
        List<RecipeModel> recipes = LoadRecipes(gameModel);
        FlickNMixPersistance persistance = new FlickNMixPersistance(recipes);

        // Raising the rating from none to 2 reports true; a lower 1 reports false and keeps 2.
        Assert.True(recipes[0].SetStarRating(2));
        Assert.False(recipes[0].SetStarRating(1));
        persistance.PersistStars();
        // Stars are persisted, then the host restarts and persistence is re-initialised and
        // reloaded, so the reload reads stored values only.
        GameHost.Restart();
        PersistanceSystem.Init();
        PersistanceSystem.LoadAllData();

        List<RecipeModel> reloaded = LoadRecipes(gameModel);
        Assert.Equal(2, reloaded[0].starsObtained);
        // The second recipe was never rated, so it reloads with no stars.
        Assert.Equal(0, reloaded[1].starsObtained);
    }

    private static void Tap(float y)
    {
        Input.mousePosition = new Vector3(300f, y, 0f);
        // The press is released at the start of the next loop frame; x stays at 300 and y picks
        // the spot.
        Input.SetMouseButton(0, true);
    }

    // As FlickNMixGameController.LoadRecipes reads them
    private static List<RecipeModel> LoadRecipes(GameModel gameModel)
    {
        List<RecipeModel> recipes = new List<RecipeModel>();
        // The persistence object is built over the still-empty list, used here only to read the
        // stored stars.
        Dictionary<int, int> stars = new FlickNMixPersistance(recipes).LoadPersistedStars();
        JSONArray recipesArray = JSON.Parse(Singleton<AssetBundleLibrary>.Instance.GetConfigText("flicknmix-recipes"))["recipes"].AsArray;
        // Each recipe is built from its JSON entry, the inventory and the stored stars, in config
        // order, so index 0 is the first recipe.
        for (int i = 0; i < recipesArray.Count; i++) recipes.Add(RecipeModel.Deserialise(recipesArray[i], gameModel.InventoryModel, stars));
        return recipes;
    }

    // The "glumps" bundle on the bundle server, which the controller's setup task downloads
    private static void ServeGlumps()
    {
        GameScene.ServeBundle("glumps");
        foreach (string glump in new[] { "fishlips", "sweettooth", "bigbadbill" })
            Prefab("glumps", glump + "_baked", prefab => prefab.AddComponent<BoxCollider2D>().size = new Vector2(80f, 80f));
    }

    // The FlickNMix scene: the controller, its exit and back buttons, the recipe book, the results view, the sounds
    // and the minigame's belts, flick spot nine steps down the belt, texts and machine
    private static void BuildScene()
    {
        GameObject root = Root("FlickNMix");
        FlickNMixGameController controller = root.AddComponent<FlickNMixGameController>();
        GameObject ui = Child(root, "UI");
        Button exit = Add<Button>(ui, "Exit");
        // The exit sits at world y 4.1.
        exit.transform.position = new Vector3(0f, 4.1f, 0f);
        Set(controller, "_exitButton", exit);
        Set(controller, "_backButton", Add<Button>(ui, "Back"));
        Set(controller, "_recipeSelectController", RecipeBook(ui));
        Set(controller, "_completeView", CompleteView(ui));

        GameObject sounds = Child(root, "Sounds", false);
        FlickNMixSoundEffects sound = sounds.AddComponent<FlickNMixSoundEffects>();
        foreach (string clip in new[] { "_recipeScreenMusic", "_conveyorBeltSound", "_flickSound", "_splatSound", "_recipeSuccessSound", "_recipeFailedSound", "_perfectHitSound" })
            Set(sound, clip, new AudioClip { name = clip.TrimStart('_') });
        Set(sound, "_starUnlockedSounds", new[] { new AudioClip { name = "star1" }, new AudioClip { name = "star2" }, new AudioClip { name = "star3" } });
        Set(controller, "_soundController", sound);

        GameObject game = Child(root, "Minigame", false);
        FlickNMixMiniGame minigame = game.AddComponent<FlickNMixMiniGame>();
        GameObject spawn = Child(game, "ItemSpawn", false);
        spawn.transform.position = new Vector3(-6f, 0f, 0f);
        GameObject flickSpot = Child(game, "FlickSpot", false);
        // -6 + 9 × 1.45 = 7.05 on x, the flick spot's place along the belt.
        flickSpot.transform.position = new Vector3(-6f + 9 * 1.45f, 0f, 0f);
        flickSpot.AddComponent<BoxCollider2D>().isTrigger = true;
        // A kinematic Rigidbody2D on the trigger lets Unity report contacts with it, which
        // IsTouching relies on.
        flickSpot.AddComponent<Rigidbody2D>().isKinematic = true;
        FlickNMixFlickController flick = flickSpot.AddComponent<FlickNMixFlickController>();
        Set(flick, "_flickAnimator", Add<Animator>(flickSpot, "Hand"));
        Set(flick, "_glumpAnimator", Add<Animator>(flickSpot, "GlumpSplat"));
        Set(flick, "_target", Child(flickSpot, "Target", false).transform);
        Set(flick, "_glumpRenderer", Add<SpriteRenderer>(flickSpot, "GlumpThumbnail"));
        GameObject texts = Child(game, "Texts");
        FlickNMixTextController textController = texts.AddComponent<FlickNMixTextController>();
        // Two animated texts are handed to the text controller.
        FlickNMixAnimatedText[] animatedTexts = new FlickNMixAnimatedText[2];
        for (int i = 0; i < animatedTexts.Length; i++)
        {
            GameObject text = Child(texts, "Text" + i);
            animatedTexts[i] = text.AddComponent<FlickNMixAnimatedText>();
            Set(animatedTexts[i], "_feedbackTextLabel", Add<Text>(text, "Label"));
            Set(animatedTexts[i], "_textAnimator", text.AddComponent<Animator>());
            Set(animatedTexts[i], "_animationEventReceiver", text.AddComponent<AnimationEventReciever>());
        }
        Set(textController, "_animatedTextInstances", animatedTexts);
        GameObject machine = Child(game, "Machine", false);
        machine.AddComponent<AnimationEventReciever>();
        Set(minigame, "_mainBeltIndicators", Child(game, "MainBelt", false).transform);
        Set(minigame, "_smallBeltIndicators", Child(game, "SmallBelt", false).transform);
        Set(minigame, "_flickController", flick);
        Set(minigame, "_textController", textController);
        Set(minigame, "_itemSpawn", spawn.transform);
        Set(minigame, "_machineAnimator", machine.AddComponent<Animator>());
        Set(minigame, "_liquidAnimator", Add<Animator>(machine, "Liquid"));
        Set(controller, "_minigame", minigame);
        // The minigame stays inactive until a recipe starts it.
        game.SetActive(false);
        // Activation comes after all wiring.
        Activate(root);
    }

    private static FlickNMixRecipeSelectController RecipeBook(GameObject ui)
    {
        GameObject book = Child(ui, "RecipeSelect");
        FlickNMixRecipeSelectController select = book.AddComponent<FlickNMixRecipeSelectController>();
        RecipeSelectPopUps(book, select);
        GameObject recipes = Child(book, "Recipes");
        RecipeSelectView view = recipes.AddComponent<RecipeSelectView>();
        Set(view, "_recipesContainer", recipes);
        Set(view, "_recipeLineViewPrefab", RecipeLinePrefab());
        Set(select, "_recipeSelectView", view);
        return select;
    }

    /// <summary>A recipe book's pop-ups (missing ingredients, not enough rox) and rox counter (Potion Commotion's too).</summary>
    internal static void RecipeSelectPopUps(GameObject book, BaseRecipeSelectController select)
    {
        // The missing-ingredient pop-up shows up to three ingredient images, a rox price and
        // cancel and confirm buttons.
        GameObject more = Child(book, "MoreIngredients");
        MoreIngredientPopUpView moreView = more.AddComponent<MoreIngredientPopUpView>();
        Set(moreView, "_ingredients", new[] { Add<Image>(more, "Ingredient0"), Add<Image>(more, "Ingredient1"), Add<Image>(more, "Ingredient2") });
        Set(moreView, "_roxLabel", Add<Text>(more, "Rox"));
        Set(moreView, "_cancelButton", Add<AudioButton>(more, "Cancel"));
        Set(moreView, "_confirmButton", Add<AudioButton>(more, "Confirm"));
        GameObject noRox = Child(book, "NotEnoughRox");
        NotEnoughtRoxPopUpView noRoxView = noRox.AddComponent<NotEnoughtRoxPopUpView>();
        Set(noRoxView, "_roxLabel", Add<Text>(noRox, "Rox"));
        Set(noRoxView, "_confirmButton", Add<AudioButton>(noRox, "Confirm"));
        // The counter has labels for rox and stars.
        CurrencyCounter counter = Add<CurrencyCounter>(book, "CurrencyCounter");
        Set(counter, "_currencyLabel", Add<Text>(counter.gameObject, "Rox"));
        Set(counter, "_secondaryCurrencyLabel", Add<Text>(counter.gameObject, "Stars"));
        Set(counter, "_roxCounter", counter.gameObject);
        Set(select, "_buySound", new AudioClip { name = "buy" });
        Set(select, "_moreIngredientPopUpView", moreView);
        Set(select, "_notEnoughtRoxPopUpView", noRoxView);
        Set(select, "_currencyCounter", counter);
    }

    private static RecipeLineView RecipeLinePrefab()
    {
        // The line is a child of the prefab root, not the root itself.
        GameObject line = Child(Engine.CreatePrefab("RecipeLinePrefab"), "RecipeLine");
        RecipeLineView view = line.AddComponent<RecipeLineView>();
        Set(view, "_button", line.AddComponent<AudioButton>());
        Set(view, "_background", line.AddComponent<Image>());
        // A material with a null shader, named Greyscale.
        Set(view, "_greyScaleMaterial", new Material((Shader)null) { name = "Greyscale" });
        // Three star images per recipe line.
        Set(view, "_stars", new List<Image> { Add<Image>(line, "Star0"), Add<Image>(line, "Star1"), Add<Image>(line, "Star2") });
        GameObject unlocked = Child(line, "Unlocked");
        Set(view, "_unlockedView", unlocked);
        Set(view, "_recipeName", Add<Text>(unlocked, "Name"));
        Set(view, "_itemResult", Add<Image>(unlocked, "Result"));
        // The locked view carries the unlock text that the first test reads as "Stars needed: 3".
        GameObject locked = Child(line, "Locked");
        Set(view, "_lockedView", locked);
        Set(view, "_unlockText1", Add<Text>(locked, "Unlock"));
        return view;
    }

    private static FlickNMixCompleteView CompleteView(GameObject ui)
    {
        GameObject results = Child(ui, "Complete");
        FlickNMixCompleteView view = results.AddComponent<FlickNMixCompleteView>();
        Set(view, "_recipeNameLabel", Add<Text>(results, "Name"));
        Set(view, "_recipeImage", Add<Image>(results, "Dish"));
        // Three result stars, filled to the rating earned.
        Set(view, "_stars", new[] { Add<Image>(results, "Star0"), Add<Image>(results, "Star1"), Add<Image>(results, "Star2") });
        Set(view, "_continueBtn", Add<Button>(results, "Continue"));
        Set(view, "_resultAnimator", results.AddComponent<Animator>());
        Set(view, "_animationEventReceiver", results.AddComponent<AnimationEventReciever>());
        // The progress group holds the bar, its top and the feedback label the test reads.
        GameObject progress = Child(results, "Progress");
        Set(view, "_progressGroup", progress);
        Set(view, "_progressBarFeedbackLabel", Add<Text>(progress, "Feedback"));
        Set(view, "_progressBar", Add<Image>(progress, "Bar"));
        Set(view, "_progressBarTop", Add<Image>(progress, "Top"));
        return view;
    }
}

// Potion commotion: the minigame loaded as the game loads one, a discovered recipe chosen in its book, the
// cauldron shaken by drags, the potion awarded, ended and disposed; and the recipes two foods make and the discoveries kept.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

public class PotionCommotionTests
{
    /// <summary>
    /// Every test starts from GameHost.FreshStart, so this test sees no save, scene or listener
    /// left by an earlier one.
    /// </summary>
    public PotionCommotionTests()
    {
        GameHost.FreshStart();
    }

    [Fact]
    public void TwoFoodsMakeTheirRecipesPotionInEitherOrderAndADiscoveryIsKeptAcrossARestart()
    {
        // Only the licence bootstrap runs here, not the Game scene; the recipes controller is
        // driven directly against a bare GameModel.
        GameHost.BootstrapBehindTheLicence();
        GameModel gameModel = new GameModel();
        PotionRecipesController recipes = new PotionRecipesController();
        recipes.Init(gameModel);

        // A recipe is looked up by a pair of food ids. (1, 0) and (0, 1) must return the very same
        // model object, and a pair with no recipe, (0, 2), returns null.
        PotionRecipeModel twinPeaks = recipes.GetPotionRecipeResult(1, 0);
        Assert.Equal("Twin Peaks", twinPeaks.potion.name);
        Assert.Same(twinPeaks, recipes.GetPotionRecipeResult(0, 1));
        Assert.Null(recipes.GetPotionRecipeResult(0, 2));
        Assert.False(recipes.HasDiscoveredPotion(twinPeaks));
        // There are three additions and the last repeats the first. The reloaded count below is 2,
        // so an already discovered recipe is not counted a second time.
        recipes.AddDiscoveredPotion(twinPeaks);
        recipes.AddDiscoveredPotion(recipes.GetPotionRecipeResult(5, 3));
        recipes.AddDiscoveredPotion(twinPeaks);

        // The restart drops in-memory state, so persistence must be initialised and loaded again
        // before a new controller's Init can read the stored discoveries.
        GameHost.Restart();
        PersistanceSystem.Init();
        PersistanceSystem.LoadAllData();
        PotionRecipesController reloaded = new PotionRecipesController();
        reloaded.Init(gameModel);
        Assert.Equal(2, reloaded.GetDiscoveredPotionAmount());
        // Twin Peaks is the first entry of AllRecipes and the (5, 3) recipe is the third, so the
        // flags read true, false, true.
        Assert.Equal(new[] { true, false, true }, reloaded.AllRecipes.Select(r => r.isDicovered));
    }

    [Fact]
    public void ARecipeChosenInTheBookIsBrewedByShakingTheCauldronAndItsPotionAwardedThenTheGameEnds()
    {
        // The scene is registered before the Game scene starts, so loading PotionCommotion later
        // builds its objects through BuildScene.
        Engine.RegisterScene("PotionCommotion", BuildScene);
        // The setup lambda writes the save the Game scene starts from: the minigame unlocked, the
        // (0, 1) recipe discovered, and one each of foods 0 and 1 in a saved inventory.
        GameController game = GameScene.Start(() =>
        {
            GameScene.ReturningPlayer();
            GameModel before = new GameModel();
            before.LockedContentManager.UnlockContent(LockedContentType.PotionCommotion);
            PotionRecipesController discovered = new PotionRecipesController();
            discovered.Init(before);
            discovered.AddDiscoveredPotion(discovered.GetPotionRecipeResult(0, 1));
            before.InventoryModel.AddItem(ItemType.FOOD, 0);
            before.InventoryModel.AddItem(ItemType.FOOD, 1);
            before.InventoryModel.SaveInventory();
        });
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        InventoryModel inventory = game.GameModel.InventoryModel;
        // Food 0 is one of the two foods of the (0, 1) recipe, and potion 1 is the item checked
        // for the award.
        ItemModel apple = inventory.GetItemModel(ItemType.FOOD, 0), twinPeaks = inventory.GetItemModel(ItemType.POTION, 1);
        int apples = inventory.ItemQuantity(apple), potions = inventory.ItemQuantity(twinPeaks);
        // These baselines are taken once the Sanctuary is up, so the asserts below measure only
        // what the minigame changes.
        int happiness = game.GameModel.HappinessModel.TotalHappiness;
        AudioLog audio = new AudioLog();
        // Records the clip name of every PlayAudioEvent, which gives the shake count and the drop
        // sound checked later.
        EventManager.Instance.AddListener(audio, PlayAudioEvent.NAME);
        // The scene name is passed together with "Sanctuary", and the exit at the end lands back
        // in the Sanctuary play area.
        PotionMiniGameController controller = GameScene.LoadPlayArea<PotionMiniGameController>("PotionCommotion", null, "Sanctuary");

        // The recipe book: only a discovered recipe can be chosen; its foods go from the inventory into the cauldron
        Transform canvas = GameObject.Find("PotionCanvas").transform;
        canvas.Find("BookButton").GetComponent<Button>().onClick.Invoke();
        PotionRecipeLineView[] lines = canvas.GetComponentsInChildren<PotionRecipeLineView>();
        // The second line is a recipe that has not been discovered, so tapping it leaves the book
        // open.
        lines[1].GetComponent<Button>().onClick.Invoke();
        Assert.True(lines[1].gameObject.activeInHierarchy);
        Assert.Equal("Twin Peaks", lines[0].transform.Find("Name").GetComponent<Text>().text);
        // Choosing the discovered line takes one apple out of the inventory and hides the book
        // button while the brew runs.
        lines[0].GetComponent<Button>().onClick.Invoke();
        Assert.Equal(apples - 1, inventory.ItemQuantity(apple));
        Assert.False(canvas.Find("BookButton").gameObject.activeSelf);

        // The cauldron lifted, shaken by thirty drags across it, brewed
        CauldronView cauldron = controller.GetComponentInChildren<CauldronView>();
        // The cauldron rises from y = -2. It has up to 600 frames to pass 1.79, and one more step
        // lets it settle before its screen point is taken.
        Assert.True(Engine.RunUntil(() => cauldron.transform.position.y > 1.79f, 600));
        Engine.Step();
        Vector3 onCauldron = Camera.main.WorldToScreenPoint(cauldron.transform.position);
        Input.mousePosition = onCauldron;
        Input.SetMouseButton(0, true);
        // The button is held for forty frames while the pointer swings 120 pixels to either side
        // of the cauldron's centre each frame. Exactly 30 shake sounds are expected, counting both
        // shake1 and shake2 by their prefix.
        for (int drag = 0; drag < 40; drag++)
        {
            Engine.Step();
            Input.mousePosition = onCauldron + new Vector3(drag % 2 == 0 ? 120f : -120f, 0f, 0f);
        }
        Input.SetMouseButton(0, false);
        Engine.Run(20);
        Assert.Equal(30, audio.clips.Count(c => c.StartsWith("shake")));
        // The coffee animator's flag shows the shaking is done. The PotionCreationFinished event
        // is then raised directly on the cauldron's receiver to finish the brew.
        Assert.True(cauldron.transform.Find("Coffee").GetComponent<Animator>().GetBool("coffeeCupDown"));
        cauldron.GetComponent<AnimationEventReciever>().OnAnimationEvent("PotionCreationFinished");

        // Its potion awarded through the Game scene's listener, happiness for a potion made before
        Transform complete = canvas.Find("Complete");
        Assert.Equal(("Twin Peaks", "Gives your moshling a twin for a while."), (complete.Find("Name").GetComponent<Text>().text, complete.Find("Description").GetComponent<Text>().text));
        // The potion is added to the inventory and 5 happiness is awarded before Continue is
        // tapped.
        Assert.Equal(potions + 1, inventory.ItemQuantity(twinPeaks));
        Assert.Equal(happiness + 5, game.GameModel.HappinessModel.TotalHappiness);
        // Within 20 frames Continue drops the cauldron back to y = -2 (checked to three decimals),
        // plays cauldronDrop and shows the book button again.
        complete.Find("Continue").GetComponent<Button>().onClick.Invoke();
        Engine.Run(20);
        Assert.Equal(-2f, cauldron.transform.position.y, 3);
        Assert.Contains("cauldronDrop", audio.clips);
        Assert.True(canvas.Find("BookButton").gameObject.activeSelf);

        // Leaving takes two taps: the minigame's Exit, and then, after 10 frames, Panel/Exit on
        // the MinigameSettingsView under CanvasConstantRatio.
        canvas.Find("Exit").GetComponent<Button>().onClick.Invoke();
        Engine.Run(10);
        GameObject.Find("CanvasConstantRatio").GetComponentInChildren<MinigameSettingsView>().transform.Find("Panel/Exit").GetComponent<Button>().onClick.Invoke();
        Assert.NotNull(GameScene.WaitForPlayArea<SanctuaryPlayAreaController>());
        // Once the Sanctuary is back, no PotionMiniGameController is left in the scene.
        Assert.Null(Object.FindObjectOfType<PotionMiniGameController>());
    }

    /// <summary>
    /// Keeps the name of each clip announced by a PlayAudioEvent, in order. The cast holds because
    /// the listener is registered only under PlayAudioEvent.NAME.
    /// </summary>
    private class AudioLog : IEventListener
    {
        public readonly List<string> clips = new List<string>();

        public bool HandleEvent(IEvent evt)
        {
            clips.Add(((PlayAudioEvent)evt).audioClip.name);
            return true;
        }
    }

    // The PotionCommotion scene: the controller; on a camera canvas the book, shop and exit buttons, the recipe book,
    // the results view and the inventory; in the world Big Bad Bill, the favourite moshling, the cauldron and targets
    private static void BuildScene()
    {
        // Every private field the controller and views read is filled by name through Set before
        // Activate runs at the end.
        GameObject root = Root("PotionCommotion");
        PotionMiniGameController controller = root.AddComponent<PotionMiniGameController>();
        GameObject canvas = InventoryScene.Canvas("PotionCanvas");
        Set(controller, "_potionRecipeButton", Add<Button>(canvas, "BookButton"));
        Set(controller, "_shopButton", Add<Button>(canvas, "ShopButton"));
        Set(controller, "_exitButton", Add<Button>(canvas, "Exit"));
        Set(controller, "_recipeBookController", RecipeBook(canvas));
        GameObject results = Child(canvas, "Complete");
        PotionCompleteView complete = results.AddComponent<PotionCompleteView>();
        Set(complete, "_recipeNameLabel", Add<Text>(results, "Name"));
        Set(complete, "_recipeDescriptionLabel", Add<Text>(results, "Description"));
        Set(complete, "_recipeImage", Add<Image>(results, "Potion"));
        Set(complete, "_continueBtn", Add<Button>(results, "Continue"));
        Set(complete, "_resultAnimator", results.AddComponent<Animator>());
        Set(controller, "_completeView", complete);

        GameObject world = Child(root, "World", false);
        PotionMiniGame minigame = world.AddComponent<PotionMiniGame>();
        CauldronView cauldron = Cauldron(world);
        // The controller is given the cauldron's sound controller and does not have one of its
        // own.
        Set(controller, "_soundController", cauldron.GetComponent<PotionCommotionSoundController>());
        InventoryView inventory = InventoryScene.Inventory(canvas);
        // The inventory view on the canvas gets an Animator of its own before it is handed to the
        // minigame.
        inventory.gameObject.AddComponent<Animator>();
        Set(minigame, "_inventoryView", inventory);
        GameObject bill = Child(world, "BigBadBill", false);
        bill.transform.position = new Vector3(4f, 0f, 0f);
        // Set returns the value it stored, so what goes into _wizard is Bill's WizardView, with
        // its staff target already filled.
        Set(minigame, "_wizard", Set(bill.AddComponent<WizardView>(), "_wizardStaffTarget", Child(bill, "Staff", false)));
        Set(minigame, "_favoriteMoshlingHolder", Child(world, "FavouriteMoshling", false));
        Set(minigame, "_cauldron", cauldron);
        // The ingredient prefab is built from PotionIngredientPrefab: a PotionIngredientView with
        // an animator, a Food holder and an AutoFood image.
        GameObject ingredient = Child(Engine.CreatePrefab("PotionIngredientPrefab"), "PotionIngredient");
        PotionIngredientView ingredientView = ingredient.AddComponent<PotionIngredientView>();
        Set(ingredientView, "_animator", ingredient.AddComponent<Animator>());
        Set(ingredientView, "_foodHolder", Child(ingredient, "Food"));
        Set(ingredientView, "_autoPickedFood", Add<Image>(ingredient, "AutoFood"));
        Set(minigame, "_potionIngredientPrefab", ingredientView);
        // This fills _potionIngredient1Target and _potionIngredient2Target. 2 * i - 3 puts the
        // first at x = -1 and the second at x = 1, both at y = 1.
        for (int i = 1; i <= 2; i++)
            Set(minigame, "_potionIngredient" + i + "Target", Child(world, "Ingredient" + i + "Target", false)).transform.Find("Ingredient" + i + "Target").position = new Vector3(2 * i - 3, 1f, 0f);
        Set(minigame, "_miniGameCanvas", canvas);
        Set(minigame, "_cameraAnimator", Add<Animator>(world, "CameraRig"));
        Set(controller, "_minigame", minigame);
        // Activation comes last, so no component starts before its references are filled.
        Activate(root, canvas);
    }

    /// <summary>
    /// Builds the recipe book: its pop-ups come from the Flick N Mix tests' helper, each recipe
    /// line comes from PotionRecipeLinePrefab, and the book starts hidden until BookButton is
    /// tapped.
    /// </summary>
    private static PotionRecipeSelectController RecipeBook(GameObject canvas)
    {
        GameObject book = Child(canvas, "RecipeBook");
        PotionRecipeSelectController select = book.AddComponent<PotionRecipeSelectController>();
        FlickNMixTests.RecipeSelectPopUps(book, select);
        GameObject recipes = Child(book, "Recipes");
        PotionRecipeSelectView view = recipes.AddComponent<PotionRecipeSelectView>();
        Set(view, "_recipesContainer", recipes);
        Set(view, "_cancelButton", Add<AudioButton>(recipes, "Close"));
        GameObject line = Child(Engine.CreatePrefab("PotionRecipeLinePrefab"), "PotionRecipeLine");
        PotionRecipeLineView lineView = line.AddComponent<PotionRecipeLineView>();
        Set(lineView, "_button", line.AddComponent<AudioButton>());
        Set(lineView, "_background", line.AddComponent<Image>());
        Set(lineView, "_greyScaleMaterial", new Material((Shader)null) { name = "Greyscale" });
        List<RecipeIngredientView> needed = new List<RecipeIngredientView>();
        // Adds two RecipeIngredientView slots, one for each food of a recipe. Each has an Item
        // image and three objects named after the fields _hasItem, _itemMissing and
        // _plusSignLabel.
        for (int i = 0; i < 2; i++)
        {
            RecipeIngredientView food = Add<RecipeIngredientView>(line, "Ingredient" + i);
            Set(food, "_item", Add<Image>(food.gameObject, "Item"));
            foreach (string part in new[] { "_hasItem", "_itemMissing", "_plusSignLabel" }) Set(food, part, Add<Image>(food.gameObject, part).gameObject);
            needed.Add(food);
        }
        Set(lineView, "_itemsNeeded", needed);
        Set(lineView, "_potionResult", Add<Image>(line, "Potion"));
        Set(lineView, "_potionName", Add<Text>(line, "Name"));
        Set(view, "_potionRecipeLineViewPrefab", lineView);
        Set(select, "_recipeSelectView", view);
        // The book starts inactive, which is why the test's first step taps BookButton.
        book.SetActive(false);
        return select;
    }

    // The cauldron, on the floor under the camera, with its sounds (the scene's)
    private static CauldronView Cauldron(GameObject world)
    {
        GameObject root = Child(world, "Cauldron", false);
        // The cauldron starts at y = -2, the height the test expects it to return to after
        // Continue.
        root.transform.position = new Vector3(0f, -2f, 0f);
        CauldronView cauldron = root.AddComponent<CauldronView>();
        BoxCollider2D collider = root.AddComponent<BoxCollider2D>();
        // A 3 by 3 collider around the cauldron's centre, where the test holds the pointer during
        // the drags.
        collider.size = new Vector2(3f, 3f);
        PotionCommotionSoundController sound = root.AddComponent<PotionCommotionSoundController>();
        // Each clip is named after its field without the leading underscore, so AudioLog records
        // names such as shake1, shake2 and cauldronDrop.
        foreach (string clip in new[] { "_jungleMusicIntro", "_jungleMusicLoop", "_jungleWhistleLoop", "_jungleDrumsLoop", "_JungleDrumsLoop2", "_jungleCreepyVoiceLoop", "_jungleCreepyVoiceLoop2", "_magic", "_shake1", "_shake2", "_mixSucces", "_wrongMix", "_cauldronDrop" })
            Set(sound, clip, new AudioClip { name = clip.TrimStart('_') });
        GameObject fire = Child(root, "Fire", false);
        FireView fireView = fire.AddComponent<FireView>();
        // The fire view gets two sprite renderers, Flames and Logs.
        Set(fireView, "_spriteRenderers", new[] { Add<SpriteRenderer>(fire, "Flames"), Add<SpriteRenderer>(fire, "Logs") });
        Set(cauldron, "_cauldronMagicAnimator", Add<Animator>(root, "Magic"));
        Set(cauldron, "_cauldronCoffeeAnimator", Add<Animator>(root, "Coffee"));
        Set(cauldron, "_boxCollider2D", collider);
        Set(cauldron, "_soundController", sound);
        Set(cauldron, "_eventReciever", root.AddComponent<AnimationEventReciever>());
        Set(cauldron, "_fireView", fireView);
        Set(cauldron, "_cauldronTopSpriteRenderer", Add<SpriteRenderer>(root, "Top"));
        return cauldron;
    }
}

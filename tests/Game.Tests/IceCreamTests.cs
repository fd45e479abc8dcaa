// Ice cream: the minigame's own controller loaded from the Game scene, a day played by drags (scoops and
// sauces onto the cone, the cone to a customer), scored, rewarded through the game's events (rox, happiness), ended.
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

/// <summary>
/// Plays ice cream days on a scene built below. The finger is given as mouse input, and popups are
/// pressed through their buttons.
/// </summary>
public class IceCreamTests
{
    /// <summary>
    /// Each test gets a fresh game host.
    /// </summary>
    public IceCreamTests()
    {
        GameHost.FreshStart();
    }

    /// <summary>
    /// Each sprite is named with its index, so Sprites("scoop_placed", 2) gives scoop_placed0 and
    /// scoop_placed1. The tests use these names to tell which ingredient an image shows.
    /// </summary>
    private static Sprite[] Sprites(string name, int count)
    {
        Sprite[] sprites = new Sprite[count];
        for (int i = 0; i < count; i++)
        {
            sprites[i] = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
            sprites[i].name = name + i;
        }
        return sprites;
    }

    private static IceCreamConeView ConeView(GameObject parent)
    {
        GameObject go = Child(parent, "Cone");
        ((RectTransform)go.transform).sizeDelta = new Vector2(100f, 150f);
        // The collider matches the 100 by 150 rect, and At aims drags at its centre.
        go.AddComponent<BoxCollider2D>().size = new Vector2(100f, 150f);
        IceCreamConeView view = go.AddComponent<IceCreamConeView>();
        Set(view, "_iceCreamImage", Add<Image>(go, "IceCream"));
        Set(view, "_sauceImage", Add<Image>(go, "Sauce"));
        Set(view, "_toppingImage", Add<Image>(go, "Topping"));
        return view;
    }

    /// <summary>The IceCream scene: IceCreamGameController with its counter (the asset manager, the cone, the
    /// ingredient spawners and the dragged ingredient, the order bubble prefab, two customer places with their
    /// feedback icons), the timer, score, exit and tutorial, the five popups and the levels.</summary>
    private static void RegisterScene(params IceCreamDifficultyConfig[] levels)
    {
        // The builder runs when "IceCream" is loaded and uses the levels passed here, so the
        // registration must come before the load.
        Engine.RegisterScene("IceCream", () =>
        {
            GameObject root = Root("IceCream");
            IceCreamGameController game = root.AddComponent<IceCreamGameController>();
            IceCreamAssetManager assets = root.AddComponent<IceCreamAssetManager>();
            // There are two scoop kinds and one each of sauce and topping, which matches the four
            // spawners below.
            Set(assets, "_iceCreamDraggedSprites", Sprites("scoop_dragged", 2));
            Set(assets, "_iceCreamPlacedSprites", Sprites("scoop_placed", 2));
            Set(assets, "_sauceDraggedSprites", Sprites("sauce_dragged", 1));
            Set(assets, "_saucePlacedSprites", Sprites("sauce_placed", 1));
            Set(assets, "_toppingSprites", Sprites("topping", 1));
            Set(game, "_assetManager", assets);

            GameObject canvas = InventoryScene.Canvas("IceCreamCanvas");
            // One dragged ingredient, hidden at first, is shared by all four spawners.
            DraggableIngredient draggable = Add<DraggableIngredient>(canvas, "DraggableIngredient");
            Set(draggable, "_image", draggable.gameObject.AddComponent<Image>());
            draggable.gameObject.SetActive(false);
            Set(game, "_iceCreamView", ConeView(canvas));
            // Four spawners in a row at y -250, named from type and id: ICE_CREAM_0 at x -300,
            // ICE_CREAM_1 at -150, SAUCE_0 at 150 and TOPPING_0 at 300.
            Set(game, "_ingredientSpawners", new[]
            {
                Spawner(canvas, draggable, IngredientType.ICE_CREAM, 0, -300f), Spawner(canvas, draggable, IngredientType.ICE_CREAM, 1, -150f),
                Spawner(canvas, draggable, IngredientType.SAUCE, 0, 150f), Spawner(canvas, draggable, IngredientType.TOPPING, 0, 300f)
            });
            // The order prefab carries its own cone view, and the test reads its first Image to
            // see which scoop is ordered.
            GameObject order = Engine.CreatePrefab("IceCreamOrder");
            Set(order.AddComponent<IceCreamOrder>(), "_orderView", ConeView(order));
            Set(game, "_orderPrefab", order.GetComponent<IceCreamOrder>());
            GameObject customers = Child(root, "Customers", false);
            Transform[] targets = new Transform[2];
            CustomFeedbackIcon[] feedback = new CustomFeedbackIcon[2];
            for (int i = 0; i < 2; i++)
            {
                targets[i] = Child(customers, "Target" + i, false).transform;
                // The two customer places are 2.5 apart. Feedback icon i belongs to place i, and
                // the test finds it through the customer's TargetPosition.
                targets[i].localPosition = new Vector3(2.5f * i, 0f, 0f);
                targets[i].localScale = Vector3.one * 0.01f;
                feedback[i] = Add<CustomFeedbackIcon>(canvas, "Feedback" + i);
                Set(feedback[i], "_iconImage", feedback[i].gameObject.AddComponent<Image>());
                Set(feedback[i], "_happySprite", Sprites("happy", 1)[0]);
                Set(feedback[i], "_angrySprite", Sprites("angry", 1)[0]);
                feedback[i].gameObject.SetActive(false);
            }
            Set(game, "_customerTargets", targets);
            Set(game, "_customerFeedbackAnimations", feedback);

            IceCreamTimerView timer = Add<IceCreamTimerView>(canvas, "Timer");
            Set(timer, "_timerFillImage", timer.gameObject.AddComponent<Image>());
            Set(timer, "_backgroundImage", Add<Image>(timer.gameObject, "Background"));
            Set(timer, "_animator", timer.gameObject.AddComponent<Animator>());
            Set(game, "_roundTimerView", timer);
            Set(game, "_scoreLabel", Add<Text>(canvas, "Score"));
            Set(game, "_exitButton", Add<Button>(canvas, "Exit"));
            Set(game, "_tutorialButton", Add<Button>(canvas, "TutorialButton"));
            Set(game, "_tutorialCollider", Child(canvas, "TutorialBlocker").AddComponent<BoxCollider2D>());
            IceCreamTutorialView tutorial = Add<IceCreamTutorialView>(canvas, "Tutorial");
            Set(tutorial, "_headerLabel", Add<Text>(tutorial.gameObject, "Header"));
            Set(tutorial, "_animator", tutorial.gameObject.AddComponent<Animator>());
            tutorial.gameObject.SetActive(false);
            Set(game, "_iceCreamTutorialView", tutorial);
            // Each popup object is named from its field by dropping the underscore and
            // capitalising. For example, "_gameIntroPopUp" becomes GameIntroPopUp, which is the
            // name TapButton looks for.
            foreach (string popUp in new[] { "_gameIntroPopUp", "_levelStartPopUp", "_levelCompletePopUp", "_levelFailedPopUp", "_gameCompletePopUp" })
            {
                IceCreamPopUp view = Add<IceCreamPopUp>(canvas, char.ToUpper(popUp[1]) + popUp.Substring(2));
                Set(view, "_okButton", Add<Button>(view.gameObject, "Ok"));
                Set(view, "_exitButton", Add<Button>(view.gameObject, "Exit"));
                Set(view, "_headingText", Add<Text>(view.gameObject, "Heading"));
                Set(view, "_bodyText", Add<Text>(view.gameObject, "Body"));
                Set(view, "_playerImage", Add<Image>(view.gameObject, "Player"));
                view.gameObject.SetActive(false);
                Set(game, popUp, view);
            }
            Set(game, "_levelConfigs", levels);
            Activate(root, canvas);
        });
    }

    private static IngredientSpawner Spawner(GameObject canvas, DraggableIngredient draggable, IngredientType type, int id, float x)
    {
        GameObject go = Child(canvas, type + "_" + id);
        RectTransform rect = (RectTransform)go.transform;
        rect.sizeDelta = new Vector2(100f, 100f);
        rect.anchoredPosition = new Vector2(x, -250f);
        IngredientSpawner spawner = go.AddComponent<IngredientSpawner>();
        // IngredientSpawner brings its BoxCollider2D along with it. Here the collider is sized to
        // the 100 by 100 rect, so a drag that starts on the icon hits it.
        go.GetComponent<BoxCollider2D>().size = new Vector2(100f, 100f);
        spawner.type = type;
        spawner.id = id;
        Set(spawner, "_draggableInstance", draggable);
        Set(spawner, "_enabledSprite", Sprites(type + "_on", 1)[0]);
        Set(spawner, "_disabledSprite", Sprites(type + "_off", 1)[0]);
        return spawner;
    }

    private static IceCreamDifficultyConfig Level(int iceCreams, int sauces, int toppings, int target = 1)
    {
        IceCreamDifficultyConfig level = ScriptableObject.CreateInstance<IceCreamDifficultyConfig>();
        level.iceCreamsAvailable = iceCreams;
        level.saucesAvailable = sauces;
        level.toppingsAvailable = toppings;
        level.targetScore = target;
        level.customerSpawnTime = 20;
        return level;
    }

    /// <summary>A returning player in the Game scene opens the ice cream shop and taps through the intro and the
    /// day's start.</summary>
    private static IceCreamGameController Open(params IceCreamDifficultyConfig[] levels)
    {
        // The scene is registered first, because the load finds it by name. Then the intro and
        // level start popups are dismissed so that the day runs.
        RegisterScene(levels);
        GameScene.Start(GameScene.ReturningPlayer);
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        IceCreamGameController game = GameScene.LoadPlayArea<IceCreamGameController>("IceCream", null, "Sanctuary");
        TapButton("GameIntroPopUp/Ok");
        TapButton("LevelStartPopUp/Ok");
        return game;
    }

    private static void TapButton(string path)
    {
        // GameObject.Find sees only active objects, so the popup must be showing. The button is
        // then found by name under it, and two frames let the press take effect.
        GameObject.Find(path.Split('/')[0]).transform.Find(path.Split('/')[1]).GetComponent<Button>().onClick.Invoke();
        Engine.Run(2);
    }

    private static Image Cone(string part)
    {
        return GameObject.Find("IceCreamCanvas").transform.Find("Cone/" + part).GetComponent<Image>();
    }

    /// <summary>A finger presses a point of the screen, moves to another over a few frames and lifts.</summary>
    private static void Drag(Vector3 from, Vector3 to)
    {
        // The pointer is held for one frame, then moved in three steps to 1/3, 2/3 and the full
        // distance, then released. Ten frames follow, and the pointer is put at Lifted so that
        // later frames see it over nothing.
        Input.mousePosition = from;
        Input.SetMouseButton(0, true);
        Engine.Step();
        for (int i = 1; i <= 3; i++)
        {
            Input.mousePosition = Vector3.Lerp(from, to, i / 3f);
            Engine.Step();
        }
        Input.SetMouseButton(0, false);
        Engine.Step();
        Engine.Run(10);
        Input.mousePosition = InventoryScene.Lifted;
    }

    private static Vector3 At(string name)
    {
        // Returns the screen position of the centre of the named object's collider, which is where
        // Drag presses or lets go.
        return Camera.main.WorldToScreenPoint(GameObject.Find(name).GetComponent<Collider2D>().bounds.center);
    }

    [Fact]
    public void ACustomerServedTheConeTheyOrderedScoresTheDayWhoseRoxReachThePlayer()
    {
        // One level with only the first scoop kind open and a target of one.
        IceCreamGameController game = Open(Level(1, 0, 0));
        GameModel model = Object.FindObjectOfType<GameController>().GameModel;
        int rox = model.CurrencyModelRox.totalCurrency, happiness = model.HappinessModel.TotalHappiness;
        // Waits for an order, then takes the customer whose collider is enabled as the one who
        // placed it.
        Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<IceCreamOrder>() != null, 400));
        IceCreamCustomer customer = System.Array.Find(Object.FindObjectsOfType<IceCreamCustomer>(), c => c.GetComponent<BoxCollider2D>().enabled);
        // Only the first scoop is available, so the order asks for scoop_placed0.
        Assert.Equal("scoop_placed0", Object.FindObjectOfType<IceCreamOrder>().GetComponentInChildren<Image>().sprite.name);

        // A scoop onto the cone, then the cone onto that customer, must score 1 of 1 and show that
        // customer's feedback icon.
        Drag(At("ICE_CREAM_0"), At("Cone"));
        Assert.Equal("scoop_placed0", Cone("IceCream").sprite.name);
        Drag(At("Cone"), Camera.main.WorldToScreenPoint(customer.GetComponent<Collider2D>().bounds.center));
        Assert.Equal("1/1", GameObject.Find("Score").GetComponent<Text>().text);
        Assert.True(GameObject.Find("Feedback" + customer.TargetPosition).activeSelf);
        Assert.True(Engine.RunUntil(() => GameObject.Find("LevelCompletePopUp") != null, 100));

        // Compared with before the day, rox must rise by 15 and happiness by 2.
        Assert.Equal(rox + 15, model.CurrencyModelRox.totalCurrency);
        Assert.Equal(happiness + 2, model.HappinessModel.TotalHappiness);
        // With one level, completing it leads to the game complete popup. Its Exit returns to the
        // Sanctuary and unloads the controller.
        TapButton("LevelCompletePopUp/Ok");
        Assert.NotNull(GameObject.Find("GameCompletePopUp"));
        TapButton("GameCompletePopUp/Exit");
        Assert.NotNull(GameScene.WaitForPlayArea<SanctuaryPlayAreaController>());
        Assert.Null(Object.FindObjectOfType<IceCreamGameController>());
    }

    [Fact]
    public void TheConeTakesOneScoopFirstThenOneSauceAndOnlyFromSpawnersOpenThisLevel()
    {
        // Two scoop kinds and one sauce are open, with no toppings.
        Open(Level(2, 1, 0));
        // Sauce dropped on an empty cone is refused, while a scoop is taken.
        Drag(At("SAUCE_0"), At("Cone"));
        Assert.False(Cone("Sauce").enabled);
        Drag(At("ICE_CREAM_1"), At("Cone"));
        Assert.Equal("scoop_placed1", Cone("IceCream").sprite.name);

        // A second scoop does not replace the first, and a second sauce adds nothing. The topping
        // spawner gives nothing at this level.
        Drag(At("ICE_CREAM_0"), At("Cone"));
        Drag(At("SAUCE_0"), At("Cone"));
        Drag(At("SAUCE_0"), At("Cone"));
        Drag(At("TOPPING_0"), At("Cone"));
        Assert.Equal("scoop_placed1", Cone("IceCream").sprite.name);
        Assert.Equal("sauce_placed0", Cone("Sauce").sprite.name);
        Assert.False(Cone("Topping").enabled);
        // A closed spawner shows its off sprite and is mirrored with an x scale of -1.
        IngredientSpawner closed = GameObject.Find("TOPPING_0").GetComponent<IngredientSpawner>();
        Assert.Equal("TOPPING_off0", closed.GetComponent<Image>().sprite.name);
        Assert.Equal(-1f, closed.transform.localScale.x);
    }

    [Fact]
    public void ADayEndingShortOfItsTargetFailsWithoutRoxAndIsPlayedAgain()
    {
        // With a target of 3 and no customer served, the day must fail within 800 frames and give
        // no rox.
        Open(Level(1, 0, 0, target: 3));
        GameModel model = Object.FindObjectOfType<GameController>().GameModel;
        int rox = model.CurrencyModelRox.totalCurrency;
        Assert.True(Engine.RunUntil(() => GameObject.Find("LevelFailedPopUp") != null, 800));
        Assert.Equal(rox, model.CurrencyModelRox.totalCurrency);
        // Ok on the failed popup starts the same day again, with the score reset to 0/3.
        TapButton("LevelFailedPopUp/Ok");
        Assert.NotNull(GameObject.Find("LevelStartPopUp"));
        Assert.Equal("0/3", GameObject.Find("Score").GetComponent<Text>().text);
    }
}

// The grabber: GrabberMiniGameController loaded as the game loads a minigame, the eggs shuffled into the
// prizes, the claw moved by a finger on the machine and by the drag button, dropped by its button onto the prize
// holding an egg (the grab clip lowers it, the physics stand-in sends the trigger messages, the clip's end event
// raises it), the celebration's AwardEggEvent making the won egg the daily egg, and the way back to the Sanctuary.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

/// <summary>
/// Plays one grabber round from end to end on a scene built below. It drives the round only through
/// touches, mouse state, button clicks and the animation events that the clips would send.
/// </summary>
public class GrabberTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test starts from a fresh game host.
    /// </summary>
    public GrabberTests()
    {
        GameHost.FreshStart();
    }

    /// <summary>
    /// Set by Load and read by the test to compare the egg inventory before and after the grab.
    /// </summary>
    private static GameModel _model;

    /// <summary>
    /// Starts a returning player's game, waits for the Sanctuary, then registers the egg prefab and
    /// this file's scene builder before loading "EggGrab", because the load looks the scene up by
    /// that name. Each prize carries a Rigidbody2D and the claw prefab has none, so the child count
    /// reaching PICKUPS_TO_SPAWN within 100 frames means every spawn point holds a prize.
    /// </summary>
    private static GrabberMiniGame Load()
    {
        _model = GameScene.Start(GameScene.ReturningPlayer).GameModel;
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        GameScene.RegisterEggPrefab();
        Engine.RegisterScene("EggGrab", BuildScene);
        GameScene.LoadPlayArea<GrabberMiniGameController>("EggGrab");
        GrabberMiniGame game = Object.FindObjectOfType<GrabberMiniGame>();
        Assert.True(Engine.RunUntil(() => game.GetComponentsInChildren<Rigidbody2D>().Length == GrabberMiniGame.PICKUPS_TO_SPAWN, 100));
        return game;
    }

    /// <summary>
    /// Holds a single finger at one position and phase for the given frames. After an Ended phase
    /// the touch list is emptied, so the following frames see no finger and a later Began is a new
    /// press.
    /// </summary>
    private static void Touch(Vector2 position, TouchPhase phase, int frames = 1)
    {
        Input.touches = new[] { new UnityEngine.Touch { position = position, phase = phase } };
        Engine.Run(frames);
        if (phase == TouchPhase.Ended) Input.touches = new UnityEngine.Touch[0];
    }

    /// <summary>
    /// The implicit conversion to Vector2 drops the camera depth, which a touch position does not
    /// carry.
    /// </summary>
    private static Vector2 OnScreen(Vector3 world)
    {
        return Camera.main.WorldToScreenPoint(world);
    }

    /// <summary>The grab clip: the claw lowered to the depth of the prizes below it, and raised to its end event.</summary>
    private static void PlayGrabClip(GrabberClaw claw, float depth)
    {
        // The drop must already have set the Grab trigger. The Animator here only records
        // triggers, so the claw's movement is done by hand below.
        Assert.Contains("Grab", claw.GetComponent<Animator>().SetTriggers);
        // Lowering to the prize's height puts the tip trigger inside that prize's circle, while
        // keeping the x that the claw group was moved to.
        claw.transform.position = new Vector3(claw.transform.position.x, depth, 0f);
        Engine.Run(3);
        // The claw goes back to its parent's origin before the end event, as it would be at the
        // top of the clip.
        claw.transform.localPosition = Vector3.zero;
        claw.gameObject.SendMessage("ClawReachedTop");
        Engine.Step();
    }

    [Fact]
    public void TheClawDroppedOnThePrizeHoldingAnEggWinsItAsTheDailyEggAndTheGameReturnsToTheSanctuary()
    {
        GrabberMiniGame game = Load();
        // The Go button lives in the tutorial group. After it is pressed, eggs must show up in two
        // prizes within 400 frames.
        GameObject.Find("GoButton").GetComponent<Button>().onClick.Invoke();
        Assert.True(Engine.RunUntil(() => game.GetEggPrizes().Count == 2, 400));
        Engine.Run(30);
        // The test expects the first egg prize to hold the first temporary egg, because that egg
        // must become the potential egg once this prize is grabbed.
        GameObject prize = game.GetEggPrizes()[0];
        EggModel egg = _model.EggInventory.temporaryMoshlingEggs[0];
        Transform clawGroup = GameObject.Find("ClawGroup").transform;

        // A finger on the machine at world x -4 is nudged by a pixel for ten frames and then
        // lifted. The claw group must end at x -4 to one decimal, so the claw follows the finger's
        // x.
        Vector2 press = OnScreen(new Vector3(-4f, 2f, 0f));
        Touch(press, TouchPhase.Began);
        Touch(new Vector2(press.x + 1f, press.y), TouchPhase.Moved, 10);
        Touch(press, TouchPhase.Ended);
        Assert.Equal(-4f, clawGroup.position.x, 1);

        // The drag button is worked by the mouse button and the touch together. Pressed on the
        // button and slid to three quarters of the screen width, the claw must end at the world x
        // of viewport 0.75, to two decimals.
        GrabberButton dragButton = GameObject.Find("DragButton").GetComponent<GrabberButton>();
        Input.mousePosition = OnScreen(dragButton.transform.position);
        Input.SetMouseButton(0, true);
        Touch(Input.mousePosition, TouchPhase.Began);
        Touch(new Vector2(Screen.width * 0.75f, 10f), TouchPhase.Moved, 10);
        Input.SetMouseButton(0, false);
        Touch(new Vector2(Screen.width * 0.75f, 10f), TouchPhase.Ended);
        Assert.Equal(Camera.main.ViewportToWorldPoint(new Vector2(0.75f, 0f)).x, clawGroup.position.x, 2);

        // Touching at the prize's screen x, at the height of the first press, lines the claw up
        // above it, and ten frames pass before the drop.
        Vector2 onPrize = OnScreen(prize.transform.position);
        Touch(new Vector2(onPrize.x, press.y), TouchPhase.Began);
        Touch(new Vector2(onPrize.x, press.y), TouchPhase.Ended, 10);
        // The claw button exists only as a copy of _clawButtonPrefab, hence the "(Clone)" suffix
        // that Unity gives to instances.
        GameObject.Find("ClawButton(Clone)").GetComponent<Button>().onClick.Invoke();
        GrabberClaw claw = Object.FindObjectOfType<GrabberClaw>();
        PlayGrabClip(claw, prize.transform.position.y);
        // A destroyed Unity object compares equal to null. So after the grab the prize is gone,
        // its egg is the potential egg, and every prize collider is turned off.
        Assert.True(prize == null);
        Assert.Equal(egg, _model.EggInventory.potentialMoshlingEgg);
        Assert.All(game.GetComponentsInChildren<CircleCollider2D>(), c => Assert.False(c.enabled));

        // Passing true lets GetComponentInChildren find the celebration while it is still
        // inactive.
        EggHuntCelebration celebration = GameObject.Find("GrabberCanvas").GetComponentInChildren<EggHuntCelebration>(true);
        Assert.True(Engine.RunUntil(() => celebration.GetComponent<Animator>().SetTriggers.Contains("Play"), 100));
        // This is the end event the celebration clip would send. The won egg becomes the daily
        // egg, the potential egg is cleared, the Sanctuary comes back and the grabber controller
        // is unloaded.
        celebration.GetComponent<AnimationEventReciever>().OnAnimationEvent("OnAnimEnd");
        Assert.Equal(egg.eggColorIndex, _model.EggInventory.dailyEgg.eggColorIndex);
        Assert.Null(_model.EggInventory.potentialMoshlingEgg);
        Assert.NotNull(GameScene.WaitForPlayArea<SanctuaryPlayAreaController>());
        Assert.Null(Object.FindObjectOfType<GrabberMiniGameController>());
    }

    /// <summary>
    /// Builds EggGrab with the serialized fields of the controller, the GrabberMiniGame and its
    /// GrabberUI filled in by name through Set.
    /// </summary>
    private static void BuildScene()
    {
        GameObject root = Root("EggGrab");
        GrabberMiniGameController controller = root.AddComponent<GrabberMiniGameController>();
        GameObject canvasObject = InventoryScene.Canvas("GrabberCanvas");
        Canvas canvas = canvasObject.GetComponent<Canvas>();
        GameObject tutorial = Child(canvasObject, "Tutorial");
        Set(controller, "_tutorialGroup", tutorial);
        Set(controller, "_goButton", Add<Button>(tutorial, "GoButton"));
        Set(controller, "_fadeOverlay", Add<Image>(canvasObject, "Fade"));
        Button pause = Add<Button>(canvasObject, "PauseButton");
        ((RectTransform)pause.transform).anchoredPosition = new Vector2(450f, 330f);
        Set(controller, "_pauseButton", pause);
        Set(controller, "_celebration", GameScene.Celebration(canvasObject));
        Set(controller, "_canvas", canvas);

        GrabberMiniGame game = root.AddComponent<GrabberMiniGame>();
        Set(controller, "_grabberMiniGame", game);
        // Three prize prefabs, Ball0 to Ball2. Select hands each index to Prize.
        Set(game, "_prizePrefabs", Enumerable.Range(0, 3).Select(Prize).ToArray());
        GameObject machine = Child(root, "Machine", false);
        Set(game, "_prizeContainer", machine.transform);
        Set(game, "_prizeSpawnPoints", Enumerable.Range(0, GrabberMiniGame.PICKUPS_TO_SPAWN).Select(i =>
        {
            Transform spot = Child(machine, "Spawn" + i, false).transform;
            // The spawn points form six columns 1.2 apart in rows 1 apart. i % 6 gives x from -3
            // up to 3, and the integer i / 6 gives the row, so spawn 7 sits at (-1.8, -2.4).
            spot.localPosition = new Vector3(i % 6 * 1.2f - 3f, i / 6 - 3.4f, 0f);
            return spot;
        }).ToList());
        Transform clawGroup = Child(root, "ClawGroup", false).transform;
        clawGroup.localPosition = new Vector3(0f, 2.5f, 0f);
        // The same transform becomes both the game's _claw and the UI's _clawGroup, so a move made
        // through either one acts on one object.
        Set(game, "_claw", clawGroup);

        GrabberUI ui = root.AddComponent<GrabberUI>();
        Set(game, "_ui", ui);
        Set(ui, "_clawPrefab", ClawPrefab());
        Set(ui, "_clawGroup", clawGroup);
        // The bar spans the screen width near the bottom. The drag button sits above it at y -250,
        // level with the claw button target.
        GrabberButton bar = Add<GrabberButton>(canvasObject, "Bar");
        ((RectTransform)bar.transform).sizeDelta = new Vector2(Screen.width, 60f);
        ((RectTransform)bar.transform).anchoredPosition = new Vector2(0f, -354f);
        GrabberButton drag = Add<GrabberButton>(canvasObject, "DragButton");
        ((RectTransform)drag.transform).sizeDelta = new Vector2(80f, 80f);
        ((RectTransform)drag.transform).anchoredPosition = new Vector2(0f, -250f);
        Set(ui, "_barButton", bar);
        Set(ui, "_dragButton", drag);
        Set(ui, "_dragUpSprite", TreehouseRoomScene.Placeholder("drag_up"));
        Set(ui, "_dragDownSprite", TreehouseRoomScene.Placeholder("drag_down"));
        // The claw button is a prefab that the UI copies at run time, and the test clicks that
        // copy.
        GameObject clawButton = Engine.CreatePrefab("ClawButton");
        clawButton.AddComponent<RectTransform>();
        clawButton.AddComponent<Image>();
        clawButton.AddComponent<Button>();
        Set(ui, "_clawButtonPrefab", clawButton);
        RectTransform target = (RectTransform)Child(canvasObject, "ClawButtonTarget").transform;
        target.anchoredPosition = new Vector2(430f, -250f);
        Set(ui, "_clawButtonTarget", target);
        Set(ui, "_canvas", canvas);
        Set(ui, "_pauseButton", pause);
        // The roots are built inactive and switched on only here, after every field is set.
        Activate(root, canvasObject);
    }

    /// <summary>A ball of the machine, resting where it is placed (the physics stand-in has no resting contact): its
    /// colour's index is its name once spawned.</summary>
    private static GameObject Prize(int colour)
    {
        // The colour index becomes the name, so the prefabs are Ball0 to Ball2.
        GameObject prize = Engine.CreatePrefab("Ball" + colour);
        prize.AddComponent<SpriteRenderer>();
        // A radius of 0.45 gives a diameter of 0.9. That is under the 1.2 column spacing and the 1
        // row spacing, so neighbouring balls do not overlap.
        prize.AddComponent<CircleCollider2D>().radius = 0.45f;
        // Gravity is off, so each ball stays where it was spawned.
        prize.AddComponent<Rigidbody2D>().gravityScale = 0f;
        return prize;
    }

    /// <summary>The claw: its grab animation, a trigger at its tip, the opened ball and the won egg's holder.</summary>
    private static GameObject ClawPrefab()
    {
        GameObject prefab = Engine.CreatePrefab("Claw");
        GrabberClaw claw = prefab.AddComponent<GrabberClaw>();
        claw.enabled = false;
        Set(claw, "_animator", prefab.AddComponent<Animator>());
        CircleCollider2D tip = prefab.AddComponent<CircleCollider2D>();
        // The tip is a trigger, so reaching a prize sends trigger messages instead of pushing the
        // prize.
        tip.isTrigger = true;
        tip.radius = 0.2f;
        GameObject ball = Child(prefab, "EmptyBall", false);
        EmptyBallBakedAnim open = ball.AddComponent<EmptyBallBakedAnim>();
        Set(open, "_animator", ball.AddComponent<Animator>());
        // The opened ball and the egg holder both start hidden.
        ball.SetActive(false);
        Set(claw, "_emptyPrizeAnimation", open);
        GameObject holder = Child(prefab, "EggHolder", false);
        holder.SetActive(false);
        Set(claw, "_eggHolder", holder);
        return prefab;
    }
}

// Sliding, swap and memory puzzles: MoshiSlideMiniGameController loaded in the Game scene as the game loads it,
// a slide puzzle chosen, scrambled and solved by taps, scored and rewarded through the game's events, then the way out to
// the Arcade; the memory puzzle lost by too many moves, retried and won; the scene's tile game alone: a slide tile's
// taps and drags, a swap puzzle scrambled and solved. The egg slide, loaded by its name, solved for its egg.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static SceneHost;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// Each test builds its scene with a builder registered through Engine.RegisterScene and then
/// drives it one engine step at a time. The fields hold the puzzle under test and the flags its
/// callbacks raise. They are never reset here, so each test depends on xUnit making a new instance
/// for it.
/// </summary>
public class SlideSwapTests
{
    /// <summary>
    /// Holds a MemoryPuzzleMinigame when ChooseMemory runs, so that type must derive from
    /// SlidingPuzzleMinigame.
    /// </summary>
    private SlidingPuzzleMinigame _slide;
    private SwapPuzzleMinigame _swap;
    /// <summary>
    /// _setUp is raised by the setup callback that SetUp passes and waits on. _solved is raised by
    /// the puzzle's completion callback.
    /// </summary>
    private bool _setUp, _solved;

    public SlideSwapTests()
    {
        GameHost.FreshStart();
        // Seeding Unity's random generator makes each scramble repeat from run to run, which is
        // what lets the tests assert move counts within fixed ranges.
        Random.InitState(35);
    }

    [Fact]
    public void ASlidePuzzleChosenInMoshiSlideAndSolvedByTapsIsScoredRewardedAndLeavesForTheArcade()
    {
        // Built with alone false, the scene uses the Game scene's camera and event system.
        Engine.RegisterScene("MoshiSlide", () => BuildScene(false));
        GameController game = GameScene.Start(GameScene.ReturningPlayer);
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        // The events are named by their type's string, and the returned list fills as they are
        // raised. That is why it is inspected only after the actions below.
        List<IEvent> events = Recorder.Listen(typeof(AwardRoxEvent).ToString(), typeof(HappinessIncreasedEvent).ToString(), typeof(LoadPlayAreaEvent).ToString());
        MoshiSlideMiniGameController moshiSlide = GameScene.LoadPlayArea<MoshiSlideMiniGameController>("MoshiSlide");
        // The true argument counts inactive children too.
        Assert.Equal(2, moshiSlide.GetComponentsInChildren<MoshlingView>(true).Length);
        // Rox is read before the win so the award can be checked as a difference.
        int rox = game.GameModel.CurrencyModelRox.totalCurrency;

        GameObject.Find("Slide").GetComponent<Button>().onClick.Invoke();
        // GameObject.Find sees only active objects, so a null here means the overlay was hidden
        // when the game started.
        Assert.False(GameObject.Find("BlackOverlay"));
        _slide = Object.FindObjectOfType<SlidingPuzzleMinigame>();
        // Waits until the puzzle has built its tiles, since Scramble reads the gap's position
        // straight away.
        Engine.RunUntil(() => _slide.EmptyTile != null);
        List<Vector2> emptyPath = Scramble(_slide);
        // The path starts with the gap's position before scrambling, so one move is counted per
        // later entry. For example, 13 entries give 12 moves.
        int moves = emptyPath.Count - 1;
        Assert.InRange(moves, 10, 24);
        TreehouseScene.WaitForTutorials();
        // Runs only after the tutorials, so the taps reach the tiles.
        SolveByTaps(_slide, emptyPath);

        Assert.All(_slide.GetComponentsInChildren<Tile>(), t => Assert.True(t.IsInCorrectPosition));
        // Once the puzzle is solved the gap's image is fully opaque.
        Assert.Equal(1f, _slide.EmptyTile.GetComponent<RawImage>().color.a);
        // The slide pays 4 Rox per scramble move. For example, 12 moves show "48".
        Assert.Equal((moves * 4).ToString(), GameObject.Find("RoxWon").GetComponent<Text>().text);
        Assert.Single(events.OfType<HappinessIncreasedEvent>());
        GameObject.Find("Ok").GetComponent<Button>().onClick.Invoke();
        Assert.True(GameObject.Find("BlackOverlay").activeSelf);
        // The award is checked after Ok. By then the overlay is shown again.
        Assert.Equal(moves * 4, events.OfType<AwardRoxEvent>().Single().amount);
        Assert.Equal(rox + moves * 4, game.GameModel.CurrencyModelRox.totalCurrency);
        // RunUntil returns whether the condition came true within 100 steps, so a load that never
        // happens fails here instead of hanging.
        Assert.True(Engine.RunUntil(() => events.OfType<LoadPlayAreaEvent>().Any(e => e.sceneName == "Arcade"), 100));
        // Unity's overloaded equality reports a destroyed component as null, so this waits for the
        // MoshiSlide play area to be unloaded.
        Assert.True(Engine.RunUntil(() => moshiSlide == null, 100));
        // No settings view is left under the canvas that outlives the play area.
        Assert.Empty(GameObject.Find("CanvasConstantRatio").GetComponentsInChildren<MinigameSettingsView>(true));
    }

    /// <summary>MoshiSlide's memory puzzle chosen, its slow scramble watched; the gap's path.</summary>
    private List<Vector2> ChooseMemory()
    {
        GameObject.Find("Memory").GetComponent<Button>().onClick.Invoke();
        // Stored in _slide so that Scramble, SolveByTaps and TileAt can work on the memory puzzle
        // like any slide.
        _slide = Object.FindObjectOfType<MemoryPuzzleMinigame>();
        Engine.RunUntil(() => _slide.EmptyTile != null);
        List<Vector2> emptyPath = Scramble(_slide);
        TreehouseScene.WaitForTutorials();
        return emptyPath;
    }

    [Fact]
    public void TheMemoryPuzzleIsLostByTooManyMovesThenRetriedAndWonForHalfTheRox()
    {
        Engine.RegisterScene("MoshiSlide", () => BuildScene(false));
        GameModel model = GameScene.Start(GameScene.ReturningPlayer).GameModel;
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        GameScene.LoadPlayArea<MoshiSlideMiniGameController>("MoshiSlide");
        int rox = model.CurrencyModelRox.totalCurrency;

        // a tile beside the gap moved there and back: two moves more than the scramble's are allowed
        List<Vector2> emptyPath = ChooseMemory();
        // The second-last path entry is where the gap sat before its final move, so this tile is
        // beside the gap. Each tap moves it across, and it stays beside the gap afterwards.
        Tile beside = TileAt(_slide, emptyPath[emptyPath.Count - 2]);
        // Transform.Find also finds inactive children, so the hidden lost view can be reached
        // under the canvas.
        GameObject lost = _slide.transform.parent.Find("Lost").gameObject;
        // Taps one more time than the path has entries. A 7-entry path (6 moves) gives 8 taps,
        // which is an even count that leaves the tile where it started and the game not yet lost.
        // The ninth tap below loses it.
        for (int move = 0; move < emptyPath.Count + 1; move++) Tap(beside);
        Assert.False(lost.activeSelf);
        Tap(beside);
        Assert.True(lost.activeSelf);
        lost.transform.Find("Retry").GetComponent<Button>().onClick.Invoke();
        // Retry brings the MoshiSlide play area back, and this waits for it before the memory
        // puzzle is chosen again.
        GameScene.WaitForPlayArea<MoshiSlideMiniGameController>();

        // The random generator is not reseeded, so the second scramble carries on from the first
        // one's sequence.
        emptyPath = ChooseMemory();
        SolveByTaps(_slide, emptyPath);
        int moves = emptyPath.Count - 1;
        Assert.InRange(moves, 5, 7);
        // The memory puzzle pays 2 Rox per move. For example, 6 moves show "12".
        Assert.Equal((moves * 2).ToString(), GameObject.Find("RoxWon").GetComponent<Text>().text);
        GameObject.Find("Ok").GetComponent<Button>().onClick.Invoke();
        Assert.Equal(rox + moves * 2, model.CurrencyModelRox.totalCurrency);
    }

    // The egg slide

    [Fact]
    public void TheEggSlideLoadedByNameIsSolvedByTapsAndItsEggBecomesTheDailyEgg()
    {
        Engine.RegisterScene("EggSlide", BuildEggSlideScene);
        // The egg prefab is registered before the game starts.
        GameScene.RegisterEggPrefab();
        GameController game = GameScene.Start(GameScene.ReturningPlayer);
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        EggSlideMiniGameController eggSlide = GameScene.LoadPlayArea<EggSlideMiniGameController>("EggSlide");
        // The egg pictured for finding is read before the solve. Its colour is compared with the
        // daily egg afterwards.
        EggModel egg = game.GameModel.EggInventory.potentialMoshlingEgg;

        GameObject.Find("Go").GetComponent<Button>().onClick.Invoke();
        _slide = Object.FindObjectOfType<SlidingPuzzleMinigame>();
        // Scrambling starts straight after Go, with no wait for the gap as in the MoshiSlide
        // tests.
        List<Vector2> emptyPath = Scramble(_slide);
        TreehouseScene.WaitForTutorials();
        SolveByTaps(_slide, emptyPath);
        Animator celebration = Object.FindObjectOfType<EggHuntCelebration>().GetComponent<Animator>();
        // Waits until the celebration's animator has received the Play trigger.
        Assert.True(Engine.RunUntil(() => celebration.SetTriggers.Contains("Play"), 100));
        // The animation's end is raised by hand through its event receiver. The asserts below then
        // check the daily egg and the return to the Sanctuary.
        celebration.GetComponent<AnimationEventReciever>().OnAnimationEvent("OnAnimEnd");

        Assert.Equal(egg.eggColorIndex, game.GameModel.EggInventory.dailyEgg.eggColorIndex);
        Assert.NotNull(GameScene.WaitForPlayArea<SanctuaryPlayAreaController>());
        // Unity's null equality confirms that the egg slide was destroyed on leaving.
        Assert.True(eggSlide == null);
    }

    /// <summary>The EggSlide scene: the tile game (the snapshot picturing the egg to find), the tutorial with its Go
    /// button, the back button, the fade and the celebration of the egg found.</summary>
    private static void BuildEggSlideScene()
    {
        GameObject canvasRoot = TileGameCanvas(Camera.main);
        EggSlideMiniGameController controller = canvasRoot.AddComponent<EggSlideMiniGameController>();
        // Adds the parts this scene shares with the egg hunt tests: the tutorial and its Go
        // button, the back button, the fade and the celebration.
        EggHuntTests.EggGameParts(controller, canvasRoot);
        // Only the slide puzzle of the shared tile game is given to this controller.
        Set(controller, "_eggSlideMinigame", canvasRoot.transform.Find("TileGame").GetComponent<SlidingPuzzleMinigame>());
        // The egg renderer sits under Snapshot, so the snapshot camera pictures the egg for the
        // tiles.
        EggTextureRenderer egg = Child(canvasRoot.transform.Find("Snapshot").gameObject, "Egg").AddComponent<EggTextureRenderer>();
        Set(egg, "_eggHolder", Child(egg.gameObject, "Holder"));
        Set(controller, "_eggTextureRenderer", egg);
        // Activated only after every field is set.
        Activate(canvasRoot);
    }

    /// <summary>The tile game alone in its scene, with its own camera and event system.</summary>
    private void LoadAlone()
    {
        Engine.RegisterScene("MoshiSlide", () => BuildScene(true));
        SceneManager.LoadScene("MoshiSlide");
        // The load runs over engine steps, so the puzzle is found only after them.
        Engine.RunUntil(() => Object.FindObjectOfType<SlidingPuzzleMinigame>() != null);
        _slide = Object.FindObjectOfType<SlidingPuzzleMinigame>();
        _swap = Object.FindObjectOfType<SwapPuzzleMinigame>();
    }

    /// <summary>A tile game's canvas: the tile game (one object holding the puzzles, slide, memory and swap, and their
    /// grid) and the snapshot renderer whose camera pictures what is put under "Snapshot".</summary>
    private static GameObject TileGameCanvas(Camera camera)
    {
        GameObject canvasRoot = InventoryScene.Canvas("Canvas");
        canvasRoot.GetComponent<Canvas>().worldCamera = camera;
        GameObject tileGame = Child(canvasRoot, "TileGame");
        GridLayoutGroup grid = Add<GridLayoutGroup>(tileGame, "Grid");
        ((RectTransform)grid.transform).sizeDelta = new Vector2(556, 556);
        grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        GameObject snapshot = Child(canvasRoot, "Snapshot", false);
        TexturesTilesRenderer renderer = snapshot.AddComponent<TexturesTilesRenderer>();
        Set(renderer, "_snapshotCamera", Child(snapshot, "SnapshotCamera", false).AddComponent<Camera>());
        // While the snapshot is inactive, what is put under it is not drawn on the canvas itself.
        snapshot.SetActive(false);
        Image outline = Add<Image>(tileGame, "SelectedOutline");
        // The outline does not take raycasts, so it does not block taps on the tile it marks. It
        // stays hidden until a swap tile is picked.
        outline.raycastTarget = false;
        outline.gameObject.SetActive(false);

        SlidingPuzzleMinigame slide = tileGame.AddComponent<SlidingPuzzleMinigame>();
        MemoryPuzzleMinigame memory = tileGame.AddComponent<MemoryPuzzleMinigame>();
        SwapPuzzleMinigame swap = tileGame.AddComponent<SwapPuzzleMinigame>();
        // All three puzzles share one renderer and one grid, so whichever is set up lays its tiles
        // in the same grid.
        foreach (TilesMinigame game in new TilesMinigame[] { slide, memory, swap })
        {
            Set(game, "_texturesTilesRenderer", renderer);
            Set(game, "_gridLayoutGroup", grid);
        }
        Set(slide, "_tilePrefab", TilePrefab<SlidingTile>());
        Set(memory, "_tilePrefab", TilePrefab<SlidingTile>());
        // The slide and memory puzzles use SlidingTile, while the swap puzzle uses SwappingTile.
        // Each call builds its own prefab.
        Set(swap, "_tilePrefab", TilePrefab<SwappingTile>());
        Set(swap, "_selectedOutline", outline.rectTransform);
        return canvasRoot;
    }

    /// <summary>The MoshiSlide scene: the tile game (the snapshot picturing the moshlings), the game choices, the
    /// complete and lost views, and the controller. Loaded in the Game scene it uses the Game scene's camera and event
    /// system.</summary>
    private static void BuildScene(bool alone)
    {
        GameObject cameraRoot = alone ? Root("Main Camera") : null;
        // Tagged so that Camera.main, which Pointer uses, finds this camera when the scene is
        // loaded alone.
        if (alone) cameraRoot.tag = "MainCamera";
        GameObject canvasRoot = TileGameCanvas(alone ? cameraRoot.AddComponent<Camera>() : Camera.main);
        GameObject tileGame = canvasRoot.transform.Find("TileGame").gameObject;
        GameObject snapshot = canvasRoot.transform.Find("Snapshot").gameObject;

        MoshiSlideMiniGameController controller = canvasRoot.AddComponent<MoshiSlideMiniGameController>();
        GameObject overlay = Child(canvasRoot, "BlackOverlay");
        Set(controller, "_blackOverlay", overlay);
        // Both choice buttons sit under the black overlay, and both pass 3 to the controller.
        Add<Button>(overlay, "Slide").onClick.AddListener(() => controller.StartSlideGame(3));
        Add<Button>(overlay, "Memory").onClick.AddListener(() => controller.StartMemoryGame(3));
        Set(controller, "_tileGameObject", tileGame);
        MoshiesTextureRenderer moshies = Child(snapshot, "Moshies").AddComponent<MoshiesTextureRenderer>();
        Set(moshies, "_customMoshling", Child(moshies.gameObject, "Custom"));
        Set(moshies, "_otherMoshling", Child(moshies.gameObject, "Other"));
        Set(controller, "_moshiesTextureRenderer", moshies);
        FullImageTextureRenderer fullImage = Child(snapshot, "FullImage").AddComponent<FullImageTextureRenderer>();
        Set(fullImage, "_rawImage", fullImage.gameObject.AddComponent<RawImage>());
        Set(controller, "_fullImageTextureRenderer", fullImage);
        GameObject complete = Child(canvasRoot, "Complete");
        EggMatchCompleteView completeView = complete.AddComponent<EggMatchCompleteView>();
        Set(completeView, "_popUpGroup", Child(complete, "PopUp"));
        Set(completeView, "_currencyLabel", Add<Text>(complete, "RoxWon"));
        Set(completeView, "_okButton", Add<Button>(complete, "Ok"));
        // The complete view stays hidden until the puzzle is won.
        complete.SetActive(false);
        Set(controller, "_completeView", completeView);
        SlideGameLostView lost = Child(canvasRoot, "Lost", false).AddComponent<SlideGameLostView>();
        // Retry is the lost view's ok button and Leave its cancel button.
        Set(lost, "_okButton", Add<Button>(lost.gameObject, "Retry"));
        Set(lost, "_cancelButton", Add<Button>(lost.gameObject, "Leave"));
        lost.gameObject.SetActive(false);
        Set(controller, "_loseView", lost);
        Set(controller, "_pauseButton", Add<Button>(canvasRoot, "Pause"));
        Set(controller, "_bgmSound", new AudioClip { name = "bgm" });
        Set(controller, "_winSound", new AudioClip { name = "win" });

        if (!alone)
        {
            // Inside the Game scene only the canvas is activated, because the camera and event
            // system come from the Game scene.
            Activate(canvasRoot);
            return;
        }
        GameObject events = Root("EventSystem");
        // Loaded alone, the scene needs its own event system for taps and drags to reach the
        // tiles.
        events.AddComponent<EventSystem>();
        Activate(cameraRoot, canvasRoot, events);
    }

    private static T TilePrefab<T>() where T : Tile
    {
        GameObject prefab = Engine.CreatePrefab(typeof(T).Name);
        // The RectTransform is added first so the prefab is a UI object before the image and
        // button are added.
        prefab.AddComponent<RectTransform>();
        T tile = prefab.AddComponent<T>();
        Set(tile, "_rawImage", prefab.AddComponent<RawImage>());
        Set(tile, "_button", prefab.AddComponent<Button>());
        return tile;
    }

    private void SetUp(TilesMinigame game, int scrambleMoves)
    {
        game.Setup(scrambleMoves, 3, () => _solved = true, () => _setUp = true);
        // Steps the engine until the setup callback has run.
        Engine.RunUntil(() => _setUp);
    }

    private static void Pointer(Vector3 world, bool pressed)
    {
        Input.mousePosition = Camera.main.WorldToScreenPoint(world);
        Input.SetMouseButton(0, pressed);
        // One step per pointer change, so a press and its release land in separate frames.
        Engine.Step();
    }

    private static void Tap(Tile tile)
    {
        Pointer(tile.transform.position, true);
        Pointer(tile.transform.position, false);
        // Eight more steps let whatever the tap starts play out before the next check.
        Engine.Run(8);
    }

    /// <summary>Presses a tile and drags it a share of the way towards the target, then lets go.</summary>
    private static void Drag(Tile tile, Vector3 target, float share)
    {
        Vector3 from = tile.transform.position;
        Pointer(from, true);
        // Four steps, each a quarter of the share further. With share 0.6 the pointer sits at
        // 0.15, 0.3, 0.45 and 0.6 of the way to the target.
        for (int i = 1; i <= 4; i++)
        {
            Input.mousePosition = Camera.main.WorldToScreenPoint(Vector3.Lerp(from, target, share * i / 4f));
            Engine.Step();
        }
        Pointer(Vector3.Lerp(from, target, share), false);
        Engine.Run(8);
    }

    private static void AssertAt(Vector3 expected, Tile tile)
    {
        // Allows a tolerance of 0.001 and shows the actual position if the assert fails.
        Assert.True(Vector3.Distance(expected, tile.transform.position) < 0.001f, tile.transform.position.ToString());
    }

    /// <summary>The gap's path while the puzzle scrambles, until its clicks are enabled.</summary>
    private static List<Vector2> Scramble(SlidingPuzzleMinigame game)
    {
        List<Vector2> emptyPath = new List<Vector2> { game.EmptyTile.GridPosition };
        Engine.RunUntil(() =>
        {
            // An entry is added only when the gap has changed cell, so steps where it stands still
            // add nothing. Revisited cells stay in the path.
            if (game.EmptyTile.GridPosition != emptyPath[emptyPath.Count - 1]) emptyPath.Add(game.EmptyTile.GridPosition);
            // The scramble counts as finished once input is unlocked.
            return !game.LockPlayerInput;
        });
        return emptyPath;
    }

    /// <summary>Taps back the tiles the gap passed, latest first, until the puzzle is solved and locks.</summary>
    private static void SolveByTaps(SlidingPuzzleMinigame game, List<Vector2> emptyPath)
    {
        // Tapping the tile at the gap's previous cell moves it back into the gap, which returns
        // the gap to that cell. For the path (2,0), (1,0), (1,1), the taps go to (1,0) and then
        // (2,0). The loop stops early once input locks, which happens on the solve.
        for (int i = emptyPath.Count - 2; i >= 0 && !game.LockPlayerInput; i--) Tap(TileAt(game, emptyPath[i]));
    }

    private static Tile TileAt(TilesMinigame game, Vector2 gridPosition)
    {
        // First throws if no tile stands at that position.
        return game.GetComponentsInChildren<Tile>().First(t => t.GridPosition == gridPosition);
    }

    [Fact]
    public void ASlideTileMovesOnlyBesideTheGapAndOnlyWhenDraggedFarEnough()
    {
        LoadAlone();
        // No scramble moves, so the tiles start solved and clicks have to be enabled by hand. The
        // gap starts at (2,0).
        SetUp(_slide, 0);
        _slide.EnableClicks();
        Tile gap = _slide.EmptyTile;
        Tile beside = TileAt(_slide, new Vector2(1, 0));
        Vector3 start = beside.transform.position, gapAt = gap.transform.position;

        // (0,2) is not beside the gap, and the beside tile is checked as unmoved by the drag
        // below.
        Tap(TileAt(_slide, new Vector2(0, 2)));
        // A drag of a fifth of the way snaps back, leaving the tile's cell and position unchanged.
        Drag(beside, gapAt, 0.2f);
        Assert.Equal(new Vector2(1, 0), beside.GridPosition);
        AssertAt(start, beside);
        Assert.False(_slide.LockPlayerInput);

        // A drag of three fifths of the way moves the tile into the gap and the gap into its old
        // cell.
        Drag(beside, gapAt, 0.6f);
        Assert.Equal(new Vector2(2, 0), beside.GridPosition);
        Assert.Equal(new Vector2(1, 0), gap.GridPosition);
        AssertAt(gapAt, beside);
        Assert.False(_solved);

        // Dragging the tile back restores the solved layout, which fires the completion callback.
        Drag(beside, start, 0.9f);
        Assert.True(_solved);
    }

    [Fact]
    public void ASwapPuzzleTappedWhileLockedIsThenSolvedByPickingATileThenTheOneInItsPlace()
    {
        LoadAlone();
        SetUp(_swap, 6);
        Dictionary<Tile, Vector2> home = _swap.GetComponentsInChildren<Tile>().ToDictionary(t => t, t => t.GridPosition);
        // Before the scramble enables clicks, a tap selects no tile.
        Tap(home.Keys.First());
        Assert.Null(_swap.TargetTile);
        bool scrambled = false;
        // Clicks are enabled only once scrambling is done.
        _swap.ScramblePuzzle(() => { scrambled = true; _swap.EnableClicks(); });
        Engine.RunUntil(() => scrambled);
        Assert.Contains(home.Keys, t => !t.IsInCorrectPosition);

        GameObject outline = _swap.transform.Find("SelectedOutline").gameObject;
        // Each swap sends the picked tile to its home cell, and that tile is not picked again. The
        // misplaced count therefore falls on every pass, and 9 bounds the loop.
        for (int swaps = 0; swaps < 9 && home.Keys.Any(t => !t.IsInCorrectPosition); swaps++)
        {
            Tile misplaced = home.Keys.First(t => !t.IsInCorrectPosition);
            Tile inItsPlace = TileAt(_swap, home[misplaced]);
            Vector3 target = inItsPlace.transform.position;
            Tap(misplaced);
            // The outline shows while a tile is picked and hides once the second tile completes
            // the swap.
            Assert.True(outline.activeSelf);
            Tap(inItsPlace);
            Assert.False(outline.activeSelf);
            AssertAt(target, misplaced);
        }

        Assert.True(_solved);
    }
}

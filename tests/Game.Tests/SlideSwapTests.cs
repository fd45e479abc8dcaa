// Sliding and swap puzzles (job 35): the MoshiSlide scene's tile game set up, scrambled and solved by taps and drags,
// as MoshiSlideMiniGameController drives it (Setup, ScramblePuzzle, EnableClicks on the scramble's end).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

public class SlideSwapTests
{
    private readonly SlidingPuzzleMinigame _slide;
    private readonly SwapPuzzleMinigame _swap;
    private bool _setUp, _solved;

    public SlideSwapTests()
    {
        GameHost.FreshStart();
        Random.InitState(35);
        Engine.RegisterScene("MoshiSlide", BuildTileGame);
        SceneManager.LoadScene("MoshiSlide");
        Engine.RunUntil(() => Object.FindObjectOfType<SlidingPuzzleMinigame>() != null);
        _slide = Object.FindObjectOfType<SlidingPuzzleMinigame>();
        _swap = Object.FindObjectOfType<SwapPuzzleMinigame>();
    }

    /// <summary>The scene's tile game: one object holding the puzzles, their grid, and the snapshot renderer.</summary>
    private static void BuildTileGame()
    {
        GameObject cameraRoot = Root("Main Camera");
        cameraRoot.tag = "MainCamera";
        Camera camera = cameraRoot.AddComponent<Camera>();
        GameObject canvasRoot = Root("Canvas", true);
        Canvas canvas = canvasRoot.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = camera;
        canvasRoot.AddComponent<GraphicRaycaster>();
        GameObject tileGame = Child(canvasRoot, "TileGame");
        GridLayoutGroup grid = Add<GridLayoutGroup>(tileGame, "Grid");
        ((RectTransform)grid.transform).sizeDelta = new Vector2(556, 556);
        grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        GameObject snapshot = Child(canvasRoot, "Snapshot", false);
        TexturesTilesRenderer renderer = snapshot.AddComponent<TexturesTilesRenderer>();
        Set(renderer, "_snapshotCamera", Child(snapshot, "SnapshotCamera", false).AddComponent<Camera>());
        snapshot.SetActive(false);
        Image outline = Add<Image>(tileGame, "SelectedOutline");
        outline.raycastTarget = false;
        outline.gameObject.SetActive(false);

        SlidingPuzzleMinigame slide = tileGame.AddComponent<SlidingPuzzleMinigame>();
        SwapPuzzleMinigame swap = tileGame.AddComponent<SwapPuzzleMinigame>();
        foreach (TilesMinigame game in new TilesMinigame[] { slide, swap })
        {
            Set(game, "_texturesTilesRenderer", renderer);
            Set(game, "_gridLayoutGroup", grid);
        }
        Set(slide, "_tilePrefab", TilePrefab<SlidingTile>());
        Set(swap, "_tilePrefab", TilePrefab<SwappingTile>());
        Set(swap, "_selectedOutline", outline.rectTransform);

        GameObject events = Root("EventSystem");
        events.AddComponent<EventSystem>();
        Activate(cameraRoot, canvasRoot, events);
    }

    private static T TilePrefab<T>() where T : Tile
    {
        GameObject prefab = Engine.CreatePrefab(typeof(T).Name);
        prefab.AddComponent<RectTransform>();
        T tile = prefab.AddComponent<T>();
        Set(tile, "_rawImage", prefab.AddComponent<RawImage>());
        Set(tile, "_button", prefab.AddComponent<Button>());
        return tile;
    }

    private void SetUp(TilesMinigame game, int scrambleMoves)
    {
        game.Setup(scrambleMoves, 3, () => _solved = true, () => _setUp = true);
        Engine.RunUntil(() => _setUp);
    }

    private static void Pointer(Vector3 world, bool pressed)
    {
        Input.mousePosition = Camera.main.WorldToScreenPoint(world);
        Input.SetMouseButton(0, pressed);
        Engine.Step();
    }

    private static void Tap(Tile tile)
    {
        Pointer(tile.transform.position, true);
        Pointer(tile.transform.position, false);
        Engine.Run(8);
    }

    /// <summary>Presses a tile and drags it a share of the way towards the target, then lets go.</summary>
    private static void Drag(Tile tile, Vector3 target, float share)
    {
        Vector3 from = tile.transform.position;
        Pointer(from, true);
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
        Assert.True(Vector3.Distance(expected, tile.transform.position) < 0.001f, tile.transform.position.ToString());
    }

    private static Tile TileAt(TilesMinigame game, Vector2 gridPosition)
    {
        return game.GetComponentsInChildren<Tile>().First(t => t.GridPosition == gridPosition);
    }

    [Fact]
    public void ASlidePuzzleScrambledByItsMovesIsSolvedByTappingTheTilesBack()
    {
        SetUp(_slide, 12);
        List<Vector2> emptyPath = new List<Vector2> { _slide.EmptyTile.GridPosition };
        bool scrambled = false;
        _slide.ScramblePuzzle(() => { scrambled = true; _slide.EnableClicks(); });
        Engine.RunUntil(() =>
        {
            if (_slide.EmptyTile.GridPosition != emptyPath[emptyPath.Count - 1]) emptyPath.Add(_slide.EmptyTile.GridPosition);
            return scrambled;
        });
        Assert.Equal(13, emptyPath.Count);
        Assert.Contains(_slide.GetComponentsInChildren<Tile>(), t => !t.IsInCorrectPosition);

        for (int i = emptyPath.Count - 2; i >= 0 && !_solved; i--)
        {
            Tap(TileAt(_slide, emptyPath[i]));
        }

        Assert.True(_solved);
        Assert.All(_slide.GetComponentsInChildren<Tile>(), t => Assert.True(t.IsInCorrectPosition));
        Assert.Equal(1f, _slide.EmptyTile.GetComponent<RawImage>().color.a);
        Assert.True(_slide.LockPlayerInput);
    }

    [Fact]
    public void ASlideTileMovesOnlyBesideTheGapAndOnlyWhenDraggedFarEnough()
    {
        SetUp(_slide, 0);
        _slide.EnableClicks();
        Tile gap = _slide.EmptyTile;
        Tile beside = TileAt(_slide, new Vector2(1, 0));
        Vector3 start = beside.transform.position, gapAt = gap.transform.position;

        Tap(TileAt(_slide, new Vector2(0, 2)));
        Drag(beside, gapAt, 0.2f);
        Assert.Equal(new Vector2(1, 0), beside.GridPosition);
        AssertAt(start, beside);
        Assert.False(_slide.LockPlayerInput);

        Drag(beside, gapAt, 0.6f);
        Assert.Equal(new Vector2(2, 0), beside.GridPosition);
        Assert.Equal(new Vector2(1, 0), gap.GridPosition);
        AssertAt(gapAt, beside);
        Assert.False(_solved);

        Drag(beside, start, 0.9f);
        Assert.True(_solved);
    }

    [Fact]
    public void ASwapPuzzleIsSolvedByPickingATileThenTheOneInItsPlace()
    {
        SetUp(_swap, 6);
        Dictionary<Tile, Vector2> home = _swap.GetComponentsInChildren<Tile>().ToDictionary(t => t, t => t.GridPosition);
        bool scrambled = false;
        _swap.ScramblePuzzle(() => { scrambled = true; _swap.EnableClicks(); });
        Engine.RunUntil(() => scrambled);
        Assert.Contains(home.Keys, t => !t.IsInCorrectPosition);

        GameObject outline = _swap.transform.Find("SelectedOutline").gameObject;
        for (int swaps = 0; swaps < 9 && home.Keys.Any(t => !t.IsInCorrectPosition); swaps++)
        {
            Tile misplaced = home.Keys.First(t => !t.IsInCorrectPosition);
            Tile inItsPlace = TileAt(_swap, home[misplaced]);
            Vector3 target = inItsPlace.transform.position;
            Tap(misplaced);
            Assert.True(outline.activeSelf);
            Tap(inItsPlace);
            Assert.False(outline.activeSelf);
            AssertAt(target, misplaced);
        }

        Assert.True(_solved);
    }
}

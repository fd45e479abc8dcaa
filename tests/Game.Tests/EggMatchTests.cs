// Egg match (job 32): classic and survival rounds played by taps on the game's own eggs and modes, in the egg match
// view of a scene the test registers. The modes are started as EggMatchMiniGameController.StartClassicMode and
// StartSurvivalMode start them (the controller itself needs the Game scene's AbstractMinigameInterface).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

public class EggMatchTests
{
    // Flumpy, Mr. Snoodle, Purdy and Cutie Pie, with the bundles the game downloads for them
    private static readonly int[] MoshlingIds = { 1, 5, 10, 2 };
    private static readonly string[] MoshlingBundles = { "flumpy", "mrsnoodle", "purdy", "cutiepie" };

    private EggMatchMiniGameView _view;
    private List<MoshlingInfo> _moshlings;
    private readonly List<int> _completions = new List<int>();

    public EggMatchTests()
    {
        GameHost.FreshStart();
    }

    [Fact]
    public void ClassicRoundCountsEveryGuessUntilAllPairsAreMatched()
    {
        EggMatchBaseMiniGame game = StartMode<EggMatchClassic>(3);
        List<EggMatchEgg> eggs = Eggs();
        Assert.Equal(6, eggs.Count);
        EggMatchEgg first = eggs[0];
        EggMatchEgg other = eggs.First(e => e != first);

        Tap(first);
        Tap(first);
        Assert.Equal("0", _view.counterText.text);
        Guess(first, other);
        Assert.Equal("1", _view.counterText.text);
        Assert.False(first.selected);
        Guess(other, Partner(eggs, other));
        EggMatchEgg third = eggs.First(e => e != first && e != other);
        Guess(third, Partner(eggs, third));
        Assert.Empty(_completions);
        Guess(first, Partner(eggs, first));

        Assert.Equal(new[] { 4 }, _completions);
        Assert.Equal("4", _view.counterText.text);
        Assert.All(eggs, e => Assert.True(Matched(e)));
        Assert.All(eggs, e => Assert.True(e.GetComponentInChildren<MoshlingView>(true).gameObject.activeSelf));
    }

    [Fact]
    public void SurvivalForgivesTheFirstMissOfAGridGrowsTheGridAndEndsWhenTheLivesAreGone()
    {
        StartMode<EggMatchSurvival>(4);
        Assert.Equal(4, Eggs().Count);
        Image[] lives = _view.livesView.GetComponentsInChildren<Image>().ToArray();
        Assert.Equal(5, lives.Length);

        Miss();
        Assert.All(lives, life => Assert.NotEqual("LifeLost", life.sprite?.name));
        Miss();
        Assert.Equal(new[] { "Life", "Life", "Life", "Life", "LifeLost" }, lives.Select(l => l.sprite.name));

        List<EggMatchEgg> eggs = Eggs();
        for (int pair = 0; pair < 2; pair++)
        {
            EggMatchEgg egg = eggs.First(e => !Matched(e));
            Guess(egg, Partner(eggs, egg));
        }
        Engine.Run(5);
        Assert.Equal(6, Eggs().Count);

        int misses = 0;
        while (_completions.Count == 0 && misses < 10)
        {
            Miss();
            misses++;
        }
        Assert.Equal(5, misses);
        Assert.Equal(new[] { 2 }, _completions);
        Assert.All(lives, life => Assert.Equal("LifeLost", life.sprite.name));
    }

    private EggMatchBaseMiniGame StartMode<T>(int moshlingCount) where T : EggMatchBaseMiniGame
    {
        foreach (string bundle in MoshlingBundles)
        {
            Directory.CreateDirectory(Path.Combine(GameHost.Server.BundleFolder, bundle));
            File.WriteAllText(Path.Combine(GameHost.Server.BundleFolder, bundle, "manifest.json"), "{}");
            Prefab(bundle, bundle + "_baked", prefab => prefab.AddComponent<GAF.Core.GAFBakedMovieClip>());
        }
        GameHost.BootstrapBehindTheLicence();
        GameModel gameModel = new GameModel();
        _moshlings = MoshlingIds.Take(moshlingCount).Select(id => gameModel.MoshlingLibrary.GetMoshlingInfo(id)).ToList();
        bool loaded = false;
        Singleton<AssetBundleManager>.Instance.LoadBundleGroup(AssetBundleType.MOSHLING,
            _moshlings.Select(m => m.filename).ToList(), () => loaded = true);
        Assert.True(Engine.RunUntil(() => loaded, 400));

        Engine.RegisterScene("EggMatch", BuildEggMatchScene);
        SceneManager.LoadScene("EggMatch");
        _view = Object.FindObjectOfType<EggMatchMiniGameView>();
        T game = _view.gameObject.AddComponent<T>();
        game.Setup(_view, _moshlings, _completions.Add);
        Engine.Run(10);
        return game;
    }

    private List<EggMatchEgg> Eggs()
    {
        return _view.topRow.GetComponentsInChildren<EggMatchEgg>().Concat(_view.bottomRow.GetComponentsInChildren<EggMatchEgg>()).ToList();
    }

    private static bool Matched(EggMatchEgg egg)
    {
        return egg.GetComponent<Animator>().GetBool("Matched");
    }

    private static EggMatchEgg Partner(List<EggMatchEgg> eggs, EggMatchEgg egg)
    {
        return eggs.First(e => e == egg && !ReferenceEquals(e, egg));
    }

    private static void Tap(EggMatchEgg egg)
    {
        egg.GetComponent<Button>().onClick.Invoke();
    }

    private static void Guess(EggMatchEgg egg, EggMatchEgg otherEgg)
    {
        Tap(egg);
        Tap(otherEgg);
        PlayEggAnimations();
        Engine.Step();
        PlayEggAnimations();
    }

    private void Miss()
    {
        List<EggMatchEgg> closed = Eggs().Where(e => !Matched(e)).ToList();
        Guess(closed[0], closed.First(e => e != closed[0]));
    }

    /// <summary>The eggs' animation clips: opening shows the moshling and ends open, closing hides it and ends closed.</summary>
    private static void PlayEggAnimations()
    {
        foreach (EggMatchAnimEventHandler handler in Object.FindObjectsOfType<EggMatchAnimEventHandler>())
        {
            Animator animator = handler.GetComponent<Animator>();
            foreach (string trigger in animator.SetTriggers.ToList())
            {
                animator.ResetTrigger(trigger);
                if (trigger == "Open") { handler.ShowMoshling(); handler.SetOpen(); }
                if (trigger == "Close") { handler.HideMoshling(); handler.SetClosed(); }
            }
        }
    }

    private static void BuildEggMatchScene()
    {
        GameObject canvas = Root("Canvas", true);
        canvas.AddComponent<Canvas>();
        EggMatchMiniGameView view = Child(canvas, "EggMatchGame").AddComponent<EggMatchMiniGameView>();
        Set(view, "_eggPrefab", EggPrefab());
        Set(view, "_topRow", Add<HorizontalLayoutGroup>(view.gameObject, "TopRow"));
        Set(view, "_bottomRow", Add<HorizontalLayoutGroup>(view.gameObject, "BottomRow"));
        Set(view, "_counterText", Add<Text>(view.gameObject, "Counter"));
        Set(view, "_eggMatchTimerView", Add<EggMatchTimerView>(view.gameObject, "Timer"));
        EggMatchSurvivalLivesView lives = Add<EggMatchSurvivalLivesView>(view.gameObject, "Lives");
        Set(lives, "_lifePrefab", Add<Image>(lives.gameObject, "LifePrefab"));
        Set(lives, "_activeLifeSprite", Placeholder("Life"));
        Set(lives, "_inactiveLifeSprite", Placeholder("LifeLost"));
        Set(view, "_livesView", lives);
        Activate(canvas);
    }

    private static EggMatchEgg EggPrefab()
    {
        GameObject prefab = Engine.CreatePrefab("EggMatchEgg");
        EggMatchEgg egg = prefab.AddComponent<EggMatchEgg>();
        Set(egg, "_button", prefab.AddComponent<Button>());
        Set(egg, "_animator", prefab.AddComponent<Animator>());
        Set(egg, "_moshlingHolder", Child(prefab, "Moshling").transform);
        Set(prefab.AddComponent<EggMatchAnimEventHandler>(), "_eggMatchEgg", egg);
        return egg;
    }

    private static Sprite Placeholder(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        sprite.name = name;
        return sprite;
    }
}

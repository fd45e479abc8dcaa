// Egg match: EggMatchMiniGameController loaded in the Game scene as the game loads it, a mode chosen by
// taps, classic and survival rounds played by taps on the eggs, rewarded through the game's events (rox, happiness)
// and, once the reward is shown, the way out to the Arcade, which disposes the minigame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneHost;
using Object = UnityEngine.Object;

public class EggMatchTests
{
    /// <summary>
    /// A Recorder appends the rox, happiness and play area events here as they are raised.
    /// </summary>
    private readonly List<IEvent> _events = new List<IEvent>();
    private GameController _game;
    private EggMatchMiniGameView _view;

    public EggMatchTests()
    {
        GameHost.FreshStart();
    }

    [Fact]
    public void ClassicRoundCountsEveryGuessUntilAllPairsAreMatchedThenRewardsAndLeavesForTheArcade()
    {
        EggMatchMiniGameController eggMatch = Load();
        int rox = _game.GameModel.CurrencyModelRox.totalCurrency;
        Tap("Classic");
        Assert.True(GameObject.Find("Difficulty").activeSelf);
        Tap("Easy");
        // GameObject.Find skips inactive objects, and a missing object converts to false, so the
        // mode selection is no longer found once a difficulty has been chosen.
        Assert.False(GameObject.Find("ModeSelection"));
        List<EggMatchEgg> eggs = Eggs();
        Assert.Equal(6, eggs.Count);
        // Easy classic lays out six eggs, three pairs, and one of the moshlings under them is
        // named starting with "flumpy".
        Assert.Contains(eggs, e => e.GetComponentInChildren<MoshlingView>(true).name.StartsWith("flumpy"));
        EggMatchEgg first = eggs[0];
        EggMatchEgg other = eggs.First(e => e != first);

        // Tapping the same egg twice is not a guess, and the counter stays at "0".
        Tap(first);
        Tap(first);
        Assert.Equal("0", _view.counterText.text);
        // Every Guess raises the counter by one, and the egg that was tapped first is no longer
        // selected afterwards.
        Guess(first, other);
        Assert.Equal("1", _view.counterText.text);
        Assert.False(first.selected);
        Guess(other, Partner(eggs, other));
        EggMatchEgg third = eggs.First(e => e != first && e != other);
        Guess(third, Partner(eggs, third));
        // "Complete" is still inactive while a pair remains open.
        Assert.False(GameObject.Find("Complete"));
        Guess(first, Partner(eggs, first));

        // Four guesses in all, the first pairing plus three matches, leave the counter at "4".
        Assert.Equal("4", _view.counterText.text);
        Assert.All(eggs, e => Assert.True(Matched(e)));
        Assert.All(eggs, e => Assert.True(e.GetComponentInChildren<MoshlingView>(true).gameObject.activeSelf));
        // The round's 12 rox are shown first and only awarded when Ok is pressed, together with a
        // single happiness increase.
        Assert.Equal("12", GameObject.Find("RoxWon").GetComponent<Text>().text);
        Tap("Ok");
        Assert.Equal(12, _events.OfType<AwardRoxEvent>().Single().amount);
        Assert.Equal(rox + 12, _game.GameModel.CurrencyModelRox.totalCurrency);
        Assert.Single(_events.OfType<HappinessIncreasedEvent>());

        // Leaving for the Arcade is seen as a LoadPlayAreaEvent, and the controller then reads as
        // null once it has been destroyed.
        Assert.True(Engine.RunUntil(() => _events.OfType<LoadPlayAreaEvent>().Any(e => e.sceneName == "Arcade"), 100));
        Assert.True(Engine.RunUntil(() => eggMatch == null, 100));
        Assert.Empty(GameObject.Find("CanvasConstantRatio").GetComponentsInChildren<MinigameSettingsView>(true));
    }

    [Fact]
    public void SurvivalForgivesTheFirstMissOfAGridGrowsTheGridAndEndsWhenTheLivesAreGoneRewardingThePairs()
    {
        Load();
        Tap("Survival");
        // Survival starts with four eggs and five lives.
        Assert.Equal(4, Eggs().Count);
        Image[] lives = _view.livesView.GetComponentsInChildren<Image>().ToArray();
        Assert.Equal(5, lives.Length);

        // The first miss on a grid costs no life; the second turns the last life sprite to
        // "LifeLost".
        Miss();
        Assert.All(lives, life => Assert.NotEqual("LifeLost", life.sprite?.name));
        Miss();
        Assert.Equal(new[] { "Life", "Life", "Life", "Life", "LifeLost" }, lives.Select(l => l.sprite.name));

        List<EggMatchEgg> eggs = Eggs();
        // Matching both pairs of the four-egg grid grows the grid to six eggs within five frames.
        for (int pair = 0; pair < 2; pair++)
        {
            EggMatchEgg egg = eggs.First(e => !Matched(e));
            Guess(egg, Partner(eggs, egg));
        }
        Engine.Run(5);
        Assert.Equal(6, Eggs().Count);

        // The loop is capped at ten misses. Since the first miss on the new grid is forgiven and
        // four lives remain, exactly five misses end the round.
        int misses = 0;
        while (!GameObject.Find("Complete") && misses < 10)
        {
            Miss();
            misses++;
        }
        Assert.Equal(5, misses);
        Assert.All(lives, life => Assert.Equal("LifeLost", life.sprite.name));
        Tap("Ok");
        // When the lives run out, the reward paid on Ok is 6 rox.
        Assert.Equal(6, _events.OfType<AwardRoxEvent>().Single().amount);
    }

    /// <summary>The returning player in the Sanctuary goes to the egg match, which shows its modes.</summary>
    private EggMatchMiniGameController Load()
    {
        Engine.RegisterScene("EggMatch", BuildEggMatchScene);
        _game = GameScene.Start(GameScene.ReturningPlayer);
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        // A new Recorder on the shared list is added for each event type.
        foreach (Type award in new[] { typeof(AwardRoxEvent), typeof(HappinessIncreasedEvent), typeof(LoadPlayAreaEvent) })
            Singleton<EventManager>.Instance.AddListener(new Recorder(_events), award.ToString());
        EggMatchMiniGameController eggMatch = GameScene.LoadPlayArea<EggMatchMiniGameController>("EggMatch");
        _view = Object.FindObjectOfType<EggMatchMiniGameView>();
        Assert.True(GameObject.Find("Modes").activeSelf);
        return eggMatch;
    }

    private static void Tap(string button)
    {
        GameObject.Find(button).GetComponent<Button>().onClick.Invoke();
        // Ten frames after the click let the panels and the round react.
        Engine.Run(10);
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
        // For this to find anything, == must hold for two distinct eggs that pair. ReferenceEquals
        // keeps the egg itself out, and First throws if no partner exists.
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
        // Opening and closing triggers can be set in the frame after the taps, so the clip events
        // are played again after one step.
        PlayEggAnimations();
        Engine.Step();
        PlayEggAnimations();
    }

    private void Miss()
    {
        // A miss guesses the first two eggs that are not yet matched.
        List<EggMatchEgg> closed = Eggs().Where(e => !Matched(e)).ToList();
        Guess(closed[0], closed.First(e => e != closed[0]));
    }

    /// <summary>The eggs' animation clips: opening shows the moshling and ends open, closing hides it and ends closed.</summary>
    private static void PlayEggAnimations()
    {
        foreach (EggMatchAnimEventHandler handler in Object.FindObjectsOfType<EggMatchAnimEventHandler>())
        {
            Animator animator = handler.GetComponent<Animator>();
            // The triggers are copied with ToList before ResetTrigger is called, so the loop never
            // enumerates a set that it is changing.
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
        GameObject canvas = Root("EggMatch", true);
        canvas.AddComponent<Canvas>();
        EggMatchMiniGameView view = Child(canvas, "EggMatchGame").AddComponent<EggMatchMiniGameView>();
        Set(view, "_eggPrefab", EggPrefab());
        Set(view, "_topRow", Add<HorizontalLayoutGroup>(view.gameObject, "TopRow"));
        Set(view, "_bottomRow", Add<HorizontalLayoutGroup>(view.gameObject, "BottomRow"));
        Set(view, "_counterText", Add<Text>(view.gameObject, "Counter"));
        Set(view, "_eggMatchTimerView", Add<EggMatchTimerView>(view.gameObject, "Timer"));
        EggMatchSurvivalLivesView lives = Add<EggMatchSurvivalLivesView>(view.gameObject, "Lives");
        Set(lives, "_lifePrefab", Add<Image>(lives.gameObject, "LifePrefab"));
        // Placeholder sprites named "Life" and "LifeLost" are what the survival test reads back
        // from each life image.
        Set(lives, "_activeLifeSprite", TreehouseRoomScene.Placeholder("Life"));
        Set(lives, "_inactiveLifeSprite", TreehouseRoomScene.Placeholder("LifeLost"));
        Set(view, "_livesView", lives);

        GameObject modes = Child(canvas, "ModeSelection");
        ModeSelectionView modeSelection = modes.AddComponent<ModeSelectionView>();
        GameObject modePanel = Child(modes, "Modes");
        GameObject difficultyPanel = Child(modes, "Difficulty");
        Set(modeSelection, "_modePanel", modePanel);
        Set(modeSelection, "_difficultyPanel", difficultyPanel);
        // The field names are built from the button names, for example "_classicModeButton" and
        // "_easyButton".
        foreach (string mode in new[] { "Classic", "Set", "Time", "Survival" }) Set(modeSelection, "_" + mode.ToLower() + "ModeButton", Add<Button>(modePanel, mode));
        foreach (string level in new[] { "Easy", "Medium", "Hard" }) Set(modeSelection, "_" + level.ToLower() + "Button", Add<Button>(difficultyPanel, level));

        GameObject complete = Child(canvas, "Complete");
        EggMatchCompleteView completeView = complete.AddComponent<EggMatchCompleteView>();
        Set(completeView, "_popUpGroup", Child(complete, "PopUp"));
        Set(completeView, "_currencyLabel", Add<Text>(complete, "RoxWon"));
        Set(completeView, "_okButton", Add<Button>(complete, "Ok"));
        // "Complete" starts inactive, so GameObject.Find returns nothing for it until a round
        // ends.
        complete.SetActive(false);

        EggMatchMiniGameController controller = canvas.AddComponent<EggMatchMiniGameController>();
        Set(controller, "_eggMatchMiniGameView", view);
        Set(controller, "_modeSelectionView", modeSelection);
        Set(controller, "_completedGameView", completeView);
        Set(controller, "_pauseButton", Add<Button>(canvas, "Pause"));
        Set(controller, "_bgmSound", new AudioClip { name = "bgm" });
        Activate(canvas);
    }

    private static EggMatchEgg EggPrefab()
    {
        GameObject prefab = Engine.CreatePrefab("EggMatchEgg");
        EggMatchEgg egg = prefab.AddComponent<EggMatchEgg>();
        Set(egg, "_button", prefab.AddComponent<Button>());
        Set(egg, "_animator", prefab.AddComponent<Animator>());
        Set(egg, "_moshlingHolder", Child(prefab, "Moshling").transform);
        // The anim event handler points back at its egg, so the played clip events show or hide
        // that egg's moshling.
        Set(prefab.AddComponent<EggMatchAnimEventHandler>(), "_eggMatchEgg", egg);
        return egg;
    }
}

// The minigame template: MinigameTemplateGameController loaded as the game loads a minigame, its settings
// (MinigameSettingsView) opened by its exit button or the back key, the game paused and resumed, retried and left,
// the area disposed. The tile games' TilesMinigame rounds are played in SlideSwapTests.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;
using static SceneHost;

public class TilesTemplateTests
{
    /// <summary>
    /// Each load request the game raises after the second test subscribes its Recorder; only the
    /// last entry is checked, which is the newest LoadPlayAreaEvent.
    /// </summary>
    private readonly List<IEvent> _loads = new List<IEvent>();

    public TilesTemplateTests()
    {
        // xUnit builds a new instance for every test, so every fact starts from a fresh game
        // rather than from the scene the previous test left.
        GameHost.FreshStart();
    }

    /// <summary>
    /// Reaches the sanctuary as a returning player first, so the template loads from inside a
    /// running game. sceneParams go straight to LoadPlayArea: the first test passes (null,
    /// "Sanctuary") and Exit leads back to the sanctuary, while the second passes none and Exit
    /// leads to "Arcade".
    /// </summary>
    private static MinigameTemplateGameController Load(params object[] sceneParams)
    {
        GameScene.Start(GameScene.ReturningPlayer);
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        // The scene must be registered before LoadPlayArea asks for it by name; each request
        // builds a new copy through BuildScene, which Retry relies on.
        Engine.RegisterScene("MinigameTemplate", () => Activate(BuildScene()));
        return GameScene.LoadPlayArea<MinigameTemplateGameController>("MinigameTemplate", sceneParams);
    }

    private static bool Paused(MinigameTemplateGameController game)
    {
        // The private flag is looked up on AbstractMinigameInterface itself, because reflection
        // with NonPublic does not return a base class's private fields when asked on the derived
        // type.
        return (bool)typeof(AbstractMinigameInterface).GetField("_minigamePaused", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game);
    }

    private static void Tap(string button)
    {
        // Single throws unless exactly one button in the scene has this name, so button names must
        // stay unique; the 10 frames let the click's effects play out before any assert.
        Object.FindObjectsOfType<Button>().Single(b => b.name == button).onClick.Invoke();
        Engine.Run(10);
    }

    [Fact]
    public void TheExitButtonPausesTheGameUnderItsSettingsAndExitLeavesForTheReturnLocation()
    {
        MinigameTemplateGameController game = Load(null, "Sanctuary");
        MinigameSettingsView settings = Object.FindObjectOfType<MinigameSettingsView>();
        // The settings view sits under "CanvasConstantRatio", not under the template's own Canvas,
        // and its Panel stays hidden until it is opened.
        Assert.Equal("CanvasConstantRatio", settings.transform.parent.name);
        Assert.False(settings.transform.Find("Panel").gameObject.activeSelf);

        Tap("ExitButton");
        Assert.True(Paused(game));
        Assert.True(settings.transform.Find("Panel").gameObject.activeSelf);
        // While the game is paused, a Blur component is added to the main camera; Continue removes
        // it again.
        Assert.NotNull(Camera.main.GetComponent<Blur>());
        Tap("Continue");
        Assert.False(Paused(game));
        Assert.False(settings.transform.Find("Panel").gameObject.activeSelf);
        Assert.Null(Camera.main.GetComponent<Blur>());

        Tap("ExitButton");
        Tap("Exit");
        Assert.NotNull(GameScene.WaitForPlayArea<SanctuaryPlayAreaController>());
        Assert.Null(Object.FindObjectOfType<MinigameTemplateGameController>());
        Assert.Null(Object.FindObjectOfType<MinigameSettingsView>());
    }

    [Fact]
    public void TheBackKeyOpensAndClosesTheSettingsRetryReloadsTheGameAndExitWithoutAReturnLocationGoesToTheArcade()
    {
        MinigameTemplateGameController game = Load();
        // The back key acts on release: the first release pauses the game and the second resumes
        // it.
        Input.ReleaseKey(KeyCode.Escape);
        Engine.Run(10);
        Assert.True(Paused(game));
        Input.ReleaseKey(KeyCode.Escape);
        Engine.Run(10);
        Assert.False(Paused(game));

        // Subscribed only now, so _loads holds just the Retry and Exit loads.
        Singleton<EventManager>.Instance.AddListener(new Recorder(_loads), typeof(LoadPlayAreaEvent).ToString());
        Tap("ExitButton");
        Tap("Retry");
        Assert.Equal("MinigameTemplate", ((LoadPlayAreaEvent)_loads.Last()).sceneName);
        Assert.NotNull(GameScene.WaitForPlayArea<MinigameTemplateGameController>());
        Tap("ExitButton");
        Tap("Exit");
        Assert.Equal("Arcade", ((LoadPlayAreaEvent)_loads.Last()).sceneName);
    }

    /// <summary>
    /// A minimal template scene: the controller on the root and one Canvas child holding the exit
    /// button, written into the controller's private _exitButton field.
    /// </summary>
    internal static GameObject BuildScene()
    {
        GameObject root = Root("MinigameTemplate");
        MinigameTemplateGameController game = root.AddComponent<MinigameTemplateGameController>();
        GameObject canvas = Child(root, "Canvas");
        canvas.AddComponent<Canvas>();
        Set(game, "_exitButton", Add<Button>(canvas, "ExitButton"));
        return root;
    }
}

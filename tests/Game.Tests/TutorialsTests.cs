/*
 * Tests the tutorial flow by building the tutorial controller, canvas and event listener in a bare
 * scene, then firing events through the EventManager singleton. Shown text is read from whichever
 * TutorialView has an active LocaleText. Taps sleep past the view's one-second real-time input
 * delay. Each test checks which messages appear in which order, when completion callbacks run and
 * which tutorials are recorded as completed.
 */
using System.Threading;
using Tutorials;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

public class TutorialsTests
{
    private const string Mail = "You've got mail! Tap the mailbox to read it.";

    public TutorialsTests()
    {
        // Each test starts from a fresh game, so tutorials seen in another test do not carry over.
        GameHost.FreshStart();
        GameHost.BootstrapBehindTheLicence();
    }

    /// <summary>The Game scene's tutorial part: GameController's tutorial controller (with its TutorialView prefab)
    /// and tutorial canvas, and the listener GameController.RegisterEvents makes of them.</summary>
    private static void BuildGameSceneTutorials()
    {
        GameObject canvas = Root("TutorialCanvas", true);
        Canvas tutorialCanvas = canvas.AddComponent<Canvas>();
        GameObject controllerObject = Root("TutorialController");
        TutorialController controller = controllerObject.AddComponent<TutorialController>();
        Set(controller, "_tutorialViewPrefab", GameScene.TutorialViewPrefab());
        // Activation comes after the prefab is set, so the controller already holds it when the
        // objects become active.
        Activate(canvas, controllerObject);

        // Subscribed to all four event names, so Trigger reaches the controller to show, clear,
        // end and end a repeating tutorial.
        TutorialEventListener listener = new TutorialEventListener(controller, tutorialCanvas);
        EventManager events = Singleton<EventManager>.Instance;
        events.AddListener(listener, TutorialEvent.NAME);
        events.AddListener(listener, ClearTutorialEvent.NAME);
        events.AddListener(listener, EndTutorialEvent.NAME);
        events.AddListener(listener, EndCurrentRepeatingTutorialEvent.NAME);
    }

    /// <summary>The message a tutorial view shows, or null.</summary>
    private static string ShownMessage()
    {
        foreach (TutorialView view in Object.FindObjectsOfType<TutorialView>())
        {
            LocaleText text = view.GetComponentInChildren<LocaleText>(true);
            // Texts hidden in the hierarchy are skipped, so a view with its text inactive counts
            // as showing nothing.
            if (text.gameObject.activeInHierarchy) return text.text;
        }
        return null;
    }

    /// <summary>A tap, once the view takes input (one second of real time after a step shows).</summary>
    private static void Tap()
    {
        // Sleeps 1050 ms, just past the one second, because the delay runs on real time, not
        // engine frames.
        Thread.Sleep(1050);
        // Press in one step and release in the next, so the view sees a full tap.
        Input.SetMouseButton(0, true);
        Engine.Step();
        Input.SetMouseButton(0, false);
        Engine.Step();
    }

    private static void Trigger(IEvent evt)
    {
        Singleton<EventManager>.Instance.TriggerEvent(evt);
    }

    [Fact]
    public void ATutorialIsShownStepByStepEndedAndRememberedAsSeenAcrossARestart()
    {
        BuildGameSceneTutorials();
        bool completed = false;

        // The args callback supplies the name filled into each message ("Furi"); the last callback
        // marks completion.
        Trigger(new TutorialEvent("tutorial_treehouse_room_intro", () => new object[] { "Furi" }, () => completed = true));
        Assert.Equal("Welcome to Furi's room!", ShownMessage());
        Tap();
        Assert.Equal("Furi looks hungry. Open the inventory to find some food.", ShownMessage());
        Assert.False(completed);
        // After the single tap the remaining steps finish by themselves within 200 frames.
        Assert.True(Engine.RunUntil(() => completed, 200));
        Engine.Run(20);

        Assert.Empty(Object.FindObjectsOfType<TutorialView>());
        GameHost.Restart();
        GameHost.BootstrapBehindTheLicence();
        // Completion survives a restart, so it is read back from the save.
        Assert.True(TutorialController.HasCompletedTutorial("tutorial_treehouse_room_intro"));
    }

    [Fact]
    public void ASeenTutorialIsSkippedUnlessRepeatableOrForcedAndAnUnknownOneCompletesAtOnce()
    {
        PersistanceSystem.PersistData(PersistanceKey.TUTORIALS_SEEN, "tutorial_youve_got_mail,tutorial_egg_not_ready");
        BuildGameSceneTutorials();
        bool skipped = false, unknown = false;

        // Seen and not forced: the tutorial is skipped, nothing shows, but its completion callback
        // still runs.
        Trigger(new TutorialEvent("tutorial_youve_got_mail", null, () => skipped = true));
        Assert.True(skipped);
        Assert.Null(ShownMessage());

        // Already seen but shown again, as this one repeats.
        Trigger(new TutorialEvent("tutorial_egg_not_ready"));
        Assert.Equal("Patience! This egg still needs a little time.", ShownMessage());
        Trigger(new EndTutorialEvent());
        Assert.Null(ShownMessage());

        // The fourth argument forces the seen mail tutorial to show; the unknown id after it
        // completes at once and leaves the mail message on screen.
        Trigger(new TutorialEvent("tutorial_youve_got_mail", null, null, true));
        Trigger(new TutorialEvent("tutorial_arcade_exit", null, () => unknown = true));
        Assert.True(unknown);
        Assert.Equal(Mail, ShownMessage());
    }

    [Fact]
    public void RequestedTutorialsWaitTheirTurnUntilClearTutorialEventDropsThem()
    {
        BuildGameSceneTutorials();

        Trigger(new TutorialEvent("tutorial_ftu_hiddeneggs"));
        Trigger(new TutorialEvent("tutorial_youve_got_mail"));
        Assert.Equal("Eggs are hidden all over the map. See if you can find them!", ShownMessage());
        // The second request waits and shows only once the first is done, within 200 frames.
        Assert.True(Engine.RunUntil(() => ShownMessage() == Mail, 200));

        Trigger(new TutorialEvent("tutorial_gifting_gift_received"));
        // Clearing drops the showing mail tutorial, recording it as completed, and the queued gift
        // tutorial, which is never recorded.
        Trigger(new ClearTutorialEvent());
        Assert.Null(ShownMessage());
        Assert.True(TutorialController.HasCompletedTutorial("tutorial_youve_got_mail"));

        Trigger(new TutorialEvent("tutorial_drag_moshling"));
        Assert.Equal("Drag a moshling into the room to place it.", ShownMessage());
        Assert.True(Engine.RunUntil(() => ShownMessage() == null, 200));
        // The dropped gift tutorial never comes back after the current one ends.
        Assert.False(Engine.RunUntil(() => ShownMessage() != null, 200));
        Assert.False(TutorialController.HasCompletedTutorial("tutorial_gifting_gift_received"));
    }

    [Fact]
    public void ATutorialRepeatingOnPlayerWaitComesBackUntilEndCurrentRepeatingTutorialEvent()
    {
        BuildGameSceneTutorials();
        int completions = 0;
        const string feed = "Drag some food onto Furi to feed them.";

        // Repeats on player wait, here 2 seconds: the message hides, then returns within 60
        // frames.
        Trigger(new TutorialEvent("tutorial_treehouse_feed", () => new object[] { "Furi" }, () => completions++, false, true, 2f));
        Assert.True(Engine.RunUntil(() => ShownMessage() == null, 200));
        Assert.True(Engine.RunUntil(() => ShownMessage() == feed, 60));

        // Ending the repeating tutorial hides it for good and runs its completion once.
        Trigger(new EndCurrentRepeatingTutorialEvent());
        Assert.Null(ShownMessage());
        Assert.False(Engine.RunUntil(() => ShownMessage() != null, 200));
        Assert.Equal(1, completions);
    }
}

/*
 * Drives the game's scenes through a scripted host and checks them end to end with xUnit facts.
 * Most facts call GameScene.Start, sometimes with a delegate that seeds saved data or version
 * config, and then step frames with Engine.Run or Engine.RunUntil. They then check the found
 * GameObjects, persisted values, logged FB events and audio mixer levels. Trigger pushes events
 * through the same EventManager singleton the game listens on, so the awards and loads run the
 * game's real handlers.
 */
using System;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

public class GameSceneTests
{
    /// <summary>
    /// Version config with gdprActivated set, passed to VersionManager.Init so the GDPR pop-up
    /// comes up before the game begins.
    /// </summary>
    private const string GdprOn =
        "{\"version\": \"1\", \"features\": {\"gdprActivated\": true, \"androidUnityVideoPlayer\": true}}";

    /// <summary>
    /// xUnit builds a new instance for each fact, so this runs before every test. Clearing
    /// FB.LoggedEvents means the Assert.Contains checks only see events from the current test.
    /// </summary>
    public GameSceneTests()
    {
        GameHost.FreshStart();
        FB.LoggedEvents.Clear();
    }

    private static void Trigger(IEvent evt)
    {
        Singleton<EventManager>.Instance.TriggerEvent(evt);
    }

    /// <summary>
    /// Reads an exposed parameter from the mixer behind the first AudioSource under AudioManager.
    /// The tests expect -80 for a muted channel.
    /// </summary>
    private static float MixerVolume(string name)
    {
        float volume;
        GameObject.Find("AudioManager").GetComponentInChildren<AudioSource>().outputAudioMixerGroup.audioMixer.GetFloat(name, out volume);
        return volume;
    }

    // The Game scene on a fresh save

    [Fact]
    public void GameControllerBuildsTheModelRegistersItsListenersAndAsksForTheIntroOnAFreshSave()
    {
        // Music is switched off in saved data here, which the -80 on MusicVolume below confirms. A
        // fresh save starts with 20 rox and no adopted moshling.
        GameController game = GameScene.Start(() => PersistanceSystem.PersistData(PersistanceKey.MUSIC_ON, "0"));

        Assert.Equal(20, game.GameModel.CurrencyModelRox.totalCurrency);
        Assert.Null(game.GameModel.MoshlingLibrary.GetAdoptedMoshling());
        Assert.Equal("Introduction", GameScene.Loading());
        Assert.Contains(FB.LoggedEvents, e => e.name == "STARTUP");
        Assert.Equal(-80f, MixerVolume("MusicVolume"));
        Assert.Null(GameObject.Find("BootstrapCanvas"));

        // The inventory gains exactly one FOOD entry per award, so the second argument of
        // AwardItemEvent does not set how many entries are added.
        int food = game.GameModel.InventoryModel.items[ItemType.FOOD].Count;
        Trigger(new AwardItemEvent(ItemType.FOOD, 6));
        Assert.Equal(food + 1, game.GameModel.InventoryModel.items[ItemType.FOOD].Count);
    }

    /// <summary>
    /// The template scene is built by hand, and its private _exitButton is assigned before Activate
    /// so the controller has its button once it is active.
    /// </summary>
    private static void RegisterMinigameTemplateScene()
    {
        Engine.RegisterScene("MinigameTemplate", () =>
        {
            GameObject root = Root("MinigameTemplate");
            Set(root.AddComponent<MinigameTemplateGameController>(), "_exitButton", Add<Button>(root, "Exit"));
            Activate(root);
        });
    }

    [Fact]
    public void PlayAreaControllerLoadsTheFirstPlayAreaThenAMinigameAndBack()
    {
        // The scene must be registered before LoadPlayArea asks the engine for it.
        RegisterMinigameTemplateScene();
        GameController game = GameScene.Start(GameScene.ReturningPlayer);
        SanctuaryPlayAreaController sanctuary = GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        Assert.NotNull(GameObject.Find("FavouriteMoshling").GetComponentInChildren<MoshlingView>());
        // A returning player's sanctuary counter shows the same 20 rox a new save starts with.
        Assert.Equal("20", sanctuary.GetComponentInChildren<CurrencyCounter>(true).GetComponentInChildren<Text>(true).text);

        MinigameTemplateGameController minigame = GameScene.LoadPlayArea<MinigameTemplateGameController>("MinigameTemplate", null, "Sanctuary");
        Assert.Null(GameObject.Find("SanctuaryPlayArea"));
        MinigameSettingsView settings = GameObject.Find("CanvasConstantRatio").GetComponentInChildren<MinigameSettingsView>(true);
        Assert.Contains(FB.LoggedEvents, e => e.name == "VIEW" && (string)e.parameters["view"] == "MinigameTemplate");

        // The minigame's Exit does not leave at once. It opens the settings panel, and only the
        // panel's own Exit returns to the sanctuary and removes the settings view.
        minigame.transform.Find("Exit").GetComponent<Button>().onClick.Invoke();
        Engine.Run(10);
        Assert.True(settings.transform.Find("Panel").gameObject.activeSelf);
        settings.transform.Find("Panel/Exit").GetComponent<Button>().onClick.Invoke();
        Assert.NotNull(GameScene.WaitForPlayArea<SanctuaryPlayAreaController>());
        Assert.Null(GameObject.Find("MinigameTemplate"));
        Assert.Empty(GameObject.Find("CanvasConstantRatio").GetComponentsInChildren<MinigameSettingsView>(true));
        // The GameController found after the round trip is the one Start returned.
        Assert.Same(game, UnityEngine.Object.FindObjectOfType<GameController>());
    }

    // The app-wide views

    [Fact]
    public void SettingsTogglesPersistAndMuteTheAudioAndItsLinksOpenPastTheParentalGate()
    {
        GameController game = GameScene.Start();
        SettingsView settings = GameScene.Settings(game.GetPopUpCanvas().transform);
        bool closed = false;
        settings.Setup(game.GameModel, "ADOPTED", () => closed = true, game.GetPopUpConstantRatioCanvas());

        // Turning the SFX toggle on stores "0" for SFX_ON and mutes SFXVolume, while MUSIC_ON
        // stays "1".
        settings.transform.Find("_sfxToggle").GetComponent<Toggle>().isOn = true;
        Assert.Equal("0", PersistanceSystem.GetValueFor(PersistanceKey.SFX_ON));
        Assert.Equal("1", PersistanceSystem.GetValueFor(PersistanceKey.MUSIC_ON));
        Assert.Equal(-80f, MixerVolume("SFXVolume"));

        // The URL count is taken first so the wrongly answered gate below can be shown to open
        // nothing.
        int opened = Application.OpenedUrls.Count;
        settings.transform.Find("_faqButton").GetComponent<Button>().onClick.Invoke();
        // The FAQ link opens only after the parental gate is answered rightly. A wrong answer for
        // the privacy link closes the gate without opening a URL.
        GameScene.AnswerParentalGate();
        Engine.Run(1);
        Assert.Equal(UrlValues.FAQ, Application.OpenedUrls.Last());
        settings.transform.Find("_privacyButton").GetComponent<Button>().onClick.Invoke();
        GameScene.AnswerParentalGate(rightly: false);
        Engine.Run(2);
        Assert.Equal(opened + 1, Application.OpenedUrls.Count);
        Assert.Null(UnityEngine.Object.FindObjectOfType<ParentalGateView>());

        settings.transform.Find("_backButton").GetComponent<Button>().onClick.Invoke();
        Assert.True(closed);
        // Restarting and reloading saved data shows the SFX choice was persisted, not just held in
        // memory.
        GameHost.Restart();
        PersistanceSystem.LoadAllData();
        Assert.Equal("0", PersistanceSystem.GetValueFor(PersistanceKey.SFX_ON));
    }

    [Fact]
    public void GdprPopUpAcceptedPastTheParentalGateIsRememberedAndBeginsTheGame()
    {
        // Twenty frames let start-up reach the pop-up. While it is shown, Loading returns null, so
        // no scene has been requested yet.
        GameController game = GameScene.Start(() => VersionManager.Init(GdprOn));
        Engine.Run(20);
        GdprView gdpr = game.GetPopUpConstantRatioCanvas().GetComponentInChildren<GdprView>();
        Assert.Null(GameScene.Loading());

        // Accepting past the gate stores GDPR_SEEN as "True", logs GDPRaccepted, removes the view
        // and only then asks for Introduction.
        gdpr.transform.Find("Play").GetComponent<Button>().onClick.Invoke();
        GameScene.AnswerParentalGate();
        Engine.Run(2);
        Assert.Equal("True", PersistanceSystem.GetValueFor(PersistanceKey.GDPR_SEEN));
        Assert.Contains(FB.LoggedEvents, e => e.name == "GDPRaccepted");
        Assert.Null(UnityEngine.Object.FindObjectOfType<GdprView>());
        Assert.Equal("Introduction", GameScene.Loading());
    }

    [Fact]
    public void MembershipRemovalPopUpShowsOnceBeforeTheGameBegins()
    {
        // A non-empty MEMBERSHIP_REMOVAL_POPUP value makes the pop-up appear. Play clears it to
        // "", so it is not shown again.
        GameController game = GameScene.Start(() => PersistanceSystem.PersistData(PersistanceKey.MEMBERSHIP_REMOVAL_POPUP, "member"));
        Engine.Run(20);
        MembershipRemovalPopUp popUp = UnityEngine.Object.FindObjectOfType<MembershipRemovalPopUp>();
        Assert.Equal("Memberships have ended", popUp.GetComponentsInChildren<Text>().First(t => t.name == "Header").text);
        Assert.Null(GameScene.Loading());

        popUp.GetComponentsInChildren<Button>().First(b => b.name == "Play").onClick.Invoke();
        Engine.Run(2);
        Assert.Equal("", PersistanceSystem.GetValueFor(PersistanceKey.MEMBERSHIP_REMOVAL_POPUP));
        Assert.Equal("Introduction", GameScene.Loading());
    }

    [Fact]
    public void ExitConfirmQuitsOnYesAndHandsBackOnNoAndTheReconnectPopUpSaysSo()
    {
        // The exit dialog is assembled by hand. No hides the root and runs the cancel callback
        // without asking to quit, while Yes requests the quit.
        GameHost.BootstrapBehindTheLicence();
        GameObject root = Root("ExitConfirm", true);
        ExitConfirmView exit = root.AddComponent<ExitConfirmView>();
        Button yes = Add<Button>(root, "Yes"), no = Add<Button>(root, "No");
        Set(exit, "_yesButton", yes);
        Set(exit, "_noButton", no);
        bool cancelled = false;

        exit.Show(() => cancelled = true);
        no.onClick.Invoke();
        Assert.True(cancelled);
        Assert.False(root.activeSelf);
        Assert.False(Application.QuitRequested);
        exit.Show(() => { });
        yes.onClick.Invoke();
        Assert.True(Application.QuitRequested);

        // The reconnect label is filled in when the view is activated.
        GameObject reconnect = Root("Reconnect", true);
        Text label = Add<Text>(reconnect, "Label");
        Set(reconnect.AddComponent<ReconnectPopUpView>(), "_reconnectingLabel", label);
        Activate(reconnect);
        Assert.Equal("TRYING TO RECONNECT...", label.text);
    }

    // The rules the jobs rest on

    [Fact]
    public void AwardedRoxAreCountedForTheNextDaysStatsAndShownOnlyWhenAsked()
    {
        // A last launch one day back, with 12 stored rox, makes start-up log YESTERDAY_STATS with
        // a value of 12.
        GameController game = GameScene.Start(() =>
        {
            PersistanceSystem.PersistData(PersistanceKey.LAST_LAUNCHED, DateTime.Now.AddDays(-1).ToString());
            PersistanceSystem.PersistData(PersistanceKey.ROX_OBTAINED_YESTERDAY, "12");
        });
        Assert.Contains(FB.LoggedEvents, e => e.name == "YESTERDAY_STATS" && e.valueToSum == 12f);
        Transform award = game.GetPopUpConstantRatioCanvas().transform.Find("RoxAward");
        Text counter = award.Find("Counter").GetComponent<Text>();
        bool shown = false, counted = false;

        // With both flags true, the amount shows as "+7" at once. The callback waits for the
        // animation, within 60 frames, after which the counter reads 27 (20 + 7) and the award
        // panel is hidden.
        Trigger(new AwardRoxEvent(7, "Test", true, true, () => shown = true));
        Assert.Equal("+7", award.Find("Award/Amount").GetComponent<Text>().text);
        Assert.False(shown);
        Assert.True(Engine.RunUntil(() => shown, 60));
        Assert.Equal("27", counter.text);
        Assert.False(award.Find("Award").gameObject.activeSelf);

        // With both flags false, the callback fires at once and the counter stays at 27, though
        // the total is 30. The stored tally is 10, the 7 and 3 awarded in this session, not the
        // seeded 12.
        Trigger(new AwardRoxEvent(3, "Test", false, false, () => counted = true));
        Assert.True(counted);
        Assert.Equal("27", counter.text);
        Assert.Equal(30, game.GameModel.CurrencyModelRox.totalCurrency);
        Assert.Equal("10", PersistanceSystem.GetValueFor(PersistanceKey.ROX_OBTAINED_YESTERDAY));
    }

    [Fact]
    public void AwardedMonstarsRaiseTheLevelAndCompleteWhenTheRatingAnimationEnds()
    {
        GameController game = GameScene.Start(GameScene.ReturningPlayer);
        MonstarModel monstars = game.GameModel.MonstarModel;
        int level = monstars.monstarsLevel;
        bool completed = false;

        // Awarding exactly the gap up to the next level's threshold raises the level by one and
        // persists the new MONSTARS total.
        Trigger(new AwardMonstarEvent(monstars.GetMonstarPointsForLevel(level + 1) - monstars.monstars, "Test", () => completed = true));
        MonstarRatingView rating = game.GetPopUpConstantRatioCanvas().GetComponentInChildren<MonstarRatingView>();
        Assert.Equal(level + 1, monstars.monstarsLevel);
        Assert.Equal(monstars.monstars.ToString(), PersistanceSystem.GetValueFor(PersistanceKey.MONSTARS));
        Assert.Contains("play_pointsAward", rating.GetComponent<Animator>().SetTriggers);

        // The rating animations chain from points award to level up. Completion waits for the
        // level-up animation to finish and one more frame.
        rating.OnPointsAwardAnimFinished();
        Assert.Contains("play_basicLevelUp", rating.GetComponent<Animator>().SetTriggers);
        Assert.False(completed);
        rating.OnLevelUpAnimFinished();
        Engine.Run(1);
        Assert.True(completed);

        // the points of the last level reach it from the level before
        int lastLevel = level;
        while (monstars.GetMonstarPointsForLevel(lastLevel + 1) > monstars.GetMonstarPointsForLevel(lastLevel)) lastLevel++;
        // Stepping first to the level before the last, then to the last, ends on lastLevel. There
        // the tutorial pop-up is shown instead of the rating view, and showTutorialPopUp is
        // cleared.
        monstars.AddMonstars(monstars.GetMonstarPointsForLevel(lastLevel - 1) - monstars.monstars);
        monstars.AddMonstars(monstars.GetMonstarPointsForLevel(lastLevel) - monstars.monstars);
        Assert.Equal(lastLevel, monstars.monstarsLevel);
        Assert.False(monstars.showTutorialPopUp);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<MonstarTutorialPopUpView>());
        Assert.Null(UnityEngine.Object.FindObjectOfType<MonstarRatingView>());
    }

    [Fact]
    public void ALoadAskedForWhileAPlayAreaLoadsIsIgnored()
    {
        // A returning player's start is already loading Sanctuary when the minigame load is
        // triggered. That request is dropped: the sanctuary arrives, and after 40 frames there is
        // no minigame and nothing left loading.
        RegisterMinigameTemplateScene();
        GameController game = GameScene.Start(GameScene.ReturningPlayer);
        Assert.Equal("Sanctuary", GameScene.Loading());

        Trigger(new LoadPlayAreaEvent("MinigameTemplate"));
        Assert.NotNull(GameScene.WaitForPlayArea<SanctuaryPlayAreaController>());
        Engine.Run(40);
        Assert.Null(UnityEngine.Object.FindObjectOfType<MinigameTemplateGameController>());
        Assert.Null(GameScene.Loading());
    }
}

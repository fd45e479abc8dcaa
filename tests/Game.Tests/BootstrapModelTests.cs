/*
 * Tests of the game's start-up and its core services: the bootstrap up to a refused licence, the
 * encrypted save, the event manager, the audio and video managers, the game model built from the
 * shipped data, and loading asset bundles. Each test begins from GameHost.FreshStart in the
 * constructor. It then advances the engine frame by frame with Engine.Run or Engine.RunUntil and
 * checks the state, the save and the captured log that result. Tests take turns with the one
 * engine, as the assembly disables test parallelization.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootstrapModelTests
{
    /// <summary>
    /// xUnit makes a new instance for every test, so each test starts from FreshStart rather than
    /// from whatever the previous test left behind.
    /// </summary>
    public BootstrapModelTests()
    {
        GameHost.FreshStart();
    }

    [Fact]
    public void StartRunsTheBootstrapComponentsInOrderAndStopsAtTheRefusedLicence()
    {
        // StartToLicence runs the bootstrap up to the licence step, and the 20 extra frames let it
        // refuse the licence and log the failure; the log captured over both is what the asserts
        // below search.
        string log = GameHost.CaptureLog(() =>
        {
            GameHost.StartToLicence();
            Engine.Run(20);
        });

        Assert.True(Singleton<AssetBundleLibrary>.Instance.HasBundle(AssetBundleType.SCENES, "shared_base"));
        Assert.NotNull(GameObject.Find("BootstrapCanvas").GetComponentInChildren<LoadingScreenView>());
        Assert.Equal("Warning", LocalizationManager.GetText("ui_warning"));
        // The licensed flag is saved as text beginning with "false#", so only that prefix is
        // checked.
        Assert.StartsWith("false#", PersistanceSystem.GetValueFor(PersistanceKey.LICENSED));
        Assert.Contains("Bootstrap failed", log);
        // IndexOf finds where each component first logged, so persistence must log before
        // localization, and localization before the licence check.
        Assert.True(log.IndexOf("[PersistanceComponent]") < log.IndexOf("[LocalizationComponent]"));
        Assert.True(log.IndexOf("[LocalizationComponent]") < log.IndexOf("[LicenseComponent]"));
        // After the refused licence, no FACEBOOK object is made and the completion message is
        // never logged.
        Assert.Null(GameObject.Find("FACEBOOK"));
        Assert.DoesNotContain("Bootstrap has completed", log);
    }

    [Fact]
    public void PersistanceKeepsEncryptedValuesWithDefaultsAcrossARestart()
    {
        // Init and then LoadAllData must run before any read; on a fresh save they give the
        // defaults, 20 for CURRENCY and 1 for MUSIC_ON.
        PersistanceSystem.Init();
        PersistanceSystem.LoadAllData();
        Assert.Equal("20", PersistanceSystem.GetValueFor(PersistanceKey.CURRENCY));
        Assert.Equal("1", PersistanceSystem.GetValueFor(PersistanceKey.MUSIC_ON));

        PersistanceSystem.PersistData(PersistanceKey.CURRENCY, "35");
        // The save file is read raw and must not contain the key name as plain text.
        string saveFile = File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"));
        Assert.DoesNotContain("CURRENCY", saveFile);

        // After a restart the same Init and LoadAllData pair runs again before reading; the
        // written 35 survives, and a key never written still gives its default of -1.
        GameHost.Restart();
        PersistanceSystem.Init();
        PersistanceSystem.LoadAllData();
        Assert.Equal("35", PersistanceSystem.GetValueFor(PersistanceKey.CURRENCY));
        Assert.Equal("-1", PersistanceSystem.GetValueFor(PersistanceKey.FAVOURITE_MOSHLING));
    }

    [Fact]
    public void PersistanceRefusesReadsBeforeItIsLoaded()
    {
        // Reading before Init and LoadAllData throws UnityException instead of returning a
        // default.
        Assert.Throws<UnityException>(() => PersistanceSystem.GetValueFor(PersistanceKey.CURRENCY));
    }

    /// <summary>
    /// Counts every event it is handed and reports each one as handled.
    /// </summary>
    private class CountingListener : IEventListener
    {
        public int handled;
        public bool HandleEvent(IEvent evt) { handled++; return true; }
    }

    [Fact]
    public void EventManagerHandsEventsToTheListenersOfTheirNameUntilDetached()
    {
        CountingListener listener = new CountingListener();
        EventManager events = Singleton<EventManager>.Instance;
        // The same listener is added twice under one name, yet handled ends at 1 after the one
        // OffLineEvent that reaches it, so a duplicate add does not deliver twice.
        events.AddListener(listener, typeof(OffLineEvent).ToString());
        events.AddListener(listener, typeof(OffLineEvent).ToString());

        // TriggerEvent returns true when a listener handled the event; listeners are keyed by the
        // event type's name, so the ParentalGateEvent finds none and returns false.
        Assert.True(events.TriggerEvent(new OffLineEvent("text")));
        Assert.False(events.TriggerEvent(new ParentalGateEvent(() => { }, () => { })));
        // A single detach removes the listener even though it was added twice, so the third event
        // finds nobody and returns false.
        events.DetachListener(listener, typeof(OffLineEvent).ToString());
        Assert.False(events.TriggerEvent(new OffLineEvent("text")));
        Assert.Equal(1, listener.handled);
    }

    [Fact]
    public void AudioAndVideoEventsReachTheManagersTheBootstrapRegisters()
    {
        GameHost.BootstrapBehindTheLicence();
        BootstrapController bootstrap = Object.FindObjectOfType<BootstrapController>();
        // RegisterEvents is private, so it is invoked through reflection on the
        // BootstrapController the bootstrap created, to hook the managers up to the events below.
        typeof(BootstrapController).GetMethod("RegisterEvents", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bootstrap, null);
        // The AudioManager's sources are used by index: 1 takes one-shot effects, 2 carries the
        // music mixer, and 6 plays the looping effect.
        AudioSource[] sources = GameObject.Find("AudioManager").GetComponentsInChildren<AudioSource>();
        AudioClip clip = new AudioClip { name = "pop" };

        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, clip, 0.5f));
        EventManager.Instance.TriggerEvent(new PlayLoopingSfxEvent(clip, 1f));
        Assert.Contains(clip, sources[1].OneShots);
        Assert.True(sources[6].isPlaying);
        // The looping effect is checked only after ten frames, so it need not stop on the very
        // frame of the event.
        EventManager.Instance.TriggerEvent(new StopLoopingSfxEvent());
        Engine.Run(10);
        Assert.False(sources[6].isPlaying);

        EventManager.Instance.TriggerEvent(new MuteAudioEvent(false, true));
        float musicVolume;
        sources[2].outputAudioMixerGroup.audioMixer.GetFloat("MusicVolume", out musicVolume);
        // After this MuteAudioEvent, the music source's mixer reports MusicVolume as -80.
        Assert.Equal(-80f, musicVolume);

        bool ended = false;
        EventManager.Instance.TriggerEvent(new PlayFullScreenVideoEvent("Intro.mp4", () => ended = true));
        // The end callback is awaited for up to 400 frames, because the VideoPlayer ends a video
        // only once its clock has run past the video's length.
        Assert.True(Engine.RunUntil(() => ended, 400));

        // a track played once gives the music back at its volume
        AudioClip theme = new AudioClip { name = "theme" }, jingle = new AudioClip { name = "jingle" };
        // The theme plays at 0.6, and the jingle played once then takes over. Stopping the
        // jingle's source by hand ends it early, so the theme's source can be checked to be back
        // at 0.6, to three decimal places.
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, theme, 0.6f));
        Engine.Run(20);
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC_ONCE, jingle, 0.8f));
        Engine.Run(20);
        // Sources are found by their clip rather than by index, because the test does not fix
        // which source plays the jingle.
        System.Array.Find(sources, s => s.clip == jingle).Stop();
        Engine.Run(20);
        Assert.Equal(0.6f, System.Array.Find(sources, s => s.clip == theme).volume, 3);
    }

    [Fact]
    public void GameModelIsBuiltFromTheShippedDataOnAFreshSave()
    {
        GameHost.BootstrapBehindTheLicence();

        // The model is built after the bootstrap from the shipped configs and a fresh save's
        // defaults. The 20 rox matches the CURRENCY default checked in the persistence test, and
        // the starting inventory holds two foods and five wall decorations.
        GameModel model = new GameModel();

        // The check is at least 36 rather than an exact count, so adding wall decorations to the
        // shipped data keeps the test passing.
        Assert.True(model.ItemLibrary.items[ItemType.DECORATION_WALL].Count >= 36);
        Assert.NotEmpty(model.MoshlingLibrary.MoshlingSets);
        Assert.Empty(model.MoshlingLibrary.MoshlingObtained);
        Assert.Equal(20, model.CurrencyModelRox.totalCurrency);
        Assert.Equal(0, model.CurrencyModelSpoons.totalCurrency);
        Assert.Equal(2, model.InventoryModel.items[ItemType.FOOD].Count);
        Assert.Equal(5, model.InventoryModel.items[ItemType.DECORATION_WALL].Count);
        Assert.Equal(6, model.TreehouseModel.rooms.Count);
        Assert.Equal(MonstarLevelType.BASIC, model.MonstarModel.monstarsLevelType);
        Assert.NotNull(model.EggInventory);
        Assert.NotNull(model.HiddenEggsModel);
        Assert.NotNull(model.MoshiMailModel);
        Assert.NotNull(model.GoogenheimModel);
    }

    [Fact]
    public void BundlesLoadFromStreamingAssetsAndDownloadFromTheServerByTheirListedHash()
    {
        // The info.json written into the served moshling_test folder is what LoadText later
        // returns as the bundle's "info" text asset.
        string bundle = GameScene.ServeBundle("moshling_test");
        File.WriteAllText(Path.Combine(bundle, "info.json"), "{\"name\":\"test\"}");
        GameHost.StartToLicence();
        AssetBundleManager manager = Singleton<AssetBundleManager>.Instance;
        bool loaded = false;

        // Loading is asynchronous: the callback sets the flag, and RunUntil advances frames until
        // the flag is set or 400 frames have passed.
        manager.LoadBundleGroup(AssetBundleType.MOSHLING, new System.Collections.Generic.List<string> { "moshling_test" }, () => loaded = true);
        Assert.True(Engine.RunUntil(() => loaded, 400));

        TextAsset info = Singleton<AssetBundleLibrary>.Instance.LoadText(AssetBundleType.MOSHLING, "moshling_test", "info");
        Assert.Equal("{\"name\":\"test\"}", info.text);
        // A valid hash for moshling_test shows the manager found the bundle listed.
        Assert.True(manager.GetBundleHash("moshling_test").isValid);
        // The items config text comes from the bundle library and must contain its "decorations"
        // key.
        Assert.Contains("\"decorations\"", Singleton<AssetBundleLibrary>.Instance.GetConfigText("items"));
    }
}

// The host's part for the tests: a fresh player (engine, save folder, singletons), the server stand-in, and the
// bootstrap's own steps up to where a job starts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Servers;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameHost
{
    private static GameServer _server;

    public static GameServer Server { get { return _server; } }

    /// <summary>A new start of the player on a fresh save, with the server stand-in running.</summary>
    public static void FreshStart()
    {
        // Engine state, the seed and every loaded bundle are all cleared before the new save
        // folder is made.
        Engine.Reset();
        // A fixed seed makes Unity's random draws repeat from run to run.
        UnityEngine.Random.InitState(1);
        AssetBundle.UnloadAllAssetBundles(true);
        string dataDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataDir);
        // Each start gets its own empty data folder under the temp path, set before PlayerPrefs is
        // read again.
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
        PlayerPrefs.Reload();
        ForgetLoadedSave();
        NewSingleton<EventManager>();
        NewSingleton<AssetBundleLibrary>();
        NewSingleton<AssetBundleManager>();
        // The server is built once per test process and kept across fresh starts, so every test
        // shares its bundle and video folders.
        if (_server == null)
        {
            _server = new GameServer();
            string serverFiles = Path.Combine(Path.GetTempPath(), "game-tests", "server");
            _server.BundleFolder = Directory.CreateDirectory(Path.Combine(serverFiles, "bundles")).FullName;
            _server.VideoFolder = Directory.CreateDirectory(Path.Combine(serverFiles, "videos")).FullName;
            File.WriteAllBytes(Path.Combine(_server.VideoFolder, "Intro.mp4"), new byte[] { 0, 0, 0, 24, 102, 116, 121, 112 });
            _server.Start();
            Program.AddSharedFirebaseAccount(_server);
        }
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", _server.Url);
        BootstrapScene.Register();
    }

    /// <summary>What a restart of the app forgets: the save values read into memory (PlayerPrefs read anew).</summary>
    public static void Restart()
    {
        PlayerPrefs.Reload();
        ForgetLoadedSave();
    }

    private static void ForgetLoadedSave()
    {
        // The private static save cache is replaced with an empty dictionary; if the field is
        // renamed, GetField returns null and this line throws.
        typeof(PersistanceSystem).GetField("_loadedKeyValues", BindingFlags.Static | BindingFlags.NonPublic)
            .SetValue(null, new Dictionary<PersistanceKey, string>());
        // when the Firebase gift and friend controllers last fetched (static)
        foreach (Type controller in new[] { typeof(FirebaseGiftController), typeof(FirebaseFriendedController) })
            controller.GetField("_previousCacheStartTime", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, default(DateTime));
    }

    private static void NewSingleton<T>() where T : new()
    {
        // Each start replaces the singleton with a new instance, so nothing from an earlier test
        // carries over.
        typeof(Singleton<T>).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new T());
    }

    /// <summary>Runs a bootstrap component as BootstrapController does, and returns its error (null when it completed).</summary>
    public static string RunComponent(IBootstrapComponent component)
    {
        bool done = false;
        string error = null;
        component.Init(() => done = true, message => { error = message; done = true; });
        Engine.RunUntil(() => done);
        // When RunUntil returns before either callback fires, done stays false and the component
        // reports "did not finish" instead of null.
        return done ? error : "did not finish";
    }

    /// <summary>The start as play/ runs it: the Bootstrap scene, until the licence service refuses.</summary>
    public static void StartToLicence()
    {
        SceneManager.LoadScene("Bootstrap");
        // Waits until persistence is initialised and the LICENSED value no longer begins with the
        // literal prefix shown, with 600 as the run limit.
        Engine.RunUntil(() => PersistanceSystem.initialised
            && !PersistanceSystem.GetValueFor(PersistanceKey.LICENSED).StartsWith("false#01/01/0001"), 600);
    }

    /// <summary>Behind the licence: the start, then the bootstrap components after the licence, in the bootstrap's order.</summary>
    public static void BootstrapBehindTheLicence()
    {
        StartToLicence();
        foreach (IBootstrapComponent component in new IBootstrapComponent[]
        {
            new ForceUpdateComponent(), new GameVersionComponent(), new ConsoleComponent(), new TweenComponent(),
            new FacebookComponent(), new NotificationComponent(), new FirebaseComponent(), new DateTimeEventComponent(),
            new SeasonalEventComponent()
        })
        {
            string error = RunComponent(component);
            // The first failing component stops the run with its type name, and the components
            // after it do not run.
            if (error != null) throw new InvalidOperationException(component.GetType().Name + ": " + error);
        }
    }

    /// <summary>Collects the game's log lines while the action runs.</summary>
    public static string CaptureLog(Action action)
    {
        TextWriter previous = Debug.Output;
        StringWriter log = new StringWriter();
        Debug.Output = log;
        try
        {
            action();
        }
        finally
        {
            // Restored even when the action throws, though the captured text is then not returned.
            Debug.Output = previous;
        }
        return log.ToString();
    }
}

/// <summary>A listener that keeps the events it is given, in order.</summary>
public class Recorder : IEventListener
{
    private readonly List<IEvent> _events;
    public Recorder(List<IEvent> events) { _events = events; }
    public bool HandleEvent(IEvent evt) { _events.Add(evt); return true; }

    /// <summary>The events of those names from now on, kept by one recorder listening to them all.</summary>
    public static List<IEvent> Listen(params string[] eventNames)
    {
        List<IEvent> events = new List<IEvent>();
        Recorder recorder = new Recorder(events);
        // One recorder serves every name, so events of different names land in the one list in the
        // order they arrive.
        foreach (string eventName in eventNames) Singleton<EventManager>.Instance.AddListener(recorder, eventName);
        return events;
    }
}

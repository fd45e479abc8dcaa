// The start: does the engine's part for the Bootstrap scene and runs the frame loop, printing the game's log.
using System;
using System.IO;
using Servers;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        if (Environment.GetEnvironmentVariable("GAME_DATA_DIR") == null)
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "treehouse-save"));
        using (GameServer server = new GameServer())
        {
            server.BundleFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "treehouse-bundles")).FullName;
            server.Start();
            AddSharedFirebaseAccount(server);
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
            BootstrapScene.Register();
            SceneManager.LoadScene("Bootstrap");
            int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
            Engine.Run(frames);
        }
        return 0;
    }

    /// <summary>
    /// The Firebase project's shared account, which a player without a save backup signs in with: the "firebase"
    /// entry of the codes config ([user, domain, password]), as FirebaseAuthController reads it.
    /// </summary>
    public static void AddSharedFirebaseAccount(GameServer server)
    {
        string config = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "shared_configs", "codes.json"));
        System.Text.Json.Nodes.JsonNode login = System.Text.Json.Nodes.JsonNode.Parse(config)["firebase"];
        string email = (string)login[0] + "@" + (string)login[1];
        if (!server.HasAccount(email)) server.AddAccount(email, (string)login[2]);
    }
}

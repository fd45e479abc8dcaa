/*
 * Records build identity during bootstrap. A UnityCloudBuildManifest.json text asset in Resources
 * yields a branch-target-number build id; without it, a fixed local id is used. The public static
 * VersionId is set from Application.version whichever path ran.
 */
using System;
using SimpleJSON;
using UnityEngine;

public class GameVersionComponent : IBootstrapComponent
{
    public static string VersionId;
    private string _buildId;

    public void Init( Action OnComplete, Action<string> OnError )
    {
        var versionInfoRaw =
            Resources.Load("UnityCloudBuildManifest.json") as TextAsset;
        if ( versionInfoRaw != null )
        {
            ProcessUnityCloudVersion( versionInfoRaw );
        }
        else
        {
            ProcessLocalVersionFile();
        }

        VersionId =
            Application.version;

        OnComplete.Invoke();
    }

    private void ProcessUnityCloudVersion( TextAsset versionInfoRaw )
    {
        JSONNode json =
            JSON.Parse( versionInfoRaw.text );
        // For example, branch main, target ios and build number 42 give "main-ios-42".
        _buildId = string.Format("{0}-{1}-{2}",
                                 json["scmBranch"].Value,
                                 json["cloudBuildTargetName"].Value,
                                 json["buildNumber"].Value);
    }

    private void ProcessLocalVersionFile()
    {
        _buildId =
            "local-0";
    }
}

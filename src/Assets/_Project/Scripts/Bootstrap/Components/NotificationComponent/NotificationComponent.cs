/*
 * Bootstrap step that reads the notifications config text from AssetBundleLibrary, parses it with
 * NotificationParser and initialises NotificationManager, all synchronously.
 */
using System;
using UnityEngine;

public class NotificationComponent : IBootstrapComponent
{
    private const string NOTIFICATIONS_CONFIG = "notifications";

    public void Init( Action OnComplete, Action<string> OnError )
    {
        Debug.Log( "[NotificationComponent] Init" );
        string configText =
            Singleton<AssetBundleLibrary>.Instance.GetConfigText( NOTIFICATIONS_CONFIG );
        // Null or empty text fails the step and returns before NotificationParser is called.
        if ( string.IsNullOrEmpty( configText ) )
        {
            OnError.Invoke( "[NotificationComponent] Missing config : " + NOTIFICATIONS_CONFIG );
            return;
        }

        NotificationManager.Initialize( NotificationParser.Parse( configText ) );
        OnComplete.Invoke();
    }
}

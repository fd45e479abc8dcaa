using System;
using UnityEngine;

/// <summary>
/// Reads the seasonal events manifest and creates the SeasonalEventManager,
/// which picks the season active on the server date (DateTimeEventComponent runs before it).
/// </summary>
public class SeasonalEventComponent : IBootstrapComponent
{
    private const string SEASONAL_MANIFEST_CONFIG = "seasonal-manifest";

    public void Init( Action OnComplete, Action<string> OnError )
    {
        Debug.Log( "[SeasonalEventComponent] Init" );
        string configText =
            Singleton<AssetBundleLibrary>.Instance.GetConfigText( SEASONAL_MANIFEST_CONFIG );
        if ( string.IsNullOrEmpty( configText ) )
        {
            OnError.Invoke( "[SeasonalEventComponent] Missing config : " + SEASONAL_MANIFEST_CONFIG );
            return;
        }

        SeasonalEventManager seasonalEventManager = new SeasonalEventManager( configText );
        Debug.Log( "[SeasonalEventComponent] Season : " + seasonalEventManager.SeasonID );
        OnComplete.Invoke();
    }
}

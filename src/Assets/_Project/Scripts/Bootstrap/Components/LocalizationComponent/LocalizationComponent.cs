/*
 * Bootstrap step that initialises LocalizationManager and finishes synchronously; it fails when
 * the manager reports itself uninitialised.
 */
using System;
using UnityEngine;

public class LocalizationComponent : IBootstrapComponent
{
    public void Init( Action OnComplete, Action<string> OnError )
    {
        Debug.Log( "[LocalizationComponent] Init" );
        LocalizationManager.Initialise();

        if ( LocalizationManager.IsInitialised() )
        {
            OnComplete.Invoke();
        }
        else
        {
            // The message adds the locale stored under PersistanceKey.LOCALE.
            OnError.Invoke( "[LocalizationComponent] No texts for locale "
                            + PersistanceSystem.GetValueFor( PersistanceKey.LOCALE ) );
        }
    }
}

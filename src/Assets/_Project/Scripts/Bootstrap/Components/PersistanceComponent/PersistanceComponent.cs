/*
 * Bootstrap step that initialises PersistanceSystem and loads all saved data, then succeeds only
 * if the system reports itself initialised.
 */
using System;
using UnityEngine;

public class PersistanceComponent : IBootstrapComponent
{
    public void Init( Action OnComplete, Action<string> OnError )
    {
        Debug.Log( "[PersistanceComponent] Init" );
        PersistanceSystem.Init();
        PersistanceSystem.LoadAllData();

        // The flag is read only after both calls; when it is false the bootstrap gets the error.
        if ( PersistanceSystem.initialised )
        {
            OnComplete.Invoke();
        }
        else
        {
            OnError.Invoke( "[PersistanceComponent] No saved data could be loaded" );
        }
    }
}

/*
 * Creates a GameObject that survives scene loads to host FacebookController. This bootstrap step
 * completes only when the controller's Setup callback runs.
 */
using System;
using UnityEngine;
 
public class FacebookComponent : IBootstrapComponent
{

    public void Init( Action OnComplete, Action<string> OnError )
    {
        GameObject parentGO = new GameObject( "FACEBOOK" );
        UnityEngine.Object.DontDestroyOnLoad( parentGO );
       
        FacebookController _facebookController =
            parentGO.AddComponent<FacebookController>();
        _facebookController.Setup( () => { OnComplete.Invoke(); } );
    }
}

/*
 * Builds one GameObject that survives scene loads and carries all the Firebase controllers. Each
 * controller is published through a static FirebaseUtil property for the rest of the game. The six
 * components are added synchronously, so completion is reported straight away. It does not wait
 * for any work the controllers start on their own.
 */
using System;
using UnityEngine;

public class FirebaseComponent : IBootstrapComponent
{

    public void Init( Action OnComplete, Action<string> OnError )
    {
        GameObject FBGO = new GameObject( "FIREBASE" );
        UnityEngine.Object.DontDestroyOnLoad( FBGO );
        Debug.Log( "[FirebaseComponent] Init" );
        FirebaseUtil.AuthController = FBGO.AddComponent<FirebaseAuthController>();
        FirebaseUtil.SaveController = FBGO.AddComponent<FirebaseSaveController>();
        FirebaseUtil.GiftController = FBGO.AddComponent<FirebaseGiftController>();

        FirebaseUtil.FriendedDataController =
            FBGO.AddComponent<FirebaseFriendedController>();

        FirebaseUtil.VisitingController =
            FBGO.AddComponent<FirebaseVisitingDataController>();

        FirebaseUtil.FirebaseGoogenheimController =
            FBGO.AddComponent<FirebaseGoogenheimController>();

        OnComplete.Invoke();
    }
}

/*
 * Gates the bootstrap chain on the client version. When a forced update applies, the
 * UpgradeMessage prefab from the shared_base bundle is placed on the BootstrapCanvas object and
 * OnComplete is not called, so the remaining bootstrap steps never start. Otherwise the step
 * completes straight away.
 */
using System;
using UnityEngine;

public class ForceUpdateComponent : IBootstrapComponent
{
    public void Init( Action OnComplete, Action<string> OnError )
    {
        if ( VersionManager.IsFeatureAvailable( VersionID.forceUpdate ) )
        {
            GameObject upgradePopup =
                Singleton<AssetBundleLibrary>.Instance
                    .LoadGameObject(
                        AssetBundleType.SCENES, "shared_base",
                        "UpgradeMessage" );
            GameObject newObject =
                GameObject.Instantiate( upgradePopup );
            GameObject ourCanvas =
                GameObject.Find( "BootstrapCanvas" );
            newObject.transform
                     .SetParent( ourCanvas.transform, false );
            Debug.LogError( "The client needs to be updated" );
        }
        else
        {
            OnComplete.Invoke();
        }
    }
}

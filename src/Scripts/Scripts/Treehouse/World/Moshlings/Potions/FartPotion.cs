/*
 * Attaches the FartAnim prefab under the moshling's view for the effect's duration and destroys it
 * on reset, after the completion callback has run.
 */
using DG.Tweening;
using GAF;
using UnityEngine;

public class FartPotion : AbstractPotion
{
    private GameObject _fartAnim;

    protected override void ResetEffects(TweenCallback onComplete)
    {
        onComplete();
        GameObject.Destroy(_fartAnim);
    }

    public override void ApplyEffects()
    {
        _fartAnim = GameObject.Instantiate(Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_treehouse", "FartAnim"));
        
        MoshlingView moshlingView = _wanderingMoshling.GetComponentInChildren<MoshlingView>();
        _fartAnim.transform.SetParent(moshlingView.transform, false);
    }
}

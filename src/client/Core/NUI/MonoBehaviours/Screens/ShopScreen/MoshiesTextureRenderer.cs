/*
 * Loads the favourite moshling and a given one into two holders, each centred, set to idle and
 * paused, then moves them with all descendants onto this object's layer.
 */
using UnityEngine;

public class MoshiesTextureRenderer : MonoBehaviour {
    [SerializeField]
    private GameObject _otherMoshling;

    [SerializeField]
    private GameObject _customMoshling;

    public void Setup(MoshlingLibrary moshlingLibrary, MoshlingInfo randomMoshling) {
        gameObject.SetActive(true);
        CreateMoshling(_customMoshling, moshlingLibrary.favouriteMoshling.moshlingInfo);
        CreateMoshling(_otherMoshling, randomMoshling);
    }

    private void CreateMoshling(GameObject moshlingHolder, MoshlingInfo info) {
        GameObject moshling = MoshlingLoader.Load(
            info,
            moshlingHolder.transform,
            0.49f);

        MoshlingView moshlingView = moshling.GetComponent<MoshlingView>();
        moshlingView.SetPivotToCentre();
        moshlingView.ChangeAnimation(MoshlingAnimation.IDLE);
        // Pausing the baked clip after choosing idle keeps the moshling still.
        moshling.GetComponent<GAF.Core.GAFBakedMovieClip>().pause();
        // Inactive children are included, so every part of the moshling renders on this layer.
        SetLayerRecursively(moshling, gameObject.layer);
    }

    private void SetLayerRecursively(GameObject o, int layer) {
        foreach (Transform trans in o.GetComponentsInChildren<Transform>(true)) {
            trans.gameObject.layer = layer;
        }
    }
}

/*
 * Puts a given egg under the holder and moves it and all its descendants, inactive ones included,
 * onto this renderer's layer.
 */
using UnityEngine;

public class EggTextureRenderer : MonoBehaviour {
    [SerializeField]
    private GameObject _eggHolder;

    public void Setup(GameObject egg) {
        egg.transform.SetParent(_eggHolder.transform, false);
        SetLayerRecursively(egg, gameObject.layer);
    }

    private void SetLayerRecursively(GameObject o, int layer) {
        foreach (Transform trans in o.GetComponentsInChildren<Transform>(true)) {
            trans.gameObject.layer = layer;
        }
    }
}

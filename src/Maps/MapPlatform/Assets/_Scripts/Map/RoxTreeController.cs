/*
 * Creates a rox tree model at start and gives each tree its has-rox state by array index. When a
 * tree is collected, it reports its id back so the model records it.
 */
using UnityEngine;

public class RoxTreeController : MonoBehaviour {
    [SerializeField]
    private RoxTree[] _roxTrees;
    private RoxTreesModel _model;

    // Use this for initialization
    void Start() {
        _model = new RoxTreesModel();
        for ( int i = 0; i < _roxTrees.Length; i++ ) {
            // The array index doubles as the tree id used in the model.
            _roxTrees[i].Setup(_model.TreeHasRox(i), UpdateRoxTreeModel);
        }
    }

    private void UpdateRoxTreeModel(int id) {
        _model.TreeCollected(id);
    }
}

/*
 * Wires the entrance hall's child views from the models passed to Setup: the favourite moshling,
 * the monstar hall and the hidden egg.
 */
using UnityEngine;

public class EntranceHallView : MonoBehaviour
{
    [SerializeField] HiddenEggView _hiddenEggView = null;
    [SerializeField] ArcadeMoshlingView _favMoshling = null;
    [SerializeField] MonstarsHallView _monstarsHallView = null;

    public void Setup(TreehouseModel treehouseModel, MonstarModel monstarModel, HiddenEggsModel hiddenEggsModel, TreehouseUI treehouseUI, AudioClip bgm, GameController gameController)
    {
        Debug.Log("[EntranceHallView] Setup ");
        _favMoshling.Setup(treehouseModel.FavouriteMoshling.moshlingInfo);

        // With no monstar model, the hall view skips setup and only hides its star level.
        if (monstarModel != null)
        {
            _monstarsHallView.Setup(monstarModel);
            _monstarsHallView.ShowStarLevel(true);
        }
        else
        {
            _monstarsHallView.ShowStarLevel(false);
        }
        // The hidden egg is set up only when the treehouse is not being visited.
        if (!treehouseModel.IsVisiting)
        {
            _hiddenEggView.Setup(hiddenEggsModel, gameController.GetPopUpConstantRatioCanvas());
        }
    }
    
	/// <summary>
	/// Stops any coroutines running on this component when it is destroyed.
	/// </summary>
	void OnDestroy()
	{
        StopAllCoroutines();
    }
}

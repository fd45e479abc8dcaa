/*
 * Sets up the kitchen's two game doors and the favourite moshling, and leaves the treehouse with
 * an ExitTreehouseEvent when an open door is clicked. The ice-cream game always launches.
 * FlickNMix needs a monstars level of at least 3; at level 2, for example, a lock pop-up naming
 * level 3 is shown instead.
 */
using UnityEngine;

public class KitchenView : MonoBehaviour {
  const int FLICKNMIX_MONSTARS_UNLOCK_LEVEL = 3;

  [SerializeField] private KitchenGameDoor _flickGameDoor;
  [SerializeField] private KitchenGameDoor _iceCreamGameDoor;
  [SerializeField] private ArcadeMoshlingView _favMoshling;

  private MonstarModel _monstarModel;

  public void Setup(MonstarModel monstarModel, TreehouseModel treehouseModel, TreehouseUI treehouseUI) {
    Debug.Log("[KitchenView] Setup ");
    _monstarModel = monstarModel;
    _flickGameDoor.Setup(OnFlickNMixGameClicked);
    _iceCreamGameDoor.Setup(OnIceCreamGameClicked);
    _favMoshling.Setup(treehouseModel.FavouriteMoshling.moshlingInfo);

    // The exit tutorial is chained to fire only after the kitchen intro tutorial completes.
    EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_treehouse_kitchen_intro", onTutorialCompleted: () => {
      EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_treehouse_exit"));
    }));
  }

  private void OnIceCreamGameClicked() {
    EventManager.Instance.TriggerEvent(new ExitTreehouseEvent("IceCream"));
  }

  private void OnFlickNMixGameClicked() {
    if (_monstarModel.monstarsLevel >= FLICKNMIX_MONSTARS_UNLOCK_LEVEL) {
      EventManager.Instance.TriggerEvent(new ExitTreehouseEvent("FlickNMix"));
    }
    else {
      EventManager.Instance.TriggerEvent(new ShowMonstarLockPopupEvent(FLICKNMIX_MONSTARS_UNLOCK_LEVEL, "ArcadeGame"));
    }
  }

}

/*
 * Shows a redeemed moshling by loading the special egg controller prefab from the scenes asset
 * bundle and cloning it. The clone is set up with the game model, the moshling model looked up by
 * the event's ID, and the event's egg object.
 */
using UnityEngine;

public class MoshlingRedeemedEventListener : IEventListener
{
    private GameModel _gameModel;

    public MoshlingRedeemedEventListener(GameModel gameModel)
    {
        _gameModel = gameModel;
    }

    public bool HandleEvent(IEvent evt)
    {
        MoshlingRedeemedEvent moshlingRedeemedEvent = evt as MoshlingRedeemedEvent;

        var go = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_eggcontroller", "SpecialEggController");
        GameObject.Instantiate(go.GetComponent<SpecialMoshlingEggController>()).Setup(_gameModel, _gameModel.MoshlingLibrary.GetMoshlingModel(moshlingRedeemedEvent.moshlingID), moshlingRedeemedEvent.eggInstance);
        return true;
    }
}

/*
 * Shows a prize according to its item type. A treasure chest opens a chest view that awards every
 * prize in the chest; any other type shows a single-item prize result view. Both views are cloned
 * under the fixed-ratio canvas and receive the game model and the completion callback.
 */
using UnityEngine;

public class ShowPrizeRewardEventListener : IEventListener
{
    private GameModel _gameModel;
    private Canvas _canvasConstantRatio;

    public ShowPrizeRewardEventListener(GameModel gameModel, Canvas canvasConstantRatio)
    {
        _gameModel = gameModel;
        _canvasConstantRatio = canvasConstantRatio;
    }

    public bool HandleEvent(IEvent evt)
    {
        ShowPrizeRewardEvent showPrizeRewardEvent = evt as ShowPrizeRewardEvent;

        _canvasConstantRatio.worldCamera = Camera.main;
        // For a chest, the item ID selects the chest and the quantity is not passed on; the
        // chest's contents come from the treasure chest library.
        if (showPrizeRewardEvent.itemType == ItemType.TREASURE_CHEST)
        {
            var go = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_treasurechests", "TreasureChestView");
            GameObject.Instantiate(
                go.GetComponent<TreasureChestView>(),
                _canvasConstantRatio.transform
            ).OpenChestAndRewardsAllItems(showPrizeRewardEvent.itemID, _gameModel.TreasureChestLibrary.GetChestPrizeItems(showPrizeRewardEvent.itemID), _gameModel, showPrizeRewardEvent.onAnimCompleted);
        }
        else
        {
            var go = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_miscellaneous", "PrizeResultView");
            GameObject.Instantiate(
                go.GetComponent<PrizeResultView>(),
                _canvasConstantRatio.transform
            ).ShowItemRewardView(showPrizeRewardEvent.itemType, showPrizeRewardEvent.itemID, showPrizeRewardEvent.itemQuantity, _gameModel, showPrizeRewardEvent.onAnimCompleted);
        }

        return true;
    }
}

/*
 * Runs the Dodgy Dealz play area. When loading completes, it closes the chest, instantiates the
 * shopkeeper animation and wires the inventory and sell pop-up to this class's callbacks. It then
 * sends an entry analytic, starts the music and raises the intro tutorial. Selecting an item opens
 * the chest and shows the sell pop-up. Cancelling closes the chest and brings the inventory back.
 * Selling plays the item fall, consumes the item, awards the price and logs it.
 */
using UnityEngine;
using UnityEngine.UI;

public class DodgyDealzPlayAreaController : AbstractPlayAreaInterface
{
    [SerializeField]
    private Button _mapButton;

    [SerializeField]
    private GameObject _shopkeeperContainer;

    [SerializeField]
    private SellPopUpView _sellPopUpView;

    [SerializeField]
    private DodgyDealzInventoryController _inventoryController;

    [SerializeField]
    private DodgyDealzChestView _chestView;

    [SerializeField]
    private AudioClip _music;

    public override void SetupStandaloneParams()
    {
    }

    public override void SetupArea()
    {
        base.SetupArea();
    }

    public override void StartArea()
    {

    }

    public override void HandleLoadComplete()
    {
        Debug.Log("[DodgyDealzPlayAreaController] HandleLoadComplete");

        // Closes the chest first, so the scene opens with the lid shut and no leftover item
        // sprite.
        _chestView.Close();

        Singleton<AssetBundleLibrary>.Instance.LoadAndInstantiateGAFAnim(
            AssetBundleType.SCENES,
            "shared_dodgydealz",
            "sly",
            _shopkeeperContainer.transform,
            1.0f,
            "Midground");

        // OnItemSelected becomes the inventory's selection callback and is the entry point of each
        // sale.
        _inventoryController.Init(_gameModel, OnItemSelected);

        // The pop-up reports back either OnItemSold or OnItemSellCancelled.
        _sellPopUpView.Init(_gameModel, OnItemSold, OnItemSellCancelled);

        Singleton<EventManager>.Instance.TriggerEvent(
            new FacebookAnalyticEvent(AnalyticNames.DodgyDealzEntered, new System.Collections.Generic.Dictionary<string, object>()));

        Singleton<EventManager>.Instance.TriggerEvent(
            new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _music, 0.6f));

        Singleton<EventManager>.Instance.TriggerEvent(
            new TutorialEvent("tutorial_dodgydeal_intro", null, null, false, false, 5f, true));

    }

    private void OnItemSelected(ItemType itemType, int itemId)
    {
        _chestView.Open();
        _sellPopUpView.Show(itemType, itemId);
    }

    private void OnItemSellCancelled()
    {
        Debug.Log("[DodgyDealzPlayAreaController] OnItemSellCancelled");

        _chestView.Close();
        _inventoryController.ShowInventory();
    }

    private void OnItemSold(int price, Sprite itemSprite)
    {
        Debug.Log("[DodgyDealzPlayAreaController] OnItemSold");

        _chestView.PlayItemFallAnimation(itemSprite);
        // Consume acts on the item the inventory controller last selected, which is the one just
        // sold through the pop-up.
        _inventoryController.Consume();
        // The sale price from the pop-up is awarded as currency, tagged with the "DodgyDealz"
        // source.
        Singleton<EventManager>.Instance.TriggerEvent(new AwardRoxEvent(price, "DodgyDealz", true, true, null));


        Singleton<EventManager>.Instance.TriggerEvent(
            new FacebookAnalyticEvent(AnalyticNames.DodgyDealzItemSellingSuccess, new System.Collections.Generic.Dictionary<string, object>()
{
                { "price", price }
}));
    }
    
    public override void DisposeArea()
    {

    }
}

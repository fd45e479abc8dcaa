using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The shopping centre, reached from the map: the player's moshlings wandering about (MallWanderingMoshlingsView), the
/// doors of its shops, ShopGrossery and ShopDIY (which come back here when left), and the eggs hidden at the centre's
/// spots. The scene's ReturnToMapView leads back to the map.
/// </summary>
public class ShoppingCentrePlayAreaController : AbstractPlayAreaInterface
{
    [SerializeField] private MallWanderingMoshlingsView _wanderingMoshlingsView;
    [SerializeField] private Button _grosseryButton;
    [SerializeField] private Button _diyButton;
    [SerializeField] private HiddenEggView[] _hiddenEggViews;

    private List<int> _moshlingsToShow;

    public override void SetupArea()
    {
        Debug.Log("[ShoppingCentrePlayAreaController] SetupArea");

        _moshlingsToShow = _gameModel.MoshlingLibrary.PickMoshlingsToShow(_wanderingMoshlingsView.GetNumberOfMoshlingsInMall());
        AddMoshlingBundleTasks(_moshlingsToShow);
        SetupHiddenEggs(_hiddenEggViews);

        base.SetupArea();
    }

    public override void HandleLoadComplete()
    {
        _wanderingMoshlingsView.Setup(_gameModel.MoshlingLibrary, _moshlingsToShow);
    }

    public override void StartArea()
    {
        Debug.Log("[ShoppingCentrePlayAreaController] StartArea");
        _grosseryButton.onClick.AddListener(() => LoadShop("ShopGrossery"));
        _diyButton.onClick.AddListener(() => LoadShop("ShopDIY"));
    }

    // a shop left with no return location comes back to the shopping centre
    private void LoadShop(string shopScene)
    {
        Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent(shopScene, null));
    }

    public override void DisposeArea()
    {
        Debug.Log("[ShoppingCentrePlayAreaController] DisposeArea");
        _grosseryButton.onClick.RemoveAllListeners();
        _diyButton.onClick.RemoveAllListeners();
    }
}

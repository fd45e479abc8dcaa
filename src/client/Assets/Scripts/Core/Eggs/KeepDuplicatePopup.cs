/*
 * Shows the choice offered when a hatched moshling is already owned, and reports the player's pick
 * back to the caller. Setup fills the choice panel, wires its three buttons and raises a tutorial
 * event. Each button handler unbinds all three buttons, logs an analytics event carrying the
 * moshling id, and invokes the stored callback with a swap flag and a gift flag. For a swap, the
 * receiver calls ShowTradeInPrize on this same instance. That call makes sure the prize item's
 * asset bundle is loaded, switches to the swap panel, and destroys the popup when OK is pressed.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class KeepDuplicatePopup : MonoBehaviour
{
    [SerializeField] private Canvas _canvas;
    
    [Header("Choice PopUp")]
    [SerializeField] private GameObject _choicePopUp;
    [SerializeField] private Text _moshlingName;
    [SerializeField] private Image _moshlingThumbnail;
    [SerializeField] private Button _keepButton;
    [SerializeField] private Button _sendButton;
    [SerializeField] private Button _swapButton;

    [Header("SwapItemPopUp")]
    [SerializeField] private GameObject _swapPopUp;
    [SerializeField] private GameObject _smoke;
    [SerializeField] private Button _okButton;
    [SerializeField] private Text _rewardName;
    [SerializeField] private Image _rewardThumbnail;

    /// <summary>
    /// Result callback that receives this popup plus the swap and gift flags. The popup itself is
    /// passed so the receiver can either destroy it or call ShowTradeInPrize on it.
    /// </summary>
    private Action<KeepDuplicatePopup, bool, bool> _keepMoshling;
    /// <summary>
    /// Cached in Setup only so the button handlers can put it into their analytics payloads.
    /// </summary>
    private int _moshlingID;

	public void Setup(MoshlingInfo moshlingInfo, Action<KeepDuplicatePopup, bool, bool> keepMoshing)
	{
        // The canvas is given the current main camera because the popup is instantiated at runtime
        // and parented under the hatch scene's objects.
        _canvas.worldCamera = Camera.main;
        
        // Every Setup starts on the choice panel with the swap panel and smoke hidden, so only
        // ShowTradeInPrize reveals them.
        _choicePopUp.SetActive(true);
        _swapPopUp.SetActive(false);
        _smoke.SetActive(false);

        _keepMoshling = keepMoshing;

        _moshlingID = moshlingInfo.moshlingID;

        //Load Moshling
        _moshlingThumbnail.sprite = MoshlingLoader.GetThumbnail(moshlingInfo.filename);
        _moshlingName.text = moshlingInfo.moshlingName.ToUpper();

        // Whichever handler fires first clears all three buttons, so one popup reports one choice.
        AddListeners();

        Singleton<EventManager>
            .Instance
            .TriggerEvent(new TutorialEvent(
                "tutorial_duplicate_moshling",
                new Tutorials.TutorialParamsGenerator(() =>
                    {
                        // Range with int arguments excludes the upper bound, so the single
                        // tutorial parameter is 1 or 2.
                        return new object [] {
                            UnityEngine.Random.Range(1, 3),
                        };
                    }),
                  null
            ));
	}

	private void AddListeners()
	{
        // The keep button is routed to the zoo handler. The flag pairs sent are (false, false) for
        // keep, (false, true) for gift and (true, false) for swap.
        _keepButton.onClick.AddListener(OnSendToZooButtonPressed);
        _sendButton.onClick.AddListener(OnSendToFriendButtonPressed);
        _swapButton.onClick.AddListener(OnSwapForItemButtonPressed);
	}

    private void RemoveListeners()
    {
        // RemoveAllListeners drops every listener on these buttons, including any added outside
        // this class.
        _keepButton.onClick.RemoveAllListeners();
        _sendButton.onClick.RemoveAllListeners();
        _swapButton.onClick.RemoveAllListeners();
    }

    private void OnSendToZooButtonPressed()
    {
        RemoveListeners();

        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.MOSHLING_DISCARDED_KEEP, new Dictionary<string, object>() { { "moshling", _moshlingID } }));

        //Keep moshling in zoo
        //Move moshling into zoo
        bool swapForItem = false;
        bool giftToFriend = false;
        // With both flags false, MoshlingHatchAnimation destroys the popup and flies the moshling
        // into the zoo.
        _keepMoshling.Invoke(this, swapForItem, giftToFriend);
    }

    private void OnSendToFriendButtonPressed()
    {
        RemoveListeners();

        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.MOSHLING_DISCARDED_GIFT, new Dictionary<string, object>() { { "moshling", _moshlingID } }));

        bool swapForItem = false;
        bool giftToFriend = true;
        // With the gift flag set, the receiver destroys the popup and calls its send-to-friend
        // callback instead of the zoo flight.
        _keepMoshling.Invoke(this, swapForItem, giftToFriend);
    }

    private void OnSwapForItemButtonPressed()
    {
        RemoveListeners();

        Singleton<EventManager>
            .Instance
            .TriggerEvent(new FacebookAnalyticEvent(
                AnalyticNames.MOSHLING_DISCARDED_SWAP,
                new Dictionary<string, object>() { { "moshling", _moshlingID } }
            ));

        //Show trade in item
            //based on rarity give random new item

        bool swapForItem = true;
        bool giftToFriend = false;
        // A swap keeps the popup alive; the receiver picks a prize by rarity and calls
        // ShowTradeInPrize on this instance.
        _keepMoshling.Invoke(this, swapForItem, giftToFriend);
    }

    public void ShowTradeInPrize(ItemModel prize, Action<ItemModel> onClose)
    {
        _smoke.SetActive(true);

        // The bundle check may continue at once or only after an asynchronous load. The panels
        // below switch immediately either way, so the reward thumbnail and name can fill in after
        // the swap panel is already visible.
        EnsureItemBundleAvailable(prize, onClose);

        _choicePopUp.SetActive(false);
        _swapPopUp.SetActive(true);
    }

    private void EnsureItemBundleAvailable(ItemModel model, Action<ItemModel> onClose)
    {
        // The bundle name comes from the second segment of the sprite path, lower-cased: a path of
        // folder/Chair/x gives items-chair. A path without any '/' throws IndexOutOfRangeException
        // here.
        string itemFileName = model.GetSpriteFilePath().Split('/')[1];
        string bundleName = string.Format("items-{0}", itemFileName.ToLower());

        Debug.Log("[KeepDuplicatePopup] EnsureItemBundleAvailable : " + bundleName);
        if (Singleton<AssetBundleLibrary>.Instance.HasBundle(AssetBundleType.ITEMS, bundleName))
        {
            ShowTradeInPrizeAfterBundleLoaded(model, onClose);
        }
        else
        {
            Singleton<AssetBundleManager>.Instance.LoadIndividualBundle(AssetBundleType.ITEMS, bundleName, () => {
                Debug.Log("Bundles Loaded");
                ShowTradeInPrizeAfterBundleLoaded(model, onClose);
            });
        }
    }

    /// <summary>
    /// Both calls in this file use the default hasImage of true, so the thumbnail is always loaded
    /// from the prize's sprite path.
    /// </summary>
    private void ShowTradeInPrizeAfterBundleLoaded(ItemModel prize, Action<ItemModel> onClose, bool hasImage = true)
    {
        if (hasImage)
        {
            _rewardThumbnail.sprite = ItemLoader.GetSprite(prize.GetSpriteFilePath());
        }
        else
        {
            _rewardThumbnail.sprite = null;
        }

        // The localized template receives prefix, name and type word. An item named Apple of type
        // DECORATION_DOOR yields " AN  Apple DOOR", including the prefix's own spaces.
        _rewardName.text = string.Format(
            LocalizationManager.GetText("ui_item_reward"),
            GetPrizePrefix(prize.name) + " " + prize.name + " " + GetItemTypeString(prize));

        // The listener removes itself on the first click, raises the music volume and map sound
        // events, hands the prize to onClose, and then destroys the whole popup object.
        _okButton.onClick.AddListener(() =>
        {
            _okButton.onClick.RemoveAllListeners();

            Singleton<EventManager>.Instance.TriggerEvent(new ChangeMusicVolumeEvent(0.7f, 0.5f));
            Singleton<EventManager>.Instance.TriggerEvent(new PlayMapSfxEvent());

            onClose(prize);

            Destroy(this.gameObject);
        });
    }

    private string GetPrizePrefix(string itemName)
    {
        // Only the first letter is tested after lower-casing: Umbrella gets " AN " and Hat gets "
        // A ". An empty name throws IndexOutOfRangeException at the array index.
        string prefix = " A ";
        var vowels = new char[] { 'a', 'e', 'i', 'o', 'u' };
        char firstCharacter = itemName.ToLower().ToCharArray()[0];
        if (Array.FindIndex(vowels, (c) => { return c == firstCharacter; }) != -1) prefix = " AN ";

        return prefix;
    }

    private string GetItemTypeString(ItemModel item)
    {
        String className = "";
        // Types not listed here return an empty string, which leaves a trailing space in the
        // reward text.
        switch (item.type)
        {
            case ItemType.DECORATION_DOOR:
                className = "DOOR";
                break;
            case ItemType.DECORATION_WALL:
                className = "WALLPAPER";
                break;
            case ItemType.DECORATION_FLOOR:
                className = "FLOOR";
                break;
            case ItemType.DECORATION_WINDOW:
                className = "WINDOW";
                break;
        }

        return className;
    }
}

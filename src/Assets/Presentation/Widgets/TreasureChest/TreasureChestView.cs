/*
 * Plays a treasure chest opening sequence and grants its rewards one at a time, driven by
 * animation events. The public entry stores the reward list and callback, registers handlers for
 * five named animation events, tints the chest and starts the open animation. Each finished
 * animation calls back in: the open event starts the first reward, and each reward ends in
 * ItemRewardAnimFinished, which advances _itemIndex and then shows the next reward or closes the
 * chest. When the close animation ends, audio is restored, listeners are removed, the caller is
 * notified and the GameObject destroys itself, so one instance serves one chest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TreasureChestView : MonoBehaviour
{
    [SerializeField] private ChestColorizeView _chestColorizeView;
    [SerializeField] private Animator _animator;
    [SerializeField] private AnimationEventReciever _animationEventReciever;

    // monstars
    [Header("Monstars")]
    [SerializeField] private TextMeshProUGUI _monstarsLabelInside;
    [SerializeField] private TextMeshProUGUI _monstarsLabelOutside;

    // rox
    [Header("Rox")]
    [SerializeField] private Text _roxtLabelInside;
    [SerializeField] private Text _roxLabelOutside;

    // items
    [Header("Items")]
    [SerializeField] private Image _itemImage;
    [SerializeField] private TextMeshProUGUI _itemLabel;

    [Header("Audio")]
    [SerializeField] private AudioClip _awardMusic;
    [SerializeField] private AudioClip _closeChestSound;
    [SerializeField] private AudioClip[] _awardSounds;

    /// <summary>
    /// State for the running sequence. _itemIndex is the position in _itemList of the reward being
    /// shown. The monstar and rox amounts are kept so the finish handlers can raise award events
    /// after their animations.
    /// </summary>
    private ItemModel _chestItemModel;
    private List<ItemModel> _itemList;
    private Action _onComplete;
    private int _totalItems;
    private int _itemIndex;
    private int _roxAmount;
    private int _monstarAmount;
    private GameModel _gameModel;


    public void OpenChestAndRewardsAllItems(int chestId, List<ItemModel> itemList, GameModel gameModel,  Action onComplete)
    {
        _gameModel = gameModel;
        _itemList = itemList;
        _onComplete = onComplete;
        _totalItems = _itemList.Count;
        _itemIndex = 0;

        // These names must match the animation event strings on the clips. Without these
        // registrations the sequence stalls after the open animation.
        _animationEventReciever.AddEventListener("TreasureChestOpenAnimFinished", TreasureChestOpenAnimFinished);
        _animationEventReciever.AddEventListener("MonstarsRewardAnimFinished", MonstarsRewardAnimFinished);
        _animationEventReciever.AddEventListener("RoxRewardAnimFinished", RoxRewardAnimFinished);
        _animationEventReciever.AddEventListener("ItemRewardAnimFinished", ItemRewardAnimFinished);
        _animationEventReciever.AddEventListener("TreasureChestCloseAnimFinished", TreasureChestCloseAnimFinished);


        // chestId is a key into the treasure chest table of the item library, not an index into
        // itemList.
        _chestItemModel = _gameModel.ItemLibrary.items[ItemType.TREASURE_CHEST][chestId];
        Debug.Log("[TreasureChestView] Opening Chest : " + _chestItemModel.name);

        UpdateChestColor(_chestItemModel.name);
        OpenChest();
    }


    private void UpdateChestColor(String chestName)
    {
        Debug.LogWarning("[TreasureChestView] UpdateChestColor " + chestName);

        // Matching is exact and case-sensitive, and any unrecognised name falls back to the wood
        // look.
        switch (chestName)
        {
            case "bronze_chest":
                _chestColorizeView.SetChestColor(TreasureChestType.BRONZE);
                break;
            case "silver_chest":
                _chestColorizeView.SetChestColor(TreasureChestType.SILVER);
                break;
            case "gold_chest":
                _chestColorizeView.SetChestColor(TreasureChestType.GOLD);
                break;
            case "diamond_chest":
                _chestColorizeView.SetChestColor(TreasureChestType.DIAMOND);
                break;
            case "argos_chest":
                _chestColorizeView.SetChestColor(TreasureChestType.ARGOS);
                break;
            case "entertainer_chest":
                _chestColorizeView.SetChestColor(TreasureChestType.ENTERTAINER);
                break;
            case "smyths_chest":
                _chestColorizeView.SetChestColor(TreasureChestType.SMYTHS);
                break;
            case "asda_chest":
                _chestColorizeView.SetChestColor(TreasureChestType.ASDA);
                break;
            case "agents_chest":
                _chestColorizeView.SetChestColor(TreasureChestType.AGENT);
                break;
            case "toymaster_chest":
                _chestColorizeView.SetChestColor(TreasureChestType.BRONZE);
                break;
            default: // wood
                _chestColorizeView.SetChestColor(TreasureChestType.WOOD);
                break;
        }
    }



    private void OpenChest()
    {
        // These audio changes are paired with TreasureChestCloseAnimFinished. Map effects stop
        // here and restart there, and music volume is set here and set again there.
        Singleton<EventManager>.Instance.TriggerEvent(new ChangeMusicVolumeEvent(0.01f, 0.5f));
        Singleton<EventManager>.Instance.TriggerEvent(new StopMapSfxEvent());
        // play music
        Singleton<EventManager>.Instance.TriggerEvent(new PlayLoopingSfxEvent(_awardMusic, 1f));

        _animator.Play("TreasureChest_Open");
    }


    public void TreasureChestOpenAnimFinished()
    {
        ProcessNextReward();
    }

    private void ProcessNextReward()
    {
        // With an empty itemList the first call goes straight to CloseChest, so the chest opens
        // and closes with no rewards.
        if (_itemIndex < _totalItems)
        {
            // The sound is chosen by reward position and clamped to the last clip. With three
            // clips, rewards 0, 1 and 2 use their own clips and reward 3 onward reuses clip 2. At
            // least one clip must be assigned, otherwise the index becomes -1.
            int soundIndex = _itemIndex;
            if (soundIndex >= _awardSounds.Length)
                soundIndex = _awardSounds.Length - 1;
            Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _awardSounds[soundIndex], 1f));
            // The casts in AwardMonstars and AwardRox assume MONSTARS and ROX entries are those
            // model subclasses. Every other type goes to AwardItem.
            if (_itemList[_itemIndex].type == ItemType.MONSTARS)
            {
                AwardMonstars();
            }
            else if (_itemList[_itemIndex].type == ItemType.ROX)
            {
                AwardRox();
            }
            else
            {
                AwardItem();
            }
        }
        else
        {
            CloseChest();
        }
    }

    private void AwardMonstars()
    {
        Debug.Log("[TreasureChestView] AwardMonstars ");

        MonstarsItemModel monstarsItem = _itemList[_itemIndex] as MonstarsItemModel;

        // Monstars are not granted here. The amount is shown on both labels and is granted only
        // after the animation, in MonstarsRewardAnimFinished.
        _monstarAmount = monstarsItem.amount;
        _monstarsLabelInside.text = _monstarAmount.ToString();
        _monstarsLabelOutside.text = _monstarAmount.ToString();

        _animator.Play("monstarReward");
    }

    public void MonstarsRewardAnimFinished()
    {
        // ItemRewardAnimFinished is handed over as the continuation, so the sequence advances only
        // when the award handler invokes it.
        Singleton<EventManager>.Instance.TriggerEvent(new AwardMonstarEvent(_monstarAmount, "TreasureChest", ItemRewardAnimFinished));
    }

    private void AwardRox()
    {
        Debug.Log("[TreasureChestView] AwardRox ");

        RoxItemModel roxItem = _itemList[_itemIndex] as RoxItemModel;

        _roxAmount = roxItem.amount;
        _roxtLabelInside.text = _roxAmount.ToString();
        _roxLabelOutside.text = _roxAmount.ToString();

        _animator.Play("RoxReward");
    }



    public void RoxRewardAnimFinished()
    {
        // This uses the same continuation pattern as the monstar reward; the two boolean flags are
        // passed through unchanged.
        Singleton<EventManager>.Instance.TriggerEvent(new AwardRoxEvent(_roxAmount, "TreasureChest", true, true, ItemRewardAnimFinished));
    }

    private void AwardItem()
    {
        Debug.Log("[TreasureChestView] AwardItem ");

        ItemModel itemModel = _itemList[_itemIndex];

        _itemLabel.text = itemModel.GetDisplayName();
        _itemImage.sprite = ItemLoader.GetSprite(itemModel.GetSpriteFilePath());

        // A spoon adds one to the spoon currency instead of the inventory. A colour upgrade is
        // added only when it is not already owned. Every other type is added even if a copy
        // exists.
        if (itemModel.type == ItemType.SPOON)
        {
            _gameModel.CurrencyModelSpoons.AddCurrency(1);
        }
        else if (itemModel.type == ItemType.HOME_UPGRADE_COLOUR)
        {
            if (!_gameModel.InventoryModel.HasItem(itemModel))
                _gameModel.InventoryModel.AddItem(itemModel);
        }
        else
        {
            _gameModel.InventoryModel.AddItem(itemModel);
        }

        _animator.Play("itemReward");
    }

    public void ItemRewardAnimFinished()
    {
        // Incrementing before ProcessNextReward is what moves the sequence on. This method is
        // reached either from the item animation event or from the award event callbacks.
        _itemIndex++;
        ProcessNextReward();
    }

    private void CloseChest()
    {
        // The looping award music started in OpenChest is stopped here, before the close sound
        // plays.
        _animator.Play("TreasureChest_Close");
        Singleton<EventManager>.Instance.TriggerEvent(new StopLoopingSfxEvent());
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _closeChestSound, 1f));
    }

    public void TreasureChestCloseAnimFinished()
    {
        
        Singleton<EventManager>.Instance.TriggerEvent(new ChangeMusicVolumeEvent(0.7f, 0.5f));
        Singleton<EventManager>.Instance.TriggerEvent(new PlayMapSfxEvent());
        // Listeners are removed before the completion callback and before destruction, so the
        // receiver keeps no handlers that point at this view.
        _animationEventReciever.RemoveAllListeners();

        if (_onComplete != null)
            _onComplete();

        // The view is single use, so another chest needs a new instance.
        Destroy(gameObject);
    }

}

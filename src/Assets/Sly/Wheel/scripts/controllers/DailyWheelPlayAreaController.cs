/*
 * Init reads the wheel config and the saved calendar, fixes whether this is a daily spin and
 * whether a member's free spoon is due, and builds both rings with the winning segment chosen
 * before the wheel turns. Spin saves the daily spin and turns the wheel to that preset index.
 * OnWheelStop awards whatever the player's ring holds there and swaps the spin button for the
 * close button. Close plays the leave animation, then calls onComplete and destroys the popup.
 * Init must run first, since Spin and OnWheelStop read only the segments, day and winning index it
 * sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The daily wheel popup ("DailyWheelSystem" of the bundle "shared_dailywheel"): the day's prizes are read from the
/// wheel config, the winning prize is drawn from the day's percentages, the wheel spins to it and the prize is given.
/// One daily spin a day on consecutive days; shown when no daily spin is due (a bond reward), the spin is a bonus one
/// and leaves the daily calendar as it is.
/// </summary>
public class DailyWheelPlayAreaController : MonoBehaviour
{
    // days between two free spoons of a member
    public const int DAYS_UNTIL_FREE_SPOONS = 7;

    /// <summary>
    /// Both the spoon segment's model and the currency added in AwardPrize use this amount, so what
    /// the wheel shows matches what is given.
    /// </summary>
    private const int FREE_SPOONS_AMOUNT = 1;
    private const float LEAVE_ANIMATION_TIME = 1f;
    private const string AWARD_REASON = "DailyWheel";

    [SerializeField] private WheelView _wheelView;

    [SerializeField] private Button _spinButton;

    [SerializeField] private Button _closeButton;

    private GameModel _gameModel;
    private Action _onComplete;
    private WheelData _wheelData;
    private int _day;
    /// <summary>
    /// Fixed once in Init: after Spin saves the day, IsTimeToShowWheel turns false, so Close relies
    /// on this stored value rather than asking again.
    /// </summary>
    private bool _isDailySpin;
    private bool _isFreeSpoonDue;
    /// <summary>
    /// One index into both segment lists, so the winning slot is the same on either ring.
    /// </summary>
    private int _winningIndex;
    private List<WheelItemModel> _normalSegments;
    private List<WheelItemModel> _suscribersSegments;

    public void Init(GameModel gameModel, Action onComplete)
    {
        _gameModel = gameModel;
        _onComplete = onComplete;

        _wheelData = WheelDataParser.Parse(_gameModel);
        _isDailySpin = WheelDateTimeController.IsTimeToShowWheel();
        // Read before Spin saves the calendar. _day indexes daysRewardsList, and GetCurrentDay
        // keeps it between 0 and maxConsecutiveDays - 1, so the config needs rewards for each of
        // those days.
        _day = WheelDateTimeController.GetCurrentDay(_wheelData.maxConsecutiveDays, _wheelData.resetAfterMaxConsecutiveDays);
        // Bonus spins never hand out the member's free spoon.
        _isFreeSpoonDue = _isDailySpin && IsFreeSpoonDue();

        Debug.Log("[DailyWheelPlayAreaController] Init day " + _day + (_isDailySpin ? " (daily spin)" : " (bonus spin)"));

        BuildSegments();

        _wheelView.initWheelSegments(_normalSegments, _suscribersSegments, _wheelData.monstarUnlockLevel);
        _wheelView.SuscriberViewer(_wheelData.isSecondTierOpen);
        _wheelView.SetLightsBulbs(_day);
        _wheelView.StartZoomInAnimation();

        // The flag is saved right after the animation starts, so the unlock plays once; the saved
        // value must parse as a bool or bool.Parse throws.
        if (_wheelData.isSecondTierOpen && !bool.Parse(PersistanceSystem.GetValueFor(PersistanceKey.HAS_SEEN_UNLOCKED_WHEEL)))
        {
            _wheelView.StartUnlockAnimation();
            PersistanceSystem.PersistData(PersistanceKey.HAS_SEEN_UNLOCKED_WHEEL, "true");
        }

        _closeButton.gameObject.SetActive(false);
        _spinButton.gameObject.SetActive(true);
        _spinButton.interactable = true;
        // Spin and Close each remove their own listener, so each acts once per Init.
        _spinButton.onClick.AddListener(Spin);
        _closeButton.onClick.AddListener(Close);

        // Day 0 also covers a run restarted after a missed day, which gets the first-spin tutorial
        // again.
        Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent(_day == 0 ? "tutorial_dailywheel_first_spin" : "tutorial_dailywheel_return_spin"));
    }

    private bool IsFreeSpoonDue()
    {
        if (!bool.Parse(PersistanceSystem.GetValueFor(PersistanceKey.IS_MEMBER)))
        {
            return false;
        }

        string freeSpoonDate = PersistanceSystem.GetValueFor(PersistanceKey.MEMBER_FREE_SPOON_DATE);
        // No saved date means the spoon was never given, so it is due; otherwise it is due from
        // the saved date onward, compared with server time.
        return string.IsNullOrEmpty(freeSpoonDate) || DateTimeController.ServerTime >= DateTime.Parse(freeSpoonDate);
    }

    #region Segments

    private void BuildSegments()
    {
        List<WheelFirstPourcentageData> dayRewards = _wheelData.daysRewardsList[_day];
        WheelBreakdownData winningPrize = PickWinningPrize(dayRewards);

        List<WheelBreakdownData> dayPrizes = new List<WheelBreakdownData>();
        for (int i = 0; i < dayRewards.Count; i++)
        {
            dayPrizes.AddRange(dayRewards[i].breakdownList);
        }

        // the other segments show the day's prizes in turn, in a new order each day
        List<WheelBreakdownData> segmentPrizes = new List<WheelBreakdownData>();
        // Fills all but one slot by cycling the day's prizes: 8 segments and prizes A, B, C give A
        // B C A B C A. The day needs at least one prize, since the modulo divides by the count.
        for (int i = 0; segmentPrizes.Count < _wheelData.totalSegments - 1; i++)
        {
            segmentPrizes.Add(dayPrizes[i % dayPrizes.Count]);
        }
        segmentPrizes.Shuffle();

        // Random.Range's upper bound is exclusive, giving 0 to totalSegments - 1; inserting there
        // is valid for the totalSegments - 1 items and makes the list totalSegments long.
        _winningIndex = UnityEngine.Random.Range(0, _wheelData.totalSegments);
        segmentPrizes.Insert(_winningIndex, winningPrize);

        _normalSegments = new List<WheelItemModel>();
        _suscribersSegments = new List<WheelItemModel>();
        for (int i = 0; i < segmentPrizes.Count; i++)
        {
            _normalSegments.Add(CreateSegment(segmentPrizes[i].prize));
            // Each slot gets the normal and subscriber prize of the same breakdown entry, so the
            // two rings line up slot by slot.
            _suscribersSegments.Add(CreateSegment(segmentPrizes[i].suscriberPrize));
        }

        List<WheelItemModel> playerSegments = GetPlayerSegments();
        // Only the ring the player plays on is overridden. A due free spoon takes the slot ahead
        // of any seasonal moshling, and the other ring keeps the drawn prize.
        if (_isFreeSpoonDue)
        {
            playerSegments[_winningIndex] = CreateSpoonSegment();
        }
        else
        {
            MoshlingItemModel seasonalMoshling = SeasonalEventManager.Instance.GetDailyRewardMoshlingID();
            if (seasonalMoshling != null)
            {
                playerSegments[_winningIndex] = CreateMoshlingSegment(seasonalMoshling);
            }
        }
    }

    private WheelBreakdownData PickWinningPrize(List<WheelFirstPourcentageData> dayRewards)
    {
        // Two rolls of 1 to 100 are made. The first picks the tier whose inclusive min-max range
        // holds it, and the second picks a breakdown within that tier. With tiers 1-70 and 71-100,
        // a roll of 85 picks the second tier. A roll that no range covers falls back to the last
        // tier or entry.
        int firstRoll = UnityEngine.Random.Range(1, 101);
        WheelFirstPourcentageData firstPourcentage = dayRewards[dayRewards.Count - 1];
        for (int i = 0; i < dayRewards.Count; i++)
        {
            if (firstRoll >= dayRewards[i].minFirstPourcentage && firstRoll <= dayRewards[i].maxFirstPourcentage)
            {
                firstPourcentage = dayRewards[i];
                break;
            }
        }

        List<WheelBreakdownData> breakdownList = firstPourcentage.breakdownList;
        int breakdownRoll = UnityEngine.Random.Range(1, 101);
        for (int i = 0; i < breakdownList.Count; i++)
        {
            if (breakdownRoll >= breakdownList[i].minPourcentage && breakdownRoll <= breakdownList[i].maxPourcentage)
            {
                return breakdownList[i];
            }
        }
        return breakdownList[breakdownList.Count - 1];
    }

    private WheelItemModel CreateSegment(WheelPrizeData prize)
    {
        WheelItemModel segment = new WheelItemModel();
        if (prize.itemType == ItemType.ROX)
        {
            segment.Isrox = true;
            segment.RoxAmount = prize.amount;
            // Rox is highlighted by amount, items by rarety against their own threshold.
            segment.IsHighlighted = prize.amount >= _wheelData.roxHighligthedValue;
        }
        else
        {
            // The exact item is chosen here, so the segment shows the item AwardPrize will later
            // add.
            segment.ItemModel = PickItem(prize.itemType, prize.rarety);
            segment.IsHighlighted = prize.rarety >= _wheelData.itemHighligthedValue;
        }
        return segment;
    }

    private ItemModel PickItem(ItemType itemType, ItemRarety rarety)
    {
        List<ItemModel> itemList = _gameModel.ItemLibrary.GetItemListByRarety(itemType, rarety);
        // Steps down one rarety at a time while none exist, stopping at COMMON; if COMMON is empty
        // too, index 0 of the empty list is out of range.
        while (itemList.Count == 0 && rarety > ItemRarety.COMMON)
        {
            Debug.LogWarning("[DailyWheelPlayAreaController] No " + itemType + " item of rarety " + rarety);
            rarety--;
            itemList = _gameModel.ItemLibrary.GetItemListByRarety(itemType, rarety);
        }
        return itemList[UnityEngine.Random.Range(0, itemList.Count)];
    }

    private WheelItemModel CreateSpoonSegment()
    {
        WheelItemModel segment = new WheelItemModel();
        segment.IsSpoon = true;
        segment.ItemModel = new SpoonItemModel(FREE_SPOONS_AMOUNT);
        segment.IsHighlighted = true;
        return segment;
    }

    private WheelItemModel CreateMoshlingSegment(MoshlingItemModel moshlingItemModel)
    {
        WheelItemModel segment = new WheelItemModel();
        segment.ItemModel = moshlingItemModel;
        segment.IsHighlighted = true;
        return segment;
    }

    // the player wins on the second ring once it is open
    private List<WheelItemModel> GetPlayerSegments()
    {
        return _wheelData.isSecondTierOpen ? _suscribersSegments : _normalSegments;
    }

    #endregion

    #region Spin

    private void Spin()
    {
        // The button is unhooked and disabled at once so a second tap can't start another spin.
        _spinButton.onClick.RemoveListener(Spin);
        _spinButton.interactable = false;

        if (_isDailySpin)
        {
            // The calendar is saved when the spin starts, before OnWheelStop awards the prize.
            WheelDateTimeController.SetDailySpinDone(_day);
        }

        Debug.Log("[DailyWheelPlayAreaController] Spin to segment " + _winningIndex);
        _wheelView.Spin(_winningIndex, OnWheelStop);
    }

    private void OnWheelStop()
    {
        // Reads the same ring BuildSegments overrode, so a free spoon or seasonal moshling placed
        // there is what gets awarded.
        WheelItemModel prize = GetPlayerSegments()[_winningIndex];
        AwardPrize(prize);

        _spinButton.gameObject.SetActive(false);
        _closeButton.gameObject.SetActive(true);
    }

    private void AwardPrize(WheelItemModel prize)
    {
        if (prize.IsSpoon)
        {
            Debug.Log("[DailyWheelPlayAreaController] Award free spoons");
            _gameModel.CurrencyModelSpoons.AddCurrency(FREE_SPOONS_AMOUNT);
            // The next spoon becomes due seven days from now; the date is stored without its time
            // and read back by IsFreeSpoonDue.
            PersistanceSystem.PersistData(PersistanceKey.MEMBER_FREE_SPOON_DATE,
                DateTimeController.ServerTime.AddDays(DAYS_UNTIL_FREE_SPOONS).ToShortDateString());
        }
        else if (prize.Isrox)
        {
            Debug.Log("[DailyWheelPlayAreaController] Award rox " + prize.RoxAmount);
            Singleton<EventManager>.Instance.TriggerEvent(new AwardRoxEvent(prize.RoxAmount, AWARD_REASON));
            Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_dailywheel_win_rox"));
        }
        else if (prize.ItemModel.type == ItemType.MOSHLING)
        {
            Debug.Log("[DailyWheelPlayAreaController] Award moshling " + prize.ItemModel.itemID);
            _gameModel.MoshlingLibrary.UnlockNewMoshling(prize.ItemModel.itemID, _gameModel, true);
        }
        else
        {
            Debug.Log("[DailyWheelPlayAreaController] Award item " + prize.ItemModel.type + " " + prize.ItemModel.itemID);
            _gameModel.InventoryModel.AddItem(prize.ItemModel);
            Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent(GetWinItemTutorial(prize.ItemModel.type)));
        }
    }

    /// <summary>
    /// FOOD and FURNITURE have their own tutorials; every other item type gets the decor one.
    /// </summary>
    private string GetWinItemTutorial(ItemType itemType)
    {
        switch (itemType)
        {
            case ItemType.FOOD:
                return "tutorial_dailywheel_win_food";
            case ItemType.FURNITURE:
                return "tutorial_dailywheel_win_furniture";
            default:
                return "tutorial_dailywheel_win_decor";
        }
    }

    #endregion

    private void Close()
    {
        _closeButton.onClick.RemoveListener(Close);
        _closeButton.interactable = false;

        // Only a daily spin asks the player to come back tomorrow.
        if (_isDailySpin)
        {
            Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_dailywheel_come_back"));
        }

        _wheelView.StartLeaveAnimation();
        StartCoroutine(LeaveAfterAnimation());
    }

    private IEnumerator LeaveAfterAnimation()
    {
        // Waits the length of the leave animation before handing back control and destroying the
        // popup.
        yield return new WaitForSeconds(LEAVE_ANIMATION_TIME);

        if (_onComplete != null)
        {
            _onComplete();
        }

        Destroy(gameObject);
    }
}

using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The time left before the daily egg can hatch (hours:minutes:seconds by the server's clock), shown beside the egg
/// while it waits; it hides itself once the egg is ready.
/// </summary>
public class EggHatchTimer : MonoBehaviour
{
    [SerializeField] private GameObject _timerGroup;
    [SerializeField] private Text _timeLabel;

    private EggInventory _eggInventory;
    private bool _showTimer;

    public void Init(EggInventory eggInventory)
    {
        _eggInventory = eggInventory;
    }

    public void ShowTimer(bool show)
    {
        _showTimer = show;
        _timerGroup.SetActive(show);
        if (show)
        {
            RefreshTime();
        }
    }

    private void Update()
    {
        if (_showTimer)
        {
            RefreshTime();
        }
    }

    private void RefreshTime()
    {
        if (!_eggInventory.HasDailyEgg || _eggInventory.DailyEggIsReadyToHatch())
        {
            ShowTimer(false);
            return;
        }

        TimeSpan timeLeft = _eggInventory.dailyEgg.hatchDate - DateTimeController.ServerTime;
        _timeLabel.text = string.Format("{0:00}:{1:00}:{2:00}", (int)timeLeft.TotalHours, timeLeft.Minutes, timeLeft.Seconds);
    }
}

using System;
using UnityEngine;
using UnityEngine.UI;

// The countdown shown beside the daily egg: the time left until the egg can hatch, by the server's clock.
public class EggHatchTimer : MonoBehaviour
{
  [SerializeField] private GameObject _timerGroup;
  [SerializeField] private Text _timerLabel;

  private EggInventory _eggInventory;

  public void Init(EggInventory eggInventory)
  {
    _eggInventory = eggInventory;
    RefreshLabel();
  }

  public void ShowTimer(bool show)
  {
    _timerGroup.SetActive(show);
    if (show)
      RefreshLabel();
  }

  private void Update()
  {
    if (_timerGroup.activeSelf)
      RefreshLabel();
  }

  private void RefreshLabel()
  {
    if (_eggInventory == null || _eggInventory.dailyEgg == null)
    {
      _timerLabel.text = "";
      return;
    }

    TimeSpan timeLeft = _eggInventory.dailyEgg.hatchDate - DateTimeController.ServerTime;
    if (timeLeft < TimeSpan.Zero)
      timeLeft = TimeSpan.Zero;
    _timerLabel.text = string.Format("{0:00}:{1:00}:{2:00}", (int)timeLeft.TotalHours, timeLeft.Minutes, timeLeft.Seconds);
  }
}

/*
 * Relays each of its public calls, with the same name and argument, to the serialized EggMatchEgg
 * and keeps no state of its own.
 */
using UnityEngine;

public class EggMatchAnimEventHandler : MonoBehaviour
{
  [SerializeField]
  private EggMatchEgg _eggMatchEgg;

  public void SetOpen()
  {
    _eggMatchEgg.SetOpen();
  }

  public void SetClosed()
  {
    _eggMatchEgg.SetClosed();
  }

  public void SetMatched(bool matched)
  {
    _eggMatchEgg.SetMatched(matched);
  }

  public void CloseEgg()
  {
    _eggMatchEgg.CloseEgg();
  }

  public void HideMoshling()
  {
    _eggMatchEgg.HideMoshling();
  }

  public void OpenEgg()
  {
    _eggMatchEgg.OpenEgg();
  }

  public void ShowMoshling()
  {
    _eggMatchEgg.ShowMoshling();
  }
}

/*
 * Quit confirmation panel: Show stores a cancel callback and activates the panel, and OnEnable
 * wires the Yes, No and back buttons. Yes quits the app; No or back unregisters the back receiver,
 * hides the panel and runs the callback, which Show must have set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ExitConfirmView : MonoBehaviour
{
  [SerializeField] private Button _yesButton;
  [SerializeField] private Button _noButton;

  private Action _cancelledAction;

  private void OnEnable()
  {
    BackButtonManager.Instance.AddReceiver(OnNoPressed);
    _yesButton.onClick.AddListener(OnYesPressed);
    _noButton.onClick.AddListener(OnNoPressed);
  }

  private void OnDisable()
  {
    _yesButton.onClick.RemoveListener(OnYesPressed);
    _noButton.onClick.RemoveListener(OnNoPressed);
  }

  public void Show(Action cancelledAction)
  {
    _cancelledAction = cancelledAction;
    gameObject.SetActive(true);
  }

  #region Click Handlers

  private void OnYesPressed()
  {
    Application.Quit();
  }

  private void OnNoPressed()
  {
    BackButtonManager.Instance.RemoveReceiver(OnNoPressed);
    gameObject.SetActive(false);
    _cancelledAction();
  }

  #endregion
}

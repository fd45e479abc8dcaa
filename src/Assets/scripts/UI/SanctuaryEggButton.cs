/*
 * Egg button animations: opening stops this button's loop and triggers Open on the parent's
 * Animator; resetting triggers Close and restarts the loop.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SanctuaryEggButton : AudioButton // Handles audio and animation
{
  public void AnimateOpen()
  {
    GetComponent<Animator>().SetBool("Loop", false);
    gameObject.transform.parent.GetComponent<Animator>().SetTrigger("Open");
  }

  public void AnimateReset()
  {
    gameObject.transform.parent.GetComponent<Animator>().SetTrigger("Close");
    GetComponent<Animator>().SetBool("Loop", true);
  }
}

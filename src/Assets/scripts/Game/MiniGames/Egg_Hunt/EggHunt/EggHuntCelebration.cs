/*
 * Plays the win sequence after the egg is found: it dims the screen, pops the tutorial egg in,
 * plays a sound and triggers the animator. The egg award and FTUE event are sent only when the
 * animation raises OnAnimEnd.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class EggHuntCelebration : MonoBehaviour
{
  [SerializeField]
  private Image _fadeOverlay;
  [SerializeField]
  private AudioClip _eggCelebrationSound;
  [SerializeField]
  private Animator _animator;
  [SerializeField]
  private AnimationEventReciever _eventReciever;

  private GameObject _eggInstance;

  public void Setup(GameObject eggInstance, int eggColorIndex)
  {
    _eggInstance = eggInstance;
    _eggInstance.GetComponent<EggView>().SetColor(eggColorIndex);
  }

  public void EggFound()
  {
    StartCoroutine(PlayCompleteGameAnimation());
  }

  private IEnumerator PlayCompleteGameAnimation()
  {
    _fadeOverlay.gameObject.SetActive(true);
    // The screen dims to 45% opacity, not fully.
    _fadeOverlay.DOFade(0.45f, 0.5f);

    // Random.Range(1, 4) yields a value from 1 to 3.
    Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_found_the_egg", () => { return new object[] { Random.Range(1, 4) }; }));

    yield return new WaitForSeconds(0.5f);

    // The egg starts at 1.5× and shrinks to normal size over 0.3 s.
    _eggInstance.transform.localScale = Vector3.one * 1.5f;
    _eggInstance.SetActive(true);
    _eggInstance.transform.DOScale(Vector3.one, 0.3f);

    Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _eggCelebrationSound, 0.3f));

    _eventReciever.AddEventListener("OnAnimEnd", OnAnimEnd);
    _animator.SetTrigger("Play");
  }

  private void OnAnimEnd()
  {
    Singleton<EventManager>.Instance.TriggerEvent(new AwardEggEvent());
    Singleton<EventManager>.Instance.TriggerEvent(new AnalyticFTUEEvent(FTUEStepName.EggHuntCompleted));
  }
}

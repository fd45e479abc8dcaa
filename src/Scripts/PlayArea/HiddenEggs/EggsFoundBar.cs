/*
 * Animated bar of egg slots for hidden eggs found today. Setup parents it to the canvas and shows
 * the already-found eggs without animation. ShowEggCollected plays "show", and on the bar's
 * "addEgg" event animates the slot at HiddenEggsFoundAmount. When that egg's "hide" event fires,
 * it plays the last-egg animation or hides the bar. ShowEggsBarUpdate shows the bar and hides it
 * at "addEgg" without filling a slot. Hide waits for the "done" event, clears the bar's listeners
 * and calls the stored completion callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EggsFoundBar : MonoBehaviour
{
    [SerializeField]
    private Animator _barAnimator;
    [SerializeField]
    private Image[] _eggImages;
    [SerializeField]
    private Animator[] _eggAnimator;
    [SerializeField]
    private Image _darkClickBlocker;
    [SerializeField]
    private AnimationEventReciever _barEventReciever;

    private HiddenEggsModel _eggsModel;
    private Action _onComplete;

    public void Setup(HiddenEggsModel eggsModel, Canvas canvas)
    {
        Debug.Log("[EggsFoundBar] Setup");
        this._eggsModel = eggsModel;
        this.transform.SetParent(canvas.transform, false);

        // With two eggs found, slots 0 and 1 show a static filled image. Both arrays need at least
        // HiddenEggsFoundAmount entries.
        for (int i = 0; i < this._eggsModel.HiddenEggsFoundAmount; i++)
        {
            this._eggAnimator[i].enabled = false;
            this._eggImages[i].enabled = true;
        }
    }

    public void ShowEggCollected(Action onComplete)
    {
        this._darkClickBlocker.gameObject.SetActive(true);
        this._onComplete = onComplete;
        this.Show();
    }

    public void ShowEggsBarUpdate(Action onComplete)
    {
        Debug.Log("[EggsFoundBar] ShowEggsBarUpdate");
        this._onComplete = onComplete;
        // Listeners added to the bar receiver stay until the "done" handler in Hide removes them
        // all.
        this._barEventReciever.AddEventListener("addEgg", delegate ()
        {
            this.Hide();
        });
        this._barAnimator.SetTrigger("show");
    }

    private void Show()
    {
        Debug.LogWarning("[EggsFoundBar] Show");
        this._barEventReciever.AddEventListener("addEgg", delegate ()
        {
            this.AddEgg();
        });
        this._barAnimator.SetTrigger("show");
    }

    private void Hide()
    {
        this._barEventReciever.AddEventListener("done", delegate ()
        {
            this._barEventReciever.RemoveAllListeners();
            if (this._onComplete != null)
            {
                this._onComplete();
            }
        });
        this._barAnimator.SetTrigger("hide");
    }

    /// <summary>
    /// Fills up egg indexed by EggsFoundAmount
    /// </summary>
    private void AddEgg()
    {
        AudioClip clip = Singleton<AssetBundleLibrary>.Instance.LoadSound(AssetBundleType.SCENES, "shared_eggcontroller", "HiddenEggFoundBar");
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, clip, 1f));
        // The slot index is read again when the event fires, so HiddenEggsFoundAmount must not
        // change between the trigger and the egg's "hide" event.
        this._eggAnimator[this._eggsModel.HiddenEggsFoundAmount].GetComponent<AnimationEventReciever>().AddEventListener("hide", delegate () {
            this._eggAnimator[this._eggsModel.HiddenEggsFoundAmount].GetComponent<AnimationEventReciever>().RemoveAllListeners();
            // If HIDDEN_EGGS_PER_DAY were 3, a count of 2 means this slot is the last one, so the
            // last-egg animation plays before hiding.
            if(this._eggsModel.HiddenEggsFoundAmount == this._eggsModel.HIDDEN_EGGS_PER_DAY - 1){
                this.PlayAllEggsFound();
            } else {
                this.Hide();
            }
        });
        this._eggAnimator[this._eggsModel.HiddenEggsFoundAmount].SetTrigger("addEgg");
    }

    private void PlayAllEggsFound(){
        this._barEventReciever.AddEventListener("lastEggFoundDone", delegate () {
            this.Hide();
        });
        this._barAnimator.SetTrigger("lastEggFound");
    }

    /// <summary>
    /// The one-argument Destroy below resolves to UnityEngine.Object.Destroy, not to this method.
    /// Clearing the listeners first stops pending animation events from calling back.
    /// </summary>
    public void Destroy(){
        if(this._barEventReciever != null){
            this._barEventReciever.RemoveAllListeners();
        }
        this._onComplete = null;
        Destroy(this.gameObject);
    }
}

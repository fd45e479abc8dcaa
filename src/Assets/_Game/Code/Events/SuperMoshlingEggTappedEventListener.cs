/*
 * Runs the tapped-egg sequence in order: scroll the collection to the moshling's set, reparent the
 * egg into the sucker animation, fire the suck-up trigger, and on the animation's Complete event
 * load the Bumbletron play area with the moshling ID as a string.
 */
using UnityEngine;

public class SuperMoshlingEggTappedEventListener : IEventListener
{
    private MoshlingCollectionView _view;
    private Animator _animation;

    public SuperMoshlingEggTappedEventListener(MoshlingCollectionView view, Animator animation)
    {
        _view = view;
        _animation = animation;
    }

    public bool HandleEvent(IEvent evt)
    {
        SuperMoshlingEggTappedEvent eggEvent = evt as SuperMoshlingEggTappedEvent;

        _view.ScrollToMoshlingSet(eggEvent.moshlingModel.moshlingInfo, () =>
        {
            // With worldPositionStays set to true, the egg keeps its on-screen position when it
            // moves under the egg holder.
            eggEvent.eggTransform.SetParent(_animation.gameObject.GetComponent<SuckerAnimation>().eggHolder, true);
            _animation.SetTrigger("SuckUpEgg");
            _animation.GetComponent<AnimationEventReciever>().AddEventListener("Complete", () =>
            {
                Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent("Bumbletron", new object[] { eggEvent.moshlingModel.moshlingInfo.moshlingID.ToString() }));
            });
        });

        return true;
    }
}

/*
 * Makes the wandering moshling drop an item beside itself and hop one body width along local x,
 * then ends the potion at once through ForceReset; nothing lasting is changed, so ResetEffects
 * only runs the callback.
 */
using UnityEngine;
using DG.Tweening;

public class GiantPoopPotion : AbstractPotion {
    protected override void ResetEffects(TweenCallback onComplete) {
        onComplete();
    }

    public override void ApplyEffects() {
        // drop a gem somewhere in the treehouse room
        Vector3 gemDropPosition = _wanderingMoshling.transform.position;
        MeshRenderer moshlingMesh = _wanderingMoshling.GetComponentInChildren<GAF.Core.GAFBakedMovieClip>().cachedRenderer;
        Vector3 meshlingSize = moshlingMesh.bounds.size;
        // Shifts the drop point half a body width toward x = 0: a moshling at x = 3 that is 2
        // units wide drops at x = 2, and one at x = -3 drops at x = -2.
        if (_wanderingMoshling.transform.position.x > 0f) {
            gemDropPosition.x -= meshlingSize.x / 2f;
        } else {
            gemDropPosition.x += meshlingSize.x / 2f;
        }

        EventManager.Instance.TriggerEvent(new MoshlingDropItemEvent(gemDropPosition, false));
        _wanderingMoshling.ForceIdle();
        Vector3 jumpDestinationLocal = new Vector3(_wanderingMoshling.transform.localPosition.x + meshlingSize.x,
        _wanderingMoshling.transform.localPosition.y, 0f);
        _wanderingMoshling.transform.DOLocalJump(jumpDestinationLocal, meshlingSize.y, 1, 0.4f);

        ForceReset();
    }
}

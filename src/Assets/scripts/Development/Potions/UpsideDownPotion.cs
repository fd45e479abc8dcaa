/*
 * Flips the wandering moshling upside down by negating its y scale and its body's gravity scale.
 * ResetEffects restores the saved scale and negates gravity again, undoing one ApplyEffects.
 */
using UnityEngine;

public class UpsideDownPotion : AbstractPotion
{
    Vector3 _startScale;

    protected override void ResetEffects(DG.Tweening.TweenCallback onComplete)
    {
        _wanderingMoshling.transform.localScale = _startScale;
        _wanderingMoshling.GetComponentInChildren<Rigidbody2D>().gravityScale *= -1;
        onComplete.Invoke();
    }

    public override void ApplyEffects()
    {
        // The unflipped scale is kept so ResetEffects can restore it exactly.
        _startScale = _wanderingMoshling.transform.localScale;
        var upscaledDown = _startScale;
        upscaledDown.y *= -1;
        _wanderingMoshling.transform.localScale = upscaledDown;
        _wanderingMoshling.GetComponentInChildren<Rigidbody2D>().gravityScale *= -1;
    }
}

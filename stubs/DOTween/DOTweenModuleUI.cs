// Stand-in for DOTween's UI module (DG.Tweening.DOTweenModuleUI), written for this project from its callers:
// the shortcut tweens on uGUI graphics.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static partial class DOTweenModuleUI
    {
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return DOTween.To(() => target.color.a, a => target.color = DOTweenModuleSprite.WithAlpha(target.color, a), endValue, duration).SetTarget(target);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return DOTween.To(() => target.fillAmount, x => target.fillAmount = x, Mathf.Clamp01(endValue), duration).SetTarget(target);
        }
    }
}

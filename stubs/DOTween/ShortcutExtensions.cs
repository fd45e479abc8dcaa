// Stand-in for DOTween (DG.Tweening), written for this project from its callers: the shortcut tweens on
// Transform and Component (ShortcutExtensions), AudioSource (DOTweenModuleAudio), SpriteRenderer
// (DOTweenModuleSprite) and RectTransform (DOTweenModuleUI). Each tween's target is the component it was made on.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// DOTween's DOMove, DOMoveX, DOMoveY, DOLocalMove, DOLocalMoveX and DOLocalMoveY take an
        /// optional snapping argument that rounds the values to whole numbers; this stub's versions
        /// have no such argument, so the position is never rounded.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To(() => target.position, x => target.position = x, endValue, duration).SetTarget(target);
        }
        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.position.x, x => target.position = WithX(target.position, x), endValue, duration).SetTarget(target);
        }
        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.position.y, y => target.position = WithY(target.position, y), endValue, duration).SetTarget(target);
        }
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To(() => target.localPosition, x => target.localPosition = x, endValue, duration).SetTarget(target);
        }
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.localPosition.x, x => target.localPosition = WithX(target.localPosition, x), endValue, duration).SetTarget(target);
        }
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.localPosition.y, y => target.localPosition = WithY(target.localPosition, y), endValue, duration).SetTarget(target);
        }

        /// <summary>Moves by byValue, adding each frame's change to the current local position, so that it blends with other tweens.</summary>
        public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration)
        {
            Vector3 done = Vector3.zero;
            return DOTween.To(() => done, x => { target.localPosition += x - done; done = x; }, byValue, duration).SetTarget(target);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration).SetTarget(target);
        }
        /// <summary>The same scale on all three axes.</summary>
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }
        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.localScale.x, x => target.localScale = WithX(target.localScale, x), endValue, duration).SetTarget(target);
        }
        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.localScale.y, y => target.localScale = WithY(target.localScale, y), endValue, duration).SetTarget(target);
        }

        /// <summary>Fast: the shortest way to the end angles; FastBeyond360: the whole angle difference, full turns included.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(() => target.rotation.eulerAngles, x => target.rotation = Quaternion.Euler(x), endValue, duration, mode).SetTarget(target);
        }
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(() => target.localRotation.eulerAngles, x => target.localRotation = Quaternion.Euler(x), endValue, duration, mode).SetTarget(target);
        }

        private static Tweener Rotate(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, RotateMode mode)
        {
            ValueTweener<Vector3> t = new ValueTweener<Vector3>(getter, setter, endValue, duration, Vector3.LerpUnclamped);
            if (mode == RotateMode.Fast) t.AdjustEnd = (start, end) => start + new Vector3(Shortest(end.x - start.x), Shortest(end.y - start.y), Shortest(end.z - start.z));
            return t;
        }
        private static float Shortest(float diff)
        {
            diff %= 360f;
            if (diff > 180f) diff -= 360f;
            else if (diff < -180f) diff += 360f;
            return diff;
        }

        /// <summary>Punches the scale towards punch and back, bouncing vibrato times a second, ending where it started.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            elasticity = Mathf.Clamp01(elasticity);
            float strength = punch.magnitude;
            int count = Math.Max(2, (int)(vibrato * duration));
            float decay = strength / count;
            Vector3[] offsets = new Vector3[count];
            for (int i = 0; i < count - 1; i++)
            {
                if (i == 0) offsets[i] = punch;
                else if (i % 2 != 0) offsets[i] = -ClampMagnitude(punch, strength * elasticity);
                else offsets[i] = ClampMagnitude(punch, strength);
                strength -= decay;
            }
            return new OffsetsTweener(() => target.localScale, x => target.localScale = x, offsets, Slices(duration, count, true), false).SetTarget(target);
        }

        /// <summary>Shakes around the start value with random directions, vibrato times a second, ending where it started.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return Shake(() => target.localPosition, x => target.localPosition = x, duration, strength, vibrato, randomness, snapping, fadeOut).SetTarget(target);
        }
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            return Shake(() => target.localEulerAngles, x => target.localRotation = Quaternion.Euler(x), duration, strength, vibrato, randomness, false, fadeOut).SetTarget(target);
        }
        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            return Shake(() => target.localScale, x => target.localScale = x, duration, strength, vibrato, randomness, false, fadeOut).SetTarget(target);
        }

        private static Tweener Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            int count = Math.Max(2, (int)(vibrato * duration));
            float magnitude = strength, decay = strength / count;
            float angle = UnityEngine.Random.Range(0f, 360f);
            Vector3[] offsets = new Vector3[count];
            for (int i = 0; i < count - 1; i++)
            {
                if (i > 0) angle = angle - 180f + UnityEngine.Random.Range(-randomness, randomness);
                Quaternion tilt = Quaternion.AngleAxis(UnityEngine.Random.Range(-randomness, randomness), Vector3.up);
                offsets[i] = tilt * new Vector3(magnitude * Mathf.Cos(angle * Mathf.Deg2Rad), magnitude * Mathf.Sin(angle * Mathf.Deg2Rad), 0f);
                if (fadeOut) magnitude -= decay;
            }
            return new OffsetsTweener(getter, setter, offsets, Slices(duration, count, fadeOut), snapping);
        }

        /// <summary>The time slices of a punch or shake: growing ones (summing to duration) when fading out, else equal ones.</summary>
        private static float[] Slices(float duration, int count, bool growing)
        {
            float[] slices = new float[count];
            float sum = 0f;
            for (int i = 0; i < count; i++)
            {
                slices[i] = growing ? duration * (i + 1) / count : duration / count;
                sum += slices[i];
            }
            for (int i = 0; i < count; i++) slices[i] *= duration / sum;
            return slices;
        }

        /// <summary>Jumps numJumps times, jumpPower high, to endValue; a Sequence as in DOTween.</summary>
        public static Sequence DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            // DOTween's DOLocalJump also takes an optional snapping argument that rounds to whole
            // numbers; this stub's version has none, so the jump's positions are never rounded.
            int halves = Math.Max(1, numJumps) * 2;
            Tweener jump = new ValueTweener<Vector3>(() => target.localPosition, x => target.localPosition = x, endValue, duration, (start, end, p) =>
            {
                float step = p * halves;
                int k = Mathf.Clamp((int)Math.Floor(step), 0, halves - 1);
                float f = step - k;
                float hop = jumpPower * EaseManager.Evaluate(Ease.OutQuad, k % 2 == 0 ? f : 1f - f, 1f);
                float y = start.y + (end.y - start.y) * EaseManager.Evaluate(Ease.OutQuad, p, 1f) + hop;
                return new Vector3(Mathf.LerpUnclamped(start.x, end.x, p), y, Mathf.LerpUnclamped(start.z, end.z, p));
            }).SetEase(Ease.Linear);
            return DOTween.Sequence().Append(jump).SetTarget(target).SetEase(DOTween.DefaultEase);
        }

        /// <summary>Completes the tweens whose target is this component; returns how many.</summary>
        public static int DOComplete(this Component target, bool withCallbacks = false) { return DOTween.Complete(target, withCallbacks); }
        /// <summary>Kills the tweens whose target is this component, with complete first sending them to their end; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }

        private static Vector3 WithX(Vector3 v, float x) { v.x = x; return v; }
        private static Vector3 WithY(Vector3 v, float y) { v.y = y; return v; }
        private static Vector3 ClampMagnitude(Vector3 v, float max) { float m = v.magnitude; return m > max && m > 0f ? v * (max / m) : v; }
    }

    public static class DOTweenModuleAudio
    {
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            return DOTween.To(() => target.volume, x => target.volume = x, Mathf.Clamp01(endValue), duration).SetTarget(target);
        }
    }

    public static class DOTweenModuleSprite
    {
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return DOTween.To(() => target.color.a, a => target.color = WithAlpha(target.color, a), endValue, duration).SetTarget(target);
        }

        internal static Color WithAlpha(Color c, float a) { c.a = a; return c; }
    }

    public static partial class DOTweenModuleUI
    {
        /// <summary>
        /// DOTween's DOAnchorPos takes an optional snapping argument that rounds the anchored
        /// position to whole numbers; this stub's version has none and never rounds.
        /// </summary>
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.To(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration).SetTarget(target);
        }
    }
}

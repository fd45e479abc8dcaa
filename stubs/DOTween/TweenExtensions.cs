// Stand-in for DOTween (DG.Tweening), written for this project from its callers: the chained settings
// (TweenSettingsExtensions, including the Sequence builders) and the controls (TweenExtensions).
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.active) t.easeType = ease;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween { return SetLoops(t, loops, t.loopType); }

        /// <summary>-1 loops forever; 0 means 1.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null || !t.active || t.creationLocked) return t;
            t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        /// <summary>
        /// On a Sequence, DOTween turns the delay into an interval prepended to it; this stub
        /// stores it as a plain delay on any tween, Sequences included.
        /// </summary>
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t == null || !t.active || t.creationLocked) return t;
            t.delay = delay;
            t.elapsedDelay = 0f;
            t.delayComplete = delay <= 0f;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onComplete = action;
            return t;
        }

        internal static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        /// <summary>Adds the tween at the end of the Sequence.</summary>
        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s.CanAdd(t)) s.DoInsert(t, s.duration);
            return s;
        }

        /// <summary>Adds the tween at the same time as the last one added.</summary>
        public static Sequence Join(this Sequence s, Tween t)
        {
            if (s.CanAdd(t)) s.DoInsert(t, s.lastTweenInsertTime);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (s.CanAdd(t)) s.DoInsert(t, atPosition);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            // A null Sequence throws here and in the two callback builders below, where DOTween
            // returns it unchanged.
            if (s.active && !s.creationLocked) s.DoAppendInterval(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (s.active && !s.creationLocked && callback != null) s.DoInsertCallback(callback, s.duration);
            return s;
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            if (s.active && !s.creationLocked && callback != null) s.DoInsertCallback(callback, atPosition);
            return s;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Stops the tween for good; with complete, it goes to its end first (OnComplete fires).</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (t.sequenceParent != null)
            {
                UnityEngine.Debug.LogWarning("DOTween: a tween nested in a Sequence can't be killed on its own");
                return;
            }
            if (complete) t.Complete(false);
            DOTween.Kill(t);
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active && !t.isComplete && t.sequenceParent == null) t.isPlaying = true;
            return t;
        }
    }
}

// Stand-in for DOTween (DG.Tweening), written for this project from its callers: Tween, Tweener, Sequence, the
// value tweeners behind the shortcuts and the ease curves.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// A tween: after `delay`, `loops` cycles (-1 = forever) of `duration` seconds. It autoplays: the manager
    /// advances it from its next update on; start values are captured at that first update (after the delay).
    /// </summary>
    public abstract class Tween
    {
        internal object target;
        internal float duration, delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType;
        internal bool autoKill = true, isIndependentUpdate;
        internal TweenCallback onComplete;

        internal bool active = true, isPlaying = true, startupDone, delayComplete = true, isComplete;
        internal double elapsedDelay, elapsed;
        internal int loopIndex;
        internal float position;
        internal Sequence sequenceParent;
        private bool _rendered;

        internal Tween(Ease ease)
        {
            easeType = ease;
            isIndependentUpdate = DOTween.defaultTimeScaleIndependent;
            DOTween.Add(this);
        }

        /// <summary>Settings such as loops and delay can't change once started or nested.</summary>
        internal bool creationLocked { get { return startupDone || sequenceParent != null; } }
        internal bool TargetGone { get { return target is UnityEngine.Object o && o == null; } }
        private double FullDuration { get { return loops < 0 ? double.PositiveInfinity : (double)duration * loops; } }

        /// <summary>Captures the start values; false when that failed (the target is gone).</summary>
        internal virtual bool Startup() { return true; }
        /// <summary>Renders loop number `loop` from `from` to `to` seconds into it; false when the tween failed.</summary>
        internal abstract bool RenderLoop(int loop, float from, float to, bool fromIncluded, bool withCallbacks);
        /// <summary>Called when a new loop begins.</summary>
        internal virtual void BeginLoop(int loop) { }
        /// <summary>Back to the start values, as before the first update (start values stay captured).</summary>
        internal virtual void Rewind() { ResetState(); }

        private protected void ResetState()
        {
            elapsed = 0; position = 0f; loopIndex = 0; isComplete = false; _rendered = false;
        }

        internal void Update(float dt)
        {
            if (!delayComplete)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay - 1e-6) return;
                dt = (float)Math.Max(0, elapsedDelay - delay);
                elapsedDelay = delay;
                delayComplete = true;
            }
            Goto(elapsed + dt, true);
        }

        /// <summary>Moves the timeline (all loops, delay excluded) to `to`; false when the tween failed and was killed.</summary>
        internal bool Goto(double to, bool withCallbacks)
        {
            if (!active) return false;
            if (!startupDone)
            {
                startupDone = true;
                if (TargetGone || !SafeStartup()) { Fail(); return false; }
            }
            bool wasComplete = isComplete;
            if (to < elapsed)
            {
                Rewind();
                withCallbacks = false;
            }
            if (to < 0) to = 0;
            double full = duration <= 0f ? 0 : FullDuration;
            bool complete = to >= full - 1e-6;
            int newLoop;
            float newPos;
            if (complete) { to = full; newLoop = loops < 0 ? loopIndex : Math.Max(loops - 1, 0); newPos = duration; }
            else
            {
                newLoop = (int)Math.Floor(to / duration);
                newPos = Mathf.Clamp((float)(to - (double)newLoop * duration), 0f, duration);
            }
            bool fresh = !_rendered;
            _rendered = true;
            bool ok;
            if (newLoop > loopIndex)
            {
                ok = RenderLoop(loopIndex, position, duration, fresh, withCallbacks);
                for (int l = loopIndex + 1; ok && active && l < newLoop; l++)
                {
                    BeginLoop(l);
                    ok = RenderLoop(l, 0f, duration, true, withCallbacks);
                }
                if (ok && active)
                {
                    BeginLoop(newLoop);
                    ok = RenderLoop(newLoop, 0f, newPos, true, withCallbacks);
                }
            }
            else ok = RenderLoop(newLoop, position, newPos, fresh, withCallbacks);
            if (!active) return false;
            if (!ok) { Fail(); return false; }
            elapsed = to;
            loopIndex = newLoop;
            position = newPos;
            isComplete = complete;
            if (complete && !wasComplete)
            {
                if (sequenceParent == null) isPlaying = false;
                if (onComplete != null) DOTween.InvokeCallback(onComplete);
                if (active && autoKill && sequenceParent == null) DOTween.Kill(this);
            }
            return true;
        }

        /// <summary>Goes to the end (nothing for infinite loops); OnComplete fires. False when nothing was done.</summary>
        internal bool Complete(bool withCallbacks)
        {
            if (!active || loops < 0 || isComplete) return false;
            delayComplete = true;
            Goto(FullDuration, withCallbacks);
            return true;
        }

        private bool SafeStartup()
        {
            return Safely(Startup);
        }

        /// <summary>Runs a step of the tween; in safe mode an exception is reported and the step gives false.</summary>
        internal static bool Safely(Func<bool> step)
        {
            if (!DOTween.useSafeMode) return step();
            try
            {
                return step();
            }
            catch (Exception e)
            {
                DOTween.SafeModeError("the target or its field is missing (" + e.Message + "); the tween was killed");
                return false;
            }
        }

        private void Fail()
        {
            if (sequenceParent == null) DOTween.Kill(this);
        }
    }

    /// <summary>A tween of one value from its start to an end.</summary>
    public abstract class Tweener : Tween
    {
        internal Tweener(float duration) : base(DOTween.DefaultEase) { this.duration = duration; }

        /// <summary>Sets the value for the (yoyo-mirrored) position `pos` seconds into the loop.</summary>
        internal abstract void Apply(float pos);

        internal override bool RenderLoop(int loop, float from, float to, bool fromIncluded, bool withCallbacks)
        {
            if (TargetGone) return false;
            float pos = loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - to : to;
            return Safely(() => { Apply(pos); return true; });
        }

        internal override void Rewind()
        {
            if (startupDone) RenderLoop(0, 0f, 0f, false, false);
            ResetState();
        }
    }

    /// <summary>Tweens a value between the start (read through the getter at startup) and the end, along the ease.</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly DOGetter<T> _getter;
        private readonly DOSetter<T> _setter;
        private readonly Func<T, T, float, T> _lerp;
        private readonly T _endSetting;
        private T _start, _end;
        /// <summary>The end actually reached, from the start and the end asked for (rotation modes).</summary>
        internal Func<T, T, T> AdjustEnd;

        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp) : base(duration)
        {
            _getter = getter;
            _setter = setter;
            _endSetting = endValue;
            _lerp = lerp;
        }

        internal override bool Startup()
        {
            _start = _getter();
            _end = AdjustEnd != null ? AdjustEnd(_start, _endSetting) : _endSetting;
            return true;
        }

        internal override void Apply(float pos) { _setter(_lerp(_start, _end, EaseManager.Evaluate(easeType, pos, duration))); }
    }

    /// <summary>Punches and shakes: through offsets from the start value, each in its own time slice, each eased; the last offset is zero.</summary>
    internal sealed class OffsetsTweener : Tweener
    {
        private readonly DOGetter<Vector3> _getter;
        private readonly DOSetter<Vector3> _setter;
        private readonly Vector3[] _offsets;
        private readonly float[] _durations;
        private readonly bool _snapping;
        private Vector3 _start;

        internal OffsetsTweener(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3[] offsets, float[] durations, bool snapping)
            : base(durations.Sum())
        {
            _getter = getter;
            _setter = setter;
            _offsets = offsets;
            _durations = durations;
            _snapping = snapping;
        }

        internal override bool Startup() { _start = _getter(); return true; }

        internal override void Apply(float pos)
        {
            float segmentStart = 0f;
            for (int i = 0; i < _durations.Length; i++)
            {
                float d = _durations[i];
                if (pos > segmentStart + d && i < _durations.Length - 1) { segmentStart += d; continue; }
                Vector3 from = _start + (i == 0 ? Vector3.zero : _offsets[i - 1]);
                Vector3 to = _start + _offsets[i];
                Vector3 v = Vector3.LerpUnclamped(from, to, EaseManager.Evaluate(easeType, pos - segmentStart, d));
                if (_snapping) v = new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
                _setter(v);
                return;
            }
        }
    }

    /// <summary>Tweens, intervals and callbacks laid out on one timeline.</summary>
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public Tween Tween;
            public TweenCallback Callback;
            public float Start, End;
            public bool Failed;
        }

        private List<Item> _items = new List<Item>();
        internal float lastTweenInsertTime;

        internal Sequence() : base(Ease.Linear) { }

        internal bool CanAdd(Tween t)
        {
            if (!active || creationLocked)
            {
                Debug.LogError("DOTween: the Sequence is inactive or has started and is now locked: nothing can be added to it");
                return false;
            }
            if (!t.active || t.sequenceParent != null)
            {
                Debug.LogError("DOTween: the tween to add is inactive or already nested in a Sequence");
                return false;
            }
            return true;
        }

        internal void DoInsert(Tween t, float at)
        {
            DOTween.Nest(t);
            at += t.delay;
            lastTweenInsertTime = at;
            t.sequenceParent = this;
            t.autoKill = false;
            t.delay = 0f;
            t.delayComplete = true;
            if (t.loops < 0) t.loops = 200000;
            Item item = new Item { Tween = t, Start = at, End = at + t.duration * t.loops };
            _items.Add(item);
            if (item.End > duration) duration = item.End;
        }

        internal void DoAppendInterval(float interval)
        {
            lastTweenInsertTime = duration;
            duration += interval;
        }

        internal void DoInsertCallback(TweenCallback callback, float at)
        {
            lastTweenInsertTime = at;
            _items.Add(new Item { Callback = callback, Start = at, End = at });
            if (at > duration) duration = at;
        }

        internal void KillChildren()
        {
            foreach (Item item in _items) if (item.Tween != null) { item.Tween.sequenceParent = null; DOTween.Kill(item.Tween); }
        }

        internal override bool Startup()
        {
            _items = _items.OrderBy(i => i.Start).ToList();
            return true;
        }

        internal override void BeginLoop(int loop)
        {
            if (loopType == LoopType.Restart) RewindChildren();
        }

        internal override void Rewind()
        {
            RewindChildren();
            ResetState();
        }

        private void RewindChildren()
        {
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                Tween t = _items[i].Tween;
                if (t != null && t.startupDone) t.Rewind();
            }
        }

        private float Map(float pos, bool backwards)
        {
            if (backwards) pos = duration - pos;
            return EaseManager.Evaluate(easeType, pos, duration) * duration;
        }

        internal override bool RenderLoop(int loop, float from, float to, bool fromIncluded, bool withCallbacks)
        {
            if (TargetGone) return false;
            bool backwards = loopType == LoopType.Yoyo && loop % 2 == 1;
            float f = Map(from, backwards), t = Map(to, backwards);
            if (t >= f)
            {
                for (int i = 0; i < _items.Count && active; i++)
                {
                    Item item = _items[i];
                    if (item.Callback != null)
                    {
                        if (withCallbacks && !backwards && item.Start <= t && (item.Start > f || fromIncluded && item.Start >= f))
                            DOTween.InvokeCallback(item.Callback);
                    }
                    else if (item.Start <= t && item.End >= f) RenderChild(item, t, withCallbacks);
                }
            }
            else
            {
                for (int i = _items.Count - 1; i >= 0 && active; i--)
                {
                    Item item = _items[i];
                    if (item.Tween != null && item.Start <= f && item.End >= t) RenderChild(item, t, false);
                }
            }
            if (!active || !_items.Any(i => i.Failed)) return true;
            // a nested tween that failed (its target is gone) leaves the Sequence, which fails when nothing else is left in it
            _items.RemoveAll(i => i.Failed);
            return _items.Count > 0;
        }

        private void RenderChild(Item item, float t, bool withCallbacks)
        {
            if (item.Failed || item.Tween.Goto(Math.Max(0f, t - item.Start), withCallbacks) || !active) return;
            item.Failed = true;
            item.Tween.sequenceParent = null;
            DOTween.Kill(item.Tween);
        }
    }

    /// <summary>The ease curves (Robert Penner's equations, as DOTween has them): the eased fraction at `time` of `duration`.</summary>
    internal static class EaseManager
    {
        /// <summary>
        /// The overshoot is fixed here at DOTween's default of 1.70158, and the OutElastic period
        /// is fixed at 0.3 of the duration. Evaluate takes no overshoot or period, whereas DOTween
        /// lets a tween pass both through SetEase.
        /// </summary>
        private const float Overshoot = 1.70158f;
        private const double TwoPi = Math.PI * 2;
        private const double HalfPi = Math.PI * 0.5;

        internal static float Evaluate(Ease ease, float time, float duration)
        {
            if (duration <= 0f) return 1f;
            double t = time, d = duration, s = Overshoot;
            switch (ease)
            {
                case Ease.Linear: return (float)(t / d);
                case Ease.OutSine: return (float)Math.Sin(t / d * HalfPi);
                case Ease.InOutSine: return (float)(-0.5 * (Math.Cos(Math.PI * t / d) - 1));
                case Ease.InQuad: t /= d; return (float)(t * t);
                case Ease.OutQuad: t /= d; return (float)(-t * (t - 2));
                case Ease.InOutQuad:
                    t /= d * 0.5;
                    if (t < 1) return (float)(0.5 * t * t);
                    t--;
                    return (float)(-0.5 * (t * (t - 2) - 1));
                case Ease.InCubic: t /= d; return (float)(t * t * t);
                case Ease.InExpo: return t == 0 ? 0f : (float)Math.Pow(2, 10 * (t / d - 1));
                case Ease.OutExpo: return t >= d ? 1f : (float)(-Math.Pow(2, -10 * t / d) + 1);
                case Ease.InOutExpo:
                    if (t == 0) return 0f;
                    if (t >= d) return 1f;
                    t /= d * 0.5;
                    if (t < 1) return (float)(0.5 * Math.Pow(2, 10 * (t - 1)));
                    t--;
                    return (float)(0.5 * (-Math.Pow(2, -10 * t) + 2));
                case Ease.OutElastic:
                {
                    if (t == 0) return 0f;
                    t /= d;
                    if (t >= 1) return 1f;
                    double period = d * 0.3, amplitude = Overshoot;
                    double s1 = period / TwoPi * Math.Asin(1 / amplitude);
                    return (float)(amplitude * Math.Pow(2, -10 * t) * Math.Sin((t * d - s1) * TwoPi / period) + 1);
                }
                case Ease.InBack: t /= d; return (float)(t * t * ((s + 1) * t - s));
                case Ease.OutBack: t = t / d - 1; return (float)(t * t * ((s + 1) * t + s) + 1);
                default: t /= d; return (float)(-t * (t - 2));
            }
        }
    }
}

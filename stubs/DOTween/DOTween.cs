// Stand-in for DOTween (DG.Tweening), written for this project from its callers: the static DOTween API, the
// enums and delegates, and the hidden behaviour that advances every live tween once a frame.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear = 1, OutSine = 3, InOutSine = 4, InQuad = 5, OutQuad = 6, InOutQuad = 7, InCubic = 8,
        InExpo = 17, OutExpo = 18, InOutExpo = 19, OutElastic = 24, InBack = 26, OutBack = 27
    }

    public enum LoopType { Restart, Yoyo }

    public enum RotateMode { Fast, FastBeyond360 }

    public enum LogBehaviour { Default, Verbose, ErrorsOnly }

    /// <summary>
    /// The tween manager. Tweens register at creation and are advanced by a hidden "[DOTween]" object
    /// (DontDestroyOnLoad), created on first need and again after it was destroyed; its destruction (the end of
    /// the player, Engine.Reset) kills every tween.
    /// </summary>
    public static class DOTween
    {
        public static bool defaultTimeScaleIndependent;
        internal static bool useSafeMode = true;
        internal static LogBehaviour logBehaviour = LogBehaviour.ErrorsOnly;
        internal const Ease DefaultEase = Ease.OutQuad;

        private static readonly List<Tween> _tweens = new List<Tween>();
        private static DOTweenComponent _component;
        private const string ObjectName = "[DOTween]";

        /// <summary>Settings are taken only when DOTween isn't running yet (as in DOTween, where Init after the first tween does nothing).</summary>
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            if (_component != null) return;
            if (useSafeMode.HasValue) DOTween.useSafeMode = useSafeMode.Value;
            if (logBehaviour.HasValue) DOTween.logBehaviour = logBehaviour.Value;
            EnsureComponent();
            if (DOTween.logBehaviour == LogBehaviour.Verbose)
                Debug.Log("DOTween initialization (useSafeMode: " + DOTween.useSafeMode + ", recycling: OFF, logBehaviour: Verbose)");
        }

        public static Sequence Sequence() { return new Sequence(); }

        public static int PauseAll()
        {
            int count = 0;
            foreach (Tween t in _tweens.ToArray()) if (t.active && t.isPlaying) { t.isPlaying = false; count++; }
            return count;
        }

        public static int PlayAll()
        {
            int count = 0;
            foreach (Tween t in _tweens.ToArray()) if (t.active && !t.isPlaying && !t.isComplete) { t.isPlaying = true; count++; }
            return count;
        }

        /// <summary>
        /// Makes sure a live "[DOTween]" object drives the tweens. One made while the engine was being reset (by a
        /// script's OnDisable or OnDestroy) is not in the new world, nor are its tweens: until it has run once, it is
        /// checked for.
        /// </summary>
        private static void EnsureComponent()
        {
            if (_component != null && (_component.hasUpdated || GameObject.Find(ObjectName) == _component.gameObject)) return;
            if (_component != null) OnComponentDestroyed(_component);
            GameObject go = new GameObject(ObjectName);
            UnityEngine.Object.DontDestroyOnLoad(go);
            _component = go.AddComponent<DOTweenComponent>();
        }

        internal static void Add(Tween t)
        {
            EnsureComponent();
            _tweens.Add(t);
        }

        /// <summary>A tween nested in a Sequence is driven by it, no longer by the manager.</summary>
        internal static void Nest(Tween t) { _tweens.Remove(t); }

        internal static void Kill(Tween t)
        {
            if (!t.active) return;
            t.active = false;
            t.isPlaying = false;
            _tweens.Remove(t);
            if (t is Sequence s) s.KillChildren();
        }

        /// <summary>Completes the top-level tweens on the target; returns how many.</summary>
        internal static int Complete(object target, bool withCallbacks)
        {
            int count = 0;
            foreach (Tween t in _tweens.ToArray())
                if (t.active && Equals(t.target, target) && t.Complete(withCallbacks)) count++;
            return count;
        }

        /// <summary>Kills the top-level tweens on the target, completing them first with complete; returns how many.</summary>
        internal static int Kill(object target, bool complete)
        {
            int count = 0;
            foreach (Tween t in _tweens.ToArray())
                if (t.active && Equals(t.target, target)) { t.Kill(complete); count++; }
            return count;
        }

        internal static void UpdateAll()
        {
            float dt = Time.deltaTime, unscaledDt = Time.unscaledDeltaTime;
            foreach (Tween t in _tweens.ToArray())
            {
                if (!t.active || !t.isPlaying || t.sequenceParent != null) continue;
                if (t.TargetGone) { Kill(t); continue; }
                t.Update(t.isIndependentUpdate ? unscaledDt : dt);
            }
        }

        internal static void OnComponentDestroyed(DOTweenComponent component)
        {
            if (!ReferenceEquals(component, _component)) return;
            _component = null;
            foreach (Tween t in _tweens.ToArray()) { t.active = false; t.isPlaying = false; }
            _tweens.Clear();
            defaultTimeScaleIndependent = false;
            useSafeMode = true;
            logBehaviour = LogBehaviour.ErrorsOnly;
        }

        /// <summary>In safe mode (the default) an exception in a callback is logged as a warning and swallowed, as DOTween does.</summary>
        internal static void InvokeCallback(TweenCallback callback)
        {
            if (!useSafeMode) { callback(); return; }
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: An error inside a tween callback was taken care of (" + e.TargetSite + ") ► " + e.Message + "\n\n" + e.StackTrace);
            }
        }

        internal static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new ValueTweener<float>(getter, setter, endValue, duration, Mathf.LerpUnclamped);
        }
        internal static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return new ValueTweener<Vector2>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);
        }
        internal static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return new ValueTweener<Vector3>(getter, setter, endValue, duration, Vector3.LerpUnclamped);
        }

        internal static void SafeModeError(string message) { Debug.LogWarning("DOTween: " + message); }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>The behaviour on the hidden "[DOTween]" object.</summary>
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        internal bool hasUpdated;

        private void Update()
        {
            hasUpdated = true;
            DOTween.UpdateAll();
        }
        private void OnDestroy() { DOTween.OnComponentDestroyed(this); }
    }
}

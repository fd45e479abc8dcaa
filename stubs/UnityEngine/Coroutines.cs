// Stand-in for the Unity engine's coroutine types (Coroutine and the yield instructions), written for this project
// from its callers. Engine runs them: to the first yield at once, then once a frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal bool Done;
        internal string MethodName;
        internal int ResumedFrame;
        internal bool WaitsForEndOfFrame;
        private Func<bool> _ready;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Stack.Push(routine);
        }

        internal void Wait(object current)
        {
            WaitsForEndOfFrame = current is WaitForEndOfFrame;
            _ready = null;
            if (current is WaitForSeconds seconds)
            {
                float until = Time.time + seconds.Seconds;
                _ready = () => Time.time >= until;
            }
            else if (current is WaitForSecondsRealtime realtime)
            {
                float until = Time.unscaledTime + realtime.waitTime;
                _ready = () => Time.unscaledTime >= until;
            }
            else if (current is CustomYieldInstruction custom) _ready = () => !custom.keepWaiting;
            else if (current is Coroutine other) _ready = () => other.Done;
            else if (current is AsyncOperation operation) _ready = () => operation.isDone;
        }

        internal bool Ready() { return ResumedFrame < Time.frameCount && (_ready == null || _ready()); }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>
    /// A coroutine that yields this gets no wait condition in Coroutine.Wait, so it resumes in the
    /// next frame's Update pass; Unity resumes it after the next FixedUpdate.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        private readonly float _until;
        public WaitForSecondsRealtime(float time) { waitTime = time; _until = Time.unscaledTime + time; }
        public override bool keepWaiting { get { return Time.unscaledTime < _until; } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting { get { return !_predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting { get { return _predicate(); } }
    }

    /// <summary>An operation that finishes later; isDone turns true when its work is over.</summary>
    public class AsyncOperation : YieldInstruction
    {
        private bool _isDone;
        private Action<AsyncOperation> _completed;
        public bool isDone { get { return _isDone; } }
        /// <summary>
        /// Progress here is only 0 or 1, while Unity reports the work's fraction done between them.
        /// </summary>
        public virtual float progress { get { return _isDone ? 1f : 0f; } }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed
        {
            add { if (_isDone) value(this); else _completed += value; }
            remove { _completed -= value; }
        }

        internal void Complete()
        {
            if (_isDone) return;
            _isDone = true;
            _completed?.Invoke(this);
        }

        /// <summary>An operation whose work is already over: completed at once and returned.</summary>
        internal static T Completed<T>(T op) where T : AsyncOperation
        {
            op.Complete();
            return op;
        }
    }
}

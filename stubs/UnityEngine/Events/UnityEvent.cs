// Stand-in for the Unity engine's UnityEvent and UnityAction (UnityEngine.Events), written for this project from its
// callers. Listeners run in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// Events keep listeners in a list; Invoke calls a copy, so listeners added or removed during a
    /// call take effect from the next Invoke.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        public abstract int GetPersistentEventCount();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { _listeners.Add(call); }
        public void RemoveListener(UnityAction call) { _listeners.Remove(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }
        public void Invoke() { foreach (UnityAction l in _listeners.ToArray()) l(); }
        /// <summary>
        /// Counts AddListener listeners here; Unity counts only persistent, inspector-set listeners
        /// and leaves these out.
        /// </summary>
        public override int GetPersistentEventCount() { return _listeners.Count; }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { _listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { _listeners.Remove(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> l in _listeners.ToArray()) l(arg0); }
        public override int GetPersistentEventCount() { return _listeners.Count; }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        private List<UnityAction<T0, T1>> _listeners = new List<UnityAction<T0, T1>>();
        public void AddListener(UnityAction<T0, T1> call) { _listeners.Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { _listeners.Remove(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> l in _listeners.ToArray()) l(arg0, arg1); }
        public override int GetPersistentEventCount() { return _listeners.Count; }
    }
}

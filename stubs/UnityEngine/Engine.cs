// Stand-in for the Unity engine's player loop: the frame loop, the component messages (Awake, OnEnable, Start,
// FixedUpdate with the 2D physics step, Update, LateUpdate, OnDisable, OnDestroy), coroutines, Invoke, Destroy and Instantiate. Engine is the stand-in's
// own API, used by the host's part (play/ and the tests) and never by the game's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly HashSet<Object> _awoken = new HashSet<Object>();
        private static readonly HashSet<Object> _started = new HashSet<Object>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour owner, string method, float time, float repeat)> _invokes = new List<(MonoBehaviour, string, float, float)>();
        private static readonly List<(Object obj, float time)> _pendingDestroys = new List<(Object, float)>();
        private static readonly Dictionary<string, Action> _sceneBuilders = new Dictionary<string, Action>();
        private static readonly Dictionary<string, Func<Object>> _assets = new Dictionary<string, Func<Object>>();
        private static readonly Dictionary<(Type, string), (MethodInfo method, int parameters)> _methods = new Dictionary<(Type, string), (MethodInfo, int)>();
        private static bool _inEndOfFrame;
        private static readonly List<Action> _endOfFrame = new List<Action>();
        private static System.Runtime.ExceptionServices.ExceptionDispatchInfo _callbackException;

        /// <summary>Seconds of game time that one frame advances.</summary>
        public const float FrameStep = 0.05f;

        #region Host API
        /// <summary>Registers how the host builds a scene's root objects (the scene file's part).</summary>
        public static void RegisterScene(string sceneName, Action build) { _sceneBuilders[sceneName] = build; }
        internal static IList<string> SceneNames { get { return _sceneBuilders.Keys.ToList(); } }
        internal static bool BuildScene(string sceneName)
        {
            Action build;
            if (!_sceneBuilders.TryGetValue(sceneName, out build)) return false;
            build();
            return true;
        }

        /// <summary>Registers an asset (a prefab and the like) that a bundle, or Resources under "resources", holds.</summary>
        public static void RegisterAsset(string bundleName, string assetName, Func<Object> create)
        {
            _assets[(bundleName + "/" + assetName).ToLowerInvariant()] = create;
        }
        internal static Object CreateRegisteredAsset(string bundleName, string assetName)
        {
            Func<Object> create;
            return _assets.TryGetValue((bundleName + "/" + assetName).ToLowerInvariant(), out create) ? create() : null;
        }

        /// <summary>A prefab: a GameObject kept out of the scene, whose components wake only in its copies.</summary>
        public static GameObject CreatePrefab(string name)
        {
            GameObject go = new GameObject(name);
            _objects.Remove(go);
            go._isAsset = true;
            return go;
        }

        /// <summary>Runs one frame: Start, Update, coroutines, Invoke, LateUpdate, end of frame and Destroy. An exception
        /// thrown in an event system handler is logged and the frame goes on, as in Unity; then Step throws it to the host.</summary>
        public static void Step()
        {
            // Game time moves by the fixed FrameStep every frame. In Unity, deltaTime follows the
            // real time a frame took, so here timing depends only on how many frames are stepped.
            Time.Advance(FrameStep);
            foreach (MonoBehaviour b in LiveBehaviours()) if (IsRunning(b) && _started.Add(b)) Call(b, "Start");
            RunFixedSteps();
            foreach (MonoBehaviour b in LiveBehaviours()) if (IsRunning(b)) Call(b, "Update");
            RunInvokes();
            foreach (Coroutine c in _coroutines.ToArray()) if (!c.WaitsForEndOfFrame && c.Ready()) Resume(c);
            foreach (MonoBehaviour b in LiveBehaviours()) if (IsRunning(b)) Call(b, "LateUpdate");
            _inEndOfFrame = true;
            foreach (Coroutine c in _coroutines.ToArray()) if (c.WaitsForEndOfFrame) Resume(c);
            _inEndOfFrame = false;
            RunDestroys();
            foreach (Action action in _endOfFrame.ToArray()) { _endOfFrame.Remove(action); action(); }
            Input.EndFrame();
            var failed = _callbackException;
            _callbackException = null;
            if (failed != null) failed.Throw();
        }

        /// <summary>Game time the fixed updates have reached; they catch up with the frame's time, as many steps as fit.</summary>
        private static double _fixedTime;
        private const float MaximumDeltaTime = 0.3333333f;

        /// <summary>FixedUpdate of every running script, then the 2D physics step, once per fixed step of game time.</summary>
        private static void RunFixedSteps()
        {
            float frameDelta = Time.deltaTime, step = Time.fixedDeltaTime;
            if (Time.time - _fixedTime > MaximumDeltaTime) _fixedTime = Time.time - MaximumDeltaTime;
            while (Time.time - _fixedTime >= step - 1e-4f)
            {
                _fixedTime += step;
                Time.SetDeltaTime(step);
                foreach (MonoBehaviour b in LiveBehaviours()) if (IsRunning(b)) Call(b, "FixedUpdate");
                Physics2D.Simulate(step);
            }
            Time.SetDeltaTime(frameDelta);
        }

        public static void Run(int frames) { for (int i = 0; i < frames; i++) Step(); }

        /// <summary>Steps frames until the condition holds; false when it still doesn't after maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 2000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        /// <summary>Destroys every object and forgets coroutines and timers, as a new start of the player.</summary>
        public static void Reset()
        {
            foreach (GameObject go in _objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            _objects.Clear();
            _coroutines.Clear();
            _invokes.Clear();
            _pendingDestroys.Clear();
            _endOfFrame.Clear();
            _callbackException = null;
            _awoken.Clear();
            _started.Clear();
            SceneManagement.SceneManager.ForgetListeners();
            Application.ForgetListeners();
            _fixedTime = Time.time;
        }
        #endregion

        /// <summary>An exception thrown in a callback (an event system handler): logged as Unity logs it, kept for the host.</summary>
        internal static void LogCallbackException(Exception e)
        {
            Debug.LogException(e);
            if (_callbackException == null) _callbackException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e);
        }

        /// <summary>Work the engine does after this frame's scripts (a scene that loads asynchronously).</summary>
        internal static void AtEndOfFrame(Action action) { _endOfFrame.Add(action); }

        internal static IEnumerable<GameObject> AllObjects() { return _objects.ToArray(); }
        private static IEnumerable<MonoBehaviour> LiveBehaviours()
        {
            return _objects.ToArray().Where(go => !go._destroyed).SelectMany(go => go.Components.ToArray()).OfType<MonoBehaviour>();
        }
        private static bool IsRunning(Behaviour b) { return !b._destroyed && b.enabled && b.gameObject.activeInHierarchy && _awoken.Contains(b); }
        internal static bool HasAwoken(Object o) { return _awoken.Contains(o); }

        internal static void Register(GameObject go) { _objects.Add(go); }

        internal static void OnAdded(Component c)
        {
            if (c.gameObject.activeInHierarchy) Wake(c);
        }

        private static void Wake(Component c)
        {
            if (_awoken.Add(c)) Call(c, "Awake");
            if (c._destroyed) return;
            if (!(c is Behaviour b) || b.enabled) Call(c, "OnEnable");
        }

        internal static void PropagateActive(GameObject go, bool active)
        {
            foreach (Component c in go.Components.ToArray())
            {
                if (c._destroyed || c is Transform) continue;
                if (active) Wake(c);
                else if (_awoken.Contains(c))
                {
                    if (c is MonoBehaviour mb) StopAllCoroutines(mb);
                    if (!(c is Behaviour b) || b.enabled) Call(c, "OnDisable");
                }
            }
            foreach (Transform child in go.transform.Children.ToArray())
                if (child.gameObject.activeSelf) PropagateActive(child.gameObject, active);
        }

        #region Messages
        /// <summary>The message method (none, or one parameter) and its parameter count, looked up once per type and name.</summary>
        internal static MethodInfo FindMethod(Type type, string name, out int parameters)
        {
            (MethodInfo method, int parameters) found;
            if (!_methods.TryGetValue((type, name), out found))
            {
                MethodInfo m = null;
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(Members | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                found = (m, m == null ? 0 : m.GetParameters().Length);
                _methods[(type, name)] = found;
            }
            parameters = found.parameters;
            return found.method;
        }

        internal static void Call(Object target, string message)
        {
            int parameters;
            MethodInfo m = FindMethod(target.GetType(), message, out parameters);
            if (m == null || parameters != 0) return;
            object result = Invoke(m, target, null);
            if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine);
        }

        internal static void CallMessage(Object target, string message, object value)
        {
            int parameters;
            MethodInfo m = FindMethod(target.GetType(), message, out parameters);
            if (m == null) return;
            Invoke(m, target, parameters == 0 ? null : new[] { value });
        }

        private static object Invoke(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
        #endregion

        #region Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine(owner, routine);
            _coroutines.Add(c);
            c.ResumedFrame = Time.frameCount;
            Advance(c);
            return c;
        }

        private static void Resume(Coroutine c)
        {
            if (c.Done) return;
            if (c.Owner._destroyed || !c.Owner.gameObject.activeInHierarchy) { Finish(c); return; }
            c.ResumedFrame = Time.frameCount;
            Advance(c);
        }

        private static void Advance(Coroutine c)
        {
            while (!c.Done)
            {
                IEnumerator top = c.Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Finish(c);
                    Debug.LogException(e);
                    return;
                }
                if (c.Done) return;
                if (!more)
                {
                    c.Stack.Pop();
                    if (c.Stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    c.Stack.Push(nested);
                    continue;
                }
                c.Wait(current);
                // Coroutines resume in the order they started waiting, as the player loop keeps them.
                if (_coroutines.Remove(c)) _coroutines.Add(c);
                return;
            }
        }

        private static void Finish(Coroutine c)
        {
            c.Done = true;
            _coroutines.Remove(c);
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine.Owner == owner) Finish(routine);
        }
        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in _coroutines.ToArray()) if (c.Owner == owner && c.Stack.Contains(routine)) Finish(c);
        }
        internal static void StopCoroutine(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine c in _coroutines.ToArray()) if (c.Owner == owner && c.MethodName == methodName) Finish(c);
        }
        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in _coroutines.ToArray()) if (c.Owner == owner) Finish(c);
        }
        #endregion

        #region Invoke
        internal static void Invoke(MonoBehaviour owner, string method, float delay, float repeat)
        {
            _invokes.Add((owner, method, Time.time + delay, repeat));
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            _invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
        }
        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return _invokes.Any(i => i.owner == owner && (method == null || i.method == method));
        }
        private static void RunInvokes()
        {
            foreach (var entry in _invokes.ToArray())
            {
                if (entry.time > Time.time || !_invokes.Contains(entry)) continue;
                _invokes.Remove(entry);
                if (entry.owner._destroyed) continue;
                if (entry.repeat > 0f) _invokes.Add((entry.owner, entry.method, entry.time + entry.repeat, entry.repeat));
                if (entry.owner.isActiveAndEnabled) CallMessage(entry.owner, entry.method, null);
            }
        }
        #endregion

        #region Destroy
        internal static void ScheduleDestroy(Object obj, float delay) { _pendingDestroys.Add((obj, Time.time + delay)); }

        private static void RunDestroys()
        {
            foreach (var entry in _pendingDestroys.ToArray())
            {
                if (entry.time > Time.time) continue;
                _pendingDestroys.Remove(entry);
                DestroyNow(entry.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                bool wasActive = go.activeInHierarchy;
                foreach (Transform child in go.transform.Children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.Components.ToArray().Reverse()) DestroyComponent(c, wasActive);
                if (go.transform.parent != null) go.transform.parent.Children.Remove(go.transform);
                go._destroyed = true;
                _objects.Remove(go);
                return;
            }
            Component component = obj as Component;
            if (component != null)
            {
                // Unity refuses to destroy a Transform and logs an error; here destroying a
                // Transform destroys its whole GameObject.
                if (component is Transform) { DestroyNow(component.gameObject); return; }
                DestroyComponent(component, component.gameObject.activeInHierarchy);
                component.gameObject.Components.Remove(component);
                return;
            }
            obj._destroyed = true;
        }

        private static void DestroyComponent(Component c, bool active)
        {
            if (c._destroyed) return;
            if (c is MonoBehaviour mb) { StopAllCoroutines(mb); CancelInvoke(mb, null); }
            if (_awoken.Contains(c))
            {
                if (active && (!(c is Behaviour b) || b.enabled)) Call(c, "OnDisable");
                Call(c, "OnDestroy");
            }
            c._destroyed = true;
            _awoken.Remove(c);
            _started.Remove(c);
        }
        #endregion

        #region Instantiate
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = original.CopyAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CreateCopies(source, map);
            clone.name = source.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in map.ToArray())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            if (parent != null && worldPositionStays)
            {
                // Placed in world space: where the original is in the world.
                clone.transform.localScale = source.transform.lossyScale;
                clone.transform.rotation = source.transform.rotation;
                clone.transform.position = source.transform.position;
            }
            if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
            if (clone.activeInHierarchy) PropagateActive(clone, true);
            return (Object)map[original];
        }

        private static GameObject CreateCopies(GameObject source, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            map[source] = copy;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.SetActiveSilently(source.activeSelf);
            Transform from = source.transform, to = copy.transform;
            map[from] = to;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            if (from is RectTransform rf)
            {
                RectTransform rt = (RectTransform)to;
                rt.anchorMin = rf.anchorMin; rt.anchorMax = rf.anchorMax; rt.pivot = rf.pivot; rt.sizeDelta = rf.sizeDelta;
            }
            foreach (Component c in source.Components)
            {
                if (c is Transform || c._destroyed) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Components.Add(cc);
                cc.Attach(copy);
                if (c is Behaviour b) ((Behaviour)cc).SetEnabledSilently(b.enabled);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.Children)
            {
                GameObject childCopy = CreateCopies(child.gameObject, map);
                childCopy.transform.SetParentSilently(to);
            }
            return copy;
        }

        private static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Engine).Assembly;
                foreach (FieldInfo f in t.GetFields(Members | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            object mapped;
            if (map.TryGetValue(value, out mapped)) return mapped;
            // Unity does not serialize plain C# delegates, so in Unity a copy's delegate field
            // keeps what its constructor set; this stub rebinds the delegate or shares it.
            if (value is Delegate call)
            {
                // A listener wired to a component of the copied hierarchy calls that component's copy, as Unity's
                // persistent calls do; any other call is kept as it is.
                object target;
                if (call.GetInvocationList().Length == 1 && call.Target != null && map.TryGetValue(call.Target, out target))
                    return Delegate.CreateDelegate(call.GetType(), target, call.Method);
                return value;
            }
            if (value is Object) return value;
            Type type = value.GetType();
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                map[value] = copy;
                for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (object item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            // A Dictionary is marked serializable in .NET, so it is copied field by field here.
            // Unity's serializer does not copy a Dictionary and leaves the copy's field as its
            // constructor set it.
            if (type.IsSerializable || type.Assembly == typeof(Engine).Assembly)
            {
                object copy = Activator.CreateInstance(type, true);
                // The map gives back one copy for an object that several fields reach, and it ends
                // cycles. Unity's default serializer gives each field its own copy instead.
                map[value] = copy;
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(Members | BindingFlags.DeclaredOnly))
                        if (!f.IsNotSerialized) f.SetValue(copy, CopyValue(f.GetValue(value), map));
                return copy;
            }
            // A value of a class that is neither serializable nor from the engine's assembly is
            // shared by the original and the copy. Unity skips such a field, and the copy keeps
            // its constructor value.
            return value;
        }
        #endregion
    }
}

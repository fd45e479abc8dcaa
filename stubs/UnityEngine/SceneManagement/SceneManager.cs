// Stand-in for the Unity engine's scene loading (UnityEngine.SceneManagement), written for this project from its
// callers. A scene is what the host registered for its name (Engine.RegisterScene); loading it unloads what is not
// DontDestroyOnLoad, builds its root objects and raises sceneLoaded.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        private readonly int _handle;
        internal Scene(int handle) { _handle = handle; }
        public int handle { get { return _handle; } }
        public string name { get { return SceneManager.NameOf(_handle); } }
        public bool isLoaded { get { return name != null; } }
        public bool IsValid() { return name != null; }
        /// <summary>
        /// Always -1, even for registered scenes; Unity gives a scene's index in the build
        /// settings.
        /// </summary>
        public int buildIndex { get { return -1; } }
        public GameObject[] GetRootGameObjects()
        {
            int h = _handle;
            return Engine.AllObjects().Where(go => go.transform.parent == null && go.scene.handle == h).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) { return a._handle == b._handle; }
        public static bool operator !=(Scene a, Scene b) { return a._handle != b._handle; }
        public override bool Equals(object other) { return other is Scene s && s._handle == _handle; }
        public override int GetHashCode() { return _handle; }
    }

    public static class SceneManager
    {
        private static readonly System.Collections.Generic.Dictionary<int, string> _names = new System.Collections.Generic.Dictionary<int, string> { { 0, "Bootstrap" } };
        private static int _nextHandle = 1;
        internal static int ActiveHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        internal static void ForgetListeners() { sceneLoaded = null; sceneUnloaded = null; }

        internal static string NameOf(int handle) { string n; return _names.TryGetValue(handle, out n) ? n : (handle == -1 ? "DontDestroyOnLoad" : null); }

        /// <summary>The scenes the host registered, in the order it registered them.</summary>
        public static int sceneCountInBuildSettings { get { return Engine.SceneNames.Count; } }
        public static Scene GetActiveScene() { return new Scene(ActiveHandle); }
        public static int sceneCount { get { return _names.Count; } }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            // The load runs at once, inside this call; Unity's LoadScene finishes on the next
            // frame.
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in Engine.AllObjects())
                    if (go.transform.parent == null && !go._dontDestroy) Object.DestroyImmediate(go);
                foreach (int old in _names.Keys.ToArray())
                {
                    _names.Remove(old);
                    sceneUnloaded?.Invoke(new Scene(old));
                }
            }
            int handle = _nextHandle++;
            _names[handle] = sceneName;
            int previous = ActiveHandle;
            ActiveHandle = handle;
            // An unknown name logs the error, yet its handle is still kept and sceneLoaded still
            // raised; Unity loads nothing then.
            if (!Engine.BuildScene(sceneName))
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            if (mode == LoadSceneMode.Additive) ActiveHandle = previous;
            else Time.LevelLoadTime = Time.time;
            sceneLoaded?.Invoke(new Scene(handle), mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            Engine.AtEndOfFrame(() => { LoadScene(sceneName, mode); op.Complete(); });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            int handle = GetSceneByName(sceneName).handle;
            foreach (GameObject go in new Scene(handle).GetRootGameObjects()) Object.DestroyImmediate(go);
            _names.Remove(handle);
            sceneUnloaded?.Invoke(new Scene(handle));
            return AsyncOperation.Completed(new AsyncOperation());
        }

        /// <summary>
        /// An unknown name gives handle 0, the Bootstrap scene, which counts as valid here; Unity
        /// returns an invalid scene.
        /// </summary>
        public static Scene GetSceneByName(string name) { return new Scene(_names.FirstOrDefault(p => p.Value == name).Key); }
        /// <summary>
        /// Always true; Unity returns false for a scene that is not loaded.
        /// </summary>
        public static bool SetActiveScene(Scene scene) { ActiveHandle = scene.handle; return true; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            return buildIndex >= 0 && buildIndex < Engine.SceneNames.Count ? "Assets/Scenes/" + Engine.SceneNames[buildIndex] + ".unity" : "";
        }
    }
}

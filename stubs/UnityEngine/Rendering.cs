// Stand-in for the Unity engine's rendering and animation components (Camera, Renderer, SpriteRenderer,
// MeshRenderer, ParticleSystem, Animator): plain state holders, as nothing is drawn here. Written for this project
// from its callers.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                // Only the object's tag and active state count, so a disabled Camera is still
                // returned; Unity returns only enabled cameras.
                foreach (GameObject go in Engine.AllObjects())
                    if (go.CompareTag("MainCamera") && go.activeInHierarchy) { Camera c = go.GetComponent<Camera>(); if (c != null) return c; }
                return null;
            }
        }
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float aspect { get { return (float)Screen.width / Screen.height; } }
        public Color backgroundColor { get; set; }
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        public int cullingMask { get; set; } = -1;
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        /// <summary>Orthographic: the screen spans 2 * orthographicSize world units in height, centred on the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // Always orthographic and unrotated, whatever orthographic holds; Unity uses the
            // camera's rotation, and perspective projection when orthographic is false.
            float unitsPerPixel = 2f * orthographicSize / Screen.height;
            Vector3 c = transform.position;
            return new Vector3(c.x + (position.x - Screen.width / 2f) * unitsPerPixel, c.y + (position.y - Screen.height / 2f) * unitsPerPixel, c.z + position.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float pixelsPerUnit = Screen.height / (2f * orthographicSize);
            Vector3 c = transform.position;
            return new Vector3(Screen.width / 2f + (position.x - c.x) * pixelsPerUnit, Screen.height / 2f + (position.y - c.y) * pixelsPerUnit, position.z - c.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return ScreenToWorldPoint(new Vector3(position.x * Screen.width, position.y * Screen.height, position.z));
        }
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 s = WorldToScreenPoint(position);
            return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 position) { return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z); }
        /// <summary>Nothing is drawn: the target keeps what it holds.</summary>
        public void Render() { }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
        /// <summary>
        /// material and sharedMaterial share one field; Unity's material getter gives the renderer
        /// its own copy.
        /// </summary>
        public Material material { get; set; } = new Material((Shader)null);
        public Material sharedMaterial { get { return material; } set { material = value; } }
        /// <summary>
        /// One material only, unlike Unity: the getter returns a one-element array and the setter
        /// keeps just the first entry.
        /// </summary>
        public Material[] materials { get { return new[] { material }; } set { if (value.Length > 0) material = value[0]; } }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.Scale(transform.lossyScale, LocalSize)); } }
        internal virtual Vector3 LocalSize { get { return Vector3.one; } }
    }

    public enum SpriteDrawMode { Simple, Sliced, Tiled }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        public SpriteDrawMode drawMode { get; set; }
        internal override Vector3 LocalSize
        {
            get { return sprite == null ? Vector3.zero : new Vector3(sprite.rect.width / sprite.pixelsPerUnit, sprite.rect.height / sprite.pixelsPerUnit, 0f); }
        }
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool isStopped { get { return !isPlaying; } }
        public void Play() { isPlaying = true; }
        public void Play(bool withChildren) { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Stop(bool withChildren) { isPlaying = false; }
        /// <summary>
        /// Pause clears isPlaying, so isStopped reads true; in Unity a paused system is not
        /// stopped.
        /// </summary>
        public void Pause() { isPlaying = false; }
        public void Clear() { }
    }

    public class RuntimeAnimatorController : Object { }

    /// <summary>Keeps its parameters and the state it was told to play; it moves nothing.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        private readonly HashSet<string> _triggers = new HashSet<string>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public string CurrentState { get; private set; }
        public IEnumerable<string> SetTriggers { get { return _triggers; } }

        public void SetTrigger(string name) { _triggers.Add(name); }
        public void ResetTrigger(string name) { _triggers.Remove(name); }
        public void SetBool(string name, bool value) { _parameters[name] = value; }
        public bool GetBool(string name) { object v; return _parameters.TryGetValue(name, out v) && (bool)v; }
        public void SetFloat(string name, float value) { _parameters[name] = value; }
        public float GetFloat(string name) { object v; return _parameters.TryGetValue(name, out v) ? (float)v : 0f; }
        public void Play(string stateName) { CurrentState = stateName; }
        public void Play(string stateName, int layer) { CurrentState = stateName; }
        public void Play(string stateName, int layer, float normalizedTime) { CurrentState = stateName; }
    }
}

// Stand-in for Unity's Canvas and the UnityEngine-namespace UI helpers (RenderMode, RectTransformUtility, RectOffset,
// TouchScreenKeyboardType), written for this project from its callers. A root canvas drives its RectTransform to
// cover the screen as Unity does, so UI positions and screen points relate the same way.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public enum TouchScreenKeyboardType { Default, ASCIICapable }

    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public RectOffset() { }
    }

    public sealed class Canvas : Behaviour
    {
        private RenderMode _renderMode;
        private Camera _worldCamera;
        private float _scaleFactor = 1f;
        internal float planeDistance = 100f;

        public RenderMode renderMode { get { return _renderMode; } set { _renderMode = value; DriveRootTransform(); } }
        public Camera worldCamera { get { return _worldCamera; } set { _worldCamera = value; DriveRootTransform(); } }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public float scaleFactor { get { return _scaleFactor; } set { _scaleFactor = Mathf.Max(0.0001f, value); DriveRootTransform(); } }

        internal bool isRootCanvas { get { return ParentCanvas() == null; } }
        internal Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Canvas c = ParentCanvas(); c != null; c = c.ParentCanvas()) root = c;
                return root;
            }
        }
        private Canvas ParentCanvas()
        {
            Transform parent = transform.parent;
            return parent == null ? null : parent.GetComponentInParent<Canvas>();
        }

        /// <summary>The camera screen points go through: none for overlay (or a camera canvas without a camera).</summary>
        internal Camera EventCamera
        {
            get { return _renderMode == RenderMode.ScreenSpaceOverlay || _worldCamera == null ? null : _worldCamera; }
        }

        private void Awake()
        {
            if (!(transform is RectTransform)) gameObject.AddComponent<RectTransform>();
            DriveRootTransform();
        }
        private void OnEnable() { DriveRootTransform(); }

        /// <summary>
        /// A root screen-space canvas covers the screen: its size is the screen divided by scaleFactor; an overlay
        /// canvas sits at the screen centre in pixels, a camera canvas planeDistance in front of its (orthographic)
        /// camera, scaled so one canvas unit is scaleFactor pixels.
        /// </summary>
        internal void DriveRootTransform()
        {
            RectTransform rt = gameObject == null ? null : transform as RectTransform;
            if (rt == null || _renderMode == RenderMode.WorldSpace || !isRootCanvas) return;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width / _scaleFactor, Screen.height / _scaleFactor);
            Camera cam = EventCamera;
            float scale = _scaleFactor;
            if (cam == null)
            {
                rt.SetPositionAndRotation(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f), Quaternion.identity);
            }
            else
            {
                rt.SetPositionAndRotation(cam.transform.position + cam.transform.forward * planeDistance, cam.transform.rotation);
                // Only orthographicSize sets the scale, so a perspective camera is treated as
                // orthographic. Unity instead sizes a camera canvas from the camera's field of
                // view and planeDistance.
                scale *= 2f * cam.orthographicSize / Screen.height;
            }
            Vector3 parentScale = rt.parent == null ? Vector3.one : rt.parent.lossyScale;
            rt.localScale = new Vector3(scale / parentScale.x, scale / parentScale.y, scale / parentScale.z);
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>Whether the screen point, cast through cam (straight along z when null), lands inside rect.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector3 origin = cam == null ? new Vector3(screenPoint.x, screenPoint.y, 0f) : cam.ScreenToWorldPoint(screenPoint);
            Vector3 direction = cam == null ? Vector3.forward : cam.transform.forward;
            Vector3 normal = rect.rotation * Vector3.forward;
            float facing = Vector3.Dot(direction, normal);
            if (Mathf.Abs(facing) < 1e-6f) return false;
            Vector3 point = origin + direction * (Vector3.Dot(rect.position - origin, normal) / facing);
            return rect.rect.Contains(rect.InverseTransformPoint(point));
        }
    }
}

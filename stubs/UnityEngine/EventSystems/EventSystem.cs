// Stand-in for Unity's event system (UnityEngine.EventSystems: UIBehaviour, EventSystem, pointer events and the
// handler interfaces), written for this project from its callers. The EventSystem also does the work of Unity's
// StandaloneInputModule and raycasters: each frame it turns the host's pointer (Input) into pointer events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    /// <summary>Base of the UI components: the lifecycle messages are virtual so UI classes can extend them.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class BaseEventData
    {
        protected readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public bool dragging { get; set; }
        /// <summary>
        /// Unity's PointerEventData makes pressPosition, eligibleForClick, pointerPress,
        /// pointerEnter and pointerDrag public; here they are internal, so game code cannot read
        /// them.
        /// </summary>
        internal Vector2 pressPosition;
        internal bool eligibleForClick;
        internal GameObject pointerPress, pointerEnter, pointerDrag;
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> _systems = new List<EventSystem>();
        [NonSerialized] private readonly Dictionary<int, PointerEventData> _pointers = new Dictionary<int, PointerEventData>();
        private const int MousePointerId = -1;
        private const float PixelDragThreshold = 10f;

        public static EventSystem current { get { return _systems.Count > 0 ? _systems[0] : null; } }

        protected override void OnEnable() { base.OnEnable(); _systems.Add(this); }
        protected override void OnDisable() { _systems.Remove(this); base.OnDisable(); }

        /// <summary>True when the mouse pointer is over something that receives pointer events (a UI graphic or a 2D collider).</summary>
        public bool IsPointerOverGameObject() { return RaycastTop(Input.mousePosition) != null; }

        /// <summary>The same for the touch of that finger (for -1, the mouse pointer).</summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            // Unity answers from the pointer data its input module kept from the last processed
            // frame, but this stub raycasts afresh at the current position, so the two can differ
            // before Update has run.
            if (pointerId == MousePointerId) return IsPointerOverGameObject();
            foreach (Touch touch in Input.touches) if (touch.fingerId == pointerId) return RaycastTop(touch.position) != null;
            return false;
        }

        /// <summary>Unity's input module: touches when there are any, else the left mouse button.</summary>
        protected virtual void Update()
        {
            if (current != this) return;
            // Unity's input module also sends enter, exit, drag, drop and scroll events. This stub
            // sends only down, up and click.
            if (Input.touchCount > 0)
            {
                foreach (Touch touch in Input.touches)
                {
                    bool pressed = touch.phase == TouchPhase.Began;
                    bool released = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
                    ProcessPointer(touch.fingerId, touch.position, pressed, released, !released);
                }
                return;
            }
            ProcessPointer(MousePointerId, Input.mousePosition, Input.GetMouseButtonDown(0), Input.GetMouseButtonUp(0), Input.GetMouseButton(0));
        }

        private void ProcessPointer(int id, Vector2 position, bool pressed, bool released, bool held)
        {
            PointerEventData data;
            if (!_pointers.TryGetValue(id, out data)) _pointers[id] = data = new PointerEventData(this) { pointerId = id, position = position };
            data.position = position;
            data.pointerEnter = RaycastTop(position);

            if (pressed)
            {
                data.pressPosition = position;
                data.eligibleForClick = true;
                data.dragging = false;
                GameObject target = data.pointerEnter;
                data.pointerPress = Execute<IPointerDownHandler>(target, h => h.OnPointerDown(data)) ?? HandlerOf<IPointerClickHandler>(target);
                // Unity starts a drag on the nearest IBeginDragHandler or IDragHandler up the
                // hierarchy, but this stub looks only for a ScrollRect.
                data.pointerDrag = HandlerOf<ScrollRect>(target);
                if (data.pointerDrag != null) data.pointerDrag.GetComponent<ScrollRect>().BeginPointerDrag(data);
            }
            else if (held && data.pointerDrag != null)
            {
                ScrollRect scroll = data.pointerDrag.GetComponent<ScrollRect>();
                if (!data.dragging && (position - data.pressPosition).sqrMagnitude >= PixelDragThreshold * PixelDragThreshold)
                {
                    data.dragging = true;
                    if (data.pointerPress != null && data.pointerPress != data.pointerDrag)
                    {
                        ExecuteOn<IPointerUpHandler>(data.pointerPress, h => h.OnPointerUp(data));
                        data.eligibleForClick = false;
                        data.pointerPress = null;
                    }
                }
                if (data.dragging && scroll != null) scroll.PointerDrag(data);
            }

            if (released)
            {
                if (data.pointerPress != null)
                {
                    ExecuteOn<IPointerUpHandler>(data.pointerPress, h => h.OnPointerUp(data));
                    if (data.eligibleForClick && HandlerOf<IPointerClickHandler>(data.pointerEnter) == data.pointerPress)
                        ExecuteOn<IPointerClickHandler>(data.pointerPress, h => h.OnPointerClick(data));
                }
                if (data.pointerDrag != null && data.dragging) data.pointerDrag.GetComponent<ScrollRect>()?.EndPointerDrag(data);
                data.pointerPress = null;
                data.pointerDrag = null;
                data.eligibleForClick = false;
                data.dragging = false;
                if (id != MousePointerId) _pointers.Remove(id);
            }
        }

        /// <summary>The first object from target up its parents with an active handler of type T (Unity's GetEventHandler).</summary>
        private static GameObject HandlerOf<T>(GameObject target) where T : class
        {
            for (Transform t = target == null ? null : target.transform; t != null; t = t.parent)
                if (t.gameObject.GetComponents<T>().Any(IsLive)) return t.gameObject;
            return null;
        }
        private static bool IsLive(object handler) { return !(handler is Behaviour b) || b.isActiveAndEnabled; }
        private static GameObject Execute<T>(GameObject target, Action<T> call) where T : class
        {
            GameObject handler = HandlerOf<T>(target);
            ExecuteOn(handler, call);
            return handler;
        }
        private static void ExecuteOn<T>(GameObject target, Action<T> call) where T : class
        {
            if (target != null) foreach (T h in target.GetComponents<T>()) if (IsLive(h))
                try { call(h); } catch (Exception e) { Engine.LogCallbackException(e); }
        }

        /// <summary>
        /// The topmost object under a screen point: UI graphics of canvases with a GraphicRaycaster (overlay canvases
        /// above camera canvases, then by sortingOrder, then later in the hierarchy on top), else a 2D collider seen by
        /// the main camera.
        /// </summary>
        internal static GameObject RaycastTop(Vector2 screenPoint)
        {
            List<(Graphic graphic, int overlay, int sorting)> hits = new List<(Graphic, int, int)>();
            // Each root canvas is driven once a pass: nothing in between changes what driving it reads.
            HashSet<Canvas> driven = new HashSet<Canvas>();
            foreach (Graphic g in Object.FindObjectsOfType<Graphic>())
            {
                Canvas canvas = g.canvas;
                // Unity's Graphic.Raycast also consults CanvasGroup.blocksRaycasts and
                // ICanvasRaycastFilter components, such as an Image's alpha threshold. This stub
                // tests only raycastTarget and the rectangle.
                if (!g.raycastTarget || canvas == null) continue;
                GraphicRaycaster raycaster = canvas.GetComponent<GraphicRaycaster>();
                if (raycaster == null || !raycaster.isActiveAndEnabled) continue;
                Canvas root = canvas.rootCanvas;
                if (driven.Add(root)) root.DriveRootTransform();
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, screenPoint, root.EventCamera)) continue;
                hits.Add((g, root.renderMode == RenderMode.ScreenSpaceOverlay || root.EventCamera == null ? 1 : 0, root.sortingOrder));
            }
            if (hits.Count > 0)
            {
                List<Graphic> drawOrder = DrawOrder();
                return hits.OrderByDescending(h => h.overlay).ThenByDescending(h => h.sorting)
                    .ThenByDescending(h => drawOrder.IndexOf(h.graphic)).First().graphic.gameObject;
            }
            // Unity hits 2D colliders only through a Physics2DRaycaster on a camera and sorts
            // those hits together with UI hits. This stub needs no raycaster, uses Camera.main,
            // and tries colliders only when no graphic was hit.
            Camera cam = Camera.main;
            if (cam == null) return null;
            Collider2D hit = Physics2D.OverlapPoint(cam.ScreenToWorldPoint(screenPoint));
            return hit != null ? hit.gameObject : null;
        }

        private static List<Graphic> DrawOrder()
        {
            List<Graphic> order = new List<Graphic>();
            foreach (GameObject go in Engine.AllObjects())
                if (go.transform.parent == null) order.AddRange(go.GetComponentsInChildren<Graphic>());
            return order;
        }
    }
}

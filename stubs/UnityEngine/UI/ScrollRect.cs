// Stand-in for Unity's ScrollRect (UnityEngine.UI), written for this project from its callers. The content moves with
// pointer drags from the EventSystem, keeps moving with its velocity afterwards (slowing as in Unity) and stays
// clamped inside the view; onValueChanged fires with the normalized position whenever the content moved.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        private const float DecelerationRate = 0.135f;

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        [NonSerialized] private Vector2 _velocity;
        [NonSerialized] private bool _dragging;
        [NonSerialized] private Vector2 _pointerStart, _contentStart, _prevPosition;
        [NonSerialized] private bool _hasPrev;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public Vector2 velocity { get { return _velocity; } set { _velocity = value; } }

        /// <summary>0 at the bottom end of the content, 1 at the top end, clamped to 0..1.</summary>
        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }

        private RectTransform View { get { return (RectTransform)transform; } }

        /// <summary>The content's rect in the view's space, grown to the view's size when smaller (as Unity does).</summary>
        private void Bounds(out Rect view, out Vector2 min, out Vector2 max)
        {
            view = View.rect;
            Rect r = m_Content.rect;
            Vector3 a = View.InverseTransformPoint(m_Content.TransformPoint(new Vector3(r.xMin, r.yMin)));
            Vector3 b = View.InverseTransformPoint(m_Content.TransformPoint(new Vector3(r.xMax, r.yMax)));
            min = Vector2.Min(a, b);
            max = Vector2.Max(a, b);
            for (int axis = 0; axis < 2; axis++)
            {
                float excess = view.size[axis] - (max[axis] - min[axis]);
                if (excess <= 0f) continue;
                min[axis] -= excess * m_Content.pivot[axis];
                max[axis] += excess * (1f - m_Content.pivot[axis]);
            }
        }

        private float GetNormalized(int axis)
        {
            if (m_Content == null) return 0f;
            Rect view; Vector2 min, max;
            Bounds(out view, out min, out max);
            float hidden = (max[axis] - min[axis]) - view.size[axis];
            if (hidden <= 0f) return view.min[axis] > min[axis] ? 1f : 0f;
            // Clamped to 0..1 here; Unity returns the raw ratio, which goes outside that range
            // while elastic content overshoots an edge.
            return Mathf.Clamp01((view.min[axis] - min[axis]) / hidden);
        }

        private void SetNormalized(float value, int axis)
        {
            if (m_Content == null) return;
            Rect view; Vector2 min, max;
            Bounds(out view, out min, out max);
            float hidden = (max[axis] - min[axis]) - view.size[axis];
            float delta = view.min[axis] - Mathf.Clamp01(value) * hidden - min[axis];
            if (Mathf.Abs(delta) <= 0.01f) return;
            Vector3 local = m_Content.localPosition;
            local[axis] += delta;
            m_Content.localPosition = local;
            _velocity[axis] = 0f;
        }

        /// <summary>How far the content, moved by delta, must go back to stay inside the view.</summary>
        private Vector2 ClampOffset(Vector2 delta)
        {
            Vector2 offset = Vector2.zero;
            Rect view; Vector2 min, max;
            Bounds(out view, out min, out max);
            for (int axis = 0; axis < 2; axis++)
            {
                if (axis == 0 ? !m_Horizontal : !m_Vertical) continue;
                float minOffset = view.min[axis] - (min[axis] + delta[axis]);
                float maxOffset = view.max[axis] - (max[axis] + delta[axis]);
                if (minOffset < -0.001f) offset[axis] = minOffset;
                else if (maxOffset > 0.001f) offset[axis] = maxOffset;
            }
            return offset;
        }

        private void SetContentPosition(Vector2 position)
        {
            if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
            if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
            m_Content.anchoredPosition = position;
        }

        /// <summary>
        /// Any pointer button starts a drag here; Unity's ScrollRect ignores drags that are not
        /// made with the left button.
        /// </summary>
        internal void BeginPointerDrag(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            _pointerStart = ToLocal(data.position);
            _contentStart = m_Content.anchoredPosition;
            _velocity = Vector2.zero;
        }
        internal void PointerDrag(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            _dragging = true;
            Vector2 position = _contentStart + (ToLocal(data.position) - _pointerStart);
            // The drag is held at the content's edges here, as Unity's Clamped movement type does;
            // Unity's default Elastic type lets the content overshoot and spring back.
            position += ClampOffset(position - m_Content.anchoredPosition);
            SetContentPosition(position);
        }
        internal void EndPointerDrag(PointerEventData data) { _dragging = false; }

        private Vector2 ToLocal(Vector2 screenPoint)
        {
            Canvas canvas = GetComponentInParent<Canvas>();
            Camera cam = canvas == null ? null : canvas.rootCanvas.EventCamera;
            Vector3 origin = cam == null ? new Vector3(screenPoint.x, screenPoint.y, View.position.z) : cam.ScreenToWorldPoint(screenPoint);
            return View.InverseTransformPoint(origin);
        }

        protected override void OnDisable() { _dragging = false; _velocity = Vector2.zero; base.OnDisable(); }

        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            float dt = Time.unscaledDeltaTime;
            if (!_dragging && _velocity != Vector2.zero)
            {
                Vector2 position = m_Content.anchoredPosition;
                for (int axis = 0; axis < 2; axis++)
                {
                    _velocity[axis] *= Mathf.Pow(DecelerationRate, dt);
                    if (Mathf.Abs(_velocity[axis]) < 1f) _velocity[axis] = 0f;
                    position[axis] += _velocity[axis] * dt;
                }
                Vector2 offset = ClampOffset(position - m_Content.anchoredPosition);
                for (int axis = 0; axis < 2; axis++) if (offset[axis] != 0f) _velocity[axis] = 0f;
                SetContentPosition(position + offset);
            }
            Vector2 current = m_Content.anchoredPosition;
            if (_dragging && _hasPrev && dt > 0f) _velocity = Vector2.Lerp(_velocity, (current - _prevPosition) / dt, dt * 10f);
            if (_hasPrev && current != _prevPosition) m_OnValueChanged.Invoke(new Vector2(GetNormalized(0), GetNormalized(1)));
            _prevPosition = current;
            _hasPrev = true;
        }
    }
}

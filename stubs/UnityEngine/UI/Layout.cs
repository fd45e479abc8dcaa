// Stand-in for Unity's UI auto-layout (UnityEngine.UI: LayoutGroup, HorizontalLayoutGroup, VerticalLayoutGroup,
// GridLayoutGroup, LayoutElement), written for this project from its callers. An enabled group places its active
// children from its upper left corner at the end of a frame in which it was enabled or its layout inputs (children,
// their sizes, its own size or settings) changed, as Unity rebuilds a layout marked dirty; moving a child alone does
// not make it lay out again.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private float m_MinHeight = -1f;

        /// <summary>-1 (unset) leaves the element's own height to the layout group.</summary>
        public float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }

        protected RectTransform rectTransform { get { return (RectTransform)transform; } }

        /// <summary>The active children, in order.</summary>
        protected List<RectTransform> rectChildren
        {
            get
            {
                List<RectTransform> children = new List<RectTransform>();
                foreach (Transform child in transform)
                {
                    if (child.gameObject.activeInHierarchy && child is RectTransform rt) children.Add(rt);
                }
                return children;
            }
        }

        /// <summary>Puts a child of the given size with its top-left corner at (x, y) down from the group's top-left.</summary>
        protected void Place(RectTransform child, float x, float y, Vector2 size)
        {
            Rect r = rectTransform.rect;
            child.anchoredPosition = new Vector2(r.xMin + x + child.pivot.x * size.x, r.yMax - y - (1f - child.pivot.y) * size.y);
        }

        /// <summary>A child's size along an axis: its own, or at least its enabled LayoutElement's minHeight.</summary>
        protected static float SizeOf(RectTransform child, int axis)
        {
            float own = child.rect.size[axis];
            LayoutElement e = child.GetComponent<LayoutElement>();
            return axis == 1 && e != null && e.enabled && e.minHeight >= 0f ? Math.Max(own, e.minHeight) : own;
        }

        [NonSerialized] private bool _dirty = true;
        [NonSerialized] private int _laidOut;

        protected abstract void SetLayout();

        /// <summary>What the layout depends on; a change makes the group lay out again.</summary>
        protected virtual void AddLayoutInputs(ref HashCode inputs)
        {
            inputs.Add(rectTransform.rect.size);
            inputs.Add((padding.left, padding.right, padding.top, padding.bottom));
            foreach (RectTransform child in rectChildren)
            {
                LayoutElement e = child.GetComponent<LayoutElement>();
                inputs.Add(child.GetInstanceID());
                inputs.Add(child.rect.size);
                inputs.Add(e != null && e.enabled ? e.minHeight : -1f);
            }
        }
        private int LayoutInputs()
        {
            HashCode inputs = new HashCode();
            AddLayoutInputs(ref inputs);
            return inputs.ToHashCode();
        }

        protected override void OnEnable() { base.OnEnable(); _dirty = true; }

        protected virtual void LateUpdate()
        {
            if (!_dirty && LayoutInputs() == _laidOut) return;
            SetLayout();
            _dirty = false;
            _laidOut = LayoutInputs();
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }

        protected override void AddLayoutInputs(ref HashCode inputs) { base.AddLayoutInputs(ref inputs); inputs.Add(m_Spacing); }

        protected void SetLayoutAlong(int axis)
        {
            float pos = axis == 0 ? padding.left : padding.top;
            foreach (RectTransform child in rectChildren)
            {
                Vector2 size = new Vector2(SizeOf(child, 0), SizeOf(child, 1));
                child.sizeDelta = size;
                if (axis == 0) Place(child, pos, padding.top, size);
                else Place(child, padding.left, pos, size);
                pos += size[axis] + m_Spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override void SetLayout() { SetLayoutAlong(0); }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override void SetLayout() { SetLayoutAlong(1); }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        [SerializeField] private Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Spacing;
        [SerializeField] private Constraint m_Constraint;
        [SerializeField] private int m_ConstraintCount = 2;

        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
        public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; } }
        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Math.Max(1, value); } }

        protected override void AddLayoutInputs(ref HashCode inputs)
        {
            base.AddLayoutInputs(ref inputs);
            inputs.Add((m_CellSize, m_Spacing, m_Constraint, m_ConstraintCount));
        }

        /// <summary>Cells fill rows left to right, top to bottom; children are sized to the cell.</summary>
        protected override void SetLayout()
        {
            List<RectTransform> children = rectChildren;
            if (children.Count == 0) return;
            int columns;
            if (m_Constraint == Constraint.FixedColumnCount) columns = m_ConstraintCount;
            else if (m_Constraint == Constraint.FixedRowCount) columns = (children.Count + m_ConstraintCount - 1) / m_ConstraintCount;
            else
            {
                float width = rectTransform.rect.width - padding.left - padding.right;
                columns = (int)Math.Floor((width + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x));
            }
            columns = Math.Max(1, columns);
            for (int i = 0; i < children.Count; i++)
            {
                RectTransform child = children[i];
                child.sizeDelta = m_CellSize;
                Place(child, padding.left + (i % columns) * (m_CellSize.x + m_Spacing.x), padding.top + (i / columns) * (m_CellSize.y + m_Spacing.y), m_CellSize);
            }
        }
    }
}

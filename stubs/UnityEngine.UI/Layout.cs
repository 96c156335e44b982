// Stand-in for UnityEngine.UI layout (layout groups, LayoutElement, LayoutRebuilder, LayoutUtility, CanvasScaler), written from the game's callers.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    // Unity's RectTransform edge/size setters, done through anchors, sizeDelta and anchoredPosition.
    internal static class RectTools
    {
        // Places a layout child with its top-left anchor: pos from the left (x) or from the top (y).
        public static void SetChildAlongAxis(RectTransform rect, int axis, float pos, float? size, float scaleFactor)
        {
            if (rect == null) return;
            rect.anchorMin = Vector2.up;
            rect.anchorMax = Vector2.up;
            if (size.HasValue) rect.sizeDelta = UIAxis.Set(rect.sizeDelta, axis, size.Value);
            float s = UIAxis.Get(rect.sizeDelta, axis), pivot = UIAxis.Get(rect.pivot, axis);
            float value = axis == 0 ? pos + s * pivot * scaleFactor : -pos - s * (1f - pivot) * scaleFactor;
            rect.anchoredPosition = UIAxis.Set(rect.anchoredPosition, axis, value);
        }

        public static int Depth(Transform t) { int d = 0; for (Transform p = t.parent; p != null; p = p.parent) d++; return d; }
    }

    [DisallowMultipleComponent]
    [ExecuteAlways]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        [NonSerialized] private readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
        private Vector2 m_TotalMinSize, m_TotalPreferredSize, m_TotalFlexibleSize;

        public RectOffset padding { get => m_Padding ??= new RectOffset(); set => SetProperty(ref m_Padding, value); }
        public TextAnchor childAlignment { get => m_ChildAlignment; set => SetProperty(ref m_ChildAlignment, value); }
        protected RectTransform rectTransform => transform as RectTransform;
        protected List<RectTransform> rectChildren => m_RectChildren;

        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            RectTransform rt = rectTransform;
            if (rt == null) return;
            for (int i = 0; i < rt.childCount; i++)
            {
                RectTransform rect = rt.GetChild(i) as RectTransform;
                if (rect == null || !rect.gameObject.activeInHierarchy) continue;
                bool ignore = false;
                foreach (Component c in rect.GetComponents<Component>())
                    if (c is ILayoutIgnorer ig && (!(c is Behaviour b) || b.isActiveAndEnabled) && ig.ignoreLayout) { ignore = true; break; }
                if (!ignore) m_RectChildren.Add(rect);
            }
        }
        public abstract void CalculateLayoutInputVertical();
        public virtual float minWidth => GetTotalMinSize(0);
        public virtual float preferredWidth => GetTotalPreferredSize(0);
        public virtual float flexibleWidth => GetTotalFlexibleSize(0);
        public virtual float minHeight => GetTotalMinSize(1);
        public virtual float preferredHeight => GetTotalPreferredSize(1);
        public virtual float flexibleHeight => GetTotalFlexibleSize(1);
        public virtual int layoutPriority => 0;
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        protected float GetTotalMinSize(int axis) => UIAxis.Get(m_TotalMinSize, axis);
        protected float GetTotalPreferredSize(int axis) => UIAxis.Get(m_TotalPreferredSize, axis);
        protected float GetTotalFlexibleSize(int axis) => UIAxis.Get(m_TotalFlexibleSize, axis);

        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float availableSpace = UIAxis.Get(rectTransform.rect.size, axis);
            float surplusSpace = availableSpace - requiredSpace;
            return (axis == 0 ? padding.left : padding.top) + surplusSpace * GetAlignmentOnAxis(axis);
        }

        protected float GetAlignmentOnAxis(int axis) => axis == 0 ? ((int)childAlignment % 3) * 0.5f : ((int)childAlignment / 3) * 0.5f;

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            m_TotalMinSize = UIAxis.Set(m_TotalMinSize, axis, totalMin);
            m_TotalPreferredSize = UIAxis.Set(m_TotalPreferredSize, axis, totalPreferred);
            m_TotalFlexibleSize = UIAxis.Set(m_TotalFlexibleSize, axis, totalFlexible);
        }
        protected void SetChildAlongAxisWithScale(RectTransform rect, int axis, float pos, float scaleFactor) => RectTools.SetChildAlongAxis(rect, axis, pos, null, scaleFactor);
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size) => RectTools.SetChildAlongAxis(rect, axis, pos, size, 1f);
        protected void SetChildAlongAxisWithScale(RectTransform rect, int axis, float pos, float size, float scaleFactor) => RectTools.SetChildAlongAxis(rect, axis, pos, size, scaleFactor);

        protected override void OnEnable() { base.OnEnable(); UICanvasUpdate.Register(this); SetDirty(); }
        protected override void OnDisable() { UICanvasUpdate.Unregister(this); if (rectTransform != null) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); base.OnDisable(); }
        /// <summary>
        /// Unity's LayoutGroup has no LateUpdate; in Unity the layout pass is driven by the canvas
        /// update registry just before canvases render, whereas here the first enabled layout group
        /// whose LateUpdate runs in a frame triggers the whole canvas update.
        /// </summary>
        protected virtual void LateUpdate() { UICanvasUpdate.TickOncePerFrame(); }

        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue))) return;
            currentValue = newValue;
            SetDirty();
        }

        /// <summary>
        /// Unity's SetDirty defers the mark to a coroutine when a layout rebuild is already under
        /// way, and Unity also calls it from OnRectTransformDimensionsChange,
        /// OnTransformChildrenChanged and OnDidApplyAnimationProperties. This stub has none of
        /// those hooks and always marks at once; a mark made during a run is queued and handled in
        /// the next run.
        /// </summary>
        protected void SetDirty() { if (IsActive() && rectTransform != null) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing = 0;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;
        [SerializeField] protected bool m_ChildScaleWidth = false;
        [SerializeField] protected bool m_ChildScaleHeight = false;
        [SerializeField] protected bool m_ReverseArrangement = false;

        /// <summary>
        /// Only spacing has a public property in this stub. Unity also exposes
        /// childForceExpandWidth/Height, childControlWidth/Height, childScaleWidth/Height and
        /// reverseArrangement, so here those can be set only through the serialized fields.
        /// </summary>
        public float spacing { get => m_Spacing; set => SetProperty(ref m_Spacing, value); }

        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
            bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool useScale = axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight;
            bool forceExpand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float totalMin = combinedPadding, totalPreferred = combinedPadding, totalFlexible = 0;
            bool alongOtherAxis = isVertical ^ (axis == 1);
            foreach (RectTransform child in rectChildren)
            {
                GetChildSizes(child, axis, controlSize, forceExpand, out float min, out float preferred, out float flexible);
                if (useScale) { float s = axis == 0 ? child.localScale.x : child.localScale.y; min *= s; preferred *= s; flexible *= s; }
                if (alongOtherAxis)
                {
                    totalMin = Mathf.Max(min + combinedPadding, totalMin);
                    totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
                    totalFlexible = Mathf.Max(flexible, totalFlexible);
                }
                else
                {
                    totalMin += min + spacing; totalPreferred += preferred + spacing; totalFlexible += flexible;
                }
            }
            if (!alongOtherAxis && rectChildren.Count > 0) { totalMin -= spacing; totalPreferred -= spacing; }
            totalPreferred = Mathf.Max(totalMin, totalPreferred);
            SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
        }

        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            float size = UIAxis.Get(rectTransform.rect.size, axis);
            bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool useScale = axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight;
            bool forceExpand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float alignmentOnAxis = GetAlignmentOnAxis(axis);
            bool alongOtherAxis = isVertical ^ (axis == 1);
            int count = rectChildren.Count;
            if (alongOtherAxis)
            {
                float innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);
                for (int k = 0; k < count; k++)
                {
                    RectTransform child = rectChildren[m_ReverseArrangement ? count - 1 - k : k];
                    GetChildSizes(child, axis, controlSize, forceExpand, out float min, out float preferred, out float flexible);
                    float scaleFactor = useScale ? (axis == 0 ? child.localScale.x : child.localScale.y) : 1f;
                    float requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0 ? size : preferred);
                    float startOffset = GetStartOffset(axis, requiredSpace * scaleFactor);
                    if (controlSize) SetChildAlongAxisWithScale(child, axis, startOffset, requiredSpace, scaleFactor);
                    else
                    {
                        float offsetInCell = (requiredSpace - UIAxis.Get(child.sizeDelta, axis)) * alignmentOnAxis;
                        SetChildAlongAxisWithScale(child, axis, startOffset + offsetInCell, scaleFactor);
                    }
                }
            }
            else
            {
                float pos = axis == 0 ? padding.left : padding.top;
                float itemFlexibleMultiplier = 0;
                float surplusSpace = size - GetTotalPreferredSize(axis);
                if (surplusSpace > 0)
                {
                    if (GetTotalFlexibleSize(axis) == 0) pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));
                    else if (GetTotalFlexibleSize(axis) > 0) itemFlexibleMultiplier = surplusSpace / GetTotalFlexibleSize(axis);
                }
                float minMaxLerp = 0;
                if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis))
                    minMaxLerp = Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));
                for (int k = 0; k < count; k++)
                {
                    RectTransform child = rectChildren[m_ReverseArrangement ? count - 1 - k : k];
                    GetChildSizes(child, axis, controlSize, forceExpand, out float min, out float preferred, out float flexible);
                    float scaleFactor = useScale ? (axis == 0 ? child.localScale.x : child.localScale.y) : 1f;
                    float childSize = Mathf.Lerp(min, preferred, minMaxLerp) + flexible * itemFlexibleMultiplier;
                    if (controlSize) SetChildAlongAxisWithScale(child, axis, pos, childSize, scaleFactor);
                    else
                    {
                        float offsetInCell = (childSize - UIAxis.Get(child.sizeDelta, axis)) * alignmentOnAxis;
                        SetChildAlongAxisWithScale(child, axis, pos + offsetInCell, scaleFactor);
                    }
                    pos += childSize * scaleFactor + spacing;
                }
            }
        }

        private static void GetChildSizes(RectTransform child, int axis, bool controlSize, bool childForceExpand, out float min, out float preferred, out float flexible)
        {
            if (!controlSize) { min = UIAxis.Get(child.sizeDelta, axis); preferred = min; flexible = 0; }
            else
            {
                min = LayoutUtility.GetMinSize(child, axis);
                preferred = LayoutUtility.GetPreferredSize(child, axis);
                flexible = LayoutUtility.GetFlexibleSize(child, axis);
            }
            if (childForceExpand) flexible = Mathf.Max(flexible, 1);
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected HorizontalLayoutGroup() { }
        public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalcAlongAxis(0, false); }
        public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, false); }
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, false); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, false); }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected VerticalLayoutGroup() { }
        public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalcAlongAxis(0, true); }
        public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, true); }
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, true); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, true); }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
        [SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        protected GridLayoutGroup() { }

        public Corner startCorner { get => m_StartCorner; set => SetProperty(ref m_StartCorner, value); }
        public Axis startAxis { get => m_StartAxis; set => SetProperty(ref m_StartAxis, value); }
        public Vector2 cellSize { get => m_CellSize; set => SetProperty(ref m_CellSize, value); }
        public Vector2 spacing { get => m_Spacing; set => SetProperty(ref m_Spacing, value); }
        public Constraint constraint { get => m_Constraint; set => SetProperty(ref m_Constraint, value); }
        public int constraintCount { get => m_ConstraintCount; set => SetProperty(ref m_ConstraintCount, Mathf.Max(1, value)); }

        // Preferred sizes are read straight after changes (as a rebuilt layout would give them).
        public override float minWidth { get { CalculateLayoutInputHorizontal(); return base.minWidth; } }
        public override float preferredWidth { get { CalculateLayoutInputHorizontal(); return base.preferredWidth; } }
        public override float minHeight { get { CalculateLayoutInputHorizontal(); CalculateLayoutInputVertical(); return base.minHeight; } }
        public override float preferredHeight { get { CalculateLayoutInputHorizontal(); CalculateLayoutInputVertical(); return base.preferredHeight; } }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            int minColumns, preferredColumns;
            if (m_Constraint == Constraint.FixedColumnCount) minColumns = preferredColumns = m_ConstraintCount;
            else if (m_Constraint == Constraint.FixedRowCount) minColumns = preferredColumns = Mathf.CeilToInt(rectChildren.Count / (float)m_ConstraintCount - 0.001f);
            else { minColumns = 1; preferredColumns = Mathf.CeilToInt(Mathf.Sqrt(rectChildren.Count)); }
            SetLayoutInputForAxis(
                padding.horizontal + (cellSize.x + spacing.x) * minColumns - spacing.x,
                padding.horizontal + (cellSize.x + spacing.x) * preferredColumns - spacing.x,
                -1, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            int minRows;
            if (m_Constraint == Constraint.FixedColumnCount) minRows = Mathf.CeilToInt(rectChildren.Count / (float)m_ConstraintCount - 0.001f);
            else if (m_Constraint == Constraint.FixedRowCount) minRows = m_ConstraintCount;
            else
            {
                float width = rectTransform.rect.width;
                int cellCountX = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
                minRows = Mathf.CeilToInt(rectChildren.Count / (float)cellCountX);
            }
            float minSpace = padding.vertical + (cellSize.y + spacing.y) * minRows - spacing.y;
            SetLayoutInputForAxis(minSpace, minSpace, -1, 1);
        }

        public override void SetLayoutHorizontal() => SetCellsAlongAxis(0);
        public override void SetLayoutVertical() => SetCellsAlongAxis(1);

        private void SetCellsAlongAxis(int axis)
        {
            int n = rectChildren.Count;
            if (axis == 0)
            {
                foreach (RectTransform rect in rectChildren) { rect.anchorMin = Vector2.up; rect.anchorMax = Vector2.up; rect.sizeDelta = cellSize; }
                return;
            }
            float width = rectTransform.rect.size.x, height = rectTransform.rect.size.y;
            int cellCountX = 1, cellCountY = 1;
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                cellCountX = m_ConstraintCount;
                if (n > cellCountX) cellCountY = n / cellCountX + (n % cellCountX > 0 ? 1 : 0);
            }
            else if (m_Constraint == Constraint.FixedRowCount)
            {
                cellCountY = m_ConstraintCount;
                if (n > cellCountY) cellCountX = n / cellCountY + (n % cellCountY > 0 ? 1 : 0);
            }
            else
            {
                cellCountX = cellSize.x + spacing.x <= 0 ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
                cellCountY = cellSize.y + spacing.y <= 0 ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((height - padding.vertical + spacing.y + 0.001f) / (cellSize.y + spacing.y)));
            }
            int cornerX = (int)startCorner % 2, cornerY = (int)startCorner / 2;
            int cellsPerMainAxis, actualCellCountX, actualCellCountY;
            if (startAxis == Axis.Horizontal)
            {
                cellsPerMainAxis = cellCountX;
                actualCellCountX = Mathf.Clamp(cellCountX, 1, Mathf.Max(1, n));
                actualCellCountY = Mathf.Clamp(cellCountY, 1, Mathf.Max(1, Mathf.CeilToInt(n / (float)cellsPerMainAxis)));
            }
            else
            {
                cellsPerMainAxis = cellCountY;
                actualCellCountY = Mathf.Clamp(cellCountY, 1, Mathf.Max(1, n));
                actualCellCountX = Mathf.Clamp(cellCountX, 1, Mathf.Max(1, Mathf.CeilToInt(n / (float)cellsPerMainAxis)));
            }
            Vector2 requiredSpace = new Vector2(actualCellCountX * cellSize.x + (actualCellCountX - 1) * spacing.x, actualCellCountY * cellSize.y + (actualCellCountY - 1) * spacing.y);
            Vector2 startOffset = new Vector2(GetStartOffset(0, requiredSpace.x), GetStartOffset(1, requiredSpace.y));
            for (int i = 0; i < n; i++)
            {
                int positionX, positionY;
                if (startAxis == Axis.Horizontal) { positionX = i % cellsPerMainAxis; positionY = i / cellsPerMainAxis; }
                else { positionX = i / cellsPerMainAxis; positionY = i % cellsPerMainAxis; }
                if (cornerX == 1) positionX = actualCellCountX - 1 - positionX;
                if (cornerY == 1) positionY = actualCellCountY - 1 - positionY;
                SetChildAlongAxis(rectChildren[i], 0, startOffset.x + (cellSize.x + spacing.x) * positionX, cellSize.x);
                SetChildAlongAxis(rectChildren[i], 1, startOffset.y + (cellSize.y + spacing.y) * positionY, cellSize.y);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    [ExecuteAlways]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] private bool m_IgnoreLayout = false;
        [SerializeField] private float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;
        [SerializeField] private int m_LayoutPriority = 1;

        protected LayoutElement() { }

        /// <summary>
        /// Unity's LayoutElement setters mark the layout dirty only when the value actually
        /// changes; every setter here marks it dirty on each assignment, even when the value is
        /// unchanged.
        /// </summary>
        public virtual bool ignoreLayout { get => m_IgnoreLayout; set { m_IgnoreLayout = value; SetDirty(); } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get => m_MinWidth; set { m_MinWidth = value; SetDirty(); } }
        public virtual float minHeight { get => m_MinHeight; set { m_MinHeight = value; SetDirty(); } }
        public virtual float preferredWidth { get => m_PreferredWidth; set { m_PreferredWidth = value; SetDirty(); } }
        public virtual float preferredHeight { get => m_PreferredHeight; set { m_PreferredHeight = value; SetDirty(); } }
        public virtual float flexibleWidth { get => m_FlexibleWidth; set { m_FlexibleWidth = value; SetDirty(); } }
        public virtual float flexibleHeight { get => m_FlexibleHeight; set { m_FlexibleHeight = value; SetDirty(); } }
        public virtual int layoutPriority { get => m_LayoutPriority; set { m_LayoutPriority = value; SetDirty(); } }

        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        protected override void OnDisable() { SetDirty(); base.OnDisable(); }
        protected void SetDirty() { if (IsActive() && transform is RectTransform rt) LayoutRebuilder.MarkLayoutForRebuild(rt); }
    }

    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis) => axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);
        public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
        public static float GetFlexibleSize(RectTransform rect, int axis) => axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect);
        public static float GetMinWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.minWidth, 0);
        public static float GetPreferredWidth(RectTransform rect) => Mathf.Max(GetLayoutProperty(rect, e => e.minWidth, 0), GetLayoutProperty(rect, e => e.preferredWidth, 0));
        public static float GetFlexibleWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleWidth, 0);
        public static float GetMinHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.minHeight, 0);
        public static float GetPreferredHeight(RectTransform rect) => Mathf.Max(GetLayoutProperty(rect, e => e.minHeight, 0), GetLayoutProperty(rect, e => e.preferredHeight, 0));
        public static float GetFlexibleHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleHeight, 0);
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue) => GetLayoutProperty(rect, property, defaultValue, out _);

        // The highest-priority enabled ILayoutElement with a non-negative value wins (largest value on ties).
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue, out ILayoutElement source)
        {
            source = null;
            if (rect == null) return 0;
            float min = defaultValue;
            int maxPriority = int.MinValue;
            foreach (Component c in rect.GetComponents<Component>())
            {
                if (!(c is ILayoutElement layoutComp)) continue;
                if (c is Behaviour b && !b.isActiveAndEnabled) continue;
                int priority = layoutComp.layoutPriority;
                if (priority < maxPriority) continue;
                float prop = property(layoutComp);
                if (prop < 0) continue;
                if (priority > maxPriority) { min = prop; maxPriority = priority; source = layoutComp; }
                else if (prop > min) { min = prop; source = layoutComp; }
            }
            return min;
        }
    }

    // Runs Unity's layout pass: sizes are calculated children-first, then controllers set sizes and
    // positions parent-first, horizontal before vertical.
    public class LayoutRebuilder
    {
        private LayoutRebuilder() { }

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            PerformLayoutCalculation(layoutRoot, e => e.CalculateLayoutInputHorizontal());
            PerformLayoutControl(layoutRoot, e => e.SetLayoutHorizontal());
            PerformLayoutCalculation(layoutRoot, e => e.CalculateLayoutInputVertical());
            PerformLayoutControl(layoutRoot, e => e.SetLayoutVertical());
        }

        private static List<Component> Enabled<T>(RectTransform rect)
        {
            var list = new List<Component>();
            foreach (Component c in rect.GetComponents<Component>())
                if (c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(c);
            return list;
        }

        private static void PerformLayoutControl(RectTransform rect, Action<ILayoutController> action)
        {
            if (rect == null) return;
            List<Component> components = Enabled<ILayoutController>(rect);
            if (components.Count == 0) return;
            foreach (Component c in components) if (c is ILayoutSelfController) action((ILayoutController)c);
            foreach (Component c in components)
            {
                if (c is ILayoutSelfController) continue;
                if (c is ScrollRect sr && sr.content == rect) continue;
                action((ILayoutController)c);
            }
            for (int i = 0; i < rect.childCount; i++) PerformLayoutControl(rect.GetChild(i) as RectTransform, action);
        }

        private static void PerformLayoutCalculation(RectTransform rect, Action<ILayoutElement> action)
        {
            if (rect == null) return;
            List<Component> components = Enabled<ILayoutElement>(rect);
            // Unity descends into the children when the rect has any ILayoutGroup component,
            // enabled or not. Here a disabled group with no other enabled layout element stops the
            // descent, so its children's layout inputs are not calculated.
            if (components.Count == 0 && Enabled<ILayoutGroup>(rect).Count == 0) return;
            for (int i = 0; i < rect.childCount; i++) PerformLayoutCalculation(rect.GetChild(i) as RectTransform, action);
            foreach (Component c in components) action((ILayoutElement)c);
        }

        private static bool ValidController(RectTransform layoutRoot) => layoutRoot != null && Enabled<ILayoutController>(layoutRoot).Count > 0;
        private static bool ValidLayoutGroup(RectTransform parent) => parent != null && Enabled<ILayoutGroup>(parent).Count > 0;

        internal static RectTransform FindLayoutRoot(RectTransform rect)
        {
            if (rect == null) return null;
            RectTransform layoutRoot = rect;
            while (true)
            {
                RectTransform parent = layoutRoot.parent as RectTransform;
                if (!ValidLayoutGroup(parent)) break;
                layoutRoot = parent;
            }
            if (layoutRoot == rect && !ValidController(layoutRoot)) return null;
            return layoutRoot;
        }

        // Queued; the layout pass runs once a frame (and in Canvas.ForceUpdateCanvases).
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null || rect.gameObject == null) return;
            RectTransform root = FindLayoutRoot(rect);
            if (root != null) UICanvasUpdate.MarkPending(root);
        }
    }

    // The per-frame canvas update: root canvases placed and scaled, then every pending or registered layout
    // root rebuilt (outermost first). Run by the first layout component's LateUpdate each frame and by
    // Canvas.ForceUpdateCanvases.
    internal static class UICanvasUpdate
    {
        static readonly List<UIBehaviour> s_Controllers = new List<UIBehaviour>();
        static readonly List<CanvasScaler> s_Scalers = new List<CanvasScaler>();
        static readonly List<RectTransform> s_Pending = new List<RectTransform>();
        static int s_LastFrame = int.MinValue;
        static bool s_Running;

        public static void Register(UIBehaviour c) { if (!s_Controllers.Contains(c)) s_Controllers.Add(c); }
        public static void Unregister(UIBehaviour c) => s_Controllers.Remove(c);
        public static void Register(CanvasScaler c) { if (!s_Scalers.Contains(c)) s_Scalers.Add(c); }
        public static void Unregister(CanvasScaler c) => s_Scalers.Remove(c);
        public static void MarkPending(RectTransform root) { if (!s_Pending.Contains(root)) s_Pending.Add(root); }

        public static void TickOncePerFrame()
        {
            int f = Time.frameCount;
            if (f == s_LastFrame) return;
            s_LastFrame = f;
            Run();
        }

        public static void SizeRootCanvases()
        {
            s_Scalers.RemoveAll(s => s == null);
            foreach (CanvasScaler s in s_Scalers.ToArray()) if (s.isActiveAndEnabled) s.HandleScale();
            Canvas.s_All.RemoveAll(c => c == null);
            foreach (Canvas c in Canvas.s_All.ToArray())
                if (c.gameObject != null && c.isActiveAndEnabled) c.UpdateRootRect();
        }

        public static void Run()
        {
            if (s_Running) return;
            s_Running = true;
            try
            {
                SizeRootCanvases();
                var roots = new List<RectTransform>();
                foreach (RectTransform p in s_Pending) if (p != null && p.gameObject != null && p.gameObject.activeInHierarchy && !roots.Contains(p)) roots.Add(p);
                s_Pending.Clear();
                s_Controllers.RemoveAll(c => c == null);
                // Unity rebuilds only the roots that were marked for rebuild. Here the layout root
                // of every registered, enabled group is also rebuilt on each run, whether or not
                // it is dirty.
                foreach (UIBehaviour c in s_Controllers.ToArray())
                {
                    if (!c.isActiveAndEnabled) continue;
                    RectTransform root = LayoutRebuilder.FindLayoutRoot(c.transform as RectTransform);
                    if (root != null && !roots.Contains(root)) roots.Add(root);
                }
                roots.Sort((a, b) => RectTools.Depth(a).CompareTo(RectTools.Depth(b)));
                foreach (RectTransform r in roots) if (r != null) LayoutRebuilder.ForceRebuildLayoutImmediate(r);
                Canvas.FireWillRender();
            }
            finally { s_Running = false; }
        }
    }

    // Sets the canvas scale factor from the screen (constant pixel size, scale with screen size, or
    // constant physical size at the fallback DPI), which sizes the root canvas rect.
    [RequireComponent(typeof(Canvas))]
    [ExecuteAlways]
    [DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters, Millimeters, Inches, Points, Picas }

        [SerializeField] private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] protected float m_ReferencePixelsPerUnit = 100;
        [SerializeField] protected float m_ScaleFactor = 1;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] protected float m_MatchWidthOrHeight = 0;
        [SerializeField] protected Unit m_PhysicalUnit = Unit.Points;
        [SerializeField] protected float m_FallbackScreenDPI = 96;
        [SerializeField] protected float m_DefaultSpriteDPI = 96;
        [NonSerialized] private Canvas m_Canvas;

        protected CanvasScaler() { }
        public Vector2 referenceResolution
        {
            get => m_ReferenceResolution;
            set
            {
                const float k_MinimumResolution = 0.00001f;
                if (value.x > -k_MinimumResolution && value.x < k_MinimumResolution) value.x = k_MinimumResolution * Mathf.Sign(value.x);
                if (value.y > -k_MinimumResolution && value.y < k_MinimumResolution) value.y = k_MinimumResolution * Mathf.Sign(value.y);
                m_ReferenceResolution = value;
            }
        }

        protected override void OnEnable() { base.OnEnable(); m_Canvas = GetComponent<Canvas>(); UICanvasUpdate.Register(this); Handle(); }
        protected override void OnDisable()
        {
            UICanvasUpdate.Unregister(this);
            if (m_Canvas != null) { m_Canvas.scaleFactor = 1; m_Canvas.referencePixelsPerUnit = 100; m_Canvas.UpdateRootRect(); }
            base.OnDisable();
        }
        protected virtual void Update() { Handle(); }

        internal void HandleScale() => Handle();

        protected virtual void Handle()
        {
            if (m_Canvas == null) m_Canvas = GetComponent<Canvas>();
            if (m_Canvas == null || !m_Canvas.isRootCanvas) return;
            // Unity's world-space branch also sets the canvas scale factor from its dynamic
            // pixels-per-unit setting. This stub sets only the reference pixels per unit and
            // leaves scaleFactor unchanged.
            if (m_Canvas.renderMode == RenderMode.WorldSpace) { m_Canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit; return; }
            switch (m_UiScaleMode)
            {
                case ScaleMode.ConstantPixelSize: SetScaleFactor(m_ScaleFactor); SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit); break;
                case ScaleMode.ScaleWithScreenSize: HandleScaleWithScreenSize(); break;
                case ScaleMode.ConstantPhysicalSize: HandleConstantPhysicalSize(); break;
            }
            m_Canvas.UpdateRootRect();
        }

        protected virtual void HandleScaleWithScreenSize()
        {
            Vector2 screenSize = new Vector2(Screen.width, Screen.height);
            if (screenSize.x <= 0 || screenSize.y <= 0) return;
            float scale = 0;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.MatchWidthOrHeight:
                    float logWidth = Mathf.Log(screenSize.x / m_ReferenceResolution.x, 2);
                    float logHeight = Mathf.Log(screenSize.y / m_ReferenceResolution.y, 2);
                    float logWeightedAverage = Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight);
                    scale = Mathf.Pow(2, logWeightedAverage);
                    break;
                case ScreenMatchMode.Expand: scale = Mathf.Min(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y); break;
                case ScreenMatchMode.Shrink: scale = Mathf.Max(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y); break;
            }
            SetScaleFactor(scale);
            SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
        }

        protected virtual void HandleConstantPhysicalSize()
        {
            // Unity reads Screen.dpi here and uses the fallback only when Screen.dpi is 0; this
            // stub always uses the fallback.
            float currentDpi = m_FallbackScreenDPI;
            float targetDPI = 1;
            switch (m_PhysicalUnit)
            {
                case Unit.Centimeters: targetDPI = 2.54f; break;
                case Unit.Millimeters: targetDPI = 25.4f; break;
                case Unit.Inches: targetDPI = 1; break;
                case Unit.Points: targetDPI = 72; break;
                case Unit.Picas: targetDPI = 6; break;
            }
            SetScaleFactor(currentDpi / targetDPI);
            SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit * targetDPI / m_DefaultSpriteDPI);
        }

        protected void SetScaleFactor(float scaleFactor) { if (m_Canvas != null && scaleFactor > 0) m_Canvas.scaleFactor = scaleFactor; }
        protected void SetReferencePixelsPerUnit(float referencePixelsPerUnit) { if (m_Canvas != null) m_Canvas.referencePixelsPerUnit = referencePixelsPerUnit; }
    }
}

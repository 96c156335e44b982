// Stand-in for UnityEngine.UI controls (Slider, Scrollbar, ScrollRect, Dropdown, InputField), written from the game's callers.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    internal static class UIAxis
    {
        public static float Get(Vector2 v, int axis) => axis == 0 ? v.x : v.y;
        public static Vector2 Set(Vector2 v, int axis, float value) { if (axis == 0) v.x = value; else v.y = value; return v; }
    }

    // Value clamped to [minValue, maxValue] (rounded with wholeNumbers); the handle and fill rects follow it.
    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private RectTransform m_FillRect;
        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_MinValue = 0f;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        protected Slider() { }
        public RectTransform handleRect { get => m_HandleRect; set { m_HandleRect = value; UpdateVisuals(); } }
        public float minValue { get => m_MinValue; set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value); UpdateVisuals(); } }
        public float maxValue { get => m_MaxValue; set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value); UpdateVisuals(); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value); UpdateVisuals(); } }
        public virtual float value { get => wholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value); }
        public float normalizedValue
        {
            get => Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, value);
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }
        public SliderEvent onValueChanged { get => m_OnValueChanged ??= new SliderEvent(); set => m_OnValueChanged = value; }
        private float stepSize => wholeNumbers ? 1f : (maxValue - minValue) * 0.1f;
        private int axis => (m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft) ? 0 : 1;
        private bool reverseValue => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

        private float ClampValue(float input)
        {
            float v = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers) v = Mathf.Round(v);
            return v;
        }

        protected virtual void Set(float input, bool sendCallback = true)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue) return;
            m_Value = newValue;
            UpdateVisuals();
            if (sendCallback) onValueChanged.Invoke(newValue);
        }

        protected override void OnEnable() { base.OnEnable(); Set(m_Value, false); UpdateVisuals(); }

        private void UpdateVisuals()
        {
            float n = normalizedValue;
            if (m_FillRect != null)
            {
                Vector2 anchorMin = Vector2.zero, anchorMax = Vector2.one;
                // The fill is always sized through its anchors; Unity instead sets fillAmount to
                // the normalized value when the fill rect holds an Image of type Filled.
                if (reverseValue) anchorMin = UIAxis.Set(anchorMin, axis, 1f - n); else anchorMax = UIAxis.Set(anchorMax, axis, n);
                m_FillRect.anchorMin = anchorMin; m_FillRect.anchorMax = anchorMax;
            }
            if (m_HandleRect != null)
            {
                Vector2 anchorMin = Vector2.zero, anchorMax = Vector2.one;
                float p = reverseValue ? 1f - n : n;
                anchorMin = UIAxis.Set(anchorMin, axis, p); anchorMax = UIAxis.Set(anchorMax, axis, p);
                m_HandleRect.anchorMin = anchorMin; m_HandleRect.anchorMax = anchorMax;
            }
        }

        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) { base.OnMove(eventData); return; }
            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                    if (axis == 0 && FindSelectableOnLeft() == null) Set(reverseValue ? value + stepSize : value - stepSize); else base.OnMove(eventData); break;
                case MoveDirection.Right:
                    if (axis == 0 && FindSelectableOnRight() == null) Set(reverseValue ? value - stepSize : value + stepSize); else base.OnMove(eventData); break;
                case MoveDirection.Up:
                    if (axis == 1 && FindSelectableOnUp() == null) Set(reverseValue ? value - stepSize : value + stepSize); else base.OnMove(eventData); break;
                case MoveDirection.Down:
                    if (axis == 1 && FindSelectableOnDown() == null) Set(reverseValue ? value + stepSize : value - stepSize); else base.OnMove(eventData); break;
            }
        }

        public override Selectable FindSelectableOnLeft() => navigation.mode == Navigation.Mode.Automatic && axis == 0 ? null : base.FindSelectableOnLeft();
        public override Selectable FindSelectableOnRight() => navigation.mode == Navigation.Mode.Automatic && axis == 0 ? null : base.FindSelectableOnRight();
        public override Selectable FindSelectableOnUp() => navigation.mode == Navigation.Mode.Automatic && axis == 1 ? null : base.FindSelectableOnUp();
        public override Selectable FindSelectableOnDown() => navigation.mode == Navigation.Mode.Automatic && axis == 1 ? null : base.FindSelectableOnDown();

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left) return;
            RectTransform clickRect = m_HandleRect != null && m_HandleRect.parent is RectTransform hp ? hp : (m_FillRect != null ? m_FillRect.parent as RectTransform : null);
            if (clickRect == null) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(clickRect, eventData.position, eventData.pressEventCamera, out Vector2 local)) return;
            Rect r = clickRect.rect;
            float size = UIAxis.Get(r.size, axis);
            if (size <= 0f) return;
            // The pointer maps straight to a value across the click rect, so grabbing the handle
            // off-centre makes it jump to the pointer; Unity's Slider subtracts the offset from
            // the handle centre that it records on pointer down when the press lands on the
            // handle.
            float v = Mathf.Clamp01((UIAxis.Get(local - r.position, axis)) / size);
            normalizedValue = reverseValue ? 1f - v : v;
        }

        /// <summary>
        /// Empty in this stub; Unity's Slider sets eventData.useDragThreshold to false here, so a
        /// drag starts on the first pointer movement.
        /// </summary>
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }
    }

    // value (not clamped, as in Unity; numberOfSteps rounds it), size clamped to [0,1].
    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_Size = 0.2f;
        [SerializeField] private int m_NumberOfSteps;
        [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

        protected Scrollbar() { }
        public float value
        {
            get
            {
                float v = m_Value;
                if (m_NumberOfSteps > 1) v = Mathf.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
                return v;
            }
            set => Set(value);
        }
        public float size { get => m_Size; set { float v = Mathf.Clamp01(value); if (m_Size == v) return; m_Size = v; UpdateVisuals(); } }
        public ScrollEvent onValueChanged { get => m_OnValueChanged ??= new ScrollEvent(); set => m_OnValueChanged = value; }
        private float stepSize => m_NumberOfSteps > 1 ? 1f / (m_NumberOfSteps - 1) : 0.1f;
        private int axis => (m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft) ? 0 : 1;
        private bool reverseValue => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool sendCallback = true)
        {
            float current = value;
            m_Value = input;
            if (current == value) return;
            UpdateVisuals();
            if (sendCallback) onValueChanged.Invoke(value);
        }

        protected override void OnEnable() { base.OnEnable(); Set(m_Value, false); UpdateVisuals(); }

        private void UpdateVisuals()
        {
            if (m_HandleRect == null) return;
            float movement = Mathf.Clamp01(value) * (1f - size);
            Vector2 anchorMin = Vector2.zero, anchorMax = Vector2.one;
            if (reverseValue)
            {
                anchorMin = UIAxis.Set(anchorMin, axis, 1f - movement - size);
                anchorMax = UIAxis.Set(anchorMax, axis, 1f - movement);
            }
            else
            {
                anchorMin = UIAxis.Set(anchorMin, axis, movement);
                anchorMax = UIAxis.Set(anchorMax, axis, movement + size);
            }
            m_HandleRect.anchorMin = anchorMin; m_HandleRect.anchorMax = anchorMax;
        }

        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) { base.OnMove(eventData); return; }
            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                    if (axis == 0 && FindSelectableOnLeft() == null) Set(Mathf.Clamp01(reverseValue ? value + stepSize : value - stepSize)); else base.OnMove(eventData); break;
                case MoveDirection.Right:
                    if (axis == 0 && FindSelectableOnRight() == null) Set(Mathf.Clamp01(reverseValue ? value - stepSize : value + stepSize)); else base.OnMove(eventData); break;
                case MoveDirection.Up:
                    if (axis == 1 && FindSelectableOnUp() == null) Set(Mathf.Clamp01(reverseValue ? value - stepSize : value + stepSize)); else base.OnMove(eventData); break;
                case MoveDirection.Down:
                    if (axis == 1 && FindSelectableOnDown() == null) Set(Mathf.Clamp01(reverseValue ? value + stepSize : value - stepSize)); else base.OnMove(eventData); break;
            }
        }

        public override Selectable FindSelectableOnLeft() => navigation.mode == Navigation.Mode.Automatic && axis == 0 ? null : base.FindSelectableOnLeft();
        public override Selectable FindSelectableOnRight() => navigation.mode == Navigation.Mode.Automatic && axis == 0 ? null : base.FindSelectableOnRight();
        public override Selectable FindSelectableOnUp() => navigation.mode == Navigation.Mode.Automatic && axis == 1 ? null : base.FindSelectableOnUp();
        public override Selectable FindSelectableOnDown() => navigation.mode == Navigation.Mode.Automatic && axis == 1 ? null : base.FindSelectableOnDown();

        /// <summary>
        /// Empty in this stub; Unity records here the pointer's offset from the handle centre when
        /// the drag starts on the handle and keeps that offset while dragging, whereas OnDrag below
        /// always centres the handle on the pointer (the size * 0.5 term).
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left) return;
            RectTransform container = m_HandleRect != null ? m_HandleRect.parent as RectTransform : null;
            if (container == null) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(container, eventData.position, eventData.pressEventCamera, out Vector2 local)) return;
            Rect r = container.rect;
            float remaining = UIAxis.Get(r.size, axis) * (1f - size);
            if (remaining <= 0f) return;
            float v = Mathf.Clamp01((UIAxis.Get(local - r.position, axis) - UIAxis.Get(r.size, axis) * size * 0.5f) / remaining);
            Set(reverseValue ? 1f - v : v);
        }
        /// <summary>
        /// Empty in this stub; Unity's Scrollbar sets eventData.useDragThreshold to false here, so
        /// dragging begins without the usual threshold.
        /// </summary>
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }
    }

    // Content moved inside a viewport: normalized positions from the content and view bounds, clamping or
    // elastic return, inertia from velocity, scroll wheel and drag, scrollbars kept in step.
    [SelectionBase]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_Elasticity = 0.1f;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_DecelerationRate = 0.135f;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private Vector2 m_PointerStartLocalCursor, m_ContentStartPosition, m_Velocity, m_PrevPosition;
        private Vector2 m_ViewMin, m_ViewMax, m_ContentMin, m_ContentMax;
        private bool m_Dragging, m_HasPrev;

        protected ScrollRect() { }

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged ??= new ScrollRectEvent(); set => m_OnValueChanged = value; }
        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
            if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
            m_HasPrev = false;
        }

        protected override void OnDisable()
        {
            if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
            if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
            m_Dragging = false;
            m_Velocity = Vector2.zero;
            base.OnDisable();
        }

        // Bounds of the view (its rect) and of the content, both in the view's local space.
        protected void UpdateBounds()
        {
            RectTransform view = viewRect;
            if (view == null) return;
            Rect vr = view.rect;
            m_ViewMin = vr.min; m_ViewMax = vr.max;
            if (m_Content == null) { m_ContentMin = m_ViewMin; m_ContentMax = m_ViewMax; return; }
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
            for (int i = 0; i < 4; i++)
            {
                Vector3 p = view.InverseTransformPoint(corners[i]);
                min = Vector2.Min(min, p); max = Vector2.Max(max, p);
            }
            // Content smaller than the view is treated as the view's size, placed by the content pivot.
            Vector2 size = max - min, viewSize = m_ViewMax - m_ViewMin, pivot = m_Content.pivot;
            for (int a = 0; a < 2; a++)
            {
                float excess = UIAxis.Get(viewSize, a) - UIAxis.Get(size, a);
                if (excess > 0f)
                {
                    float p = UIAxis.Get(pivot, a);
                    min = UIAxis.Set(min, a, UIAxis.Get(min, a) - excess * p);
                    max = UIAxis.Set(max, a, UIAxis.Get(max, a) + excess * (1f - p));
                }
            }
            m_ContentMin = min; m_ContentMax = max;
        }

        private Vector2 CalculateOffset(Vector2 delta)
        {
            Vector2 offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted) return offset;
            Vector2 min = m_ContentMin + delta, max = m_ContentMax + delta;
            if (m_Horizontal)
            {
                if (min.x > m_ViewMin.x) offset.x = m_ViewMin.x - min.x;
                else if (max.x < m_ViewMax.x) offset.x = m_ViewMax.x - max.x;
            }
            if (m_Vertical)
            {
                if (max.y < m_ViewMax.y) offset.y = m_ViewMax.y - max.y;
                else if (min.y > m_ViewMin.y) offset.y = m_ViewMin.y - min.y;
            }
            return offset;
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
            if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
            if (position != m_Content.anchoredPosition) { m_Content.anchoredPosition = position; UpdateBounds(); }
        }

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }
        public float horizontalNormalizedPosition { get => GetNormalizedPosition(0); set => SetNormalizedPosition(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }
        private void SetHorizontalNormalizedPosition(float value) => SetNormalizedPosition(value, 0);
        private void SetVerticalNormalizedPosition(float value) => SetNormalizedPosition(value, 1);

        private float GetNormalizedPosition(int axis)
        {
            UpdateBounds();
            float contentSize = UIAxis.Get(m_ContentMax - m_ContentMin, axis), viewSize = UIAxis.Get(m_ViewMax - m_ViewMin, axis);
            float viewMin = UIAxis.Get(m_ViewMin, axis), contentMin = UIAxis.Get(m_ContentMin, axis);
            if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize)) return viewMin > contentMin ? 1f : 0f;
            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            UpdateBounds();
            float hiddenLength = UIAxis.Get(m_ContentMax - m_ContentMin, axis) - UIAxis.Get(m_ViewMax - m_ViewMin, axis);
            float contentBoundsMinPosition = UIAxis.Get(m_ViewMin, axis) - value * hiddenLength;
            float newAnchored = UIAxis.Get(m_Content.anchoredPosition, axis) + contentBoundsMinPosition - UIAxis.Get(m_ContentMin, axis);
            Vector2 anchored = m_Content.anchoredPosition;
            if (Mathf.Abs(UIAxis.Get(anchored, axis) - newAnchored) > 0.01f)
            {
                m_Content.anchoredPosition = UIAxis.Set(anchored, axis, newAnchored);
                m_Velocity = UIAxis.Set(m_Velocity, axis, 0f);
                UpdateBounds();
            }
        }

        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            UpdateBounds();
            float dt = Time.unscaledDeltaTime;
            Vector2 offset = CalculateOffset(Vector2.zero);
            if (!m_Dragging && (offset != Vector2.zero || m_Velocity != Vector2.zero))
            {
                Vector2 position = m_Content.anchoredPosition;
                for (int a = 0; a < 2; a++)
                {
                    float o = UIAxis.Get(offset, a), v = UIAxis.Get(m_Velocity, a), p = UIAxis.Get(position, a);
                    if (m_MovementType == MovementType.Elastic && o != 0f)
                    {
                        p = Mathf.SmoothDamp(p, p + o, ref v, m_Elasticity, Mathf.Infinity, dt);
                        if (Mathf.Abs(v) < 1f) v = 0f;
                    }
                    else if (m_Inertia)
                    {
                        v *= Mathf.Pow(m_DecelerationRate, dt);
                        if (Mathf.Abs(v) < 1f) v = 0f;
                        p += v * dt;
                    }
                    else v = 0f;
                    position = UIAxis.Set(position, a, p);
                    m_Velocity = UIAxis.Set(m_Velocity, a, v);
                }
                if (m_MovementType == MovementType.Clamped)
                {
                    offset = CalculateOffset(position - m_Content.anchoredPosition);
                    position += offset;
                }
                SetContentAnchoredPosition(position);
            }
            Vector2 now = m_Content.anchoredPosition;
            if (!m_HasPrev || now != m_PrevPosition)
            {
                if (m_HasPrev) { UpdateScrollbars(); onValueChanged.Invoke(normalizedPosition); }
                m_PrevPosition = now; m_HasPrev = true;
            }
        }

        private void UpdateScrollbars()
        {
            UpdateBounds();
            if (m_HorizontalScrollbar != null)
            {
                float cs = m_ContentMax.x - m_ContentMin.x;
                m_HorizontalScrollbar.size = cs > 0f ? Mathf.Clamp01((m_ViewMax.x - m_ViewMin.x) / cs) : 1f;
                m_HorizontalScrollbar.SetValueWithoutNotify(horizontalNormalizedPosition);
            }
            if (m_VerticalScrollbar != null)
            {
                float cs = m_ContentMax.y - m_ContentMin.y;
                m_VerticalScrollbar.size = cs > 0f ? Mathf.Clamp01((m_ViewMax.y - m_ViewMin.y) / cs) : 1f;
                m_VerticalScrollbar.SetValueWithoutNotify(verticalNormalizedPosition);
            }
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            UpdateBounds();
            Vector2 delta = data.scrollDelta;
            delta.y *= -1;
            if (m_Vertical && !m_Horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0; }
            if (m_Horizontal && !m_Vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0; }
            Vector2 position = m_Content.anchoredPosition + delta * m_ScrollSensitivity;
            if (m_MovementType == MovementType.Clamped) position += CalculateOffset(position - m_Content.anchoredPosition);
            SetContentAnchoredPosition(position);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) m_Velocity = Vector2.zero; }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            UpdateBounds();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnEndDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false; }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out Vector2 local)) return;
            UpdateBounds();
            Vector2 position = m_ContentStartPosition + (local - m_PointerStartLocalCursor);
            Vector2 offset = CalculateOffset(position - m_Content.anchoredPosition);
            // Only Clamped pulls the position back while dragging, so Elastic content follows the
            // pointer one to one past the view edges; Unity's Elastic drag shrinks the overshoot
            // with a rubber-band curve based on the view size.
            if (m_MovementType == MovementType.Clamped) position += offset;
            Vector2 before = m_Content.anchoredPosition;
            SetContentAnchoredPosition(position);
            float dt = Time.unscaledDeltaTime;
            // Velocity is the raw movement of this drag call over the frame time and is set even
            // when inertia is off; Unity instead blends velocity in LateUpdate toward the frame's
            // movement, lerping by ten times the frame time, and only with inertia on.
            if (dt > 0f) m_Velocity = (m_Content.anchoredPosition - before) / dt;
        }
    }

    // Option list with a chosen index; the caption shows the chosen option's text. The drop-down list
    // itself is not built (Show/Hide only record the state).
    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
            public OptionData() { }
        }

        [Serializable]
        public class OptionDataList
        {
            [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
            public List<OptionData> options { get => m_Options ??= new List<OptionData>(); set => m_Options = value; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        [SerializeField] private Text m_CaptionText;
        [SerializeField] private Image m_CaptionImage;
        [SerializeField] private int m_Value;
        [SerializeField] private OptionDataList m_Options = new OptionDataList();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();
        private bool m_Expanded;

        protected Dropdown() { }
        public List<OptionData> options { get => (m_Options ??= new OptionDataList()).options; set { (m_Options ??= new OptionDataList()).options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged ??= new DropdownEvent(); set => m_OnValueChanged = value; }
        public int value { get => m_Value; set => Set(value); }

        private void Set(int value, bool sendCallback = true)
        {
            if (value == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(value, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(m_Value);
        }

        protected override void Awake() { base.Awake(); if (m_CaptionImage != null) m_CaptionImage.enabled = m_CaptionImage.sprite != null; }
        protected override void Start() { base.Start(); RefreshShownValue(); }

        public void RefreshShownValue()
        {
            OptionData data = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)] : new OptionData();
            if (m_CaptionText != null) m_CaptionText.text = data.text ?? string.Empty;
            if (m_CaptionImage != null) { m_CaptionImage.sprite = data.image; m_CaptionImage.enabled = m_CaptionImage.sprite != null; }
        }

        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }

        public virtual void OnPointerClick(PointerEventData eventData) => Show();
        public virtual void OnSubmit(BaseEventData eventData) => Show();
        public virtual void OnCancel(BaseEventData eventData) => Hide();
        public void Show() { if (IsActive() && IsInteractable()) m_Expanded = true; }
        public void Hide() { m_Expanded = false; }
    }

    // Text entry: text (limited to characterLimit, single line unless multi-line), value-changed and
    // end-edit events; when focused it takes the typed characters from Input.inputString each frame
    // (backspace deletes, return ends the edit on a single-line field).
    public class InputField : Selectable, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private InputType m_InputType = InputType.Standard;
        [SerializeField] private char m_AsteriskChar = '*';
        [SerializeField] private CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] private LineType m_LineType = LineType.SingleLine;
        [SerializeField] private bool m_ReadOnly;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] protected string m_Text = string.Empty;
        private bool m_AllowInput, m_ShouldActivateNextUpdate;
        private int m_CaretPosition;
        private string m_OriginalText = string.Empty;

        protected InputField() { }
        public SubmitEvent onEndEdit { get => m_OnEndEdit ??= new SubmitEvent(); set => m_OnEndEdit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged ??= new OnChangeEvent(); set => m_OnValueChanged = value; }
        public OnValidateInput onValidateInput { get; set; }
        public bool isFocused => m_AllowInput;
        /// <summary>
        /// Only LateUpdate assigns this, and always false, because the typed-input loop has no
        /// Escape case, so the restore of the original text in DeactivateInputField never runs
        /// here; Unity sets it when Escape ends the edit.
        /// </summary>
        public bool wasCanceled { get; private set; }

        public string text { get => m_Text; set => SetText(value, true); }

        protected virtual void SetText(string value, bool sendCallback)
        {
            value ??= string.Empty;
            if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            if (m_CaretPosition > m_Text.Length) m_CaretPosition = m_Text.Length;
            UpdateLabel();
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }

        protected void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_ContentType == ContentType.Password || m_InputType == InputType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        protected override void OnEnable() { base.OnEnable(); UpdateLabel(); }
        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }

        public void ActivateInputField()
        {
            if (isFocused) return;
            // Unity ignores this call when the field has no text component with a font, or isn't
            // active and interactable; this stub queues focus regardless and checks only IsActive
            // and IsInteractable once LateUpdate applies it.
            m_ShouldActivateNextUpdate = true;
        }

        public void DeactivateInputField()
        {
            m_ShouldActivateNextUpdate = false;
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (wasCanceled) SetText(m_OriginalText, true);
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable() && !isFocused) m_ShouldActivateNextUpdate = true; }
        /// <summary>
        /// Empty in this stub; Unity processes key events here while the field is focused, whereas
        /// this stub takes its input in LateUpdate from Input.inputString.
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData) { }
        /// <summary>
        /// These drag handlers do nothing, and no text selection is kept; Unity's InputField
        /// selects text while dragging.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }

        protected virtual void LateUpdate()
        {
            if (m_ShouldActivateNextUpdate)
            {
                m_ShouldActivateNextUpdate = false;
                if (IsActive() && IsInteractable())
                {
                    m_AllowInput = true; wasCanceled = false; m_OriginalText = m_Text; m_CaretPosition = m_Text.Length;
                }
                return;
            }
            if (!m_AllowInput || m_ReadOnly) return;
            string typed = Input.inputString;
            if (string.IsNullOrEmpty(typed)) return;
            var sb = new StringBuilder(m_Text);
            int caret = Mathf.Clamp(m_CaretPosition, 0, sb.Length);
            bool end = false;
            foreach (char c0 in typed)
            {
                char c = c0;
                if (c == '\b') { if (caret > 0) { sb.Remove(caret - 1, 1); caret--; } continue; }
                if (c == '\n' || c == '\r')
                {
                    if (m_LineType != LineType.MultiLineNewline) { end = true; break; }
                    c = '\n';
                }
                if (m_CharacterLimit > 0 && sb.Length >= m_CharacterLimit) continue;
                if (onValidateInput != null) c = onValidateInput(sb.ToString(), caret, c);
                else c = Validate(sb.ToString(), caret, c);
                if (c == 0) continue;
                sb.Insert(caret++, c);
            }
            m_CaretPosition = caret;
            SetText(sb.ToString(), true);
            m_CaretPosition = Mathf.Min(caret, m_Text.Length);
            if (end) DeactivateInputField();
        }

        protected char Validate(string text, int pos, char ch)
        {
            switch (m_CharacterValidation)
            {
                // char.IsDigit also accepts digits from other scripts, such as Arabic-Indic ones;
                // Unity's Integer and Decimal checks take only '0' to '9'.
                case CharacterValidation.Integer: return char.IsDigit(ch) || (ch == '-' && pos == 0 && !text.Contains("-")) ? ch : (char)0;
                case CharacterValidation.Decimal: return char.IsDigit(ch) || (ch == '-' && pos == 0 && !text.Contains("-")) || (ch == '.' && !text.Contains(".")) ? ch : (char)0;
                // char.IsLetterOrDigit accepts any Unicode letter or digit; Unity's Alphanumeric
                // check takes only ASCII letters and digits.
                case CharacterValidation.Alphanumeric: return char.IsLetterOrDigit(ch) ? ch : (char)0;
                // Letters pass unchanged here; Unity's Name validation also capitalises the first
                // letter of each word, lower-cases the rest and rejects repeated spaces or a
                // second apostrophe.
                case CharacterValidation.Name: return char.IsLetter(ch) || ch == ' ' || ch == '\'' || ch == '-' ? ch : (char)0;
                // Any number of '@' and '.' pass here, in any order; Unity's email validation
                // accepts '@' only once and no two dots in a row.
                case CharacterValidation.EmailAddress: return char.IsLetterOrDigit(ch) || "@.!#$%&'*+-/=?^_`{|}~".IndexOf(ch) >= 0 ? ch : (char)0;
                default: return ch;
            }
        }
    }
}

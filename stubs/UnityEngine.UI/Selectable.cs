// Stand-in for UnityEngine.UI selectables (Selectable, Navigation, ColorBlock, Button, Toggle, ToggleGroup), written from the game's callers.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation : IEquatable<Navigation>
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        [SerializeField] private Mode m_Mode;
        [SerializeField] private bool m_WrapAround;
        [SerializeField] private Selectable m_SelectOnUp, m_SelectOnDown, m_SelectOnLeft, m_SelectOnRight;

        public Mode mode { get => m_Mode; set => m_Mode = value; }
        public bool wrapAround { get => m_WrapAround; set => m_WrapAround = value; }
        public Selectable selectOnUp { get => m_SelectOnUp; set => m_SelectOnUp = value; }
        public Selectable selectOnDown { get => m_SelectOnDown; set => m_SelectOnDown = value; }
        public Selectable selectOnLeft { get => m_SelectOnLeft; set => m_SelectOnLeft = value; }
        public Selectable selectOnRight { get => m_SelectOnRight; set => m_SelectOnRight = value; }
        public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic, m_WrapAround = false };

        public bool Equals(Navigation other) => mode == other.mode && wrapAround == other.wrapAround && selectOnUp == other.selectOnUp
            && selectOnDown == other.selectOnDown && selectOnLeft == other.selectOnLeft && selectOnRight == other.selectOnRight;
    }

    [Serializable]
    public struct ColorBlock : IEquatable<ColorBlock>
    {
        [SerializeField] private Color m_NormalColor, m_HighlightedColor, m_PressedColor, m_SelectedColor, m_DisabledColor;
        [SerializeField] private float m_ColorMultiplier, m_FadeDuration;
        public Color normalColor { get => m_NormalColor; set => m_NormalColor = value; }
        public Color highlightedColor { get => m_HighlightedColor; set => m_HighlightedColor = value; }
        public Color pressedColor { get => m_PressedColor; set => m_PressedColor = value; }
        public Color selectedColor { get => m_SelectedColor; set => m_SelectedColor = value; }
        public Color disabledColor { get => m_DisabledColor; set => m_DisabledColor = value; }
        public float colorMultiplier { get => m_ColorMultiplier; set => m_ColorMultiplier = value; }
        public float fadeDuration { get => m_FadeDuration; set => m_FadeDuration = value; }
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            m_NormalColor = new Color(1f, 1f, 1f, 1f),
            m_HighlightedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f),
            m_PressedColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 1f),
            m_SelectedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f),
            m_DisabledColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 128f / 255f),
            m_ColorMultiplier = 1f,
            m_FadeDuration = 0.1f,
        };
        public bool Equals(ColorBlock o) => normalColor == o.normalColor && highlightedColor == o.highlightedColor && pressedColor == o.pressedColor
            && selectedColor == o.selectedColor && disabledColor == o.disabledColor && colorMultiplier == o.colorMultiplier && fadeDuration == o.fadeDuration;
    }

    // Interactable state (own flag and parent CanvasGroups), selection through the EventSystem, and
    // navigation: explicit links, or the nearest interactable selectable in that direction by position.
    [DisallowMultipleComponent]
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }
        protected enum SelectionState { Normal = 0, Highlighted = 1, Pressed = 2, Selected = 3, Disabled = 4 }

        protected static Selectable[] s_Selectables = new Selectable[10];
        protected static int s_SelectableCount = 0;

        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;
        [NonSerialized] private int m_CurrentIndex = -1;
        private bool isPointerInside, isPointerDown, hasSelection;

        /// <summary>
        /// Both setters call OnSetProperty even when the new value equals the old one. Unity
        /// refreshes the state only when the value actually changes.
        /// </summary>
        public Navigation navigation { get => m_Navigation; set { m_Navigation = value; OnSetProperty(); } }
        public ColorBlock colors { get => m_Colors; set { m_Colors = value; OnSetProperty(); } }
        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
                OnSetProperty();
            }
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                if (isPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        protected Selectable() { }

        private bool GroupsAllowInteraction()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (g == null) continue;
                    if (g.enabled && !g.interactable) return false;
                    if (g.ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            return true;
        }

        public virtual bool IsInteractable() => m_Interactable && GroupsAllowInteraction();

        protected override void Awake() { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }

        protected override void OnEnable()
        {
            base.OnEnable();
            // (a clone may carry its original's index, so the slot itself is checked)
            if (m_CurrentIndex < 0 || m_CurrentIndex >= s_SelectableCount || s_Selectables[m_CurrentIndex] != this)
            {
                if (s_SelectableCount == s_Selectables.Length) Array.Resize(ref s_Selectables, s_Selectables.Length * 2);
                m_CurrentIndex = s_SelectableCount;
                s_Selectables[s_SelectableCount++] = this;
            }
            hasSelection = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
            isPointerDown = false; isPointerInside = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            if (m_CurrentIndex >= 0 && m_CurrentIndex < s_SelectableCount && s_Selectables[m_CurrentIndex] == this)
            {
                s_SelectableCount--;
                s_Selectables[m_CurrentIndex] = s_Selectables[s_SelectableCount];
                s_Selectables[m_CurrentIndex].m_CurrentIndex = m_CurrentIndex;
                s_Selectables[s_SelectableCount] = null;
            }
            m_CurrentIndex = -1;
            InstantClearState();
            base.OnDisable();
        }

        /// <summary>
        /// Only a ColorTint target is reset here, to white. Unity also clears a SpriteSwap sprite
        /// and sets the normal trigger for an Animation transition.
        /// </summary>
        protected virtual void InstantClearState()
        {
            isPointerInside = false; isPointerDown = false; hasSelection = false;
            if (m_Transition == Transition.ColorTint && m_TargetGraphic != null) m_TargetGraphic.CrossFadeColor(Color.white, 0f, true, true);
        }

        /// <summary>
        /// This stub applies a property change instantly, and only while the component is active
        /// and enabled. At runtime Unity fades to the new state over the color block's fadeDuration
        /// instead.
        /// </summary>
        private void OnSetProperty() { if (isActiveAndEnabled) DoStateTransition(currentSelectionState, true); }

        /// <summary>
        /// In this stub only ColorTint has any effect. SpriteSwap and Animation return without
        /// doing anything, whereas Unity swaps the target image's sprite or sets the state's
        /// Animator trigger.
        /// </summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (m_Transition != Transition.ColorTint || m_TargetGraphic == null) return;
            Color c;
            switch (state)
            {
                case SelectionState.Highlighted: c = m_Colors.highlightedColor; break;
                case SelectionState.Pressed: c = m_Colors.pressedColor; break;
                case SelectionState.Selected: c = m_Colors.selectedColor; break;
                case SelectionState.Disabled: c = m_Colors.disabledColor; break;
                default: c = m_Colors.normalColor; break;
            }
            m_TargetGraphic.CrossFadeColor(c * m_Colors.colorMultiplier, instant ? 0f : m_Colors.fadeDuration, true, true);
        }

        private void EvaluateAndTransitionToSelectionState() { if (IsActive() && IsInteractable()) DoStateTransition(currentSelectionState, false); }

        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            Vector3 localDir = Quaternion.Inverse(transform.rotation) * dir;
            Vector3 pos = transform.TransformPoint(GetPointOnRectEdge(transform as RectTransform, new Vector2(localDir.x, localDir.y)));
            float maxScore = float.NegativeInfinity, maxFurthestScore = float.NegativeInfinity;
            bool wantsWrapAround = navigation.wrapAround && (m_Navigation.mode == Navigation.Mode.Vertical || m_Navigation.mode == Navigation.Mode.Horizontal);
            Selectable bestPick = null, bestFurthestPick = null;
            for (int i = 0; i < s_SelectableCount; i++)
            {
                Selectable sel = s_Selectables[i];
                if (sel == this || sel == null) continue;
                if (!sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
                RectTransform selRect = sel.transform as RectTransform;
                Vector3 selCenter = selRect != null ? (Vector3)selRect.rect.center : Vector3.zero;
                Vector3 myVector = sel.transform.TransformPoint(selCenter) - pos;
                float dot = Vector3.Dot(dir, myVector);
                if (wantsWrapAround && dot < 0f)
                {
                    float furthestScore = -dot * myVector.sqrMagnitude;
                    if (furthestScore > maxFurthestScore) { maxFurthestScore = furthestScore; bestFurthestPick = sel; }
                    continue;
                }
                if (dot <= 0f) continue;
                float score = dot / myVector.sqrMagnitude;
                if (score > maxScore) { maxScore = score; bestPick = sel; }
            }
            if (wantsWrapAround && bestPick == null) return bestFurthestPick;
            return bestPick;
        }

        private static Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 dir)
        {
            if (rect == null) return Vector3.zero;
            if (dir != Vector2.zero) dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
            Rect r = rect.rect;
            Vector2 p = r.center + Vector2.Scale(r.size, dir * 0.5f);
            return new Vector3(p.x, p.y, 0f);
        }

        public virtual Selectable FindSelectableOnLeft()
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return m_Navigation.selectOnLeft;
            if ((m_Navigation.mode & Navigation.Mode.Horizontal) != 0) return FindSelectable(transform.rotation * Vector3.left);
            return null;
        }
        public virtual Selectable FindSelectableOnRight()
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return m_Navigation.selectOnRight;
            if ((m_Navigation.mode & Navigation.Mode.Horizontal) != 0) return FindSelectable(transform.rotation * Vector3.right);
            return null;
        }
        public virtual Selectable FindSelectableOnUp()
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return m_Navigation.selectOnUp;
            if ((m_Navigation.mode & Navigation.Mode.Vertical) != 0) return FindSelectable(transform.rotation * Vector3.up);
            return null;
        }
        public virtual Selectable FindSelectableOnDown()
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return m_Navigation.selectOnDown;
            if ((m_Navigation.mode & Navigation.Mode.Vertical) != 0) return FindSelectable(transform.rotation * Vector3.down);
            return null;
        }

        private void Navigate(AxisEventData eventData, Selectable sel)
        {
            if (sel != null && sel.IsActive()) eventData.selectedObject = sel.gameObject;
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: Navigate(eventData, FindSelectableOnRight()); break;
                case MoveDirection.Up: Navigate(eventData, FindSelectableOnUp()); break;
                case MoveDirection.Left: Navigate(eventData, FindSelectableOnLeft()); break;
                case MoveDirection.Down: Navigate(eventData, FindSelectableOnDown()); break;
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
            EvaluateAndTransitionToSelectionState();
        }
        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
            EvaluateAndTransitionToSelectionState();
        }
        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; EvaluateAndTransitionToSelectionState(); }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; EvaluateAndTransitionToSelectionState(); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; EvaluateAndTransitionToSelectionState(); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; EvaluateAndTransitionToSelectionState(); }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick ??= new ButtonClickedEvent(); set => m_OnClick = value; }

        protected Button() { }

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        /// <summary>
        /// Here the pressed tint is applied instantly and then at once starts fading back to the
        /// current state. Unity fades into the pressed tint and only returns to the current state
        /// after fadeDuration has passed, using a coroutine.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
            if (!IsActive() || !IsInteractable()) return;
            DoStateTransition(SelectionState.Pressed, true);
            DoStateTransition(currentSelectionState, false);
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ToggleTransition { None = 0, Fade = 1 }
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public Graphic graphic;
        [SerializeField] private ToggleGroup m_Group;
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] private bool m_IsOn;

        protected Toggle() { }
        public bool isOn { get => m_IsOn; set => Set(value); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        protected override void OnEnable() { base.OnEnable(); SetToggleGroup(m_Group, false); PlayEffect(true); }
        protected override void OnDisable() { SetToggleGroup(null, false); base.OnDisable(); }

        private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
            if (newGroup != null && m_IsOn && IsActive()) newGroup.NotifyToggleOn(this);
        }

        private void Set(bool value, bool sendCallback = true)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            PlayEffect(toggleTransition == ToggleTransition.None);
            if (sendCallback) onValueChanged?.Invoke(m_IsOn);
        }

        private void PlayEffect(bool instant)
        {
            if (graphic == null) return;
            graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, instant ? 0f : 0.1f, true);
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            InternalToggle();
        }
        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    [DisallowMultipleComponent]
    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;
        protected List<Toggle> m_Toggles = new List<Toggle>();
        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

        protected ToggleGroup() { }

        protected override void Start() { EnsureValidState(); base.Start(); }
        protected override void OnEnable() { EnsureValidState(); base.OnEnable(); }

        private void ValidateToggleIsInGroup(Toggle toggle)
        {
            if (toggle == null || !m_Toggles.Contains(toggle))
                throw new ArgumentException(string.Format("Toggle {0} is not part of ToggleGroup {1}", toggle, this));
        }

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            ValidateToggleIsInGroup(toggle);
            foreach (Toggle t in m_Toggles.ToArray())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            }
        }

        public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }
        public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }

        public void EnsureValidState()
        {
            if (!allowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0)
            {
                m_Toggles[0].isOn = true;
                NotifyToggleOn(m_Toggles[0]);
            }
            Toggle first = null;
            foreach (Toggle t in m_Toggles.ToArray())
            {
                if (!t.isOn) continue;
                if (first == null) first = t; else t.SetIsOnWithoutNotify(false);
            }
        }

        public bool AnyTogglesOn() => m_Toggles.Find(x => x.isOn) != null;
    }
}

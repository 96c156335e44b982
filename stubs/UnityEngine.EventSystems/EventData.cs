// Stand-in for UnityEngine.EventSystems event data (BaseEventData, PointerEventData, AxisEventData, RaycastResult), written from the game's callers.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public enum MoveDirection { Left = 0, Up = 1, Right = 2, Down = 3, None = 4 }

    public abstract class AbstractEventData
    {
        /// <summary>
        /// Empty in this stub; Unity's Reset clears the event's used flag.
        /// </summary>
        public virtual void Reset() { }
    }

    public class BaseEventData : AbstractEventData
    {
        private readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public GameObject selectedObject
        {
            get => m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null;
            set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class AxisEventData : BaseEventData
    {
        public MoveDirection moveDir { get; set; }
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { moveDir = MoveDirection.None; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        private GameObject m_PointerPress;
        public GameObject pointerEnter { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public Vector2 position { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
        public Camera pressEventCamera => pointerPressRaycast.module != null ? pointerPressRaycast.module.eventCamera : null;
        public GameObject pointerPress
        {
            get => m_PointerPress;
            // Only stores the value; Unity's setter also moves the previous press into lastPress
            // when the value changes.
            set { m_PointerPress = value; }
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public override string ToString() => "<b>Position</b>: " + position + "\n<b>button</b>: " + button + "\n<b>pointerEnter</b>: " + pointerEnter + "\n<b>pointerPress</b>: " + pointerPress;
    }

    public struct RaycastResult
    {
        private GameObject m_GameObject;
        public GameObject gameObject { get => m_GameObject; set => m_GameObject = value; }
        public BaseRaycaster module;
        public float distance;
        public bool isValid => module != null && module.IsActive() && gameObject != null;
        public void Clear() { this = default; }
        public override string ToString() => isValid ? "Name: " + gameObject + "\nmodule: " + module + "\ndistance: " + distance : "";
    }
}

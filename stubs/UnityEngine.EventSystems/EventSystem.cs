// Stand-in for UnityEngine.EventSystems.EventSystem, input modules and raycasters, written from the game's callers.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    // Keeps the selection (sending OnDeselect/OnSelect), and each frame lets the first input module that
    // wants to run Process() its input. No UI raycasts are made: the pointer is over a GameObject only when the
    // host says so (pointerOverGameObject), and RaycastAll gives that object alone.
    [DisallowMultipleComponent]
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();
        public static EventSystem current
        {
            get
            {
                m_EventSystems.RemoveAll(e => e == null);
                return m_EventSystems.Count > 0 ? m_EventSystems[0] : null;
            }
            set
            {
                int index = m_EventSystems.IndexOf(value);
                if (index >= 0) { m_EventSystems.RemoveAt(index); m_EventSystems.Insert(0, value); }
            }
        }

        private List<BaseInputModule> m_SystemInputModules = new List<BaseInputModule>();
        private BaseInputModule m_CurrentInputModule;
        [SerializeField] private GameObject m_FirstSelected;
        [SerializeField] private bool m_sendNavigationEvents = true;
        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;
        private BaseEventData m_DummyData;

        // Set by the host to say which UI object the mouse is over (null: none).
        public GameObject pointerOverGameObject { get; set; }

        public bool sendNavigationEvents { get => m_sendNavigationEvents; set => m_sendNavigationEvents = value; }
        public BaseInputModule currentInputModule => m_CurrentInputModule;
        public GameObject firstSelectedGameObject { get => m_FirstSelected; set => m_FirstSelected = value; }
        public GameObject currentSelectedGameObject => m_CurrentSelected;
        public bool alreadySelecting => m_SelectionGuard;
        private BaseEventData baseEventDataCache => m_DummyData ??= new BaseEventData(this);

        public void UpdateModules()
        {
            m_SystemInputModules.Clear();
            foreach (BaseInputModule m in GetComponents<BaseInputModule>())
                if (m != null && m.IsActive()) m_SystemInputModules.Add(m);
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected) return;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally { m_SelectionGuard = false; }
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, baseEventDataCache);

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            if (pointerOverGameObject != null && pointerOverGameObject.activeInHierarchy)
                raycastResults.Add(new RaycastResult { gameObject = pointerOverGameObject });
        }

        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);
        public bool IsPointerOverGameObject(int pointerId)
        {
            GameObject over = pointerOverGameObject;
            if (over != null && over.activeInHierarchy) return true;
            return m_CurrentInputModule != null && m_CurrentInputModule.IsPointerOverGameObject(pointerId);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!m_EventSystems.Contains(this)) m_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            if (m_CurrentInputModule != null) { m_CurrentInputModule.DeactivateModule(); m_CurrentInputModule = null; }
            m_EventSystems.Remove(this);
            base.OnDisable();
        }

        private void TickModules()
        {
            foreach (BaseInputModule m in m_SystemInputModules)
                if (m != null) m.UpdateModule();
        }

        protected virtual void Update()
        {
            if (current != this) return;
            // These two calls are extra in this stub: Unity's EventSystem.Update neither sizes
            // canvases nor rebuilds the module list each frame. In Unity the list is refreshed
            // only when a module's OnEnable or OnDisable calls UpdateModules.
            UnityEngine.UI.UICanvasUpdate.SizeRootCanvases();
            UpdateModules();
            TickModules();

            bool changedModule = false;
            foreach (BaseInputModule module in m_SystemInputModules)
            {
                if (module.IsModuleSupported() && module.ShouldActivateModule())
                {
                    if (m_CurrentInputModule != module) { ChangeEventModule(module); changedModule = true; }
                    break;
                }
            }
            if (m_CurrentInputModule == null)
            {
                foreach (BaseInputModule module in m_SystemInputModules)
                    if (module.IsModuleSupported()) { ChangeEventModule(module); changedModule = true; break; }
            }
            if (!changedModule && m_CurrentInputModule != null) m_CurrentInputModule.Process();
        }

        private void ChangeEventModule(BaseInputModule module)
        {
            if (m_CurrentInputModule == module) return;
            if (m_CurrentInputModule != null) m_CurrentInputModule.DeactivateModule();
            if (module != null) module.ActivateModule();
            m_CurrentInputModule = module;
        }

        public override string ToString() => "<b>Selected:</b>" + currentSelectedGameObject;
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        private AxisEventData m_AxisEventData;
        private EventSystem m_EventSystem;
        private BaseEventData m_BaseEventData;
        protected EventSystem eventSystem => m_EventSystem != null ? m_EventSystem : (m_EventSystem = GetComponent<EventSystem>());

        protected override void OnEnable()
        {
            base.OnEnable();
            m_EventSystem = GetComponent<EventSystem>();
            if (m_EventSystem != null) m_EventSystem.UpdateModules();
        }

        protected override void OnDisable()
        {
            if (m_EventSystem != null) m_EventSystem.UpdateModules();
            base.OnDisable();
        }

        public abstract void Process();
        protected static MoveDirection DetermineMoveDirection(float x, float y, float deadZone)
        {
            if (new Vector2(x, y).sqrMagnitude < deadZone * deadZone) return MoveDirection.None;
            if (Mathf.Abs(x) > Mathf.Abs(y)) return x > 0 ? MoveDirection.Right : MoveDirection.Left;
            return y > 0 ? MoveDirection.Up : MoveDirection.Down;
        }

        protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
        {
            if (m_AxisEventData == null) m_AxisEventData = new AxisEventData(eventSystem);
            m_AxisEventData.Reset();
            m_AxisEventData.moveDir = DetermineMoveDirection(x, y, moveDeadZone);
            return m_AxisEventData;
        }

        protected virtual BaseEventData GetBaseEventData()
        {
            if (m_BaseEventData == null) m_BaseEventData = new BaseEventData(eventSystem);
            m_BaseEventData.Reset();
            return m_BaseEventData;
        }

        public virtual bool IsPointerOverGameObject(int pointerId) => false;
        public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;
        public virtual void DeactivateModule() { }
        public virtual void ActivateModule() { }
        public virtual void UpdateModule() { }
        public virtual bool IsModuleSupported() => true;
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract Camera eventCamera { get; }
        public override string ToString() => "Name: " + gameObject + "\neventCamera: " + eventCamera;
    }
}

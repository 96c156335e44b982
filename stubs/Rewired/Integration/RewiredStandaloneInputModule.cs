// Stand-in for Rewired.Integration.UnityUI.RewiredStandaloneInputModule (UI navigation driven by
// Rewired actions), in the game's modified form that also routes a player's navigation to its split-
// screen Viewport. Written from the game's callers.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rewired.Integration.UnityUI
{
    public class RewiredStandaloneInputModule : BaseInputModule
    {
        [SerializeField] int[] rewiredPlayerIds = { 0 };
        [SerializeField] bool useAllRewiredGamePlayers;
        [SerializeField] bool useRewiredSystemPlayer;
        [SerializeField] string m_HorizontalAxis = "UIHorizontal";
        [SerializeField] string m_VerticalAxis = "UIVertical";
        [SerializeField] string m_SubmitButton = "UISubmit";
        [SerializeField] string m_CancelButton = "UICancel";
        [SerializeField] float m_InputActionsPerSecond = 10f;
        [SerializeField] float m_RepeatDelay = 0.5f;
        /// <summary>
        /// In this stub the mouse and touch flags are only stored: Process handles no pointer or
        /// touch input, whereas Rewired's module raises pointer events from both.
        /// </summary>
        [SerializeField] bool m_allowMouseInput = true;
        [SerializeField] bool m_allowTouchInput = true;

        public int[] RewiredPlayerIds { get => (int[])rewiredPlayerIds.Clone(); set => rewiredPlayerIds = value == null ? new int[0] : (int[])value.Clone(); }
        public bool allowMouseInput { get => m_allowMouseInput; set => m_allowMouseInput = value; }
        public bool allowTouchInput { get => m_allowTouchInput; set => m_allowTouchInput = value; }

        // The game's addition: the player's Viewport (a game component with AcceptsMoveEvents,
        // MoveSelection, SubmitSelection, CancelSelection). While it accepts move events the
        // navigation goes to it instead of to the EventSystem's selected object.
        public Component Viewport { get; set; }

        MoveDirection _lastDir = MoveDirection.None;
        float _nextMoveTime;

        IEnumerable<Player> Players
        {
            get
            {
                IEnumerable<Player> list = useAllRewiredGamePlayers ? ReInput.players.Players
                    : rewiredPlayerIds.Select(id => ReInput.players.GetPlayer(id)).Where(p => p != null);
                return useRewiredSystemPlayer ? list.Concat(new[] { ReInput.players.SystemPlayer }) : list;
            }
        }

        public override void ActivateModule()
        {
            base.ActivateModule();
            GameObject toSelect = eventSystem.currentSelectedGameObject;
            if (toSelect == null) toSelect = eventSystem.firstSelectedGameObject;
            eventSystem.SetSelectedGameObject(toSelect, GetBaseEventData());
        }

        // Run by the EventSystem when this is its current module.
        public override void Process()
        {
            if (ViewportAcceptsMoves()) { Navigate(); return; }
            GameObject selected = eventSystem.currentSelectedGameObject;
            if (selected == null) return;
            ExecuteEvents.Execute(selected, GetBaseEventData(), ExecuteEvents.updateSelectedHandler);
            if (eventSystem.sendNavigationEvents) Navigate();
        }

        // Split screen: every enabled module with a viewport navigates its own players, even when the
        // EventSystem runs another module.
        void Update()
        {
            EventSystem es = eventSystem;
            if ((es == null || es.currentInputModule != this) && ViewportAcceptsMoves()) Navigate();
        }

        void Navigate()
        {
            float x = 0f, y = 0f;
            bool submit = false, cancel = false;
            foreach (Player p in Players)
            {
                float px = p.GetAxis(m_HorizontalAxis), py = p.GetAxis(m_VerticalAxis);
                if (Mathf.Abs(px) > Mathf.Abs(x)) x = px;
                if (Mathf.Abs(py) > Mathf.Abs(y)) y = py;
                submit |= p.GetButtonDown(m_SubmitButton);
                cancel |= p.GetButtonDown(m_CancelButton);
            }
            AxisEventData axis = GetAxisEventData(x, y, 0.6f);
            MoveDirection dir = axis.moveDir;
            float now = Time.unscaledTime;
            if (dir == MoveDirection.None) _lastDir = dir;
            else if (dir != _lastDir || now >= _nextMoveTime)
            {
                _nextMoveTime = now + (dir != _lastDir ? m_RepeatDelay : 1f / Mathf.Max(0.01f, m_InputActionsPerSecond));
                _lastDir = dir;
                Send("MoveSelection", axis, ExecuteEvents.moveHandler);
            }
            if (submit) Send("SubmitSelection", GetAxisEventData(0f, 0f, 0.6f), ExecuteEvents.submitHandler);
            if (cancel) Send("CancelSelection", GetAxisEventData(0f, 0f, 0.6f), ExecuteEvents.cancelHandler);
        }

        void Send<T>(string viewportMethod, BaseEventData data, ExecuteEvents.EventFunction<T> handler) where T : IEventSystemHandler
        {
            if (ViewportAcceptsMoves())
                Viewport.GetType().GetMethod(viewportMethod, BindingFlags.Public | BindingFlags.Instance)?.Invoke(Viewport, new object[] { data });
            else if (eventSystem != null && eventSystem.currentSelectedGameObject != null)
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, handler);
        }

        bool ViewportAcceptsMoves()
        {
            if (Viewport == null) return false;
            PropertyInfo p = Viewport.GetType().GetProperty("AcceptsMoveEvents", BindingFlags.Public | BindingFlags.Instance);
            return p != null && p.GetValue(Viewport) is bool b && b;
        }
    }
}

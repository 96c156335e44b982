// Stand-in for Rewired's InputMapper (listens for the next key, button or axis and binds it to an
// action in a controller map), written from the game's callers (InputRemapButton).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public sealed class InputMapper
    {
        public enum Status { Idle, Listening }

        public sealed class Context
        {
            public int actionId;
            public ControllerMap controllerMap;
            public AxisRange actionRange;
            public ActionElementMap actionElementMapToReplace;
        }

        public sealed class Options
        {
            public float timeout = 5f;
            public bool ignoreMouseXAxis = true;
            public bool ignoreMouseYAxis = true;
            public bool allowAxes = true;
            public bool allowButtons = true;
            public bool allowButtonsOnFullAxisAssignment = true;
            public bool checkForConflicts = true;
            public bool allowKeyboardModifierKeyAsPrimary;
            public bool allowKeyboardKeysWithModifiers = true;
        }

        public class EventData { }
        public sealed class InputMappedEventData : EventData { public ActionElementMap actionElementMap; }
        public sealed class StoppedEventData : EventData { }
        public sealed class CanceledEventData : EventData { }
        public sealed class TimedOutEventData : EventData { }
        public sealed class ErrorEventData : EventData { }
        public sealed class ConflictFoundEventData : EventData { }

        public static InputMapper Default { get; } = new InputMapper();

        public Options options { get; set; } = new Options();
        public Status status { get; private set; }
        public Context context { get; private set; }

        public event Action<InputMappedEventData> InputMappedEvent;
        public event Action<StoppedEventData> StoppedEvent;
        public event Action<CanceledEventData> CanceledEvent;
        public event Action<TimedOutEventData> TimedOutEvent;
        public event Action<ErrorEventData> ErrorEvent;
        public event Action<ConflictFoundEventData> ConflictFoundEvent;

        float _startTime;
        bool _awaitingConflictResponse;

        public bool Start(Context context)
        {
            if (status == Status.Listening) Stop();
            string error = context == null ? "no context" : context.controllerMap == null ? "no controller map"
                : ReInput.mapping.GetAction(context.actionId) == null ? "no action " + context.actionId : null;
            if (error != null)
            {
                ErrorEvent?.Invoke(new ErrorEventData());
                return false;
            }
            this.context = context;
            ReInput.EnsureUpdated();            // keys held before the start don't count: only new presses map
            status = Status.Listening;
            _awaitingConflictResponse = false;
            _startTime = Time.unscaledTime;
            ReInput.listening.Add(this);
            return true;
        }

        public void Stop()
        {
            if (status != Status.Listening) return;
            status = Status.Idle;
            _awaitingConflictResponse = false;
            ReInput.listening.Remove(this);
            StoppedEvent?.Invoke(new StoppedEventData());
        }

        public void Cancel()
        {
            if (status != Status.Listening) return;
            CanceledEvent?.Invoke(new CanceledEventData());
            Stop();
        }

        // Called by ReInput once a frame while listening.
        internal void Poll(float now)
        {
            if (status != Status.Listening) return;
            if (options.timeout > 0f && now - _startTime >= options.timeout)
            {
                TimedOutEvent?.Invoke(new TimedOutEventData());
                Stop();
                return;
            }
            if (_awaitingConflictResponse) return;
            ControllerMap map = context.controllerMap;
            // Keyboard and mouse are listened to together; the binding lands in the map of the device used.
            var sources = new List<(Controller, ControllerMap)>();
            if (map.controllerType == ControllerType.Joystick)
                sources.Add((ReInput.controllers.GetJoystick(map.controllerId), map));
            else
            {
                var other = map.controllerType == ControllerType.Keyboard ? ControllerType.Mouse : ControllerType.Keyboard;
                sources.Add((ReInput.controllers.GetController(map.controllerType, 0), map));
                sources.Add((ReInput.controllers.GetController(other, 0), map.player?.controllers.maps.GetMap(other, 0, map.categoryId, map.layoutId)));
            }
            foreach (var (controller, target) in sources)
            {
                if (controller == null || target == null) continue;
                if (TryDetect(controller, out ElementAssignment asg))
                {
                    Assign(target, asg);
                    return;
                }
            }
        }

        bool TryDetect(Controller c, out ElementAssignment asg)
        {
            asg = default;
            InputAction action = ReInput.mapping.GetAction(context.actionId);
            for (int i = 0; i < c.defs.Length; i++)
            {
                ElementDef e = c.defs[i];
                if (e.type == ControllerElementType.Button)
                {
                    if (!options.allowButtons || !c.ButtonDownAt(i)) continue;
                    if (context.actionRange == AxisRange.Full && action.type == InputActionType.Axis && !options.allowButtonsOnFullAxisAssignment) continue;
                    ModifierKeyFlags mods = ModifierKeyFlags.None;
                    if (c is Keyboard kb)
                    {
                        ModifierKeyFlags own = Keyboard.ModifierOf(e.keyCode);
                        if (own != ModifierKeyFlags.None && !options.allowKeyboardModifierKeyAsPrimary) continue;
                        if (options.allowKeyboardKeysWithModifiers) mods = kb.HeldModifiers() & ~own;
                    }
                    asg = ActionTable.MakeAssignment(e, context.actionId, context.actionRange == AxisRange.Full ? AxisRange.Positive : context.actionRange, action.type);
                    asg.modifierKeyFlags = mods;
                    return true;
                }
                if (!options.allowAxes || c is Mouse && (i == 0 && options.ignoreMouseXAxis || i == 1 && options.ignoreMouseYAxis)) continue;
                float v = c.cur[i], was = c.prev[i];
                bool wheel = c is Mouse;                          // wheel ticks are single-frame deltas
                if (Math.Abs(v) < (wheel ? 0.01f : 0.7f) || (!wheel && Math.Abs(was) >= 0.7f)) continue;
                asg = ActionTable.MakeAssignment(e, context.actionId, context.actionRange, action.type);
                if (asg.type == ElementAssignmentType.SplitAxis) asg.axisRange = v > 0 ? AxisRange.Positive : AxisRange.Negative;
                return true;
            }
            return false;
        }

        void Assign(ControllerMap target, ElementAssignment asg)
        {
            ActionElementMap replace = context.actionElementMapToReplace;
            asg.elementMapId = replace != null && target.ContainsElementMap(replace.id) ? replace.id : -1;
            if (options.checkForConflicts)
            {
                // Conflicts are searched for only among the target map's own bindings in this
                // stub, while Rewired's mapper also checks the player's other maps and, as its
                // options set, other players.
                var conflicts = target.maps.Where(m => m.id != asg.elementMapId && m.elementIdentifierId == asg.elementIdentifierId
                    && m.modifierKeyFlags == asg.modifierKeyFlags && (m.axisType != AxisType.Split || asg.type != ElementAssignmentType.SplitAxis || m.axisRange == asg.axisRange)).ToList();
                // The conflict event data here is empty and gives no way to answer, unlike
                // Rewired, whose handler replies with replace, add or cancel; once the flag below
                // is set, Poll detects nothing more and listening ends only by timeout, Stop or
                // Cancel.
                if (conflicts.Count > 0 && ConflictFoundEvent != null)
                {
                    _awaitingConflictResponse = true;
                    ConflictFoundEvent(new ConflictFoundEventData());
                    return;
                }
            }
            Finish(target, asg);
        }

        void Finish(ControllerMap target, ElementAssignment asg)
        {
            if (!target.ReplaceOrCreateElementMap(asg, out ActionElementMap aem))
            {
                ErrorEvent?.Invoke(new ErrorEventData());
                Stop();
                return;
            }
            InputMappedEvent?.Invoke(new InputMappedEventData { actionElementMap = aem });
            Stop();
        }
    }
}

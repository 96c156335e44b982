// Stand-in for Rewired's actions and controller maps (InputAction, InputCategory, ControllerMap,
// ActionElementMap), written from the game's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public class InputCategory
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
    }

    public class InputMapCategory : InputCategory { }

    public class InputAction
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
        public string descriptiveName { get; internal set; }
        public InputActionType type { get; internal set; }
        public string positiveDescriptiveName { get; internal set; }
        public string negativeDescriptiveName { get; internal set; }
        public override string ToString() => name;
    }

    public class ActionElementMap
    {
        public int id { get; internal set; }
        public int actionId { get; internal set; }
        public ControllerElementType elementType { get; internal set; }
        public int elementIdentifierId { get; internal set; }
        public string elementIdentifierName { get; internal set; }
        public AxisRange axisRange { get; internal set; }
        public AxisType axisType { get; internal set; }
        public Pole axisContribution { get; internal set; }
        public bool invert { get; set; }
        public KeyCode keyCode { get; internal set; }
        public ModifierKeyFlags modifierKeyFlags { get; internal set; }
        public bool enabled { get; set; } = true;
        public ControllerMap controllerMap { get; internal set; }

        // The half of an axis action this binding drives names it ("Move Left"), else the action's name.
        public string actionDescriptiveName
        {
            get
            {
                InputAction a = ReInput.mapping.GetAction(actionId);
                if (a == null) return null;
                if (a.type == InputActionType.Axis && axisType != AxisType.Normal)
                {
                    string half = axisContribution == Pole.Positive ? a.positiveDescriptiveName : a.negativeDescriptiveName;
                    if (!string.IsNullOrEmpty(half)) return half;
                }
                return a.descriptiveName;
            }
        }

        // Adds this binding's reading of controller c into the action's button sum or axis value.
        internal void Contribute(Controller c, Keyboard keyboard, ref float buttonSum, ref float axis)
        {
            float raw = c.ValueById(elementIdentifierId);
            if (elementType == ControllerElementType.Button)
            {
                if (raw <= 0.5f) return;
                if (modifierKeyFlags != ModifierKeyFlags.None && (keyboard == null || (keyboard.HeldModifiers() & modifierKeyFlags) != modifierKeyFlags)) return;
                buttonSum += axisContribution == Pole.Positive ? 1f : -1f;
                return;
            }
            float v;
            if (axisType == AxisType.Normal)
                v = invert ? -raw : raw;
            else
            {
                float m = axisRange == AxisRange.Negative ? Math.Max(0f, -raw) : axisRange == AxisRange.Positive ? Math.Max(0f, raw) : Math.Abs(raw);
                v = axisContribution == Pole.Positive ? m : -m;
            }
            if (Math.Abs(v) > Math.Abs(axis)) axis = v;
        }

        internal string Encode() => string.Join(",", ReInput.mapping.GetAction(actionId)?.name, (int)elementType, elementIdentifierId,
            (int)axisRange, (int)axisType, (int)axisContribution, invert ? 1 : 0, (int)keyCode, (int)modifierKeyFlags, enabled ? 1 : 0);
    }

    public class ControllerMap
    {
        static int _nextElementMapId;
        internal static int NewElementMapId() => ++_nextElementMapId;

        internal readonly List<ActionElementMap> maps = new List<ActionElementMap>();
        internal Player player;                  // owner; null for a map made by GetJoystickMapInstance

        internal ControllerMap(ControllerType type, int controllerId, int categoryId, int layoutId)
        {
            controllerType = type; this.controllerId = controllerId;
            this.categoryId = categoryId; this.layoutId = layoutId;
        }

        internal static ControllerMap Create(ControllerType type, int controllerId, int categoryId, int layoutId) =>
            type == ControllerType.Keyboard ? new KeyboardMap(controllerId, categoryId, layoutId)
            : type == ControllerType.Mouse ? (ControllerMap)new MouseMap(controllerId, categoryId, layoutId)
            : new JoystickMap(controllerId, categoryId, layoutId);

        public int categoryId { get; }
        public int layoutId { get; }
        public bool enabled { get; set; } = true;
        public ControllerType controllerType { get; }
        public int controllerId { get; internal set; }
        /// <summary>
        /// Every joystick map here reports the one host gamepad GUID, whatever joystick it belongs
        /// to; in Rewired this is the GUID of the hardware joystick definition the map was made
        /// for.
        /// </summary>
        public Guid hardwareGuid => controllerType == ControllerType.Joystick ? ReInput.HostGamepadGuid : Guid.Empty;

        public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId) => maps.Where(m => m.actionId == actionId).ToList();
        public bool ContainsElementMap(int elementMapId) => maps.Any(m => m.id == elementMapId);
        public ActionElementMap GetElementMap(int elementMapId) => maps.FirstOrDefault(m => m.id == elementMapId);

        public int GetElementMapsWithAction(string actionName, bool skipDisabledMaps, List<ActionElementMap> results) =>
            GetElementMapsWithAction(ReInput.ActionId(actionName), skipDisabledMaps, results);

        public int GetElementMapsWithAction(int actionId, bool skipDisabledMaps, List<ActionElementMap> results)
        {
            if (results == null) return 0;
            int n = 0;
            if (skipDisabledMaps && !enabled) return 0;
            foreach (var m in maps)
                if (m.actionId == actionId && (!skipDisabledMaps || m.enabled)) { results.Add(m); n++; }
            return n;
        }

        public ActionElementMap GetFirstElementMapWithAction(string actionName, bool skipDisabledMaps) =>
            GetFirstElementMapWithAction(ReInput.ActionId(actionName), skipDisabledMaps);

        public ActionElementMap GetFirstElementMapWithAction(int actionId, bool skipDisabledMaps)
        {
            var list = new List<ActionElementMap>();
            return GetElementMapsWithAction(actionId, skipDisabledMaps, list) > 0 ? list[0] : null;
        }

        public bool DeleteElementMap(int elementMapId) => maps.RemoveAll(m => m.id == elementMapId) > 0;

        public bool ReplaceOrCreateElementMap(ElementAssignment assignment) => ReplaceOrCreateElementMap(assignment, out _);

        // Replaces the element map assignment.elementMapId (keeping its id) or adds a new one.
        public bool ReplaceOrCreateElementMap(ElementAssignment assignment, out ActionElementMap result)
        {
            result = null;
            ElementDef[] defs = ElementDefs.For(controllerType);
            int elementId = controllerType == ControllerType.Keyboard && assignment.keyboardKey != KeyCode.None
                ? (int)assignment.keyboardKey : assignment.elementIdentifierId;
            int index = ElementDefs.IndexOf(defs, elementId);
            if (index < 0 || ReInput.mapping.GetAction(assignment.actionId) == null) return false;
            ElementDef e = defs[index];
            bool split = assignment.type == ElementAssignmentType.SplitAxis;
            result = GetElementMap(assignment.elementMapId);
            if (result == null)
            {
                result = new ActionElementMap { id = NewElementMapId(), controllerMap = this };
                maps.Add(result);
            }
            result.actionId = assignment.actionId;
            result.elementType = e.type;
            result.elementIdentifierId = e.id;
            result.elementIdentifierName = e.name;
            result.keyCode = e.keyCode;
            result.axisContribution = assignment.axisContribution;
            result.modifierKeyFlags = controllerType == ControllerType.Keyboard ? assignment.modifierKeyFlags : ModifierKeyFlags.None;
            result.invert = assignment.invert;
            result.axisType = e.type == ControllerElementType.Button ? AxisType.None : split ? AxisType.Split : AxisType.Normal;
            result.axisRange = e.type == ControllerElementType.Button ? AxisRange.Positive : split ? assignment.axisRange : AxisRange.Full;
            result.enabled = true;
            return true;
        }

        internal void LoadDefaults()
        {
            maps.Clear();
            foreach (var a in ActionTable.DefaultAssignments(controllerType, categoryId)) ReplaceOrCreateElementMap(a);
        }

        // One line of text per map: the element maps split by '|' (see ActionElementMap.Encode).
        internal string Encode() => string.Join("|", maps.Select(m => m.Encode()));

        internal void Decode(string text)
        {
            maps.Clear();
            if (string.IsNullOrEmpty(text)) return;
            foreach (string item in text.Split('|'))
            {
                string[] f = item.Split(',');
                if (f.Length < 10) continue;
                int action = ReInput.ActionId(f[0]);
                if (action < 0) continue;
                var axisType = (AxisType)int.Parse(f[4]);
                var asg = new ElementAssignment
                {
                    actionId = action,
                    elementIdentifierId = int.Parse(f[2]),
                    axisRange = (AxisRange)int.Parse(f[3]),
                    type = axisType == AxisType.Split ? ElementAssignmentType.SplitAxis : axisType == AxisType.Normal ? ElementAssignmentType.FullAxis : ElementAssignmentType.Button,
                    axisContribution = (Pole)int.Parse(f[5]),
                    invert = f[6] == "1",
                    keyboardKey = (KeyCode)int.Parse(f[7]),
                    modifierKeyFlags = (ModifierKeyFlags)int.Parse(f[8]),
                };
                if (ReplaceOrCreateElementMap(asg, out var aem)) aem.enabled = f[9] == "1";
            }
        }
    }

    public sealed class KeyboardMap : ControllerMap
    {
        internal KeyboardMap(int controllerId, int categoryId, int layoutId) : base(ControllerType.Keyboard, controllerId, categoryId, layoutId) { }
    }

    public sealed class MouseMap : ControllerMap
    {
        internal MouseMap(int controllerId, int categoryId, int layoutId) : base(ControllerType.Mouse, controllerId, categoryId, layoutId) { }
    }

    public sealed class JoystickMap : ControllerMap
    {
        internal JoystickMap(int controllerId, int categoryId, int layoutId) : base(ControllerType.Joystick, controllerId, categoryId, layoutId) { }
    }
}

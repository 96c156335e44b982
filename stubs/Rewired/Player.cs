// Stand-in for Rewired's Player (actions read per player, its controllers and controller maps),
// written from the game's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        // Per action: this frame's and last frame's value, plus timing for repeat / double press.
        internal float[] value, prevValue;
        float[] pressStart, lastDown, nextRepeat;
        bool[] repeatNow, doubleNow;
        // Scratch used while evaluating a frame.
        float[] _btn, _axis;
        bool[] _inAny, _inEnabled;

        internal Player(int id, string name)
        {
            this.id = id; this.name = name;
            int n = ActionTable.Actions.Length;
            value = new float[n]; prevValue = new float[n]; pressStart = new float[n]; lastDown = new float[n];
            nextRepeat = new float[n]; repeatNow = new bool[n]; doubleNow = new bool[n];
            _btn = new float[n]; _axis = new float[n]; _inAny = new bool[n]; _inEnabled = new bool[n];
            for (int i = 0; i < n; i++) lastDown[i] = float.NegativeInfinity;
            controllers = new ControllerHelper(this);
        }

        public int id { get; }
        public string name { get; set; }
        public bool isPlaying { get; set; } = true;
        public ControllerHelper controllers { get; }
        public override string ToString() => name;

        // ---- Reading actions ----
        const float ButtonThreshold = 0.5f, RepeatDelay = 0.5f, RepeatRate = 10f, DoublePressTime = 0.3f;

        int Index(string actionName) { ReInput.EnsureUpdated(); return ReInput.ActionId(actionName, true); }
        int Index(int actionId) { ReInput.EnsureUpdated(); return actionId >= 0 && actionId < value.Length ? actionId : -1; }
        bool Held(int a) => a >= 0 && value[a] > ButtonThreshold;
        bool WasHeld(int a) => a >= 0 && prevValue[a] > ButtonThreshold;

        public bool GetButton(string actionName) => Held(Index(actionName));
        public bool GetButtonDown(string actionName) { int a = Index(actionName); return Held(a) && !WasHeld(a); }
        public bool GetButtonUp(string actionName) { int a = Index(actionName); return !Held(a) && WasHeld(a); }
        /// <summary>
        /// Repeat timing is fixed in this stub (the first repeat 0.5 s after the press, then one
        /// every 0.1 s at 10 per second), unlike Rewired, where the delay and rate come from the
        /// action's Input Behavior.
        /// </summary>
        public bool GetButtonRepeating(string actionName) { int a = Index(actionName); return a >= 0 && repeatNow[a]; }

        /// <summary>
        /// The value is the strongest binding's raw reading this frame, with no Input Behavior
        /// sensitivity or digital-axis gravity, so a key bound to an axis jumps straight to 1 or -1
        /// here, unlike Rewired's default smoothed digital axis.
        /// </summary>
        public float GetAxis(string actionName) { int a = Index(actionName); return a < 0 ? 0f : value[a]; }
        public bool GetAnyButtonDown() => AnyButton(a => Held(a) && !WasHeld(a));

        bool AnyButton(Func<int, bool> test)
        {
            ReInput.EnsureUpdated();
            for (int a = 0; a < value.Length; a++)
                if (ActionTable.Actions[a].Type == InputActionType.Button && test(a)) return true;
            return false;
        }

        // ---- One frame (called by ReInput's tick) ----
        internal void Evaluate(float now, IEnumerable<HostFeed> feeds)
        {
            int n = value.Length;
            Array.Clear(_btn, 0, n); Array.Clear(_axis, 0, n); Array.Clear(_inAny, 0, n); Array.Clear(_inEnabled, 0, n);
            Keyboard kb = controllers.hasKeyboard ? ReInput.controllers.Keyboard : null;
            foreach (ControllerMap map in controllers.maps.all)
            {
                Controller c = controllers.Owned(map.controllerType, map.controllerId);
                foreach (ActionElementMap aem in map.maps)
                {
                    int a = aem.actionId;
                    _inAny[a] = true;
                    if (!map.enabled) continue;
                    _inEnabled[a] = true;
                    if (c != null && aem.enabled && c.enabled) aem.Contribute(c, kb, ref _btn[a], ref _axis[a]);
                }
            }
            // Host-fed actions act like a bound element: they count unless every map binding the action is disabled.
            foreach (HostFeed f in feeds)
            {
                int a = f.action;
                if (_inAny[a] && !_inEnabled[a]) continue;
                if (f.kind == HostFeed.Kind.Axis) { if (Math.Abs(f.value) > Math.Abs(_axis[a])) _axis[a] = f.value; }
                else _btn[a] += 1f;
            }
            for (int a = 0; a < n; a++)
            {
                float b = Mathf.Clamp(_btn[a], -1f, 1f);
                float v = Math.Abs(_axis[a]) >= Math.Abs(b) ? _axis[a] : b;
                if (ActionTable.Actions[a].Type == InputActionType.Button) v = Math.Max(0f, v);
                prevValue[a] = value[a];
                value[a] = v;
                bool held = v > ButtonThreshold, was = prevValue[a] > ButtonThreshold;
                repeatNow[a] = doubleNow[a] = false;
                if (held && !was)
                {
                    doubleNow[a] = now - lastDown[a] <= DoublePressTime;
                    lastDown[a] = pressStart[a] = now;
                    nextRepeat[a] = now + RepeatDelay;
                    repeatNow[a] = true;
                }
                else if (held && now >= nextRepeat[a])
                {
                    repeatNow[a] = true;
                    nextRepeat[a] = Math.Max(nextRepeat[a] + 1f / RepeatRate, now);
                }
            }
        }

        // ---- Controllers ----
        public sealed class ControllerHelper
        {
            readonly Player _player;
            internal readonly List<Joystick> joysticks = new List<Joystick>();
            internal Controller lastActive;
            internal readonly Dictionary<ControllerType, Controller> lastActiveOfType = new Dictionary<ControllerType, Controller>();
            event PlayerActiveControllerChangedDelegate _lastActiveChanged;

            internal ControllerHelper(Player p) { _player = p; maps = new MapHelper(p); }

            public MapHelper maps { get; }
            public bool hasKeyboard { get; set; }
            public bool hasMouse { get; set; }
            public int joystickCount => joysticks.Count;
            public IList<Joystick> Joysticks => joysticks.AsReadOnly();
            public Keyboard Keyboard => hasKeyboard ? ReInput.controllers.Keyboard : null;
            public Mouse Mouse => hasMouse ? ReInput.controllers.Mouse : null;

            public IEnumerable<Controller> Controllers
            {
                get
                {
                    if (hasKeyboard) yield return ReInput.controllers.Keyboard;
                    if (hasMouse) yield return ReInput.controllers.Mouse;
                    foreach (var j in joysticks.ToArray()) yield return j;
                }
            }

            internal Controller Owned(ControllerType type, int controllerId)
            {
                switch (type)
                {
                    case ControllerType.Keyboard: return Keyboard;
                    case ControllerType.Mouse: return Mouse;
                    case ControllerType.Joystick: return joysticks.FirstOrDefault(j => j.id == controllerId);
                    default: return null;
                }
            }

            public bool ContainsController(Controller controller) => controller != null && Controllers.Contains(controller);

            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (controller == null) return;
                if (removeFromOtherPlayers)
                    foreach (Player other in ReInput.players.AllPlayers)
                        if (other != _player) other.controllers.RemoveController(controller);
                switch (controller)
                {
                    case Keyboard _: hasKeyboard = true; break;
                    case Mouse _: hasMouse = true; break;
                    case Joystick j:
                        if (joysticks.Contains(j)) return;
                        joysticks.Add(j);
                        maps.CreateJoystickMaps(j.id);
                        ReInput.dataStore?.LoadControllerData(_player.id, ControllerType.Joystick, j.id);
                        break;
                }
            }

            public bool RemoveController(Controller controller)
            {
                switch (controller)
                {
                    case Keyboard _: { bool had = hasKeyboard; hasKeyboard = false; return had; }
                    case Mouse _: { bool had = hasMouse; hasMouse = false; return had; }
                    case Joystick j:
                        if (!joysticks.Remove(j)) return false;
                        maps.all.RemoveAll(m => m.controllerType == ControllerType.Joystick && m.controllerId == j.id);
                        if (lastActive == j) lastActive = null;
                        if (lastActiveOfType.TryGetValue(ControllerType.Joystick, out var lj) && lj == j) lastActiveOfType.Remove(ControllerType.Joystick);
                        return true;
                }
                return false;
            }

            public Controller GetLastActiveController() { ReInput.EnsureUpdated(); return lastActive; }

            public Controller GetLastActiveController(ControllerType type)
            {
                ReInput.EnsureUpdated();
                return lastActiveOfType.TryGetValue(type, out var c) ? c : null;
            }

            public void AddLastActiveControllerChangedDelegate(PlayerActiveControllerChangedDelegate callback) => _lastActiveChanged += callback;

            // Called each frame: a controller that just became active wins, else the current one
            // while it stays active, else the first active one.
            internal void UpdateLastActive(List<Controller> active, HashSet<Controller> fresh)
            {
                Controller pick = null;
                int Rank(Controller c) => fresh.Contains(c) ? 2 : c == lastActive ? 1 : 0;
                foreach (Controller c in active)
                {
                    if (!ContainsController(c)) continue;
                    lastActiveOfType[c.type] = c;
                    if (pick == null || Rank(c) > Rank(pick)) pick = c;
                }
                if (pick != null && pick != lastActive)
                {
                    lastActive = pick;
                    _lastActiveChanged?.Invoke(_player, pick);
                }
            }
        }

        // ---- Controller maps ----
        public sealed class MapHelper
        {
            readonly Player _player;
            internal readonly List<ControllerMap> all = new List<ControllerMap>();
            readonly Dictionary<int, bool> _categoryEnabled = new Dictionary<int, bool>();

            internal MapHelper(Player p)
            {
                _player = p;
                LoadDefaultMaps(ControllerType.Keyboard);
                LoadDefaultMaps(ControllerType.Mouse);
            }

            bool CategoryEnabled(int categoryId) => !_categoryEnabled.TryGetValue(categoryId, out bool on) || on;

            ControllerMap NewMap(ControllerType type, int controllerId, int categoryId)
            {
                // Every map made here uses layout 0, and each controller gets one map for every
                // category; in Rewired a player gets only the maps assigned to it in the Rewired
                // Editor, with their own layouts.
                var map = ControllerMap.Create(type, controllerId, categoryId, 0);
                map.player = _player;
                map.enabled = CategoryEnabled(categoryId);
                map.LoadDefaults();
                all.Add(map);
                return map;
            }

            internal void CreateJoystickMaps(int joystickId)
            {
                for (int c = 0; c < ActionTable.MapCategories.Length; c++) NewMap(ControllerType.Joystick, joystickId, c);
            }

            // Puts back the default maps of every controller of that type (keeping the enabled states).
            public void LoadDefaultMaps(ControllerType controllerType)
            {
                var ids = controllerType == ControllerType.Joystick
                    ? _player.controllers.joysticks.Select(j => j.id).ToList() : new List<int> { 0 };
                all.RemoveAll(m => m.controllerType == controllerType);
                foreach (int id in ids)
                    for (int c = 0; c < ActionTable.MapCategories.Length; c++) NewMap(controllerType, id, c);
            }

            public IEnumerable<ControllerMap> GetAllMaps() => all.ToList();
            public IList<ControllerMap> GetMaps(ControllerType controllerType, int controllerId) =>
                all.Where(m => m.controllerType == controllerType && m.controllerId == controllerId).ToList();
            public IList<ControllerMap> GetMaps(Controller controller) => controller == null ? new List<ControllerMap>() : GetMaps(controller.type, controller.id);

            public ControllerMap GetMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId) =>
                all.FirstOrDefault(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryId == categoryId && m.layoutId == layoutId);

            public ControllerMap GetMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName) =>
                GetMap(controllerType, controllerId, ReInput.mapping.GetMapCategoryId(categoryName), ReInput.mapping.GetLayoutId(controllerType, layoutName));

            public void SetMapsEnabled(bool state, int categoryId)
            {
                _categoryEnabled[categoryId] = state;
                foreach (var m in all) if (m.categoryId == categoryId) m.enabled = state;
            }

            public void SetMapsEnabled(bool state, string categoryName) => SetMapsEnabled(state, ReInput.mapping.GetMapCategoryId(categoryName));

            public IEnumerable<ActionElementMap> ElementMapsWithAction(ControllerType controllerType, string actionName, bool skipDisabledMaps) =>
                WithAction(all.Where(m => m.controllerType == controllerType), ReInput.ActionId(actionName), skipDisabledMaps).ToList();

            public IEnumerable<ActionElementMap> ButtonMapsWithAction(ControllerType controllerType, string actionName, bool skipDisabledMaps) =>
                ElementMapsWithAction(controllerType, actionName, skipDisabledMaps).Where(m => m.elementType == ControllerElementType.Button).ToList();

            public int GetElementMapsWithAction(Controller controller, string actionName, bool skipDisabledMaps, List<ActionElementMap> results) =>
                GetElementMapsWithAction(controller, ReInput.ActionId(actionName), skipDisabledMaps, results);

            public int GetElementMapsWithAction(Controller controller, int actionId, bool skipDisabledMaps, List<ActionElementMap> results)
            {
                if (controller == null || results == null) return 0;
                int before = results.Count;
                results.AddRange(WithAction(GetMaps(controller), actionId, skipDisabledMaps));
                return results.Count - before;
            }

            public ActionElementMap GetFirstElementMapWithAction(Controller controller, string actionName, bool skipDisabledMaps)
            {
                var list = new List<ActionElementMap>();
                return GetElementMapsWithAction(controller, actionName, skipDisabledMaps, list) > 0 ? list[0] : null;
            }

            static IEnumerable<ActionElementMap> WithAction(IEnumerable<ControllerMap> maps, int actionId, bool skipDisabledMaps) =>
                maps.Where(m => !skipDisabledMaps || m.enabled).SelectMany(m => m.maps)
                    .Where(e => e.actionId == actionId && (!skipDisabledMaps || e.enabled));
        }
    }
}

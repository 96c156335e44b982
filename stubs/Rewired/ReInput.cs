// Stand-in for Rewired's ReInput (the input manager: players, controllers, actions, maps), written
// from the game's callers. Its state is brought up to date once per frame, on the first query of
// the frame or at HostEndFrame, from UnityEngine.Input (keyboard, mouse), the host-fed joysticks
// and the host-fed actions (HostPress / HostHold / HostSetAxis).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    internal sealed class HostFeed
    {
        public enum Kind { Pulse, Hold, Axis }
        public Player player;
        public int action;
        public Kind kind;
        public float value, seconds, start = -1f;
        public bool used;
    }

    public static class ReInput
    {
        public const int SystemPlayerId = 9999999;
        public const int PlayerCount = 8;
        // hardwareTypeGuid of every simulated joystick (one gamepad template); a new
        // Data.Mapping.HardwareJoystickMap carries it by default.
        public static readonly Guid HostGamepadGuid = new Guid("5a1f0c3e-7d42-4b6e-9c1a-2f8e6d0b4a71");

        static Dictionary<string, int> _actionIds;
        static List<InputAction> _actions;
        static List<InputMapCategory> _mapCategories;
        static List<InputCategory> _actionCategories;
        static List<Player> _players;
        static Player _system;
        static Keyboard _keyboard;
        static Mouse _mouse;
        static List<Joystick> _joysticks;
        static int _nextJoystickId;
        static Controller _lastActive;
        static HashSet<Controller> _wasActive;
        static List<HostFeed> _feeds;
        internal static List<InputMapper> listening;
        internal static Data.UserDataStore_PlayerPrefs dataStore;
        static int _stamp;
        static bool _dirty, _ticking;
        static readonly HashSet<string> _unknownWarned = new HashSet<string>();

        static ReInput() { HostReset(); }

        /// <summary>
        /// Fixed at true in this stub, whereas Rewired reports false until its Input Manager has
        /// initialized.
        /// </summary>
        public static bool isReady => true;
        public static PlayerHelper players { get; } = new PlayerHelper();
        public static ControllerHelper controllers { get; } = new ControllerHelper();
        public static MappingHelper mapping { get; } = new MappingHelper();
        public static ConfigHelper configuration { get; private set; }

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        /// <summary>
        /// Only ControllerConnectedEvent is ever raised here, by HostAttachJoystick; the
        /// pre-disconnect and disconnected events are never raised in this stub, whereas Rewired
        /// raises them when a joystick is removed.
        /// </summary>
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        // ---- Host side (host program and tests) ----

        // Back to the start state (for tests): fresh players with default maps, no joysticks, nothing
        // fed, no event subscribers.
        public static void HostReset()
        {
            ControllerConnectedEvent = ControllerPreDisconnectEvent = ControllerDisconnectedEvent = null;
            _actions = new List<InputAction>();
            _actionIds = new Dictionary<string, int>();
            _actionCategories = new List<InputCategory>();
            _mapCategories = new List<InputMapCategory>();
            for (int c = 0; c < ActionTable.MapCategories.Length; c++)
            {
                string n = ActionTable.MapCategories[c];
                _mapCategories.Add(new InputMapCategory { id = c, name = n });
                _actionCategories.Add(new InputCategory { id = c, name = n });
            }
            for (int i = 0; i < ActionTable.Actions.Length; i++)
            {
                ActionDef d = ActionTable.Actions[i];
                _actions.Add(new InputAction
                {
                    id = i, name = d.Name, descriptiveName = d.Name, type = d.Type, positiveDescriptiveName = d.Pos ?? "",
                    negativeDescriptiveName = d.Neg ?? "",
                });
                _actionIds[d.Name] = i;
            }
            configuration = new ConfigHelper();
            _keyboard = new Keyboard();
            _mouse = new Mouse();
            _joysticks = new List<Joystick>();
            _nextJoystickId = 0;
            _lastActive = null;
            _wasActive = new HashSet<Controller>();
            _feeds = new List<HostFeed>();
            listening = new List<InputMapper>();
            _players = new List<Player>();
            for (int i = 0; i < PlayerCount; i++) _players.Add(new Player(i, "Player" + i));
            _system = new Player(SystemPlayerId, "System");
            foreach (Player p in new[] { _players[0], _system }) p.controllers.hasKeyboard = p.controllers.hasMouse = true;
            _stamp = int.MinValue;
            _dirty = true;
        }

        // The action pressed for one frame (player: 0..7, or SystemPlayerId / -1). A feed reaches the
        // system player too when the fed player has the keyboard, as the two share it.
        public static void HostPress(string action, int player = 0) => AddFeed(action, player, HostFeed.Kind.Pulse, 1f, 0f);

        public static void HostHold(string action, float seconds, int player = 0) => AddFeed(action, player, HostFeed.Kind.Hold, 1f, seconds);

        // The axis held at value until set again (0 releases it).
        public static void HostSetAxis(string action, float value, int player = 0)
        {
            Player p = HostPlayer(player);
            int a = ActionId(action, true);
            if (p == null || a < 0) return;
            _feeds.RemoveAll(f => f.kind == HostFeed.Kind.Axis && f.player == p && f.action == a);
            if (value != 0f) AddFeed(action, player, HostFeed.Kind.Axis, value, 0f);
        }

        static void AddFeed(string action, int player, HostFeed.Kind kind, float value, float seconds)
        {
            Player p = HostPlayer(player);
            int a = ActionId(action, true);
            if (p == null) Debug.LogWarning("Rewired: no player " + player);
            if (p == null || a < 0) return;
            _feeds.Add(new HostFeed { player = p, action = a, kind = kind, value = value, seconds = seconds });
        }

        static Player HostPlayer(int id) => id == -1 ? _system : players.GetPlayer(id);

        // Called by the frame loop after each frame: the frame's input is settled (so a press lasts
        // exactly one frame even if nothing read it) and the next query reads afresh.
        public static void HostEndFrame()
        {
            EnsureUpdated();
            _dirty = true;
        }

        // A gamepad joins: given to playerId (>= 0), else auto-assigned if configured, else left free.
        public static Joystick HostAttachJoystick(int playerId = -1)
        {
            var j = new Joystick(_nextJoystickId++);
            _joysticks.Add(j);
            Player target = playerId >= 0 ? players.GetPlayer(playerId) : null;
            if (target == null && playerId < 0 && configuration.autoAssignJoysticks)
                target = _players.FirstOrDefault(p => p.isPlaying && p.controllers.joystickCount < configuration.maxJoysticksPerPlayer);
            target?.controllers.AddController(j, true);
            ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(j));
            return j;
        }

        // A joystick button pressed for one frame.
        public static void HostPressJoystickButton(int joystickId, string element = "A")
        {
            Joystick j = controllers.GetJoystick(joystickId);
            ElementDef e = j == null ? null : ElementDefs.Find(j.defs, element);
            if (e == null) { Debug.LogWarning("Rewired: no joystick " + joystickId + " element " + element); return; }
            j.pendingPulses.Add(ElementDefs.IndexOf(j.defs, e.id));
        }

        // ---- The frame update ----

        internal static void EnsureUpdated()
        {
            if (!_ticking && (_dirty || Time.frameCount != _stamp)) Tick();
        }

        static void Tick()
        {
            _ticking = true;
            _dirty = false;
            _stamp = Time.frameCount;
            try
            {
                float now = Time.unscaledTime;
                foreach (Joystick j in _joysticks)
                {
                    j.activePulses.Clear();
                    j.activePulses.AddRange(j.pendingPulses);
                    j.pendingPulses.Clear();
                }
                var all = controllers.Controllers.ToList();
                foreach (Controller c in all) c.Poll();

                var live = new List<HostFeed>();
                foreach (HostFeed f in _feeds.ToList())
                {
                    if (f.kind == HostFeed.Kind.Hold && f.start < 0f) f.start = now;
                    bool over = f.kind == HostFeed.Kind.Pulse ? f.used : f.kind == HostFeed.Kind.Hold && f.used && now - f.start >= f.seconds;
                    if (over) { _feeds.Remove(f); continue; }
                    f.used = true;
                    live.Add(f);
                }
                foreach (Player p in players.AllPlayers)
                    p.Evaluate(now, live.Where(f => f.player == p || p == _system && f.player.controllers.hasKeyboard));

                var active = all.Where(c => c.IsActive()).ToList();
                var fresh = new HashSet<Controller>(active.Where(c => !_wasActive.Contains(c)));
                _wasActive = new HashSet<Controller>(active);
                if (active.Count > 0 && (fresh.Count > 0 || !active.Contains(_lastActive)))
                    _lastActive = fresh.Count > 0 ? fresh.First() : active[0];
                foreach (Player p in players.AllPlayers) p.controllers.UpdateLastActive(active, fresh);

                foreach (InputMapper m in listening.ToList()) m.Poll(now);
            }
            finally { _ticking = false; }
        }

        internal static int ActionId(string name, bool warn = false)
        {
            if (name != null && _actionIds.TryGetValue(name, out int id)) return id;
            if (warn && _unknownWarned.Add(name ?? "<null>")) Debug.LogWarning("Rewired: no action named \"" + name + "\"");
            return -1;
        }

        // ---- Helpers reached through ReInput.players / controllers / mapping / configuration ----

        public sealed class PlayerHelper
        {
            public IList<Player> Players => _players.AsReadOnly();
            public IList<Player> AllPlayers => _players.Concat(new[] { _system }).ToList();
            public Player SystemPlayer => _system;
            public Player GetSystemPlayer() => _system;

            public Player GetPlayer(int playerId) =>
                playerId == SystemPlayerId ? _system : playerId >= 0 && playerId < _players.Count ? _players[playerId] : null;
        }

        public sealed class ControllerHelper
        {
            public Keyboard Keyboard => _keyboard;
            public Mouse Mouse => _mouse;
            public IList<Joystick> Joysticks => _joysticks.AsReadOnly();

            public IEnumerable<Controller> Controllers
            {
                get
                {
                    yield return _keyboard;
                    yield return _mouse;
                    foreach (Joystick j in _joysticks.ToArray()) yield return j;
                }
            }

            public Joystick GetJoystick(int joystickId) => _joysticks.FirstOrDefault(j => j.id == joystickId);

            public Controller GetController(ControllerType controllerType, int controllerId) =>
                controllerType == ControllerType.Keyboard ? _keyboard
                : controllerType == ControllerType.Mouse ? (Controller)_mouse
                : controllerType == ControllerType.Joystick ? GetJoystick(controllerId) : null;
        }

        public sealed class MappingHelper
        {
            public IList<InputAction> Actions => _actions.AsReadOnly();
            public IEnumerable<InputMapCategory> MapCategories => _mapCategories;

            public InputAction GetAction(string actionName) { int id = ActionId(actionName); return id < 0 ? null : _actions[id]; }
            public InputAction GetAction(int actionId) => actionId >= 0 && actionId < _actions.Count ? _actions[actionId] : null;

            // Category names are matched ignoring case (the game passes both "UI" and "ui").
            public InputMapCategory GetMapCategory(string name) =>
                _mapCategories.FirstOrDefault(c => string.Equals(c.name, name, StringComparison.OrdinalIgnoreCase));
            public InputMapCategory GetMapCategory(int id) => id >= 0 && id < _mapCategories.Count ? _mapCategories[id] : null;
            public int GetMapCategoryId(string name) => GetMapCategory(name)?.id ?? -1;

            public int GetLayoutId(ControllerType controllerType, string name) =>
                Array.FindIndex(ActionTable.Layouts, l => string.Equals(l, name, StringComparison.OrdinalIgnoreCase));

            // A free-standing copy of the default joystick map for that hardware (null if unknown).
            public JoystickMap GetJoystickMapInstance(Guid joystickGuid, int categoryId, int layoutId)
            {
                // Only the simulated gamepad's GUID gives a map in this stub, and any other GUID
                // gives null; Rewired returns the default map for any joystick hardware it has a
                // definition for.
                if (joystickGuid != HostGamepadGuid || GetMapCategory(categoryId) == null || layoutId < 0 || layoutId >= ActionTable.Layouts.Length) return null;
                var map = new JoystickMap(0, categoryId, layoutId);
                map.LoadDefaults();
                return map;
            }
        }

        public sealed class ConfigHelper
        {
            public bool autoAssignJoysticks { get; set; } = true;
            public int maxJoysticksPerPlayer { get; set; } = 1;
        }
    }
}

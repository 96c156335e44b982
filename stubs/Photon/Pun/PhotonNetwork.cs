// Stand-in for Photon PUN 2's PhotonNetwork (Photon.Pun): offline mode and in-process rooms, no server. Connecting
// "succeeds" on the next frame, rooms live in this process with the local player as master, callbacks go to the
// registered targets, Instantiate clones a prefab from a lookup hook or Resources. Written from the game's callers.
using System;
using System.Collections.Generic;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStubs.Packages;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public const int MAX_VIEW_IDS = 1000;

        public static string GameVersion { get; set; }
        public static bool AutomaticallySyncScene { get; set; }
        public static Player LocalPlayer { get; } = new Player("", -1, true);
        public static ClientState NetworkClientState { get; private set; } = ClientState.PeerCreated;
        public static Room CurrentRoom { get; private set; }
        // Where Instantiate finds a prefab by name before trying Resources.Load<GameObject>.
        public static Func<string, GameObject> PrefabPool;
        // The in-process rooms (what a lobby lists); rooms with nobody left are dropped.
        public static List<Room> InProcessRooms { get; } = new List<Room>();

        private static bool _offline;
        private static readonly List<object> _targets = new List<object>();
        private static readonly Queue<Action> _pending = new Queue<Action>();
        private static int _lastViewSubId;

        public static bool OfflineMode
        {
            get => _offline;
            set
            {
                if (value == _offline) return;
                if (value && IsConnected && !_offline)
                {
                    Debug.LogError("Can't start OFFLINE mode while connected!");
                    return;
                }
                if (value)
                {
                    _offline = true;
                    LocalPlayer.ActorNumber = 1;
                    NetworkClientState = ClientState.ConnectedToMasterServer;
                    CallConnection(c => c.OnConnectedToMaster());
                }
                else
                {
                    bool wasInRoom = CurrentRoom != null;
                    LeaveCurrentRoomData();
                    _offline = false;
                    LocalPlayer.ActorNumber = -1;
                    NetworkClientState = ClientState.Disconnected;
                    if (wasInRoom) CallMatchmaking(c => c.OnLeftRoom());
                }
            }
        }

        public static bool IsConnected => _offline || (NetworkClientState != ClientState.PeerCreated &&
            NetworkClientState != ClientState.Disconnected && NetworkClientState != ClientState.ConnectingToMasterServer &&
            NetworkClientState != ClientState.ConnectingToNameServer);

        public static bool InRoom => CurrentRoom != null && NetworkClientState == ClientState.Joined;
        public static bool IsMasterClient => _offline || (CurrentRoom != null && CurrentRoom.MasterClientId == LocalPlayer.ActorNumber);

        // ---- callback targets and deferral

        public static void AddCallbackTarget(object target)
        {
            if (target != null && !_targets.Contains(target)) _targets.Add(target);
        }

        public static void RemoveCallbackTarget(object target) { _targets.Remove(target); }

        private static void Call<T>(Action<T> call) where T : class
        {
            foreach (var target in _targets.ToArray())
            {
                if (target is Object o && o == null) { _targets.Remove(target); continue; }
                if (target is T t && _targets.Contains(target)) call(t);
            }
        }

        internal static void CallConnection(Action<IConnectionCallbacks> call) => Call(call);
        internal static void CallMatchmaking(Action<IMatchmakingCallbacks> call) => Call(call);

        // Runs an answer "from the server": at once in offline mode, else on the next frame.
        internal static void Defer(Action action)
        {
            if (_offline) { action(); return; }
            _pending.Enqueue(action);
            PackageFrameRunner.Register(Tick);
        }

        private static void Tick()
        {
            for (int n = _pending.Count; n > 0 && _pending.Count > 0; n--) _pending.Dequeue()();
        }

        // ---- connection

        public static bool ConnectUsingSettings()
        {
            if (_offline)
            {
                Debug.LogWarning("ConnectUsingSettings() disabled the offline mode. No longer offline.");
                OfflineMode = false;
            }
            if (NetworkClientState != ClientState.PeerCreated && NetworkClientState != ClientState.Disconnected)
            {
                Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + NetworkClientState);
                return false;
            }
            NetworkClientState = ClientState.ConnectingToMasterServer;
            // No server is contacted: on the next frame the state goes straight from
            // ConnectingToMasterServer to ConnectedToMasterServer, and OnConnected then
            // OnConnectedToMaster are called. PUN reaches that point only after talking to the
            // name server and master server over the network. A Disconnect before that frame
            // changes the state, so the check below drops the late answer.
            Defer(() =>
            {
                if (NetworkClientState != ClientState.ConnectingToMasterServer) return;
                NetworkClientState = ClientState.ConnectedToMasterServer;
                CallConnection(c => c.OnConnected());
                CallConnection(c => c.OnConnectedToMaster());
            });
            return true;
        }

        public static void Disconnect()
        {
            if (_offline)
            {
                OfflineMode = false;
                CallConnection(c => c.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
                return;
            }
            if (NetworkClientState == ClientState.PeerCreated || NetworkClientState == ClientState.Disconnected) return;
            NetworkClientState = ClientState.Disconnecting;
            Defer(() =>
            {
                bool wasInRoom = CurrentRoom != null;
                LeaveCurrentRoomData();
                NetworkClientState = ClientState.Disconnected;
                if (wasInRoom) CallMatchmaking(c => c.OnLeftRoom());
                CallConnection(c => c.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
            });
        }

        // ---- rooms

        private static bool CanMatchmake(string what)
        {
            if (_offline && CurrentRoom == null) return true;
            if (!_offline && (NetworkClientState == ClientState.ConnectedToMasterServer || NetworkClientState == ClientState.JoinedLobby)) return true;
            Debug.LogError(what + " failed. Client is on " + (CurrentRoom != null ? "a game server (in a room)" : "no master server") +
                ". Current state: " + NetworkClientState);
            return false;
        }

        public static Room FindInProcessRoom(string roomName) => InProcessRooms.Find(r => r.Name == roomName);

        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null, string[] expectedUsers = null)
        {
            if (!CanMatchmake("CreateRoom()")) return false;
            if (string.IsNullOrEmpty(roomName)) roomName = Guid.NewGuid().ToString();
            if (_offline)
            {
                EnterRoom(new Room(roomName, roomOptions), true);
                return true;
            }
            NetworkClientState = ClientState.Joining;
            Defer(() =>
            {
                // A name clash is checked only against rooms made in this process, so
                // OnCreateRoomFailed with GameIdAlreadyExists fires only for those; in PUN the
                // server checks the rooms it holds.
                if (FindInProcessRoom(roomName) != null)
                {
                    NetworkClientState = ClientState.ConnectedToMasterServer;
                    CallMatchmaking(c => c.OnCreateRoomFailed(ErrorCode.GameIdAlreadyExists, "A game with the specified id already exist."));
                    return;
                }
                var room = new Room(roomName, roomOptions);
                InProcessRooms.Add(room);
                EnterRoom(room, true);
            });
            return true;
        }

        private static void EnterRoom(Room room, bool created)
        {
            room.Add(LocalPlayer);
            CurrentRoom = room;
            NetworkClientState = ClientState.Joined;
            if (created) CallMatchmaking(c => c.OnCreatedRoom());
            CallMatchmaking(c => c.OnJoinedRoom());
        }

        private static void LeaveCurrentRoomData()
        {
            var room = CurrentRoom;
            if (room == null) return;
            room.Remove(LocalPlayer);
            CurrentRoom = null;
            if (room.PlayerCount == 0) InProcessRooms.Remove(room);
            if (!_offline) LocalPlayer.ActorNumber = -1;
        }

        // ---- objects and scenes

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!InRoom)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + NetworkClientState);
                return null;
            }
            // A PrefabPool that gives null falls back to Resources here, whereas PUN's PrefabPool
            // is an IPunPrefabPool that takes the place of its default Resources pool.
            GameObject prefab = PrefabPool != null ? PrefabPool(prefabName) : null;
            if (prefab == null) prefab = Resources.Load<GameObject>(prefabName);
            if (prefab == null)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)");
                return null;
            }
            // Cloned inactive, so the views carry their ids and data before Awake/OnEnable run.
            bool wasActive = prefab.activeSelf;
            if (wasActive) prefab.SetActive(false);
            GameObject go = Object.Instantiate(prefab, position, rotation);
            if (wasActive) prefab.SetActive(true);
            // No instantiation event is sent, so only this process gets the clone; PUN also sends
            // one to the other clients in the room.
            foreach (var view in go.GetComponentsInChildren<PhotonView>(true))
            {
                view.OwnerActorNr = LocalPlayer.ActorNumber;
                view.InstantiationData = data;
                view.ViewID = AllocateViewID(LocalPlayer.ActorNumber);
            }
            go.SetActive(true);
            return go;
        }

        public static int AllocateViewID(int ownerId)
        {
            int id;
            do { _lastViewSubId = _lastViewSubId % (MAX_VIEW_IDS - 1) + 1; id = ownerId * MAX_VIEW_IDS + _lastViewSubId; }
            while (PhotonView.Find(id) != null);
            return id;
        }
    }
}

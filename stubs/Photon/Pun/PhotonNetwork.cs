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
        public const string PunVersion = "2 (in-process stand-in)";
        public const int MAX_VIEW_IDS = 1000;

        public static string GameVersion { get; set; }
        public static bool AutomaticallySyncScene { get; set; }
        public static int SendRate { get; set; } = 30;
        public static int SerializationRate { get; set; } = 10;
        public static bool IsMessageQueueRunning { get; set; } = true;
        public static Player LocalPlayer { get; } = new Player("", -1, true);
        public static string NickName { get => LocalPlayer.NickName; set => LocalPlayer.NickName = value ?? ""; }
        public static ClientState NetworkClientState { get; private set; } = ClientState.PeerCreated;
        public static Room CurrentRoom { get; private set; }
        public static TypedLobby CurrentLobby { get; private set; }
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

        public static bool IsConnectedAndReady => _offline || NetworkClientState == ClientState.ConnectedToMasterServer ||
            NetworkClientState == ClientState.JoinedLobby || NetworkClientState == ClientState.Joined;

        public static bool InRoom => CurrentRoom != null && NetworkClientState == ClientState.Joined;
        public static bool InLobby => NetworkClientState == ClientState.JoinedLobby;
        public static bool IsMasterClient => _offline || (CurrentRoom != null && CurrentRoom.MasterClientId == LocalPlayer.ActorNumber);
        public static Player MasterClient => CurrentRoom?.GetPlayer(CurrentRoom.MasterClientId);
        public static int CountOfRooms => InProcessRooms.Count;

        public static Player[] PlayerList
        {
            get
            {
                if (CurrentRoom == null) return new Player[0];
                var list = new List<Player>(CurrentRoom.Players.Values);
                list.Sort((a, b) => a.ActorNumber.CompareTo(b.ActorNumber));
                return list.ToArray();
            }
        }

        public static Player[] PlayerListOthers => Array.FindAll(PlayerList, p => !p.IsLocal);

        public static int GetPing() => 0;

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
        internal static void CallLobby(Action<ILobbyCallbacks> call) => Call(call);
        internal static void CallMatchmaking(Action<IMatchmakingCallbacks> call) => Call(call);
        internal static void CallInRoom(Action<IInRoomCallbacks> call) => Call(call);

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
                CurrentLobby = null;
                NetworkClientState = ClientState.Disconnected;
                if (wasInRoom) CallMatchmaking(c => c.OnLeftRoom());
                CallConnection(c => c.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
            });
        }

        // ---- lobby

        public static bool JoinLobby() => JoinLobby(TypedLobby.Default);

        public static bool JoinLobby(TypedLobby typedLobby)
        {
            if (_offline || NetworkClientState != ClientState.ConnectedToMasterServer)
            {
                Debug.LogError("JoinLobby() failed. Can only join a lobby when connected to the master server. Current state: " + NetworkClientState);
                return false;
            }
            NetworkClientState = ClientState.JoiningLobby;
            Defer(() =>
            {
                CurrentLobby = typedLobby ?? TypedLobby.Default;
                NetworkClientState = ClientState.JoinedLobby;
                CallLobby(c => c.OnJoinedLobby());
                var list = new List<RoomInfo>(InProcessRooms.FindAll(r => r.IsVisible));
                CallLobby(c => c.OnRoomListUpdate(list));
            });
            return true;
        }

        public static bool LeaveLobby()
        {
            if (!InLobby) return false;
            NetworkClientState = ClientState.ConnectedToMasterServer;
            CurrentLobby = null;
            Defer(() => CallLobby(c => c.OnLeftLobby()));
            return true;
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
                EnterRoom(new Room(roomName, roomOptions, true), true);
                return true;
            }
            NetworkClientState = ClientState.Joining;
            Defer(() =>
            {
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

        public static bool JoinRoom(string roomName, string[] expectedUsers = null)
        {
            if (_offline)
            {
                Debug.LogError("JoinRoom() failed. In offline mode you still have to leave a room to enter another.");
                return false;
            }
            if (!CanMatchmake("JoinRoom()")) return false;
            NetworkClientState = ClientState.Joining;
            Defer(() => TryJoin(FindInProcessRoom(roomName), false));
            return true;
        }

        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null)
        {
            if (_offline) return CreateRoom(roomName, roomOptions, typedLobby, expectedUsers);
            if (!CanMatchmake("JoinOrCreateRoom()")) return false;
            NetworkClientState = ClientState.Joining;
            Defer(() =>
            {
                var room = FindInProcessRoom(roomName);
                if (room != null) { TryJoin(room, false); return; }
                room = new Room(roomName, roomOptions);
                InProcessRooms.Add(room);
                EnterRoom(room, true);
            });
            return true;
        }

        public static bool JoinRandomRoom() => JoinRandomRoom(null, 0);

        public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, int expectedMaxPlayers)
        {
            if (_offline)
            {
                EnterRoom(new Room("offline room", null, true), true);
                return true;
            }
            if (!CanMatchmake("JoinRandomRoom()")) return false;
            NetworkClientState = ClientState.Joining;
            Defer(() =>
            {
                var room = InProcessRooms.Find(r => r.IsOpen && r.IsVisible && !r.IsFull &&
                    (expectedMaxPlayers <= 0 || r.MaxPlayers == expectedMaxPlayers) &&
                    PropertyMatch(r.CustomProperties, expectedCustomRoomProperties));
                TryJoin(room, true);
            });
            return true;
        }

        private static bool PropertyMatch(Hashtable props, Hashtable expected)
        {
            if (expected == null) return true;
            foreach (var pair in expected) if (!Equals(props[pair.Key], pair.Value)) return false;
            return true;
        }

        private static void TryJoin(Room room, bool random)
        {
            short code = 0;
            string message = null;
            if (room == null) { code = random ? ErrorCode.NoRandomMatchFound : ErrorCode.GameDoesNotExist; message = random ? "No match found" : "Game does not exist"; }
            else if (!room.IsOpen) { code = ErrorCode.GameClosed; message = "Game closed"; }
            else if (room.IsFull) { code = ErrorCode.GameFull; message = "Game full"; }
            if (code != 0)
            {
                NetworkClientState = ClientState.ConnectedToMasterServer;
                if (random) CallMatchmaking(c => c.OnJoinRandomFailed(code, message));
                else CallMatchmaking(c => c.OnJoinRoomFailed(code, message));
                return;
            }
            EnterRoom(room, false);
        }

        private static void EnterRoom(Room room, bool created)
        {
            room.Add(LocalPlayer);
            CurrentRoom = room;
            CurrentLobby = null;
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

        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (CurrentRoom == null)
            {
                Debug.LogWarning("PhotonNetwork.CurrentRoom is null. You don't have to call LeaveRoom() when you're not in one.");
                return false;
            }
            if (_offline)
            {
                LeaveCurrentRoomData();
                NetworkClientState = ClientState.ConnectedToMasterServer;
                CallMatchmaking(c => c.OnLeftRoom());
                return true;
            }
            NetworkClientState = ClientState.Leaving;
            Defer(() =>
            {
                LeaveCurrentRoomData();
                NetworkClientState = ClientState.ConnectedToMasterServer;
                CallMatchmaking(c => c.OnLeftRoom());
                CallConnection(c => c.OnConnectedToMaster());
            });
            return true;
        }

        // ---- objects and scenes

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!InRoom)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + NetworkClientState);
                return null;
            }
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
            foreach (var view in go.GetComponentsInChildren<PhotonView>(true))
            {
                view.OwnerActorNr = LocalPlayer.ActorNumber;
                view.InstantiationData = data;
                view.IsRuntimeInstantiated = true;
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

        public static void Destroy(PhotonView targetView)
        {
            if (targetView != null) Object.Destroy(targetView.gameObject);
        }

        public static void Destroy(GameObject targetGo)
        {
            if (targetGo != null) Object.Destroy(targetGo);
        }

        public static PhotonView GetPhotonView(int viewID) => PhotonView.Find(viewID);

        public static void LoadLevel(string levelName) => SceneManager.LoadScene(levelName);
        public static void LoadLevel(int levelNumber) => SceneManager.LoadScene(levelNumber);
    }
}

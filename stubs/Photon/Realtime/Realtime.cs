// Stand-in for Photon Realtime (Photon.Realtime): players, rooms, room options, lobbies, client states and the
// callback interfaces, for the in-process, server-less Photon of this build. Written from the game's callers.
using System.Collections.Generic;
using Photon.Pun;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber { get; internal set; }
        public bool IsLocal { get; private set; }
        /// <summary>
        /// NickName is a plain property here. In Photon, setting the local player's NickName also
        /// sends the new name as a player property while in a room.
        /// </summary>
        public string NickName { get; set; }

        public Player(string nickName, int actorNumber, bool isLocal)
        {
            NickName = nickName ?? "";
            ActorNumber = actorNumber;
            IsLocal = isLocal;
        }

        public override string ToString() => "#" + ActorNumber.ToString("00") + " '" + NickName + "'";
    }

    internal static class PropertyUtil
    {
        public static Hashtable Merge(Hashtable target, Hashtable source)
        {
            var changed = new Hashtable();
            foreach (var pair in source)
            {
                if (pair.Value == null) target.Remove(pair.Key); else target[pair.Key] = pair.Value;
                changed[pair.Key] = pair.Value;
            }
            return changed;
        }
    }

    public class RoomInfo
    {
        protected string name;
        protected int maxPlayers;
        protected bool isOpen = true;
        protected bool isVisible = true;
        protected Hashtable customProperties = new Hashtable();
        public int masterClientId;

        public string Name => name;
        public virtual int PlayerCount { get; protected set; }

        public override string ToString() => "Room: '" + name + "' " + (isVisible ? "visible" : "hidden") + "," +
            (isOpen ? "open" : "closed") + " " + PlayerCount + "/" + maxPlayers + " players.";
    }

    public class Room : RoomInfo
    {
        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        internal int LastActorNumber;

        public Room(string roomName, RoomOptions options)
        {
            name = roomName;
            if (options == null) options = new RoomOptions();
            maxPlayers = options.MaxPlayers;
            isOpen = options.IsOpen;
            isVisible = options.IsVisible;
            if (options.CustomRoomProperties != null) PropertyUtil.Merge(customProperties, options.CustomRoomProperties);
        }

        public new string Name { get => name; set => name = value; }
        public override int PlayerCount { get => Players.Count; protected set { } }
        public int MasterClientId => masterClientId;

        public Player GetPlayer(int id, bool findMaster = false)
        {
            if (findMaster && id == 0) id = masterClientId;
            Player p;
            return Players.TryGetValue(id, out p) ? p : null;
        }

        internal void Add(Player p)
        {
            // Actor numbers are counted up locally from LastActorNumber, so the first player added
            // gets 1 and the next gets 2. In Photon the server assigns them.
            p.ActorNumber = ++LastActorNumber;
            Players[p.ActorNumber] = p;
            if (masterClientId == 0 || !Players.ContainsKey(masterClientId)) masterClientId = p.ActorNumber;
        }

        // Removes a player; returns the new master when the master left and someone remains.
        internal Player Remove(Player p)
        {
            if (!Players.Remove(p.ActorNumber)) return null;
            if (p.ActorNumber != masterClientId) return null;
            masterClientId = 0;
            foreach (var other in Players.Values)
                if (masterClientId == 0 || other.ActorNumber < masterClientId) masterClientId = other.ActorNumber;
            return GetPlayer(masterClientId);
        }
    }

    public class RoomOptions
    {
        public int MaxPlayers;
        public bool IsVisible = true;
        public bool IsOpen = true;
        public Hashtable CustomRoomProperties;
    }

    public enum LobbyType : byte { Default = 0, SqlLobby = 2, AsyncRandomLobby = 3 }

    public class TypedLobby
    {
        public string Name;
        public LobbyType Type;
        public static readonly TypedLobby Default = new TypedLobby();
        public TypedLobby() { Name = string.Empty; }
    }

    public enum ClientState
    {
        PeerCreated, Authenticating, Authenticated, JoiningLobby, JoinedLobby, DisconnectingFromMasterServer,
        ConnectingToGameServer, ConnectedToGameServer, Joining, Joined, Leaving, DisconnectingFromGameServer,
        ConnectingToMasterServer, Disconnecting, Disconnected, ConnectedToMasterServer, ConnectingToNameServer,
        ConnectedToNameServer, DisconnectingFromNameServer, ConnectWithFallbackProtocol
    }

    public enum DisconnectCause
    {
        None, ExceptionOnConnect, DnsExceptionOnConnect, ServerAddressInvalid, Exception, ServerTimeout, ClientTimeout,
        DisconnectByServerLogic, DisconnectByServerReasonUnknown, InvalidAuthentication, CustomAuthenticationFailed,
        AuthenticationTicketExpired, MaxCcuReached, InvalidRegion, OperationNotAllowedInCurrentState,
        DisconnectByClientLogic, DisconnectByOperationLimit, DisconnectByDisconnectMessage, ApplicationQuit
    }

    public static class ErrorCode
    {
        public const short GameIdAlreadyExists = 32766;
    }

    /// <summary>
    /// Photon's interface also declares OnRegionListReceived and the custom authentication
    /// callbacks, which are left out here.
    /// </summary>
    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
    }

    /// <summary>
    /// Photon's interface also declares OnLobbyStatisticsUpdate, which is left out here.
    /// </summary>
    public interface ILobbyCallbacks
    {
        void OnJoinedLobby();
        void OnLeftLobby();
        void OnRoomListUpdate(List<RoomInfo> roomList);
    }

    /// <summary>
    /// Photon's interface also declares OnFriendListUpdate, which is left out here.
    /// </summary>
    public interface IMatchmakingCallbacks
    {
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }
}

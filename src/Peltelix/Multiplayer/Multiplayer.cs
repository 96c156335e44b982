/*
 * Wraps Photon PUN networking in a scene-persistent component whose static members expose
 * connection state, authority and room events to the rest of the game. Awake registers the
 * instance that the reconnect coroutines use; they poll each frame until the client is
 * disconnected and then call Connect with the stored master-connection callback.
 * ServerToClientMethod sends a call either as an RPC to the master client or, offline, by
 * reflection to a local method, so one call site serves both modes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Hashtable = System.Collections.Hashtable;

namespace Peltelix.Multiplayer
{
    public class Multiplayer : MonoBehaviourPunCallbacks
    {
        private static Multiplayer _instance;
        private System.Action       _onConnectedToMaster;
        public  static System.Action createdRoom;
        public  static FailureDelegate createRoomFailed;
        public static System.Action joinedRoom;
        public  static FailureDelegate joinRoomFailed;
        public static PlayerDelegate playerEnteredRoom;
        public static PlayerDelegate playerLeftRoom;
        public static PlayerPropertiesUpdateDelegate playerPropertiesUpdated;
        public static RoomPropertiesUpdateDelegate roomPropertiesUpdated;
        public static PlayerDelegate OnServerChanged;
        public static string PLAYER_READY = "Ready";
        public static string PLAYER_INDEX = "PlrIdx";

        public void Awake()
        {
            // Each client loads scenes itself rather than following the master client's scene
            // changes.
            PhotonNetwork.AutomaticallySyncScene = false;

            DontDestroyOnLoad(gameObject);

            // The most recent instance to wake becomes the shared instance read by the reconnect
            // coroutines.
            _instance = this;
        }

        private void OnDestroy()
        {
            // The shared reference is cleared only while it still points here, so destroying an
            // older instance does not unregister a newer one.
            if (_instance == this)
            {
                _instance = null;
            }
        }

        public delegate void FailureDelegate(short returnCode, string message);

        public delegate void PlayerDelegate(Player player);

        public delegate void PlayerPropertiesUpdateDelegate(Player targetPlayer, Hashtable changedProps);

        public delegate void RoomPropertiesUpdateDelegate(Hashtable propertiesThatChanged);

        #region Server

        public static bool IsServer
        {
            get { return PhotonNetwork.IsMasterClient; }
        }

        #endregion

        #region Connection

        public static bool IsConnected
        {
            get { return false; }
        }

        public static bool HasAuthority
        {
            // Authority is held when offline, or when this client is the master client of a
            // session.
            get { return !PhotonNetwork.IsConnected || PhotonNetwork.IsMasterClient; }
        }

        public static bool InRoom
        {
            get { return PhotonNetwork.InRoom; }
        }

        private void DoConnect()
        {
            if (!PhotonNetwork.IsConnected)
            {
                // The version is set before connecting because Photon keeps clients with different
                // game versions apart.
                PhotonNetwork.GameVersion = GameData.Instance.MultiplayerVersionNumber;
                PhotonNetwork.ConnectUsingSettings();
            }
        }

        public static void Connect(System.Action onConnectToMaster)
        {
        }

        public static void Disconnect()
        {
            PhotonNetwork.Disconnect();
            ExitLobby();
        }

        public static void SetConnectionRegion(string region)
        {
        }

        private IEnumerator WaitForDisconnectThenReconnect()
        {
            do
            {
                yield return null;
            } while (IsConnected);
            Connect(_instance._onConnectedToMaster);
        }

        private IEnumerator Reconnect()
        {
            Disconnect();

            // Wait for us to disconnect.
            do
            {
                yield return null;
            } while (PhotonNetwork.IsConnected);

            // Connect is reached only once Photon reports a disconnect, and it reads the callback
            // through _instance, so an instance must still be registered.
            Connect(_instance._onConnectedToMaster);
        }

        #endregion

        #region Public Lobby Methods

        public static void GetRoomList()
        {
        }

        public static void GetCustomRoomList(string sqlLobbyFilter)
        {
        }

        public static void ExitLobby()
        {
        }

        public static void QuickMatch()
        {
        }

        public static void JoinRoom(string roomName)
        {
        }

        public static void LeaveRoom()
        {
        }

        #endregion Public Lobby Methods

        #region Client To Server

        /// <summary>
        /// The Net-prefixed method is looked up on self's runtime type, including non-public
        /// members; if none exists, GetMethod returns null and the invoke throws.
        /// </summary>
        public static void ServerToClientMethod(MonoBehaviour self, PhotonView view, string method, params object[] parameters)
        {
            if (IsConnected && view != null)
            {
                // For method "StartLevel", the master client is sent the RPC "ServerStartLevel"
                // through the view, while the fallback below calls "NetStartLevel" on self.
                view.RPC("Server" + method, Photon.Pun.RpcTarget.MasterClient, parameters);
            }
            else
            {
                // When not connected just do the method on current client.
                // e.g. Need to do start level client side if not connected to server.
                self.GetType().GetMethod("Net" + method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(self, parameters);
            }
        }

        #endregion Client To Server
    }
}

// Stand-in for Photon PUN 2's PhotonView (Photon.Pun): view id, owner, instantiation data, observed components and
// RPCs, which are delivered in-process to the [PunRPC] methods on the view's GameObject. Written from the callers.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public class PhotonView : MonoBehaviour
    {
        private static readonly Dictionary<int, PhotonView> _views = new Dictionary<int, PhotonView>();

        [SerializeField] private int viewIdField;
        public int OwnerActorNr;
        public object[] InstantiationData { get; set; }

        public int ViewID
        {
            get => viewIdField;
            set
            {
                if (viewIdField != 0 && _views.TryGetValue(viewIdField, out var old) && ReferenceEquals(old, this)) _views.Remove(viewIdField);
                viewIdField = value;
                if (value != 0) _views[value] = this;
            }
        }
        public Player Owner => PhotonNetwork.CurrentRoom?.GetPlayer(OwnerActorNr, true);

        protected virtual void Awake()
        {
            if (viewIdField != 0) _views[viewIdField] = this;
        }

        protected virtual void OnDestroy()
        {
            if (viewIdField != 0 && _views.TryGetValue(viewIdField, out var v) && ReferenceEquals(v, this)) _views.Remove(viewIdField);
        }

        public static PhotonView Find(int viewID)
        {
            PhotonView v;
            if (!_views.TryGetValue(viewID, out v)) return null;
            if (v == null) { _views.Remove(viewID); return null; }
            return v;
        }

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (!PhotonNetwork.InRoom)
            {
                Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
                return;
            }
            switch (target)
            {
                case RpcTarget.All:
                // Buffered targets are delivered like the unbuffered ones and nothing is kept for
                // players who join later, unlike PUN, whose server stores buffered RPCs.
                case RpcTarget.AllBuffered:
                    Deliver(methodName, parameters);
                    break;
                case RpcTarget.AllViaServer:
                case RpcTarget.AllBufferedViaServer:
                    // Via-server targets run on the next frame here (at once in offline mode,
                    // through Defer), and only if the view still exists. PUN sends them to the
                    // server and runs them when they come back.
                    PhotonNetwork.Defer(() => { if (this != null) Deliver(methodName, parameters); });
                    break;
                case RpcTarget.MasterClient:
                    // When the local player is not master, the call is dropped, whereas PUN sends
                    // it on to the master client.
                    if (PhotonNetwork.IsMasterClient) Deliver(methodName, parameters);
                    break;
                // Others / OthersBuffered: no other client runs in this process.
            }
        }

        // Calls every [PunRPC] method of that name (and fitting parameters) on this GameObject's MonoBehaviours; a last
        // PhotonMessageInfo parameter gets the sender info.
        private void Deliver(string methodName, object[] parameters)
        {
            object[] args = parameters ?? new object[0];
            // The sender is always the local player, and the timestamp is local unscaled time in
            // milliseconds rather than Photon's server time.
            var info = new PhotonMessageInfo(PhotonNetwork.LocalPlayer, (int)(Time.unscaledTime * 1000f));
            bool found = false;
            foreach (var mb in GetComponents<MonoBehaviour>())
            {
                if (mb == null) continue;
                var seen = new HashSet<MethodInfo>();
                for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != methodName || !m.IsDefined(typeof(PunRPC), true) || !seen.Add(m.GetBaseDefinition())) continue;
                        object[] callArgs = Fit(m.GetParameters(), args, info);
                        if (callArgs == null) continue;
                        found = true;
                        try { m.Invoke(mb, callArgs); }
                        catch (TargetInvocationException e) when (e.InnerException != null) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                    }
                }
            }
            if (!found)
                Debug.LogError("PhotonView with ID " + ViewID + " has no (non-static) method \"" + methodName +
                    "\" marked with the [PunRPC](C#) attribute that takes " + args.Length + " argument(s).");
        }

        private static object[] Fit(ParameterInfo[] ps, object[] args, PhotonMessageInfo info)
        {
            object[] call;
            if (ps.Length == args.Length) call = args;
            else if (ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo))
            {
                call = new object[ps.Length];
                Array.Copy(args, call, args.Length);
                call[args.Length] = info;
            }
            else return null;
            for (int i = 0; i < args.Length; i++)
            {
                Type pt = ps[i].ParameterType;
                if (args[i] == null ? pt.IsValueType && Nullable.GetUnderlyingType(pt) == null : !pt.IsInstanceOfType(args[i])) return null;
            }
            return call;
        }
    }

    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public struct PhotonMessageInfo
    {
        private readonly int timeInt;
        public readonly Player Sender;

        public PhotonMessageInfo(Player player, int timestamp)
        {
            Sender = player;
            timeInt = timestamp;
        }

        public double SentServerTime => (uint)timeInt / 1000.0;

        public override string ToString() => "[PhotonMessageInfo: Sender='" + Sender + "' Senttime=" + SentServerTime + "]";
    }

    // The data of one OnPhotonSerializeView pass: written with SendNext, read back in the same order with ReceiveNext.
    public class PhotonStream
    {
        private readonly List<object> _data;
        private int _read;

        public bool IsWriting { get; private set; }
        public int Count => _data.Count;

        public void SendNext(object obj)
        {
            if (!IsWriting) { Debug.LogError("Error: you cannot write/send to this stream as it's not writing. Check stream.IsWriting."); return; }
            _data.Add(obj);
        }

        public object ReceiveNext()
        {
            if (IsWriting) { Debug.LogError("Error: you cannot read this stream that you are writing!"); return null; }
            return _read < _data.Count ? _data[_read++] : null;
        }
    }

    /// <summary>
    /// Empty here, whereas PUN's MonoBehaviourPun gives its subclasses a cached photonView
    /// property.
    /// </summary>
    public class MonoBehaviourPun : MonoBehaviour
    {
    }

    // Registers itself for the Photon callbacks while enabled; every callback is a virtual no-op to override.
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks, ILobbyCallbacks
    {
        public virtual void OnEnable() { PhotonNetwork.AddCallbackTarget(this); }
        public virtual void OnDisable() { PhotonNetwork.RemoveCallbackTarget(this); }

        public virtual void OnConnected() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnLeftLobby() { }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged) { }
        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps) { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
    }
}

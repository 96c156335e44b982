// Stand-in for UnityEngine.ResourceManagement.AsyncOperations (AsyncOperationHandle, AsyncOperationHandle<T>, AsyncOperationStatus) and ResourceLocations, written from the game's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None = 0, Succeeded = 1, Failed = 2 }

    /// <summary>The state shared by every copy of a handle.</summary>
    internal sealed class OperationState
    {
        public object Result;
        public AsyncOperationStatus Status;
        public bool IsDone;
        public bool Released;
        public float Percent;
        public Exception Error;
        public string DebugName = "";
        public event Action<OperationState> Done;

        public void Complete(object result, Exception error)
        {
            if (IsDone) return;
            Result = result;
            Error = error;
            Status = error == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            IsDone = true; Percent = 1f;
            var d = Done; Done = null;
            if (d != null) { try { d(this); } catch (Exception e) { Debug.LogException(e); } }
        }
        // A handler added after completion runs at once.
        public void OnDone(Action<OperationState> a) { if (a == null) return; if (IsDone) a(this); else Done += a; }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator, IEquatable<AsyncOperationHandle<TObject>>
    {
        internal readonly OperationState m_State;
        internal AsyncOperationHandle(OperationState s) { m_State = s; }

        public bool IsValid() => m_State != null && !m_State.Released;
        public bool IsDone => m_State != null && m_State.IsDone;
        public AsyncOperationStatus Status => m_State?.Status ?? AsyncOperationStatus.None;
        public TObject Result => m_State?.Result is TObject t ? t : default;
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { var self = this; var v = value; m_State?.OnDone(_ => v?.Invoke(self)); }
            // Removing a handler does nothing here, so a handler that was removed still runs on
            // completion; Addressables' handle really unsubscribes it.
            remove { }
        }

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }

        public bool Equals(AsyncOperationHandle<TObject> other) => ReferenceEquals(m_State, other.m_State);
        public override bool Equals(object obj) => obj is AsyncOperationHandle<TObject> h && Equals(h);
        public override int GetHashCode() => m_State?.GetHashCode() ?? 0;
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string InternalId { get; }
        string PrimaryKey { get; }
        Type ResourceType { get; }
    }
}

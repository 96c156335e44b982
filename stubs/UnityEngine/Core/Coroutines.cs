// Stand-in for UnityEngine's coroutine and yield types (Coroutine, WaitForSeconds, AsyncOperation, ...), written from the game's callers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal int m_Wait;           // one of Engine.Wait*
        internal int m_YieldFrame;
        internal double m_WaitUntil;
        internal object m_WaitObject;
        internal List<Coroutine> m_Waiters;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntilTime = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) Reset();
                return wait;
            }
        }
        public override void Reset() { m_WaitUntilTime = -1f; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;
        internal float m_Progress;
        /// <summary>
        /// No public completed event exists to add a handler to this field, and no public getter
        /// reads m_Progress, though Unity's AsyncOperation exposes both completed and progress.
        /// Complete calls the stored handler at most once, then clears it.
        /// </summary>
        Action<AsyncOperation> m_Completed;

        public virtual bool isDone => m_IsDone;
        public bool allowSceneActivation { get; set; } = true;

        // For the engine and other stand-ins: mark the operation finished and fire completed.
        protected internal void Complete()
        {
            if (m_IsDone) return;
            m_IsDone = true; m_Progress = 1f;
            var c = m_Completed; m_Completed = null;
            if (c != null)
            {
                try { c(this); } catch (Exception e) { Debug.LogException(e); }
            }
        }
        protected internal void SetProgress(float value) { m_Progress = value; }
    }
}

// Stand-in for UnityEngine's Rigidbody and RigidbodyConstraints, written from the game's callers.
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126,
    }

    // The body's pose is its Transform's: position and rotation read and write the Transform directly.
    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public bool detectCollisions = true;
        public RigidbodyConstraints constraints;
        public float maxAngularVelocity = 7f;
        public float maxDepenetrationVelocity = 1e32f;
        public float sleepThreshold = Physics.sleepThreshold;

        internal Vector3 m_Velocity, m_AngularVelocity;
        internal Vector3 m_Force, m_Torque, m_DeltaV, m_DeltaW;   // accumulated until the next step
        internal bool m_Sleeping;
        internal float m_SleepTimer;
        internal bool m_HasTargetPos, m_HasTargetRot;
        internal Vector3 m_TargetPos, m_LastPos, m_KinematicVelocity;
        internal Quaternion m_TargetRot, m_LastRot;
        internal bool m_HasLast, m_Targeted;
        internal float m_Energy;
        internal bool m_CustomCom;
        internal Vector3 m_CenterOfMass;

        public Rigidbody() { Physics.Register(this); }

        // As in PhysX, a non-zero velocity wakes a sleeping dynamic body; zero leaves it asleep.
        public Vector3 velocity { get => m_Velocity; set { m_Velocity = value; if (!isKinematic && value != Vector3.zero) WakeUp(); } }
        public Vector3 angularVelocity { get => m_AngularVelocity; set { m_AngularVelocity = value; if (!isKinematic && value != Vector3.zero) WakeUp(); } }
        public Vector3 position
        {
            get => transform.position;
            // Unlike Unity, where a position written to the body reaches the Transform only after
            // the next physics step, the new value is on the Transform at once, and any target set
            // by MovePosition is dropped.
            set { transform.position = value; m_HasTargetPos = false; if (!isKinematic) WakeUp(); }
        }
        public Vector3 centerOfMass
        {
            get => m_CustomCom ? m_CenterOfMass : Physics.AutoCenterOfMass(this);
            set { m_CenterOfMass = value; m_CustomCom = true; }
        }
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);

        public void Sleep() { PutToSleep(); m_HasLast = false; }
        internal void PutToSleep()
        {
            m_Sleeping = true;
            m_Velocity = m_AngularVelocity = m_Force = m_Torque = m_DeltaV = m_DeltaW = Vector3.zero;
            m_SleepTimer = 0f;
        }
        public void WakeUp() { m_Sleeping = false; m_SleepTimer = 0f; }
        public bool IsSleeping() => m_Sleeping;

        public void MovePosition(Vector3 position) { m_TargetPos = position; m_HasTargetPos = true; WakeUp(); }
    }
}

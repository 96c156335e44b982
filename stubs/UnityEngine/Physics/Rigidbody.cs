// Stand-in for UnityEngine's Rigidbody and its enums (ForceMode, RigidbodyConstraints, RigidbodyInterpolation, CollisionDetectionMode), written from the game's callers.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }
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
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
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
            set { transform.position = value; m_HasTargetPos = false; if (!isKinematic) WakeUp(); }
        }
        public Quaternion rotation
        {
            get => transform.rotation;
            set { transform.rotation = value; m_HasTargetRot = false; if (!isKinematic) WakeUp(); }
        }
        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
            set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation;
        }
        public Vector3 centerOfMass
        {
            get => m_CustomCom ? m_CenterOfMass : Physics.AutoCenterOfMass(this);
            set { m_CenterOfMass = value; m_CustomCom = true; }
        }
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
        public void ResetCenterOfMass() => m_CustomCom = false;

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
        public void MoveRotation(Quaternion rot) { m_TargetRot = rot; m_HasTargetRot = true; WakeUp(); }

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: m_Force += force; break;
                case ForceMode.Acceleration: m_Force += force * mass; break;
                case ForceMode.Impulse: m_DeltaV += force / Mathf.Max(mass, 1e-7f); break;
                default: m_DeltaV += force; break;
            }
            if (force != Vector3.zero) WakeUp();
        }
        public void AddForce(float x, float y, float z) => AddForce(new Vector3(x, y, z));
        public void AddForce(float x, float y, float z, ForceMode mode) => AddForce(new Vector3(x, y, z), mode);
        public void AddRelativeForce(Vector3 force) => AddForce(transform.TransformDirection(force), ForceMode.Force);
        public void AddRelativeForce(Vector3 force, ForceMode mode) => AddForce(transform.TransformDirection(force), mode);

        public void AddTorque(Vector3 torque) => AddTorque(torque, ForceMode.Force);
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (isKinematic) return;
            float inertia = Physics.Inertia(this);
            switch (mode)
            {
                case ForceMode.Force: m_Torque += torque; break;
                case ForceMode.Acceleration: m_Torque += torque * inertia; break;
                case ForceMode.Impulse: m_DeltaW += torque / inertia; break;
                default: m_DeltaW += torque; break;
            }
            if (torque != Vector3.zero) WakeUp();
        }
        public void AddRelativeTorque(Vector3 torque) => AddTorque(transform.TransformDirection(torque), ForceMode.Force);
        public void AddRelativeTorque(Vector3 torque, ForceMode mode) => AddTorque(transform.TransformDirection(torque), mode);

        public void AddForceAtPosition(Vector3 force, Vector3 position) => AddForceAtPosition(force, position, ForceMode.Force);
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius) =>
            AddExplosionForce(explosionForce, explosionPosition, explosionRadius, 0f, ForceMode.Force);
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier) =>
            AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier, ForceMode.Force);
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            Vector3 com = worldCenterOfMass;
            Vector3 origin = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 d = com - origin;
            float dist = d.magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float scale = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            AddForce((dist > 1e-6f ? d / dist : Vector3.up) * explosionForce * scale, mode);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint) => m_Velocity + Vector3.Cross(m_AngularVelocity, worldPoint - worldCenterOfMass);
        public Vector3 GetRelativePointVelocity(Vector3 relativePoint) => GetPointVelocity(transform.TransformPoint(relativePoint));
    }
}

// Stand-in for UnityEngine's RaycastHit, ContactPoint and Collision (query and contact results), written from the game's callers.
namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Vector3 m_Point, m_Normal, m_Bary;
        internal float m_Distance;
        internal int m_FaceID;
        internal Collider m_Collider;

        public Vector3 point { get => m_Point; set => m_Point = value; }
        public Vector3 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }
        public Vector3 barycentricCoordinate { get => m_Bary; set => m_Bary = value; }
        public int triangleIndex => m_Collider is MeshCollider ? m_FaceID : -1;
        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public Transform transform
        {
            get
            {
                var rb = rigidbody;
                if (rb != null) return rb.transform;
                return m_Collider != null ? m_Collider.transform : null;
            }
        }
    }

    /// <summary>
    /// Unlike Unity's ContactPoint, thisCollider and separation are stored here but not exposed.
    /// </summary>
    public struct ContactPoint
    {
        internal Vector3 m_Point, m_Normal;
        internal float m_Separation;
        internal Collider m_This, m_Other;

        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;
        public Collider otherCollider => m_Other;
    }

    /// <summary>
    /// Unlike Unity's Collision, rigidbody, relativeVelocity, impulse and GetContact are not
    /// exposed, though the matching fields are filled.
    /// </summary>
    public class Collision
    {
        internal Collider m_Collider;
        internal Rigidbody m_Rigidbody;
        internal Vector3 m_RelativeVelocity, m_Impulse;
        internal ContactPoint[] m_Contacts = new ContactPoint[0];

        public Collider collider => m_Collider;
        public GameObject gameObject => m_Rigidbody != null ? m_Rigidbody.gameObject : m_Collider != null ? m_Collider.gameObject : null;
        public Transform transform => m_Rigidbody != null ? m_Rigidbody.transform : m_Collider != null ? m_Collider.transform : null;
        public ContactPoint[] contacts => (ContactPoint[])m_Contacts.Clone();
        public int contactCount => m_Contacts.Length;
    }
}

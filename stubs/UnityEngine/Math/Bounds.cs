// Stand-in for UnityEngine's Bounds (engine maths), written from the game's callers and Unity's documented behaviour.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public partial struct Bounds : IEquatable<Bounds>, IFormattable
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Extent;

        public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extent = size * 0.5F; }

        public override int GetHashCode() => center.GetHashCode() ^ (extents.GetHashCode() << 2);
        public override bool Equals(object other) => other is Bounds b && Equals(b);
        /// <summary>
        /// This compares exactly. This stub has no == or != operators, which Unity's Bounds defines
        /// using Vector3's approximate equality.
        /// </summary>
        public bool Equals(Bounds other) => center.Equals(other.center) && extents.Equals(other.extents);

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Extent * 2.0F; set => m_Extent = value * 0.5F; }
        public Vector3 extents { get => m_Extent; set => m_Extent = value; }
        public Vector3 min { get => center - extents; set => SetMinMax(value, max); }
        public Vector3 max { get => center + extents; set => SetMinMax(min, value); }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            extents = (max - min) * 0.5F;
            center = min + extents;
        }
        public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.center - bounds.extents);
            Encapsulate(bounds.center + bounds.extents);
        }

        public bool Intersects(Bounds bounds) =>
            min.x <= bounds.max.x && max.x >= bounds.min.x &&
            min.y <= bounds.max.y && max.y >= bounds.min.y &&
            min.z <= bounds.max.z && max.z >= bounds.min.z;

        public bool Contains(Vector3 point)
        {
            Vector3 mn = min, mx = max;
            return point.x >= mn.x && point.x <= mx.x && point.y >= mn.y && point.y <= mx.y && point.z >= mn.z && point.z <= mx.z;
        }

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (formatProvider == null) formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            return string.Format("Center: {0}, Extents: {1}", m_Center.ToString(format, formatProvider), m_Extent.ToString(format, formatProvider));
        }
    }
}

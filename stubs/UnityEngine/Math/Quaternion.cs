// Stand-in for UnityEngine's Quaternion (engine maths), written from the game's callers and Unity's documented behaviour.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public partial struct Quaternion : IEquatable<Quaternion>, IFormattable
    {
        public const float kEpsilon = 0.000001F;

        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        static readonly Quaternion identityQuaternion = new Quaternion(0F, 0F, 0F, 1F);
        public static Quaternion identity => identityQuaternion;

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            float x = rotation.x * 2F, y = rotation.y * 2F, z = rotation.z * 2F;
            float xx = rotation.x * x, yy = rotation.y * y, zz = rotation.z * z;
            float xy = rotation.x * y, xz = rotation.x * z, yz = rotation.y * z;
            float wx = rotation.w * x, wy = rotation.w * y, wz = rotation.w * z;
            Vector3 res;
            res.x = (1F - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z;
            res.y = (xy + wz) * point.x + (1F - (xx + zz)) * point.y + (yz - wx) * point.z;
            res.z = (xz - wy) * point.x + (yz + wx) * point.y + (1F - (xx + yy)) * point.z;
            return res;
        }

        static bool IsEqualUsingDot(float dot) => dot > 1.0f - kEpsilon;
        public static bool operator ==(Quaternion lhs, Quaternion rhs) => IsEqualUsingDot(Dot(lhs, rhs));
        public static bool operator !=(Quaternion lhs, Quaternion rhs) => !(lhs == rhs);

        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        public static Quaternion Inverse(Quaternion rotation) => new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);

        public static Quaternion Normalize(Quaternion q)
        {
            float mag = (float)Math.Sqrt(Dot(q, q));
            if (mag < Mathf.Epsilon) return identity;
            return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
        }

        // Euler angles: rotation about Z, then X, then Y (Unity's ZXY convention), in degrees.
        public static Quaternion Euler(float x, float y, float z) => FromEulerRad(new Vector3(x, y, z) * Mathf.Deg2Rad);
        public static Quaternion Euler(Vector3 euler) => FromEulerRad(euler * Mathf.Deg2Rad);

        static Quaternion FromEulerRad(Vector3 e)
        {
            float cX = (float)Math.Cos(e.x / 2.0f), sX = (float)Math.Sin(e.x / 2.0f);
            float cY = (float)Math.Cos(e.y / 2.0f), sY = (float)Math.Sin(e.y / 2.0f);
            float cZ = (float)Math.Cos(e.z / 2.0f), sZ = (float)Math.Sin(e.z / 2.0f);
            Quaternion qX = new Quaternion(sX, 0F, 0F, cX);
            Quaternion qY = new Quaternion(0F, sY, 0F, cY);
            Quaternion qZ = new Quaternion(0F, 0F, sZ, cZ);
            return (qY * qX) * qZ;
        }

        static Vector3 ToEulerRad(Quaternion q)
        {
            double qx = q.x, qy = q.y, qz = q.z, qw = q.w;
            double n = Math.Sqrt(qx * qx + qy * qy + qz * qz + qw * qw);
            if (n < 1e-20) return Vector3.zero;
            qx /= n; qy /= n; qz /= n; qw /= n;
            double m00 = 1 - 2 * (qy * qy + qz * qz), m01 = 2 * (qx * qy - qw * qz), m02 = 2 * (qx * qz + qw * qy);
            double m10 = 2 * (qx * qy + qw * qz), m11 = 1 - 2 * (qx * qx + qz * qz), m12 = 2 * (qy * qz - qw * qx);
            double m22 = 1 - 2 * (qx * qx + qy * qy);
            double ex, ey, ez;
            if (m12 < 0.999999 && m12 > -0.999999)
            {
                ex = Math.Asin(-m12);
                ey = Math.Atan2(m02, m22);
                ez = Math.Atan2(m10, m11);
            }
            else if (m12 <= -0.999999)
            {
                ex = Math.PI * 0.5; ey = Math.Atan2(m01, m00); ez = 0;
            }
            else
            {
                ex = -Math.PI * 0.5; ey = Math.Atan2(-m01, m00); ez = 0;
            }
            return new Vector3((float)ex, (float)ey, (float)ez);
        }

        static Vector3 MakePositive(Vector3 euler)
        {
            float negativeFlip = -0.0001f * Mathf.Rad2Deg;
            float positiveFlip = 360.0f + negativeFlip;
            if (euler.x < negativeFlip) euler.x += 360.0f; else if (euler.x > positiveFlip) euler.x -= 360.0f;
            if (euler.y < negativeFlip) euler.y += 360.0f; else if (euler.y > positiveFlip) euler.y -= 360.0f;
            if (euler.z < negativeFlip) euler.z += 360.0f; else if (euler.z > positiveFlip) euler.z -= 360.0f;
            euler.x += 0f; euler.y += 0f; euler.z += 0f; // no negative zeros
            return euler;
        }

        public Vector3 eulerAngles
        {
            get => MakePositive(ToEulerRad(this) * Mathf.Rad2Deg);
            set => this = FromEulerRad(value * Mathf.Deg2Rad);
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float mag = axis.magnitude;
            if (mag <= 0.000001F) return identity;
            axis /= mag;
            float half = angle * Mathf.Deg2Rad * 0.5F;
            float s = (float)Math.Sin(half);
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }

        // Rotation matrix (3x3, row-major m[row, col]) to quaternion, as Unity's MatrixToQuaternion.
        internal static Quaternion FromMatrix(float[,] m)
        {
            Quaternion q;
            float trace = m[0, 0] + m[1, 1] + m[2, 2];
            if (trace > 0.0f)
            {
                float root = (float)Math.Sqrt(trace + 1.0f);
                q.w = 0.5f * root;
                root = 0.5f / root;
                q.x = (m[2, 1] - m[1, 2]) * root;
                q.y = (m[0, 2] - m[2, 0]) * root;
                q.z = (m[1, 0] - m[0, 1]) * root;
            }
            else
            {
                int[] next = { 1, 2, 0 };
                int i = 0;
                if (m[1, 1] > m[0, 0]) i = 1;
                if (m[2, 2] > m[i, i]) i = 2;
                int j = next[i], k = next[j];
                float root = (float)Math.Sqrt(m[i, i] - m[j, j] - m[k, k] + 1.0f);
                float[] apk = new float[3];
                apk[i] = 0.5f * root;
                root = 0.5f / root;
                q.w = (m[k, j] - m[j, k]) * root;
                apk[j] = (m[j, i] + m[i, j]) * root;
                apk[k] = (m[k, i] + m[i, k]) * root;
                q.x = apk[0]; q.y = apk[1]; q.z = apk[2];
            }
            return Normalize(q);
        }

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            float mag = forward.magnitude;
            if (mag < Vector3.kEpsilon)
            {
                Debug.Log("Look rotation viewing vector is zero");
                return identity;
            }
            Vector3 z = forward / mag;
            Vector3 x = Vector3.Cross(upwards, z);
            mag = x.magnitude;
            if (mag < Vector3.kEpsilon) return FromToRotation(Vector3.forward, z); // forward parallel to up
            x /= mag;
            Vector3 y = Vector3.Cross(z, x);
            var m = new float[3, 3]
            {
                { x.x, y.x, z.x },
                { x.y, y.y, z.y },
                { x.z, y.z, z.z },
            };
            return FromMatrix(m);
        }

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            float fromMag = fromDirection.magnitude, toMag = toDirection.magnitude;
            if (fromMag < Vector3.kEpsilon || toMag < Vector3.kEpsilon) return identity;
            Vector3 from = fromDirection / fromMag, to = toDirection / toMag;
            var mtx = new float[3, 3];
            Vector3 v = Vector3.Cross(from, to);
            float e = Vector3.Dot(from, to);
            float f = e < 0 ? -e : e;
            if (f > 1.0f - 0.000001f)
            {
                // Almost parallel: reflect through the coordinate axis most orthogonal to "from" (Moller-Hughes).
                float[] fr = { from.x, from.y, from.z }, tt = { to.x, to.y, to.z };
                float[] xa = { Math.Abs(from.x), Math.Abs(from.y), Math.Abs(from.z) };
                if (xa[0] < xa[1])
                {
                    if (xa[0] < xa[2]) { xa[0] = 1; xa[1] = xa[2] = 0; } else { xa[2] = 1; xa[0] = xa[1] = 0; }
                }
                else
                {
                    if (xa[1] < xa[2]) { xa[1] = 1; xa[0] = xa[2] = 0; } else { xa[2] = 1; xa[0] = xa[1] = 0; }
                }
                float[] u = new float[3], vv = new float[3];
                for (int i = 0; i < 3; i++) { u[i] = xa[i] - fr[i]; vv[i] = xa[i] - tt[i]; }
                float uu = u[0] * u[0] + u[1] * u[1] + u[2] * u[2];
                float vvd = vv[0] * vv[0] + vv[1] * vv[1] + vv[2] * vv[2];
                float uv = u[0] * vv[0] + u[1] * vv[1] + u[2] * vv[2];
                float c1 = 2.0f / uu, c2 = 2.0f / vvd, c3 = c1 * c2 * uv;
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                        mtx[i, j] = -c1 * u[i] * u[j] - c2 * vv[i] * vv[j] + c3 * vv[i] * u[j];
                    mtx[i, i] += 1.0f;
                }
            }
            else
            {
                float h = 1.0f / (1.0f + e);
                float hvx = h * v.x, hvz = h * v.z, hvxy = hvx * v.y, hvxz = hvx * v.z, hvyz = hvz * v.y;
                mtx[0, 0] = e + hvx * v.x; mtx[0, 1] = hvxy - v.z; mtx[0, 2] = hvxz + v.y;
                mtx[1, 0] = hvxy + v.z; mtx[1, 1] = e + h * v.y * v.y; mtx[1, 2] = hvyz - v.x;
                mtx[2, 0] = hvxz - v.y; mtx[2, 1] = hvyz + v.x; mtx[2, 2] = e + hvz * v.z;
            }
            return FromMatrix(mtx);
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => SlerpUnclamped(a, b, Mathf.Clamp01(t));
        public static Quaternion SlerpUnclamped(Quaternion q1, Quaternion q2, float t)
        {
            float dot = Dot(q1, q2);
            Quaternion tmp;
            if (dot < 0.0f) { dot = -dot; tmp = new Quaternion(-q2.x, -q2.y, -q2.z, -q2.w); }
            else tmp = q2;
            if (dot < 0.95f)
            {
                float angle = (float)Math.Acos(dot);
                float sinadiv = 1.0f / (float)Math.Sin(angle);
                float sinat = (float)Math.Sin(angle * t);
                float sinaomt = (float)Math.Sin(angle * (1.0f - t));
                return new Quaternion((q1.x * sinaomt + tmp.x * sinat) * sinadiv, (q1.y * sinaomt + tmp.y * sinat) * sinadiv,
                    (q1.z * sinaomt + tmp.z * sinat) * sinadiv, (q1.w * sinaomt + tmp.w * sinat) * sinadiv);
            }
            return LerpUnclamped(q1, tmp, t);
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
        public static Quaternion LerpUnclamped(Quaternion q1, Quaternion q2, float t)
        {
            Quaternion tmp;
            if (Dot(q1, q2) < 0.0F)
                tmp = new Quaternion(q1.x + t * (-q2.x - q1.x), q1.y + t * (-q2.y - q1.y), q1.z + t * (-q2.z - q1.z), q1.w + t * (-q2.w - q1.w));
            else
                tmp = new Quaternion(q1.x + t * (q2.x - q1.x), q1.y + t * (q2.y - q1.y), q1.z + t * (q2.z - q1.z), q1.w + t * (q2.w - q1.w));
            return Normalize(tmp);
        }

        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
        public override bool Equals(object other) => other is Quaternion q && Equals(q);
        public bool Equals(Quaternion other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F1";
            if (formatProvider == null) formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            return string.Format("({0}, {1}, {2}, {3})", x.ToString(format, formatProvider), y.ToString(format, formatProvider),
                z.ToString(format, formatProvider), w.ToString(format, formatProvider));
        }
    }
}

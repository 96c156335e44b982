// Stand-in for UnityEngine.Transform (local/world position, rotation, scale and the parent-child hierarchy), written from the game's callers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        protected Transform() { }

        // ---- local ----
        public virtual Vector3 localPosition { get => m_LocalPosition; set { m_LocalPosition = value; } }
        public Quaternion localRotation { get => m_LocalRotation; set { m_LocalRotation = value; } }
        public Vector3 localScale { get => m_LocalScale; set { m_LocalScale = value; } }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        // ---- world ----
        public Vector3 position
        {
            get => m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition);
            set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// This multiplies the scales component by component and ignores rotation between levels.
        /// Unity derives it from the rotated world matrix, so the two differ when a child is
        /// rotated under a parent with non-uniform scale.
        /// </summary>
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(localPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? m : m_Parent.localToWorldMatrix * m;
            }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.rotation = rotation; this.position = position; }

        // ---- space conversions ----
        static float Inv(float s) => s == 0f ? 0f : 1f / s;
        Vector3 ToParent(Vector3 p) => localPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
        Vector3 FromParent(Vector3 p)
        {
            var v = Quaternion.Inverse(m_LocalRotation) * (p - localPosition);
            return new Vector3(v.x * Inv(m_LocalScale.x), v.y * Inv(m_LocalScale.y), v.z * Inv(m_LocalScale.z));
        }
        public Vector3 TransformPoint(Vector3 position)
        {
            var p = ToParent(position);
            return m_Parent == null ? p : m_Parent.TransformPoint(p);
        }
        public Vector3 InverseTransformPoint(Vector3 position) => FromParent(m_Parent == null ? position : m_Parent.InverseTransformPoint(position));
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        // ---- hierarchy ----
        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount => m_Children.Count;
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays) => Engine.SetParent(this, p, worldPositionStays);

        public Transform Find(string n)
        {
            if (n == null) return null;
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                if (part == "..") { t = t.m_Parent; if (t == null) return null; continue; }
                Transform hit = null;
                foreach (var c in t.m_Children) if (c.m_GameObject.name == part) { hit = c; break; }
                if (hit == null) return null;
                t = hit;
            }
            return t;
        }

        public bool IsChildOf(Transform parent)
        {
            if (parent == null) return false;
            for (var t = this; t != null; t = t.m_Parent) if (t == parent) return true;
            return false;
        }

        List<Transform> Siblings() => m_Parent != null ? m_Parent.m_Children : null;
        public int GetSiblingIndex()
        {
            var s = Siblings();
            if (s != null) return s.IndexOf(this);
            int i = 0;
            foreach (var go in Engine.RootsOfScene(m_GameObject.m_SceneHandle)) { if (go == m_GameObject) return i; i++; }
            return 0;
        }
        public void SetSiblingIndex(int index)
        {
            var s = Siblings();
            // A root transform keeps its place in this stub. In Unity, the call also reorders the
            // scene's root objects.
            if (s == null) return;
            s.Remove(this);
            s.Insert(Mathf.Clamp(index, 0, s.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() { var s = Siblings(); if (s != null) SetSiblingIndex(s.Count); }

        public IEnumerator GetEnumerator() => new Enumerator(this);
        sealed class Enumerator : IEnumerator
        {
            readonly Transform outer; int current = -1;
            public Enumerator(Transform outer) { this.outer = outer; }
            public object Current => outer.GetChild(current);
            public bool MoveNext() => ++current < outer.childCount;
            public void Reset() => current = -1;
        }

        // Copies local pose (and, for rect transforms, the rect layout) from another transform.
        internal virtual void CopyLayoutFrom(Transform src)
        {
            m_LocalPosition = src.m_LocalPosition;
            m_LocalRotation = src.m_LocalRotation;
            m_LocalScale = src.m_LocalScale;
        }
    }

    /// <summary>
    /// Unity's UnityException also has a constructor taking an inner exception, which this stub
    /// lacks.
    /// </summary>
    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}

// Stand-in for UnityEngine.RectTransform (anchors, pivot, sizeDelta and the rect worked out from the parent's rect), written from the game's callers.
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchoredPosition = Vector2.zero, m_SizeDelta = new Vector2(100f, 100f), m_Pivot = new Vector2(0.5f, 0.5f);

        RectTransform() { }

        // A root canvas is driven to fill the screen, as Unity does for screen-space canvases: its rect is the screen
        // and its position the screen's centre (by pivot). Other roots measure from their own origin.
        bool IsRootCanvas()
        {
            if (m_Parent != null || m_GameObject == null) return false;
            // Any root with a component whose type is named Canvas is driven to the screen here,
            // whatever its render mode; in Unity, a world-space canvas keeps its own rect.
            foreach (var c in m_GameObject.m_Components) if (c.GetType().Name == "Canvas") return true;
            return false;
        }
        Rect ParentRect() => m_Parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);
        Vector2 AnchorReference()
        {
            var pr = ParentRect();
            return new Vector2(pr.x + pr.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
                               pr.y + pr.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
        }

        public override Vector3 localPosition
        {
            get
            {
                if (IsRootCanvas()) return new Vector3(Screen.width * m_Pivot.x, Screen.height * m_Pivot.y, m_LocalPosition.z);
                var r = AnchorReference();
                return new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, m_LocalPosition.z);
            }
            set { var r = AnchorReference(); m_AnchoredPosition = new Vector2(value.x - r.x, value.y - r.y); m_LocalPosition = value; }
        }

        public Rect rect
        {
            get
            {
                if (IsRootCanvas()) return new Rect(-m_Pivot.x * Screen.width, -m_Pivot.y * Screen.height, Screen.width, Screen.height);
                var ps = ParentRect();
                float w = ps.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x, h = ps.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }
        public Vector2 anchorMin { get => m_AnchorMin; set { m_AnchorMin = value; } }
        public Vector2 anchorMax { get => m_AnchorMax; set { m_AnchorMax = value; } }
        public Vector2 anchoredPosition { get => IsRootCanvas() ? (Vector2)localPosition : m_AnchoredPosition; set { m_AnchoredPosition = value; } }
        public Vector2 sizeDelta { get => IsRootCanvas() ? new Vector2(Screen.width, Screen.height) : m_SizeDelta; set { m_SizeDelta = value; } }
        public Vector2 pivot { get => m_Pivot; set { m_Pivot = value; } }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements."); return; }
            var r = rect;
            fourCornersArray[0] = new Vector3(r.x, r.y, 0f);
            fourCornersArray[1] = new Vector3(r.x, r.y + r.height, 0f);
            fourCornersArray[2] = new Vector3(r.x + r.width, r.y + r.height, 0f);
            fourCornersArray[3] = new Vector3(r.x + r.width, r.y, 0f);
        }
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements."); return; }
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var ps = ParentRect();
            if (axis == Axis.Horizontal) m_SizeDelta.x = size - ps.width * (m_AnchorMax.x - m_AnchorMin.x);
            else m_SizeDelta.y = size - ps.height * (m_AnchorMax.y - m_AnchorMin.y);
        }

        internal override void CopyLayoutFrom(Transform src)
        {
            base.CopyLayoutFrom(src);
            if (src is RectTransform r)
            {
                m_AnchorMin = r.m_AnchorMin; m_AnchorMax = r.m_AnchorMax; m_AnchoredPosition = r.m_AnchoredPosition;
                m_SizeDelta = r.m_SizeDelta; m_Pivot = r.m_Pivot;
            }
        }
    }
}

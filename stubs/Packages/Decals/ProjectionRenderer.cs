// Stand-in for Llockham Industries' Dynamic Decals ProjectionRenderer (LlockhamIndustries.Decals): a projected decal
// component that keeps its indexed colours for GetColor/SetColor and draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace LlockhamIndustries.Decals
{
    public class ProjectionRenderer : MonoBehaviour
    {
        private readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();

        public int PropertiesUpdated { get; private set; }

        // Leaves the colour unchanged and returns false when that index was never set.
        public bool GetColor(int index, ref Color color)
        {
            Color kept;
            if (!_colors.TryGetValue(index, out kept)) return false;
            color = kept;
            return true;
        }

        public void SetColor(int index, Color color) { _colors[index] = color; }

        public void UpdateProperties() { PropertiesUpdated++; }

        public void UpdateProjection() { PropertiesUpdated++; }
    }
}

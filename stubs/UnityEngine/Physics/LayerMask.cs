// Stand-in for UnityEngine's LayerMask and QueryTriggerInteraction (physics layers), written from the game's callers;
// the layer names are the project's, read from Layers.json under Resources.
namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct LayerMask
    {
        [SerializeField] int m_Mask;

        // The project's 32 layer names (Unity's built-in ones and the game's), from the data file Layers.json under Resources.
        [System.Serializable] sealed class Names { public string[] layers; }
        static string[] s_names;
        static string[] s_Names => s_names ??= JsonUtility.FromJson<Names>(Resources.Load<TextAsset>("Layers").text).layers;

        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        public static string LayerToName(int layer) => layer < 0 || layer > 31 ? "" : s_Names[layer];
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            for (int i = 0; i < 32; i++) if (s_Names[i] == layerName) return i;
            return -1;
        }
        public override string ToString() => m_Mask.ToString();
    }
}

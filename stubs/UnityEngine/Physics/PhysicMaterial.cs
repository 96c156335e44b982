// Stand-in for UnityEngine's PhysicMaterial and PhysicMaterialCombine (surface friction and bounce), written from the game's callers.
namespace UnityEngine
{
    public enum PhysicMaterialCombine { Average = 0, Multiply = 1, Minimum = 2, Maximum = 3 }

    public class PhysicMaterial : Object
    {
        public float dynamicFriction = 0.6f;
        public float staticFriction = 0.6f;
        public float bounciness;
        public PhysicMaterialCombine frictionCombine = PhysicMaterialCombine.Average;
        public PhysicMaterialCombine bounceCombine = PhysicMaterialCombine.Average;

        public PhysicMaterial() { }
        public PhysicMaterial(string name) { this.name = name; }

        internal static readonly PhysicMaterial Default = new PhysicMaterial("Default");

        // Unity picks the mode with the higher priority: Average < Minimum < Multiply < Maximum.
        static int Priority(PhysicMaterialCombine c) => c == PhysicMaterialCombine.Average ? 0 : c == PhysicMaterialCombine.Minimum ? 1 : c == PhysicMaterialCombine.Multiply ? 2 : 3;
        internal static float Combine(float a, PhysicMaterialCombine ca, float b, PhysicMaterialCombine cb)
        {
            var mode = Priority(ca) >= Priority(cb) ? ca : cb;
            switch (mode)
            {
                case PhysicMaterialCombine.Minimum: return Mathf.Min(a, b);
                case PhysicMaterialCombine.Multiply: return a * b;
                case PhysicMaterialCombine.Maximum: return Mathf.Max(a, b);
                default: return (a + b) * 0.5f;
            }
        }
    }
}

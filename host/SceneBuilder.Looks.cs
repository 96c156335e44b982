// The host's part of a hole scene's looks: the lights that the hole's lighting drives (MainLightSource, BackLightSource)
// and the shared water reflection that its water materials read, standing at the scene's root as the hole's other objects do.
using UnityEngine;

public static partial class SceneBuilder
{
    static void BuildLooks()
    {
        GameObject sun = Sun("MainLight", typeof(MainLightSource));
        sun.transform.eulerAngles = new Vector3(50, -30, 0);
        Sun("BackLight", typeof(BackLightSource));
        new GameObject("WaterReflection", typeof(MirrorReflectionShared));
    }

    /// <summary>A light that the lighting drives as the sun: a directional light.</summary>
    static GameObject Sun(string name, System.Type source)
    {
        GameObject light = new GameObject(name, typeof(Light), source);
        light.GetComponent<Light>().type = LightType.Directional;
        return light;
    }
}

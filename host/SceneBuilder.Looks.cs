// The host's part of a hole scene's looks: the lights that the hole's lighting drives (MainLightSource, BackLightSource)
// and the shared water reflection that its water materials read, standing at the scene's root as the hole's other objects do.
using UnityEngine;

public static partial class SceneBuilder
{
    static void BuildLooks()
    {
        GameObject sun = new GameObject("MainLight", typeof(Light), typeof(MainLightSource));
        sun.transform.eulerAngles = new Vector3(50, -30, 0);
        new GameObject("BackLight", typeof(Light), typeof(BackLightSource));
        new GameObject("WaterReflection", typeof(MirrorReflectionShared));
    }
}

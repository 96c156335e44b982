// The host's part of a hole scene's looks: the lights that the hole's lighting drives (MainLightSource, BackLightSource)
// and the shared water reflection that its water materials read.
using UnityEngine;

public static partial class SceneBuilder
{
    static void BuildLooks(Transform root)
    {
        GameObject sun = new GameObject("MainLight", typeof(Light), typeof(MainLightSource));
        sun.transform.SetParent(root);
        sun.transform.eulerAngles = new Vector3(50, -30, 0);
        new GameObject("BackLight", typeof(Light), typeof(BackLightSource)).transform.SetParent(root);
        new GameObject("WaterReflection", typeof(MirrorReflectionShared)).transform.SetParent(root);
    }
}

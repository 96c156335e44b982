// The host's part of loading the overworld map's scene.
using UnityEngine;

public static partial class SceneBuilder
{
    static void BuildOverworld(string scene, Transform root)
    {
    }
}

// The host's part of loading the menu scenes: the splash and main menu, and the course selector.
using UnityEngine;

public static partial class SceneBuilder
{
    static void BuildMenuScene(string scene, Transform root)
    {
    }
}

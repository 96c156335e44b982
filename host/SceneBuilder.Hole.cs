// The host's part of loading a hole's scene: its tee and its cup (the tutorial's own objects are in SceneBuilder.Tutorial.cs).
using UnityEngine;

public static partial class SceneBuilder
{
    static void BuildHole(string scene, HoleData hole, Transform root)
    {
        Engine.CreateSceneObject<PlayerStart>("PlayerStart").transform.position = new Vector3(0, 1, 0);
        Engine.CreateSceneObject<GolfHole>("Hole").transform.position = new Vector3(0, 0, 20);
        if (scene == GameData.TutorialScene)
            BuildTutorial(root);
    }
}

// The host's part of loading the tutorial hole: what that scene holds beside an ordinary hole's objects.
using UnityEngine;

public static partial class SceneBuilder
{
    static void BuildTutorial(Transform root)
    {
        Engine.CreateSceneObject<TutorialManager>("TutorialManager");
    }
}

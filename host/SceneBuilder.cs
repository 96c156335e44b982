// The host's part of loading a scene: it makes the objects that the named scene holds, from the game's data.
using System.Collections.Generic;
using UnityEngine;

public static class SceneBuilder
{
    /// <summary>The scenes in build order; the first is the one the game starts in.</summary>
    public static readonly List<string> SceneNames = new List<string> { "StartScene" };

    public static void Build(string scene)
    {
    }
}

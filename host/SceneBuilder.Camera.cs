// The host's part of a hole's intro camera path: the path's nodes (its children, in order) stand in the terrain file as
// props of their own (each where it is placed and facing as it faces), after the path they belong to.
using UnityEngine;

public static partial class SceneBuilder
{
    /// <summary>A path node prop goes under the last camera path placed before it, as the path's prefab holds its nodes.</summary>
    static void ParentCameraPathNode(LevelProp copy, ref Transform path)
    {
        if (copy.GetComponent<SplineController>() != null)
            path = copy.transform;
        else if (path != null && copy.PropIndexInCategory == CameraPathNodeProp)
            copy.transform.SetParent(path, true);
    }

    /// <summary>The camera path node's index in TerrainConfig.Props.</summary>
    const int CameraPathNodeProp = 21;
}

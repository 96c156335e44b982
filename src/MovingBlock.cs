/*
 * Reparents this object under the given terrain at start, when one is set.
 */
using UnityEngine;

public class MovingBlock : MonoBehaviour
{
    public BlockyTerrain TerrainParent;

    void Start()
    {
        if (TerrainParent != null)
        {
            transform.parent = TerrainParent.transform;
        }
    }
}

/*
 * Holds inspector settings for a terrain fringe mesh's direction, height and depth.
 */
using UnityEngine;

public class TerrainFringe : MonoBehaviour
{
    public bool FringeInwards = false;
    public MeshFilter Mesh;
    public float Height;
    public float Depth = 0.2f;
    public float HeightIfAgainstNone;
}

using UnityEngine;

/// <summary>
/// Prefab type for particles drawn as a point cloud over a surface or along a terrain overhang
/// (SurfaceData.PointCloudParticles, TerrainOverhangPath.ParticlesPrefab). The game only keeps
/// references to it and reads nothing from it; what it shows lives on the prefab.
/// </summary>
public class PointCloudParticles : MonoBehaviour
{
}

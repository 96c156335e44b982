/*
 * An iTweenPath carrying overhang settings: noise options, height scale, surface-material choice,
 * a target mesh and a particle prefab.
 */
using UnityEngine;

public class TerrainOverhangPath : iTweenPath
{
	public bool AddNoise;
	public float NoiseYThreshold = -0.25f;
	public float NoiseScalar = 1f;

	public float HeightScalar = 0.4f;
    public bool UseSurfaceMaterial = true;

    public MeshFilter Filter;
	public PointCloudParticles ParticlesPrefab;
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits beside a terrain's grass ParticleSystem and remembers every particle the blocks emitted
/// into it (TerrainBlock.AddGrassParticles). Switching the object off loses those never-dying
/// particles, so when it is switched on again they are emitted once more from the stored points.
/// </summary>
public class TerrainParticles : MonoBehaviour
{
	private struct SpawnPoint
	{
		public Vector3 Position;
		public Vector3 Rotation;
		public Color32 Colour;
	}

	private readonly List<SpawnPoint> _spawnPoints = new List<SpawnPoint>();
	private bool _needsRespawn;

	/// <summary>
	/// Position is in the particle system's own space, as the emitter used it.
	/// </summary>
	public void AddSpawnPoint(Vector3 pos, Vector3 rot3D, Color32 colour)
	{
		SpawnPoint point = new SpawnPoint();
		point.Position = pos;
		point.Rotation = rot3D;
		point.Colour = colour;
		_spawnPoints.Add(point);
	}

	private void OnDisable()
	{
		_needsRespawn = true;
	}

	private void OnEnable()
	{
		if (_needsRespawn)
		{
			_needsRespawn = false;
			Respawn();
		}
	}

	private void Respawn()
	{
		ParticleSystem particles = GetComponent<ParticleSystem>();
		if (particles == null || _spawnPoints.Count == 0)
		{
			return;
		}
		// Cleared first so a system that kept its particles does not get them twice.
		particles.Clear();
		float size = particles.main.startSize.constant;
		for (int i = 0; i < _spawnPoints.Count; i++)
		{
			ParticleSystem.EmitParams emitParams = default(ParticleSystem.EmitParams);
			emitParams.position = _spawnPoints[i].Position;
			emitParams.rotation3D = _spawnPoints[i].Rotation;
			emitParams.startColor = _spawnPoints[i].Colour;
			emitParams.velocity = Vector3.zero;
			emitParams.startSize = size;
			emitParams.startLifetime = float.MaxValue;
			particles.Emit(emitParams, 1);
		}
	}
}

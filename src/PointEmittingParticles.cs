using UnityEngine;

/// <summary>
/// A ParticleSystem that emits single particles at given points, used by the grass point cloud to
/// throw up a burst where grass is revealed. The caller picks an upward share of each particle's
/// direction between MinYVelRatio and MaxYVelRatio.
/// </summary>
public class PointEmittingParticles : MonoBehaviour
{
	public float MinYVelRatio = 0.3f;
	public float MaxYVelRatio = 1f;

	private ParticleSystem _particles;

	/// <summary>
	/// Emits one particle at the world position pos moving along velocity, which is scaled by the
	/// system's start speed (the grass renderer passes a unit direction).
	/// </summary>
	public void Emit(Vector3 pos, Vector3 velocity)
	{
		if (_particles == null)
		{
			_particles = GetComponent<ParticleSystem>();
			if (_particles == null)
			{
				_particles = GetComponentInChildren<ParticleSystem>();
			}
			if (_particles == null)
			{
				return;
			}
		}
		ParticleSystem.MainModule main = _particles.main;
		Vector3 velocityOut = velocity * main.startSpeed.constant;
		if (main.simulationSpace != ParticleSystemSimulationSpace.World)
		{
			pos = _particles.transform.InverseTransformPoint(pos);
			velocityOut = _particles.transform.InverseTransformDirection(velocityOut);
		}
		ParticleSystem.EmitParams emitParams = default(ParticleSystem.EmitParams);
		emitParams.position = pos;
		emitParams.velocity = velocityOut;
		emitParams.applyShapeToPosition = false;
		_particles.Emit(emitParams, 1);
	}
}

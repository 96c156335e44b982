/*
 * Holds per-surface tuning values: a surface type, physics material, particle effects, MasterAudio
 * sound group names, ball bounce and roll settings, aim and shot-inaccuracy multipliers, grass
 * particle settings and movement flags. As a ScriptableObject with public fields and no methods,
 * each surface is an asset edited in the Unity inspector, and other code reads its fields. The
 * field initializers give the starting values for a newly created asset.
 */
using System;
using DarkTonic.MasterAudio;
using Rewired;
using UnityEngine;

public class SurfaceData : ScriptableObject
{
	public enum ESurfaceType
	{
		Generic,
		Fairway,
		PuttingGreen,
		Rough,
		Sand,
		Water,
		OOB
	}

	public ESurfaceType SurfaceType;

	public PhysicMaterial Material;

	public ParticleSystem ShootFX;

	public ParticleGroup ImpactFX;

	/// <summary>
	/// The SoundGroup attribute lets the inspector pick a MasterAudio sound group, and the field
	/// stores that group's name as a string.
	/// </summary>
	[SoundGroup]
	public string ImpactSound;

	[SoundGroup]
	public string BounceSound;

	[SoundGroup]
	public string ShootSound;

	[SoundGroup]
	public string HitBallSoundOverride;

	[SoundGroup]
	public string HitBallStrongSoundOverride;

	[SoundGroup]
	public string HitBallWeakSoundOverride;

	public bool StickToSurface;

	public float Bounciness;

	public float RollExtraFriction;

	public bool BallPassThrough;

	[Tooltip("Higher number means will choose this over others when there are multiple surfaces")]
	public int RestPriority;

	public bool CanSpawnGrass;

	public ParticleSystem GrassParticles;

	public float ParticleHeightOffset;

	public bool AlignParticlesUp;

	public string FeedbackText;

	public bool BanksStylePoints;

	public PointCloudParticles PointCloudParticles;

	public GrassPointCloudRenderer GrassPrefab;

	/// <summary>
	/// Range only limits the inspector slider, so a value assigned from code is not clamped to it.
	/// </summary>
	[Range(0f, 1f)]
	public float StrengthMultiplier = 1f;

	[Range(0f, 1f)]
	public float CameraMaxAimDistRatio = 1f;

	/// <summary>
	/// This slider runs to 2, unlike the 0 to 1 ratios beside it, so values above 1 can be set
	/// here.
	/// </summary>
	[Range(0f, 2f)]
	public float CameraMaxAimPitchRatio = 1f;

	public float InaccuracyMultiplier = 1f;

	public float RiskyShotInaccuracyMultiplier = 6f;

	public float RiskyShotStrengthMultiplier = 1.1f;

	public float MinStrengthArcYawMovement = 8f;

	public float MaxStrengthArcYawMovement = 8f;

	public float MaxRiskyArcYawMovement = 8f;

	public float MinStrengthDeviation = 0.05f;

	public float MaxStrengthDeviation = 0.05f;

	public float RiskyShotStrengthDeviation = 0.08f;

	public float PredictionArcRatio = 1f;

	public float ArcMovementDurationScalar = 1f;

	public float PitchMultiplier = 1f;

	[Range(0f, 1f)]
	public float BounceAngleLoss = 0.5f;

	public float SlopeRollingAngleEffectScalar = 6f;

	public bool AllowsRiskyShot = true;

	public float GrassParticlesProbability = 1f;

	public float MaxGrassParticlesPerTileWidth = 3f;

	[Range(0f, 1f)]
	public float ParticleSpreadRandomness = 1f;

	public bool ParticleRandomRotation = true;

	public float RunSpeedScalar = 1f;

	public bool CanTeeOffFrom = true;
}

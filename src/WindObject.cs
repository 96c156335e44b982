/*
 * Supplies a directional wind force and emits particles that travel with it. A non-trigger
 * instance becomes both the current and the global wind on Awake. Trigger instances take over
 * WindInstance while a golf ball is inside and hand it back to the global wind on exit, and
 * neither switch happens while GolfBall.IsSimulating.
 */
using System;
using Peltelix.Core;
using UnityEngine;
using static UnityEngine.ParticleSystem;

public class WindObject : MonoBehaviour
{
    /// <summary>
    /// Wind currently in effect, exposed as WindInstance; trigger volumes overwrite it.
    /// </summary>
    private static WindObject _windInstance;

    /// <summary>
    /// Last non-trigger wind to wake, restored when the ball leaves a trigger.
    /// </summary>
    private static WindObject _globalWindInstance;

    public float Strength = 7f;

    public float ParticleScalar = 1f;

    public float TurbulenceScalar = 0.3f;

    public float TurbulenceFrequency = 0.8f;

    public float MaxHeight = 3f;

    public float MinHeight = 0f;

    /// <summary>
    /// Fixed at Awake from the facing and Strength, so later rotation or Strength changes don't
    /// affect GetWindStrength.
    /// </summary>
    [NonSerialized]
    private Vector3 _force;

    public ParticleSystem WindParticles;

    public float ParticleEmitFrequency = 3f;

    public float ParticleHeightMin = 5f;

    public float ParticleHeightMax = 9f;

    [Range(0, 1)]
    public float ShaderBendStrength = 1;
    
    public bool OverrideOtherGrassShaderValues = true;
    
    public float MaxStrengthForMaxFlutter = 7f;

    public float GrassFlutterSpeedOverride = 1f;

    public float MaxWindBendOverride = 1f;

    public float BallCollisionHVelDamping = 0.8f;

    public float BallCollisionHeightBlendRate = 0.5f;

    public BlockyTerrain Terrain;

    private float _nextEmitTime = 0f;
    
    public bool UseTerrainBounds = true;

    public bool IsTriggerWind = false;

    public static WindObject WindInstance => _windInstance;

    private void Awake()
    {
        if (!IsTriggerWind)
        {
            _windInstance = this;
            _globalWindInstance = this;
        }
        _force = base.transform.forward * Strength;
        if (Terrain == null)
            Terrain = UnityEngine.Object.FindObjectOfType<BlockyTerrain>();
        if(!IsTriggerWind)
            ApplyWindToShaders();
    }

    private void OnDestroy()
    {
        if (_windInstance == this)
            _windInstance = null;
        if (_globalWindInstance == this)
            _globalWindInstance = null;
    }

    private void ApplyWindToShaders()
    {
        Vector3 forward = base.transform.forward;
        forward.y = 0f;
        forward.Normalize();
    }

    /// <summary>
    /// Horizontal direction with ShaderBendStrength in w. A facing straight up or down leaves a
    /// near-zero vector, which Normalize turns into zero.
    /// </summary>
    public Vector4 GetWindShaderVector()
    {
        Vector3 forward = base.transform.forward;
        forward.y = 0f;
        forward.Normalize();
        return new Vector4(forward.x, forward.y, forward.z, ShaderBendStrength);
    }

    /// <summary>
    /// Emits one particle every 1/ParticleEmitFrequency seconds, about every 0.33 s at 3. With
    /// terrain bounds, the spawn point is random over the terrain rect, whose y is world z, at a
    /// random height, then shifted upwind by Strength units.
    /// </summary>
    private void Update()
    {
        if (Time.time > _nextEmitTime)
        {
            EmitParams emitParams = default(EmitParams);
            if (UseTerrainBounds)
            {
                Rect bounds = Terrain.GetBounds();
                emitParams.position = new Vector3(UnityEngine.Random.Range(bounds.min.x, bounds.max.x), UnityEngine.Random.Range(ParticleHeightMin, ParticleHeightMax), UnityEngine.Random.Range(bounds.min.y, bounds.max.y));
                emitParams.position -= base.transform.forward * Strength;
            }
            emitParams.velocity = base.transform.forward * WindParticles.main.startSpeed.constant * Strength * ParticleScalar;
            WindParticles.Emit(emitParams, 1);
            _nextEmitTime = Time.time + 1f / ParticleEmitFrequency;
        }
    }

    
    /// <summary>
    /// Noise scales the force by 1 to 1+TurbulenceScalar; with 0.3 and a Perlin value of 0.5 that
    /// gives 1.15 times _force.
    /// </summary>
    public Vector3 GetWindStrength(bool addNoise)
    {
        return _force * (addNoise ? Mathf.Lerp(1f, 1f + TurbulenceScalar, Mathf.PerlinNoise(12413f, Time.time * TurbulenceFrequency)) : 1f);
    }
    
    public Vector3 GetWindStrengthInEditor()
    {
        return base.transform.forward * Strength;
    }

    /// <summary>
    /// The scale is zero at or below MinHeight and full at or above MaxHeight, smoothed in between,
    /// and the result is also multiplied by deltaTime.
    /// </summary>
    public Vector3 GetResolvedWind(Vector3 windForce, float height, float deltaTime)
    {
        float t = Mathf.InverseLerp(MinHeight, MaxHeight, height);
        return windForce * (deltaTime * MathHelper.SmoothLerp(0, 1, t));
    }
    
    private void OnDrawGizmos()
    {
        DebugExtension.DrawArrow(base.transform.position, base.transform.forward * Strength, Color.red);
    }
    
    /// <summary>
    /// Ignored while GolfBall.IsSimulating, so simulated flights don't switch the active wind.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (GolfBall.IsSimulating)
            return;
        if (other.GetComponent<GolfBall>() != null)
        {
            _windInstance = this;
        }
    }
    
    private void OnTriggerExit(Collider other)
    {
        if (GolfBall.IsSimulating)
            return;
        if (other.GetComponent<GolfBall>() != null)
        {
            // Only changes the instance if this trigger still owns it. It restores the global wind.
            if (_windInstance == this)
                _windInstance = _globalWindInstance;
        }
    }
}

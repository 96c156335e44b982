/*
 * Draws editor gizmo previews of a golf shot launched from this object's ground point.
 * GetLaunchParams probes the floor under the object and reads surface data from the hit collider.
 * It then combines hole, ball and camera settings into three launch velocities: the test strength,
 * the full strength and the power shot. DrawPath passes these to the ball prefab's no-collision
 * simulation. The GameScene is looked up once into a static field shared by every instance, and
 * the wind object is looked up again whenever the cached one is missing or inactive.
 */
using System;
using UnityEngine;

public class BallTrajectoryDebug : MonoBehaviour
{
	/// <summary>
	/// Slider for the previewed shot strength; the black test path is drawn only while it is below
	/// 1.
	/// </summary>
	[Range(0f, 1f)]
	public float TestStrengthRatio = 1f;

	public bool PerfectShot = true;

	public bool ShowPowerShot = true;

	[Range(0f, 1f)]
	public float ArcRatio;

	public bool StayVisible;

	private WindObject _cachedWind;

	/// <summary>
	/// Static, so one lookup serves every instance of this component.
	/// </summary>
	[NonSerialized]
	protected static GameScene _cachedGameScene;

	protected virtual void OnDrawGizmosSelected()
	{
		DrawPath();
	}

	/// <summary>
	/// Fills every out parameter. If the floor probe misses, both base velocities start as (1,0,0)
	/// and strengthRatio stays 0, so strength falls to MinStrength and no surface modifiers apply.
	/// </summary>
	protected void GetLaunchParams(out Vector3 startPos, out GolfBall golfBall, out Vector3 launchVel, out Vector3 maxLaunchVel, out Vector3 powerShotLaunchVel, out float gravityY, out bool canDoPowerShot)
	{
		GameScene gameScene = _cachedGameScene ?? UnityEngine.Object.FindObjectOfType<GameScene>();
		_cachedGameScene = gameScene;
		golfBall = gameScene.GameData.BallPrefab;
		PlayerCamera camera = golfBall.Camera;
		HoleData currentHole = GameScene.CurrentHole;
		gravityY = UnityEngine.Physics.gravity.y;
		canDoPowerShot = true;
		startPos = base.transform.position;
		float strengthRatio = 0f;
		float maxStrengthRatio = 0f;
		float riskyShotStrengthMultiplier = 1f;
		SurfaceData surfaceData = null;
		int layerMask = MiscHelper.GetLayerMask("Floor") | MiscHelper.GetLayerMask("OutOfBounds");
		// Starts 1 unit above the object and casts 3 units down, so ground up to 2 units below is
		// found; the launch point then snaps to the hit.
		if (UnityEngine.Physics.Raycast(startPos + new Vector3(0f, 1f, 0f), Vector3.down, out var hitInfo, 3f, layerMask))
		{
			PhysicMaterial sharedMaterial = hitInfo.collider.sharedMaterial;
			startPos = hitInfo.point;
			// A physic material match in ExtraSurfaces wins, and the terrain tile lookup is tried
			// only when nothing matches.
			foreach (SurfaceData extraSurface in gameScene.GameData.ExtraSurfaces)
			{
				if (extraSurface.Material == sharedMaterial)
				{
					surfaceData = extraSurface;
					break;
				}
			}
			if (surfaceData == null)
			{
				TerrainBlock terrainBlock = hitInfo.collider.GetComponent<TerrainBlock>();
				if (terrainBlock != null)
				{
					BlockyTerrain blockyTerrain = hitInfo.collider.GetComponentInParent<BlockyTerrain>();
					if (blockyTerrain != null)
					{
						surfaceData = blockyTerrain.TerrainConfig.GetSurfaceDataFromIndex(terrainBlock.TileIndex);
					}
				}
			}
			strengthRatio = MathHelper.MapValueOntoRange(TestStrengthRatio, 0.0001f, 1f, 0.15f, 1f);
			// Runs a full slider through the same mapping, so the max path and the test path
			// follow one rule.
			maxStrengthRatio = MathHelper.MapValueOntoRange(1f, 0.0001f, 1f, 0.15f, 1f);
			// Flattens the forward vector so the pitch is set on a purely horizontal heading.
			Vector3 launchDir = base.transform.forward;
			launchDir.y = 0f;
			launchDir.Normalize();
			float maxPitch = ((currentHole != null && currentHole.MaxShootPitchOverride != 0f) ? currentHole.MaxShootPitchOverride : golfBall.MaxShootPitch);
			Vector3 maxLaunchDir = launchDir;
			// On a unit horizontal heading, y = tan(pitch) gives that elevation. For example, 45
			// degrees gives y 1, which normalizes to about 0.707 up and 0.707 across.
			launchDir.y = Mathf.Tan((float)Math.PI / 180f * Mathf.Lerp(golfBall.MinShootPitch, maxPitch, strengthRatio));
			launchDir.Normalize();
			maxLaunchDir.y = Mathf.Tan((float)Math.PI / 180f * maxPitch);
			maxLaunchDir.Normalize();
			if (currentHole != null)
			{
				// Scaling y after normalizing changes both the angle and the length of the vector.
				launchDir.y *= currentHole.PitchScalar;
				maxLaunchDir.y *= currentHole.PitchScalar;
			}
			if (surfaceData != null)
			{
				strengthRatio *= surfaceData.StrengthMultiplier;
				maxStrengthRatio *= surfaceData.StrengthMultiplier;
				launchDir.y *= surfaceData.PitchMultiplier;
				maxLaunchDir.y *= surfaceData.PitchMultiplier;
				riskyShotStrengthMultiplier = surfaceData.RiskyShotStrengthMultiplier;
				canDoPowerShot = surfaceData.AllowsRiskyShot;
			}
			launchDir *= camera.PredictionArcStrengthScalar;
			maxLaunchDir *= camera.PredictionArcStrengthScalar;
			launchVel = launchDir;
			maxLaunchVel = maxLaunchDir;
		}
		else
		{
			launchVel = (maxLaunchVel = new Vector3(1f, 0f, 0f));
		}
		// Raises the start by the ball's collider radius times its Y scale, so the path begins at
		// the ball's center and not on the ground.
		startPos.y += golfBall.Collider.radius * golfBall.transform.localScale.y;
		float strength = Mathf.Lerp(golfBall.MinStrength, golfBall.MaxStrength, strengthRatio);
		launchVel *= strength;
		float maxStrength = Mathf.Lerp(golfBall.MinStrength, golfBall.MaxStrength, maxStrengthRatio);
		maxLaunchVel *= maxStrength;
		// The power shot builds on the full-strength velocity; with no surface the risky
		// multiplier stays 1.
		powerShotLaunchVel = maxLaunchVel * riskyShotStrengthMultiplier;
		// A perfect shot only scales by the default multiplier. Otherwise each velocity gets the
		// deviation that ArcRatio selects, with the max and power shots taken at strength ratio 1.
		if (PerfectShot)
		{
			launchVel *= camera.DefaultShotStrengthMultiplier;
			maxLaunchVel *= camera.DefaultShotStrengthMultiplier;
			powerShotLaunchVel *= camera.DefaultShotStrengthMultiplier;
		}
		else
		{
			launchVel = AdjustDirForDeviation(launchVel, isRiskyShot: false, camera, surfaceData, strengthRatio);
			maxLaunchVel = AdjustDirForDeviation(maxLaunchVel, isRiskyShot: false, camera, surfaceData, 1f);
			powerShotLaunchVel = AdjustDirForDeviation(powerShotLaunchVel, isRiskyShot: true, camera, surfaceData, 1f);
		}
	}

	private Vector3 AdjustDirForDeviation(Vector3 dir, bool isRiskyShot, PlayerCamera camera, SurfaceData surface, float strengthRatio)
	{
		// yawWave completes one cycle as ArcRatio goes from 0 to 1, and curveValue completes
		// InnacuracyCurveRateY cycles. For example, ArcRatio 0.25 with rate 1 makes both 1, giving
		// full extra strength and full positive yaw; 0.75 makes both -1.
		float curveValue = Mathf.Sin(ArcRatio * camera.InnacuracyCurveRateY * (float)Math.PI * 2f);
		float yawWave = Mathf.Sin(ArcRatio * (float)Math.PI * 2f);
		float strengthDeviation = (isRiskyShot ? camera.RiskyShotStrengthDeviation : Mathf.Lerp(camera.MinStrengthDeviation, camera.MaxStrengthDeviation, strengthRatio));
		// Surface yaw limits replace the camera's when a surface was found.
		float minYawMovement = ((surface != null) ? surface.MinStrengthArcYawMovement : camera.MinStrengthArcYawMovement);
		float maxYawMovement = ((surface != null) ? surface.MaxStrengthArcYawMovement : camera.MaxStrengthArcYawMovement);
		float maxRiskyYawMovement = ((surface != null) ? surface.MaxRiskyArcYawMovement : camera.MaxRiskyArcYawMovement);
		float minMultiplier = camera.DefaultShotStrengthMultiplier - strengthDeviation;
		float maxMultiplier = camera.DefaultShotStrengthMultiplier + strengthDeviation;
		// Negative curve values lerp toward default minus deviation and positive ones toward
		// default plus deviation, so the multiplier stays within default ± deviation.
		float strengthMultiplier = ((curveValue < 0f) ? Mathf.Lerp(camera.DefaultShotStrengthMultiplier, minMultiplier, 0f - curveValue) : Mathf.Lerp(camera.DefaultShotStrengthMultiplier, maxMultiplier, curveValue));
		float yaw = yawWave * (isRiskyShot ? maxRiskyYawMovement : Mathf.Lerp(minYawMovement, maxYawMovement, strengthRatio));
		// Turns the velocity about world up before the strength scaling.
		dir = Quaternion.Euler(0f, yaw, 0f) * dir;
		dir *= strengthMultiplier;
		return dir;
	}

	protected virtual void DrawPath()
	{
		GetLaunchParams(out var startPos, out var golfBall, out var launchVel, out var maxLaunchVel, out var powerShotLaunchVel, out var gravityY, out var canDoPowerShot);
		if (_cachedWind == null || !_cachedWind.gameObject.activeInHierarchy)
		{
			_cachedWind = UnityEngine.Object.FindObjectOfType<WindObject>();
		}
		// The full-strength path uses whatever gizmo color is current, which is yellow when called
		// from OnDrawGizmos. Each simulation targets an impact height 3 units below the start.
		golfBall.SimulateLaunchNoCollisionsAndGetImpactPos(startPos, maxLaunchVel, startPos - new Vector3(0f, 3f, 0f), gravityY, 1f, _cachedWind, drawGizmos: true, 0, 0f, delegate(Vector3 oldPos, Vector3 newPos, Vector3 vel)
		{
		});
		if (ShowPowerShot && canDoPowerShot)
		{
			Gizmos.color = Color.cyan;
			golfBall.SimulateLaunchNoCollisionsAndGetImpactPos(startPos, powerShotLaunchVel, startPos - new Vector3(0f, 3f, 0f), gravityY, 1f, _cachedWind, drawGizmos: true, 0, 0f, null);
		}
		if (TestStrengthRatio < 1f)
		{
			Gizmos.color = Color.black;
			golfBall.SimulateLaunchNoCollisionsAndGetImpactPos(startPos, launchVel, startPos - new Vector3(0f, 3f, 0f), gravityY, TestStrengthRatio, _cachedWind, drawGizmos: true, 0, 0f, null);
		}
	}

	/// <summary>
	/// Marks the launch point whenever gizmos draw. The path is drawn here only with StayVisible
	/// on; otherwise it comes from OnDrawGizmosSelected.
	/// </summary>
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawSphere(base.transform.position, 0.2f);
		if (StayVisible)
		{
			DrawPath();
		}
	}
}

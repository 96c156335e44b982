/*
 * Holds aim-tuning values as inspector data, where each Modify flag pairs with the value after it;
 * within this class only the two radii are used, drawn as yellow and magenta circles around this
 * object when selected.
 */
using UnityEngine;

public class CameraAimModifier : MonoBehaviour
{
	public float MinDistFromCenter = 1f;

	public float MaxDistFromCenter = 3f;

	public bool ModifyPowerShotFocusRatio = true;

	public float PowerShotFocusRatio = 0.9f;

	public bool ModifyMaxFocusRatio = true;

	public float MaxFocusRatio = 0.8f;

	public bool ModifyHoldBreathFOVRatio = true;

	public float HoldBreathFOVRatio = 0.9f;

	public bool ModifyFarHeightSwinging = true;

	public float FarHeightSwinging = 55f;

	private void OnDrawGizmosSelected()
	{
		DebugExtension.DebugCircle(base.transform.position, Color.yellow, MinDistFromCenter);
		DebugExtension.DebugCircle(base.transform.position, Color.magenta, MaxDistFromCenter);
	}
}

using UnityEngine;

/// <summary>
/// One kind of camera shake: how long it lasts, how far and how fast the camera shakes, and the
/// pad rumble played with it.
/// </summary>
[CreateAssetMenu(menuName = "Camera Shake Data")]
public class CameraShakeData : ScriptableObject
{
	public float Duration = 0.3f;

	[Tooltip("Shakes per second.")]
	public float Frequency = 20f;

	[Tooltip("Largest offset of the camera, in units, at strength 1.")]
	public float PositionAmplitude = 0.1f;

	[Tooltip("Largest tilt of the camera, in degrees, at strength 1.")]
	public float RotationAmplitude = 1f;

	public float RumbleDuration = 0.2f;
	public float RumbleStrengthLow = 0.3f;
	public float RumbleStrengthHigh = 0.5f;
}

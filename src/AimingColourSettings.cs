/*
 * Holds the colours the aiming arc and impact circle are drawn with, one set each for normal,
 * putting and power shots, with an emission colour beside each arc colour.
 */
using UnityEngine;

/// <summary>
/// Colours of the aiming prediction arc and impact circle, per kind of shot. A hole can override
/// the camera's default set.
/// </summary>
[CreateAssetMenu(menuName = "Aiming Colour Settings")]
public class AimingColourSettings : ScriptableObject
{
	[Header("Prediction arc")]
	public Color PredictionArcNormalColor = Color.white;
	/// <summary>
	/// Each default emission is half its base colour's RGB (white 1 gives 0.5), and each
	/// short-range emission a quarter, always with alpha 1.
	/// </summary>
	public Color PredictionArcNormalColorEmission = new Color(0.5f, 0.5f, 0.5f, 1f);
	[Tooltip("Colour of a normal shot's arc at its shortest range; it blends to the normal colour with range.")]
	public Color PredictionArcNormalShortRangeColor = new Color(1f, 1f, 1f, 0.5f);
	public Color PredictionArcNormalShortRangeColorEmission = new Color(0.25f, 0.25f, 0.25f, 1f);
	public Color PredictionArcPuttingColor = new Color(0.6f, 1f, 0.6f, 1f);
	public Color PredictionArcPuttingColorEmission = new Color(0.3f, 0.5f, 0.3f, 1f);
	/// <summary>
	/// Matches the putting colour with alpha halved to 0.5, as the normal short-range colour does
	/// for white.
	/// </summary>
	public Color PredictionArcPuttingShortRangeColor = new Color(0.6f, 1f, 0.6f, 0.5f);
	public Color PredictionArcPuttingShortRangeColorEmission = new Color(0.15f, 0.25f, 0.15f, 1f);
	/// <summary>
	/// Power shots have one arc colour pair, with no short-range variant.
	/// </summary>
	public Color PredictionArcPowerShotColor = new Color(1f, 0.5f, 0.1f, 1f);
	public Color PredictionArcPowerShotColorEmission = new Color(0.5f, 0.25f, 0.05f, 1f);

	[Header("Impact circle")]
	[Tooltip("The circle blends towards the perfect colour as the shot gets more accurate.")]
	public Color ImpactCircleNormalColor = Color.white;
	public Color ImpactCircleNormalPerfectColor = new Color(0.4f, 1f, 0.4f, 1f);
	public Color ImpactCirclePowerShotColor = new Color(1f, 0.5f, 0.1f, 1f);
	public Color ImpactCirclePowerShotPerfectColor = new Color(1f, 0.9f, 0.2f, 1f);
}

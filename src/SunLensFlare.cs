using UnityEngine;

/// <summary>
/// Lens flare of the sun, drawn where the main light's direction meets the sky. The main light
/// hands itself over when it is enabled; the flare is only drawn by a renderer, so here it just
/// keeps its light.
/// </summary>
public class SunLensFlare : MonoBehaviour
{
	public MainLightSource MainLight { get; set; }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The water reflection shared by every water material: one enabled instance owns it, and the
/// materials in SharedMaterials read its texture. The reflection plane is raised by
/// SharedExtraHeightOffset, and it is redrawn at most every MinRenderFrameInterval frames. Nothing
/// is rendered here; the settings are only kept.
/// </summary>
public class MirrorReflectionShared : MonoBehaviour
{
	public static float SharedExtraHeightOffset;

	public static int MinRenderFrameInterval = 1;

	/// <summary>
	/// The enabled instance, the last one enabled if there are several (the kept map's, shown again while a hole's
	/// ends, takes over from it).
	/// </summary>
	public static MirrorReflectionShared Instance { get; private set; }

	/// <summary>
	/// The instance the lighting drives; the same as Instance.
	/// </summary>
	public static MirrorReflectionShared Main
	{
		get { return Instance; }
	}

	public List<Material> SharedMaterials = new List<Material>();

	/// <summary>
	/// Raises (or lowers) the reflection plane by offset above the water.
	/// </summary>
	public void SetExtraYOffset(float offset)
	{
		SharedExtraHeightOffset = offset;
	}

	void OnEnable()
	{
		Instance = this;
	}

	void OnDisable()
	{
		if (Instance == this)
			Instance = null;
	}
}

using UnityEngine;

/// <summary>
/// Physics.Raycast guarded against bad input: a ray with a non-finite origin, a zero or non-finite
/// direction, or a distance that is not positive reports no hit instead of reaching the physics.
/// </summary>
public static class RaycastExt
{
	public static bool SafeRaycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
	{
		if (!IsValid(origin, direction, maxDistance))
		{
			hitInfo = default(RaycastHit);
			return false;
		}
		return Physics.Raycast(origin, direction, out hitInfo, maxDistance, layerMask);
	}

	public static bool SafeRaycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
	{
		if (!IsValid(origin, direction, maxDistance))
			return false;
		return Physics.Raycast(origin, direction, maxDistance, layerMask);
	}

	private static bool IsValid(Vector3 origin, Vector3 direction, float maxDistance)
	{
		return IsFinite(origin) && IsFinite(direction) && direction.sqrMagnitude > 1e-12f && maxDistance > 0f && !float.IsNaN(maxDistance);
	}

	private static bool IsFinite(Vector3 v)
	{
		return float.IsFinite(v.x) && float.IsFinite(v.y) && float.IsFinite(v.z);
	}
}

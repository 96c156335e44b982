using UnityEngine;

/// <summary>
/// Distance queries between points and lines. Arguments are passed by reference to avoid copies in
/// hot loops; they are not changed.
/// </summary>
public static class LineHelper
{
	/// <summary>
	/// Squared distance from point to the closest point of the segment lineA-lineB (to lineA when the
	/// segment has no length).
	/// </summary>
	public static float SquareDistanceBetweenPointAndLineSegment(ref Vector3 point, ref Vector3 lineA, ref Vector3 lineB)
	{
		float abx = lineB.x - lineA.x, aby = lineB.y - lineA.y, abz = lineB.z - lineA.z;
		float apx = point.x - lineA.x, apy = point.y - lineA.y, apz = point.z - lineA.z;
		float lengthSq = abx * abx + aby * aby + abz * abz;
		float t = 0f;
		if (lengthSq > 0f)
		{
			t = (apx * abx + apy * aby + apz * abz) / lengthSq;
			t = t < 0f ? 0f : (t > 1f ? 1f : t);
		}
		float dx = apx - abx * t, dy = apy - aby * t, dz = apz - abz * t;
		return dx * dx + dy * dy + dz * dz;
	}
}

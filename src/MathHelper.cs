using UnityEngine;

/// <summary>
/// Small maths helpers used across the game. The float mappings are also extension methods.
/// </summary>
public static class MathHelper
{
	public static int Abs(int value) { return value < 0 ? -value : value; }
	public static float Abs(float value) { return value < 0f ? -value : value; }
	public static float Square(float value) { return value * value; }
	public static float FastestSqrt(float value) { return Mathf.Sqrt(value); }

	public static bool FloatEquals(float a, float b, float tolerance) { return Abs(a - b) <= tolerance; }
	public static bool FloatInRange(float value, float min, float max) { return value >= min && value <= max; }

	public static float Distance(float x1, float y1, float x2, float y2)
	{
		return Mathf.Sqrt(Square(x2 - x1) + Square(y2 - y1));
	}

	/// <summary>Fraction of the way value lies from start to end, unclamped.</summary>
	public static float GetFraction(float value, float start, float end)
	{
		return end == start ? 0f : (value - start) / (end - start);
	}

	public static float InverseLerp(float from, float to, float value) { return Mathf.Clamp01(GetFraction(value, from, to)); }
	public static float InverseLerpUnclamped(float from, float to, float value) { return GetFraction(value, from, to); }

	/// <summary>Maps value from [inMin, inMax] onto [outMin, outMax], clamped to the output range.</summary>
	public static float MapValueOntoRange(this float value, float inMin, float inMax, float outMin, float outMax)
	{
		return Mathf.Lerp(outMin, outMax, InverseLerp(inMin, inMax, value));
	}

	/// <summary>As MapValueOntoRange, eased in and out at the ends of the range.</summary>
	public static float MapValueOntoRangeSmooth(float value, float inMin, float inMax, float outMin, float outMax)
	{
		return SmoothLerp(outMin, outMax, InverseLerp(inMin, inMax, value));
	}

	public static float SmoothLerp(float from, float to, float t)
	{
		t = Mathf.Clamp01(t);
		return Mathf.Lerp(from, to, t * t * (3f - 2f * t));
	}

	public static float SignWithZero(float value) { return value > 0f ? 1f : (value < 0f ? -1f : 0f); }

	public static float SignWithZeroAndTolerance(this float value, float tolerance)
	{
		return Abs(value) <= tolerance ? 0f : SignWithZero(value);
	}

	public static bool SignsMatch(this float a, float b) { return SignWithZero(a) == SignWithZero(b); }

	/// <summary>Angle in degrees of the direction (x, y), counter-clockwise from +x.</summary>
	public static float GetAngle(float x, float y) { return Mathf.Atan2(y, x) * Mathf.Rad2Deg; }

	/// <summary>Rounds value to the nearest multiple of interval.</summary>
	public static int LimitNumberToIntervals(float value, int interval)
	{
		return Mathf.RoundToInt(value / interval) * interval;
	}

	/// <summary>Angle in degrees at origin between the directions to point and to along.</summary>
	public static float AngleDegreesBetweenVectors(Vector3 point, Vector3 origin, Vector3 along)
	{
		return Vector3.Angle(point - origin, along - origin);
	}

	/// <summary>Signed yaw in degrees from a source facing yawDegrees to the target position.</summary>
	public static float AngleFromSourceToTargetPos(Transform source, float yawDegrees, Vector3 target)
	{
		Vector3 toTarget = target - source.position;
		float targetYaw = Mathf.Atan2(toTarget.x, toTarget.z) * Mathf.Rad2Deg;
		return Mathf.DeltaAngle(yawDegrees, targetYaw);
	}

	/// <summary>The direction of vector turned to the given pitch (degrees above the horizontal), scaled to magnitude.</summary>
	public static Vector3 ApplyPitchToVector(Vector3 vector, float pitchDegrees, float magnitude)
	{
		Vector3 flat = new Vector3(vector.x, 0f, vector.z);
		if (flat.sqrMagnitude < 1e-8f)
			flat = Vector3.forward;
		float pitch = pitchDegrees * Mathf.Deg2Rad;
		return (flat.normalized * Mathf.Cos(pitch) + Vector3.up * Mathf.Sin(pitch)) * magnitude;
	}

	/// <summary>Reflects a velocity off a surface with the given normal.</summary>
	public static Vector3 Vector3Deflect(Vector3 velocity, Vector3 normal)
	{
		return Vector3.Reflect(velocity, normal.normalized);
	}

	/// <summary>Catmull-Rom spline through p1 and p2, with p0 and p3 as the outer control points.</summary>
	public static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		float t2 = t * t, t3 = t2 * t;
		return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
	}

	public static Color ColorMoveTowards(Color from, Color to, float maxDelta)
	{
		return new Color(Mathf.MoveTowards(from.r, to.r, maxDelta), Mathf.MoveTowards(from.g, to.g, maxDelta),
			Mathf.MoveTowards(from.b, to.b, maxDelta), Mathf.MoveTowards(from.a, to.a, maxDelta));
	}
}

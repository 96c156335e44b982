/*
 * FloatInterp clamps t to 0..1, maps it through the chosen curve in Ease and scales the from-to
 * span by the result. Every curve gives 0 at t 0 and 1 at t 1.
 */
using UnityEngine;

namespace Peltelix.Core
{
	/// <summary>
	/// Easing curves: FloatInterp eases from one value to another by a fraction t (0..1).
	/// </summary>
	public static class iTween
	{
		public enum EaseType
		{
			easeInQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic, easeInQuart, easeOutCirc, linear
		}

		public static float FloatInterp(float from, float to, float t, EaseType type)
		{
			return from + (to - from) * Ease(Mathf.Clamp01(t), type);
		}

		private static float Ease(float t, EaseType type)
		{
			switch (type)
			{
				case EaseType.easeInQuad: return t * t;
				case EaseType.easeInOutQuad: return InOut(t, 2);
				case EaseType.easeInCubic: return t * t * t;
				case EaseType.easeOutCubic: return 1f - Mathf.Pow(1f - t, 3);
				case EaseType.easeInOutCubic: return InOut(t, 3);
				case EaseType.easeInQuart: return Mathf.Pow(t, 4);
				case EaseType.easeOutCirc: return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
				default: return t;
			}
		}

		private static float InOut(float t, int power)
		{
			// Two mirrored halves that meet at 0.5: for power 2, t 0.25 gives 0.5*0.25 = 0.125,
			// and t 0.75 gives 1 - 0.125 = 0.875.
			return t < 0.5f ? 0.5f * Mathf.Pow(2f * t, power) : 1f - 0.5f * Mathf.Pow(2f - 2f * t, power);
		}
	}
}

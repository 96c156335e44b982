using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Assorted helpers: layer masks, fast integer parsing and a text pulse effect.
/// </summary>
public static class MiscHelper
{
	/// <summary>The mask with only the named layer set.</summary>
	public static int GetLayerMask(string layerName)
	{
		return 1 << LayerMask.NameToLayer(layerName);
	}

	/// <summary>Parses an optionally signed run of decimal digits, ignoring surrounding spaces.</summary>
	public static int IntParseFast(string value)
	{
		value = value.Trim();
		int result = 0;
		bool negative = value.Length > 0 && value[0] == '-';
		for (int i = negative ? 1 : 0; i < value.Length; i++)
			result = result * 10 + (value[i] - '0');
		return negative ? -result : result;
	}

	/// <summary>Grows the text to scale times its size and back again over duration seconds (real time).</summary>
	public static IEnumerator PulseText(TextMeshProUGUI text, float scale, float duration)
	{
		Vector3 startScale = text.transform.localScale;
		RealTimer timer = new RealTimer(duration);
		while (!timer.Expired)
		{
			float pulse = Mathf.Sin(timer.ElapsedFraction * Mathf.PI);
			text.transform.localScale = startScale * Mathf.Lerp(1f, scale, pulse);
			yield return null;
		}
		text.transform.localScale = startScale;
	}
}

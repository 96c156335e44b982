using System;

namespace Sabresaurus.SabreCSG
{
	/// <summary>
	/// Builds a colour from a six-digit RGB hex string such as "FF8000", which gives 255, 128, 0.
	/// Alpha is always 255. Any other length yields white. It converts implicitly to Color32, or to
	/// Color through Color32.
	/// </summary>
	public struct ColorHex
	{
		byte r, g, b, a;

		public ColorHex(string hex)
		{
			r = 255; g = 255; b = 255; a = 255;

			if (hex.Length == 6)
			{
				// Convert.ToByte with base 16 throws FormatException for characters that are not
				// hex digits.
				r = Convert.ToByte(hex.Substring(0, 2), 16);
				g = Convert.ToByte(hex.Substring(2, 2), 16);
				b = Convert.ToByte(hex.Substring(4, 2), 16);
			}
		}

		public static implicit operator UnityEngine.Color32(ColorHex c)
		{
			return new UnityEngine.Color32(c.r, c.g, c.b, c.a);
		}

		public static implicit operator UnityEngine.Color(ColorHex c)
		{
			return new UnityEngine.Color32(c.r, c.g, c.b, c.a);
		}
	}
}

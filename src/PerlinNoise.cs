using System;

/// <summary>
/// Three-dimensional gradient (Perlin) noise with the improved fade curve and twelve edge
/// gradients. GetNoise is smooth, repeats every 256 units on each axis, and is scaled into 0..1
/// (0.5 on every integer lattice point) so callers can use it directly as a blend factor.
/// </summary>
public static class PerlinNoise
{
	private static readonly int[] _perm = BuildPermutation();

	private static int[] BuildPermutation()
	{
		// A fixed shuffle of 0..255 (a seeded Fisher-Yates), repeated once so indices can run past
		// 255 without wrapping.
		int[] p = new int[256];
		for (int i = 0; i < 256; i++)
			p[i] = i;
		Random rng = new Random(1337);
		for (int i = 255; i > 0; i--)
		{
			int j = rng.Next(i + 1);
			int t = p[i];
			p[i] = p[j];
			p[j] = t;
		}
		int[] perm = new int[512];
		for (int i = 0; i < 512; i++)
			perm[i] = p[i & 255];
		return perm;
	}

	public static double GetNoise(double x, double y, double z)
	{
		double fx = Math.Floor(x), fy = Math.Floor(y), fz = Math.Floor(z);
		int X = (int)fx & 255, Y = (int)fy & 255, Z = (int)fz & 255;
		x -= fx;
		y -= fy;
		z -= fz;
		double u = Fade(x), v = Fade(y), w = Fade(z);

		int A = _perm[X] + Y, AA = _perm[A] + Z, AB = _perm[A + 1] + Z;
		int B = _perm[X + 1] + Y, BA = _perm[B] + Z, BB = _perm[B + 1] + Z;

		double n = Lerp(w,
			Lerp(v,
				Lerp(u, Grad(_perm[AA], x, y, z), Grad(_perm[BA], x - 1, y, z)),
				Lerp(u, Grad(_perm[AB], x, y - 1, z), Grad(_perm[BB], x - 1, y - 1, z))),
			Lerp(v,
				Lerp(u, Grad(_perm[AA + 1], x, y, z - 1), Grad(_perm[BA + 1], x - 1, y, z - 1)),
				Lerp(u, Grad(_perm[AB + 1], x, y - 1, z - 1), Grad(_perm[BB + 1], x - 1, y - 1, z - 1))));

		// The raw value lies in -1..1.
		double result = (n + 1.0) * 0.5;
		return result < 0.0 ? 0.0 : (result > 1.0 ? 1.0 : result);
	}

	private static double Fade(double t)
	{
		return t * t * t * (t * (t * 6 - 15) + 10);
	}

	private static double Lerp(double t, double a, double b)
	{
		return a + t * (b - a);
	}

	private static double Grad(int hash, double x, double y, double z)
	{
		// The low four bits pick one of the twelve cube-edge directions (four repeated).
		int h = hash & 15;
		double u = h < 8 ? x : y;
		double v = h < 4 ? y : (h == 12 || h == 14 ? x : z);
		return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
	}
}

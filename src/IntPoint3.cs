using System;

/// <summary>
/// A point on an integer lattice, used as a dictionary key for rounded positions (for example a
/// vertex position times 50, so vertices within 1/100 of a unit share a key).
/// </summary>
[Serializable]
public struct IntPoint3 : IEquatable<IntPoint3>
{
	public int x;
	public int y;
	public int z;

	public IntPoint3(int x, int y, int z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public bool Equals(IntPoint3 other)
	{
		return x == other.x && y == other.y && z == other.z;
	}

	public override bool Equals(object obj)
	{
		return obj is IntPoint3 && Equals((IntPoint3)obj);
	}

	public override int GetHashCode()
	{
		return (x * 73856093) ^ (y * 19349663) ^ (z * 83492791);
	}

	public static bool operator ==(IntPoint3 a, IntPoint3 b)
	{
		return a.Equals(b);
	}

	public static bool operator !=(IntPoint3 a, IntPoint3 b)
	{
		return !a.Equals(b);
	}

	public override string ToString()
	{
		return "(" + x + ", " + y + ", " + z + ")";
	}
}

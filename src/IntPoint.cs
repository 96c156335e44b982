using System;

/// <summary>
/// A grid cell of a terrain: x is the block column (BlockX) and y the block row (BlockZ). Used as
/// a dictionary key, so two points with the same coordinates are equal.
/// </summary>
[Serializable]
public struct IntPoint : IEquatable<IntPoint>
{
	public int x;
	public int y;

	public IntPoint(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	/// <summary>
	/// The cell offset by (dx, dy); this point is left as it is.
	/// </summary>
	public IntPoint Add(int dx, int dy)
	{
		return new IntPoint(x + dx, y + dy);
	}

	public bool Equals(IntPoint other)
	{
		return x == other.x && y == other.y;
	}

	public override bool Equals(object obj)
	{
		return obj is IntPoint && Equals((IntPoint)obj);
	}

	public override int GetHashCode()
	{
		return (x * 73856093) ^ (y * 19349663);
	}

	public static bool operator ==(IntPoint a, IntPoint b)
	{
		return a.Equals(b);
	}

	public static bool operator !=(IntPoint a, IntPoint b)
	{
		return !a.Equals(b);
	}

	public override string ToString()
	{
		return "(" + x + ", " + y + ")";
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Debug line drawing for builds: the static Draw calls queue coloured line segments for the
/// current frame (spheres and arrows are broken into segments), and an enabled GLDebug on a camera
/// shows them. Nothing is rendered here, so the queue is only kept, and emptied each new frame.
/// </summary>
public class GLDebug : MonoBehaviour
{
	private struct Line
	{
		public Vector3 Start;
		public Vector3 End;
		public Color Color;
	}

	private const int SphereSegments = 16;

	private static readonly List<Line> _lines = new List<Line>();
	private static int _frame = -1;

	public static void DrawLine(Vector3 start, Vector3 end, Color color)
	{
		if (_frame != Time.frameCount)
		{
			_frame = Time.frameCount;
			_lines.Clear();
		}
		Line line = new Line();
		line.Start = start;
		line.End = end;
		line.Color = color;
		_lines.Add(line);
	}

	/// <summary>
	/// A wire sphere: three circles, one around each axis.
	/// </summary>
	public static void DrawSphere(Vector3 center, Color color, float radius)
	{
		for (int i = 0; i < SphereSegments; i++)
		{
			float a0 = i * Mathf.PI * 2f / SphereSegments;
			float a1 = (i + 1) * Mathf.PI * 2f / SphereSegments;
			float c0 = Mathf.Cos(a0) * radius, s0 = Mathf.Sin(a0) * radius;
			float c1 = Mathf.Cos(a1) * radius, s1 = Mathf.Sin(a1) * radius;
			DrawLine(center + new Vector3(c0, s0, 0f), center + new Vector3(c1, s1, 0f), color);
			DrawLine(center + new Vector3(c0, 0f, s0), center + new Vector3(c1, 0f, s1), color);
			DrawLine(center + new Vector3(0f, c0, s0), center + new Vector3(0f, c1, s1), color);
		}
	}

	/// <summary>
	/// A line from position along direction, with a four-pronged head arrowHeadLength long, its
	/// prongs arrowHeadAngle degrees off the shaft.
	/// </summary>
	public static void DrawArrow(Vector3 position, Vector3 direction, float arrowHeadLength, float arrowHeadAngle, Color color)
	{
		Vector3 tip = position + direction;
		DrawLine(position, tip, color);
		if (direction.sqrMagnitude < 1e-12f)
			return;
		Quaternion look = Quaternion.LookRotation(direction);
		DrawLine(tip, tip + look * Quaternion.Euler(0f, arrowHeadAngle, 0f) * Vector3.back * arrowHeadLength, color);
		DrawLine(tip, tip + look * Quaternion.Euler(0f, -arrowHeadAngle, 0f) * Vector3.back * arrowHeadLength, color);
		DrawLine(tip, tip + look * Quaternion.Euler(arrowHeadAngle, 0f, 0f) * Vector3.back * arrowHeadLength, color);
		DrawLine(tip, tip + look * Quaternion.Euler(-arrowHeadAngle, 0f, 0f) * Vector3.back * arrowHeadLength, color);
	}
}

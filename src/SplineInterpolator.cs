using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How an interpolation ends: ONCE stops at the last point and calls back, LOOP starts over.
/// </summary>
public enum eWrapMode
{
	ONCE,
	LOOP
}

/// <summary>
/// Moves a transform along a smooth curve through timed points (a Hermite spline with Catmull-Rom
/// tangents), turning it between the points' rotations, on game time so it holds still while the
/// game is paused.
/// </summary>
public class SplineInterpolator : MonoBehaviour
{
	private struct SplinePoint
	{
		public Vector3 Position;
		public Quaternion Rotation;
		public float Time;
	}

	private readonly List<SplinePoint> _points = new List<SplinePoint>();

	private Transform _target;
	private Action _onEnd;
	private bool _rotations;
	private eWrapMode _wrapMode;
	private float _currentTime;
	private bool _running;

	/// <summary>
	/// Adds a point reached at the given time; points must be added in time order.
	/// </summary>
	public void AddPoint(Vector3 position, Quaternion rotation, float time)
	{
		SplinePoint p = new SplinePoint();
		p.Position = position;
		p.Rotation = rotation;
		p.Time = time;
		_points.Add(p);
	}

	/// <summary>
	/// Starts moving target (which may be null, to only run the clock) from startTime; with
	/// rotations the target also turns. In ONCE mode endCallback is called on reaching the end.
	/// </summary>
	public void StartInterpolation(Transform target, Action endCallback, bool rotations, eWrapMode mode, float startTime)
	{
		_target = target;
		_onEnd = endCallback;
		_rotations = rotations;
		_wrapMode = mode;
		_currentTime = Mathf.Max(0f, startTime);
		_running = _points.Count > 0;
	}

	/// <summary>
	/// Stops any interpolation and clears the points.
	/// </summary>
	public void Reset()
	{
		_points.Clear();
		_running = false;
		_target = null;
		_onEnd = null;
		_currentTime = 0f;
	}

	private float EndTime
	{
		get { return _points.Count > 0 ? _points[_points.Count - 1].Time : 0f; }
	}

	void Update()
	{
		if (!_running)
			return;
		_currentTime += TimeHelper.GameTime.DeltaTime;
		float end = EndTime;
		if (_wrapMode == eWrapMode.LOOP)
		{
			if (end > 0f && _currentTime > end)
				_currentTime = Mathf.Repeat(_currentTime, end);
		}
		else if (_currentTime >= end)
		{
			Apply(end);
			_running = false;
			Action callback = _onEnd;
			_onEnd = null;
			if (callback != null)
				callback();
			return;
		}
		Apply(_currentTime);
	}

	private void Apply(float time)
	{
		if (_target == null)
			return;
		_target.position = GetHermiteAtTime(time);
		if (_rotations)
			_target.rotation = GetRotationAtTime(time);
	}

	/// <summary>
	/// The position on the curve at a time, clamped to the first and last points.
	/// </summary>
	public Vector3 GetHermiteAtTime(float time)
	{
		int count = _points.Count;
		if (count == 0)
			return transform.position;
		if (count == 1 || time <= _points[0].Time)
			return _points[0].Position;
		if (time >= _points[count - 1].Time)
			return _points[count - 1].Position;

		int i = FindSegment(time);
		SplinePoint a = _points[i], b = _points[i + 1];
		float span = b.Time - a.Time;
		float t = span > 0f ? (time - a.Time) / span : 1f;

		// Catmull-Rom tangents, repeating the end points past the ends of the curve.
		Vector3 prev = _points[Mathf.Max(0, i - 1)].Position;
		Vector3 next = _points[Mathf.Min(count - 1, i + 2)].Position;
		Vector3 m0 = (b.Position - prev) * 0.5f;
		Vector3 m1 = (next - a.Position) * 0.5f;

		float t2 = t * t, t3 = t2 * t;
		float h00 = 2f * t3 - 3f * t2 + 1f;
		float h10 = t3 - 2f * t2 + t;
		float h01 = -2f * t3 + 3f * t2;
		float h11 = t3 - t2;
		return a.Position * h00 + m0 * h10 + b.Position * h01 + m1 * h11;
	}

	private Quaternion GetRotationAtTime(float time)
	{
		int count = _points.Count;
		if (count == 1 || time <= _points[0].Time)
			return _points[0].Rotation;
		if (time >= _points[count - 1].Time)
			return _points[count - 1].Rotation;
		int i = FindSegment(time);
		SplinePoint a = _points[i], b = _points[i + 1];
		float span = b.Time - a.Time;
		float t = span > 0f ? (time - a.Time) / span : 1f;
		// Eased so the turn has no sudden change of speed at the points.
		return Quaternion.Slerp(a.Rotation, b.Rotation, t * t * (3f - 2f * t));
	}

	private int FindSegment(float time)
	{
		for (int i = 0; i < _points.Count - 2; i++)
		{
			if (time < _points[i + 1].Time)
				return i;
		}
		return _points.Count - 2;
	}
}

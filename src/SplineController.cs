using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A camera path: its child transforms, in order, are the path's nodes (position and facing). It
/// sets up the SplineInterpolator beside it to carry TargetTransform through the nodes over
/// Duration seconds of game time, and lets other transforms ride along (split-screen cameras
/// sharing the first player's path).
/// </summary>
[RequireComponent(typeof(SplineInterpolator))]
public class SplineController : MonoBehaviour
{
	public float Duration = 10f;

	[Tooltip("Lets the camera move the final node to its normal view of the ball before the path starts.")]
	public bool AllowFinalNodeLookAt = true;

	/// <summary>
	/// The transform carried along the path.
	/// </summary>
	public Transform TargetTransform { get; set; }

	private struct Rider
	{
		public Transform Transform;
		public Action OnEnd;
	}

	private readonly List<Rider> _riders = new List<Rider>();
	private Transform[] _nodes = new Transform[0];
	private SplineInterpolator _interpolator;
	private Action _onEnd;
	private bool _following;
	private bool _finished;

	void Awake()
	{
		_interpolator = GetComponent<SplineInterpolator>();
		if (_interpolator == null)
			_interpolator = gameObject.AddComponent<SplineInterpolator>();
		UpdateTransforms();
	}

	/// <summary>
	/// The nodes as last read by UpdateTransforms.
	/// </summary>
	public Transform[] GetNodes()
	{
		return _nodes;
	}

	/// <summary>
	/// Re-reads the nodes from the children, in sibling order.
	/// </summary>
	public void UpdateTransforms()
	{
		List<Transform> nodes = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (child != null)
				nodes.Add(child);
		}
		_nodes = nodes.ToArray();
	}

	public Transform GetFinalNode()
	{
		return _nodes.Length > 0 ? _nodes[_nodes.Length - 1] : null;
	}

	public Vector3 GetFinalNodePos()
	{
		Transform node = GetFinalNode();
		return node != null ? node.position : transform.position;
	}

	/// <summary>
	/// Loads the nodes into an interpolator, spread evenly over Duration.
	/// </summary>
	public void SetupSplineInterpolator(SplineInterpolator interpolator, Transform[] nodes)
	{
		interpolator.Reset();
		if (nodes == null || nodes.Length == 0)
			return;
		float step = nodes.Length > 1 ? Duration / (nodes.Length - 1) : 0f;
		for (int i = 0; i < nodes.Length; i++)
			interpolator.AddPoint(nodes[i].position, nodes[i].rotation, step * i);
	}

	/// <summary>
	/// Carries TargetTransform along the path once; onEnd is called when it arrives.
	/// </summary>
	public void StartFollow(Action onEnd)
	{
		UpdateTransforms();
		_onEnd = onEnd;
		_following = true;
		_finished = false;
		SetupSplineInterpolator(_interpolator, _nodes);
		if (_nodes.Length == 0)
		{
			OnSplineEnd();
			return;
		}
		_interpolator.StartInterpolation(TargetTransform, OnSplineEnd, true, eWrapMode.ONCE, 0f);
	}

	/// <summary>
	/// Makes rider copy TargetTransform's position and facing while the path plays; onEnd is
	/// called when the path ends (at once if it already has).
	/// </summary>
	public void PiggybackOnSpline(Transform rider, Action onEnd)
	{
		if (rider == null)
			return;
		if (_finished)
		{
			SnapToEnd(rider);
			if (onEnd != null)
				onEnd();
			return;
		}
		Rider r = new Rider();
		r.Transform = rider;
		r.OnEnd = onEnd;
		_riders.Add(r);
	}

	/// <summary>
	/// Stops the path where it is, without calling back the follower; riders are put at the end
	/// and told that the path ended.
	/// </summary>
	public void Reset()
	{
		_following = false;
		_onEnd = null;
		_interpolator.Reset();
		ReleaseRiders();
	}

	void LateUpdate()
	{
		if (!_following || TargetTransform == null)
			return;
		for (int i = 0; i < _riders.Count; i++)
		{
			Transform t = _riders[i].Transform;
			if (t != null)
				t.SetPositionAndRotation(TargetTransform.position, TargetTransform.rotation);
		}
	}

	private void OnSplineEnd()
	{
		_following = false;
		_finished = true;
		ReleaseRiders();
		Action callback = _onEnd;
		_onEnd = null;
		if (callback != null)
			callback();
	}

	private void ReleaseRiders()
	{
		Rider[] riders = _riders.ToArray();
		_riders.Clear();
		for (int i = 0; i < riders.Length; i++)
		{
			if (riders[i].Transform != null)
				SnapToEnd(riders[i].Transform);
			if (riders[i].OnEnd != null)
				riders[i].OnEnd();
		}
	}

	private void SnapToEnd(Transform t)
	{
		Transform node = GetFinalNode();
		if (node != null)
			t.SetPositionAndRotation(node.position, node.rotation);
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A path through a list of nodes, extended from iTween's path component: the curve is a
/// Catmull-Rom spline through every node (the end nodes are mirrored to make the outer control
/// points, as iTween does), walked by distance along it. Nodes are world positions, or positions
/// in this object's space when IsLocal is set. InitPath caches the nodes in world space, unless
/// DontCacheLocal keeps local nodes local so the path moves with its object. With CloseLoop the
/// path returns to its first node, which is repeated at the end of the cached nodes.
/// </summary>
public class iTweenPath : MonoBehaviour
{
	private const int SAMPLES_PER_SEGMENT = 24;

	public List<Vector3> nodes = new List<Vector3>() { Vector3.zero, Vector3.zero };
	public bool IsLocal;
	public bool DontCacheLocal;
	public bool CloseLoop;

	private List<Vector3> _cachedNodes;
	private List<Vector3> _samples;
	private List<float> _distances;
	private float _totalLength;

	private bool CachesLocal
	{
		get { return IsLocal && DontCacheLocal; }
	}

	/// <summary>
	/// Length of the curve in world units.
	/// </summary>
	public float TotalLength
	{
		get
		{
			EnsureInit();
			return _totalLength;
		}
	}

	/// <summary>
	/// Caches the nodes (see the class summary) and measures the curve. Call it again after moving
	/// the nodes or, for a path cached in world space, its object.
	/// </summary>
	public void InitPath()
	{
		_cachedNodes = new List<Vector3>();
		if (nodes != null)
		{
			for (int i = 0; i < nodes.Count; i++)
			{
				Vector3 node = nodes[i];
				if (IsLocal && !DontCacheLocal)
				{
					node = transform.TransformPoint(node);
				}
				_cachedNodes.Add(node);
			}
		}
		if (CloseLoop && _cachedNodes.Count > 1 && _cachedNodes[_cachedNodes.Count - 1] != _cachedNodes[0])
		{
			_cachedNodes.Add(_cachedNodes[0]);
		}
		BuildSamples();
	}

	/// <summary>
	/// The cached nodes: world positions, or local ones when IsLocal and DontCacheLocal are both set.
	/// A closed loop ends with a copy of its first node.
	/// </summary>
	public List<Vector3> GetNodes()
	{
		EnsureInit();
		return new List<Vector3>(_cachedNodes);
	}

	/// <summary>
	/// The point at fraction t (0 to 1) of the curve's length. With local set, a path kept in
	/// local space is brought to world space, so the result is always a world position; without
	/// it the point is left in the space the nodes are cached in.
	/// </summary>
	public Vector3 GetPosition(float t, bool local)
	{
		EnsureInit();
		Vector3 point;
		if (_samples.Count == 0)
		{
			point = CachesLocal ? Vector3.zero : transform.position;
			return (CachesLocal && local) ? transform.TransformPoint(point) : point;
		}
		if (_samples.Count == 1 || _totalLength <= 0f)
		{
			point = _samples[0];
		}
		else
		{
			float target = Mathf.Clamp01(t) * _totalLength;
			int low = 0;
			int high = _distances.Count - 1;
			// Binary search for the last sample at or before the target distance.
			while (high - low > 1)
			{
				int mid = (low + high) / 2;
				if (_distances[mid] <= target)
				{
					low = mid;
				}
				else
				{
					high = mid;
				}
			}
			float span = _distances[high] - _distances[low];
			float fraction = span > 0f ? (target - _distances[low]) / span : 0f;
			point = Vector3.Lerp(_samples[low], _samples[high], fraction);
		}
		if (CachesLocal && local)
		{
			point = transform.TransformPoint(point);
		}
		return point;
	}

	private void EnsureInit()
	{
		if (_cachedNodes == null)
		{
			InitPath();
		}
	}

	private void BuildSamples()
	{
		_samples = new List<Vector3>();
		_distances = new List<float>();
		_totalLength = 0f;
		int count = _cachedNodes.Count;
		if (count == 0)
		{
			return;
		}
		_samples.Add(_cachedNodes[0]);
		_distances.Add(0f);
		bool loop = CloseLoop && count > 2 && _cachedNodes[count - 1] == _cachedNodes[0];
		Vector3 lastWorld = ToWorld(_cachedNodes[0]);
		for (int seg = 0; seg < count - 1; seg++)
		{
			Vector3 p0 = ControlPoint(seg - 1, loop);
			Vector3 p1 = _cachedNodes[seg];
			Vector3 p2 = _cachedNodes[seg + 1];
			Vector3 p3 = ControlPoint(seg + 2, loop);
			for (int s = 1; s <= SAMPLES_PER_SEGMENT; s++)
			{
				Vector3 sample = MathHelper.CatmullRom(p0, p1, p2, p3, (float)s / SAMPLES_PER_SEGMENT);
				Vector3 world = ToWorld(sample);
				_totalLength += Vector3.Distance(lastWorld, world);
				lastWorld = world;
				_samples.Add(sample);
				_distances.Add(_totalLength);
			}
		}
	}

	/// <summary>
	/// Node index i of the cached list, with the control points beyond the ends made by mirroring
	/// the neighbour node, or by wrapping round a closed loop (whose last node repeats the first).
	/// </summary>
	private Vector3 ControlPoint(int i, bool loop)
	{
		int count = _cachedNodes.Count;
		if (i >= 0 && i < count)
		{
			return _cachedNodes[i];
		}
		if (loop)
		{
			// The repeated end node is skipped when wrapping.
			return i < 0 ? _cachedNodes[count - 2] : _cachedNodes[1];
		}
		if (i < 0)
		{
			return _cachedNodes[0] + (_cachedNodes[0] - _cachedNodes[Mathf.Min(1, count - 1)]);
		}
		return _cachedNodes[count - 1] + (_cachedNodes[count - 1] - _cachedNodes[Mathf.Max(0, count - 2)]);
	}

	private Vector3 ToWorld(Vector3 point)
	{
		return CachesLocal ? transform.TransformPoint(point) : point;
	}
}

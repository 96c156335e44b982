/*
 * Defines a vertical-walled polygonal region. The points are stored in local space, and the editor
 * mesh and collider are built as wall quads RegionHeight tall. PointInPolygon tests world
 * positions on the XZ plane with an even-odd crossing rule. It uses per-edge coefficients computed
 * in Awake from world-space copies of the points. Trigger events are ignored while
 * GolfBall.IsSimulating and otherwise go to ActivateTarget.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class TerrainRegion : MonoBehaviour
{
	public List<Vector3> Points = new List<Vector3>();
	/// <summary>
	/// Filled only in Awake, so points added or a transform moved afterwards are not seen by
	/// PointInPolygon.
	/// </summary>
	private List<Vector3> _transformedPoints = new List<Vector3>();
	public float RegionHeight = 2f;

	public Mesh MeshData;

	/// <summary>
	/// For the edge ending at point i, the edge's x at a given z equals _constant[i] + z *
	/// _multiple[i].
	/// </summary>
	private float[] _constant;
	private float[] _multiple;

    public GameObjectExt ActivatingObject;

    public MeshCollider Collider;

	/// <summary>
	/// Builds a region object on the EditorOnly layer whose MeshFilter shares MeshData, so
	/// UpdateMesh changes show up directly.
	/// </summary>
	public static TerrainRegion CreateRegion()
	{
		GameObject regionObj = new GameObject("Region");
		regionObj.layer = LayerMask.NameToLayer("EditorOnly");
		TerrainRegion regionComp = regionObj.AddComponent<TerrainRegion>();

		regionComp.MeshData = new Mesh();
		regionComp.MeshData.name = "Terrain Region Mesh";
		MeshFilter filterComp = regionObj.AddComponent<MeshFilter>();
		MeshRenderer renderComp = regionObj.AddComponent<MeshRenderer>();
		filterComp.sharedMesh = regionComp.MeshData;

		renderComp.sharedMaterial = Resources.Load<Material>("TerrainRegionMaterial");

		return regionComp;
	}

	private void Awake()
	{
		// Existing entries are overwritten and missing ones appended; surplus entries from a
		// longer list are not removed.
		for (int i = 0; i < Points.Count; ++i)
		{
			if (i >= _transformedPoints.Count)
				_transformedPoints.Add(transform.TransformPoint(Points[i]));
			else
				_transformedPoints[i] = transform.TransformPoint(Points[i]);
		}
		PrecalcValues();
	}

	/// <summary>
	/// Each point i pairs with the previous point j, and the first point pairs with the last. For
	/// example, j=(0,0,0) and i=(2,0,4) give multiple (0-2)/(0-4)=0.5 and constant 2-0+8/(-4)=0, so
	/// at z=2 the edge's x is 1. Horizontal edges store the point's x with slope 0; PointInPolygon
	/// never reads them, because they cannot straddle a z value.
	/// </summary>
	private void PrecalcValues()
	{
		int i;
		int j = _transformedPoints.Count - 1;

		_constant = new float[_transformedPoints.Count];
		_multiple = new float[_transformedPoints.Count];

		for (i = 0; i < _transformedPoints.Count; i++)
		{
			if (_transformedPoints[j].z == _transformedPoints[i].z)
			{
				_constant[i] = _transformedPoints[i].x;
				_multiple[i] = 0.0f;
			}
			else
			{
				_constant[i] = _transformedPoints[i].x - _transformedPoints[i].z * _transformedPoints[j].x / (_transformedPoints[j].z - _transformedPoints[i].z) + _transformedPoints[i].z * _transformedPoints[i].x / (_transformedPoints[j].z - _transformedPoints[i].z);
				_multiple[i] = (_transformedPoints[j].x - _transformedPoints[i].x) / (_transformedPoints[j].z - _transformedPoints[i].z);
			}
			j = i;
		}
	}

	/// <summary>
	/// Casts a ray along x and flips the result for each edge that crosses pos.z to the left of
	/// pos.x; Y is ignored. With no points it returns false, and it needs the arrays built in
	/// Awake.
	/// </summary>
	public bool PointInPolygon(Vector3 pos)
	{
		bool oddNodes = false;
		int j = _transformedPoints.Count - 1;

		for (int i = 0; i < _transformedPoints.Count; ++i)
		{
			// One end strictly below and the other at or above pos.z, so a vertex lying exactly on
			// pos.z is counted once.
			if ((_transformedPoints[i].z < pos.z && _transformedPoints[j].z >= pos.z)
				|| (_transformedPoints[j].z < pos.z && _transformedPoints[i].z >= pos.z))
			{
				oddNodes ^= (pos.z * _multiple[i] + _constant[i] < pos.x);
			}
			j = i;
		}

		return oddNodes;
	}

	private void OnDrawGizmosSelected()
	{
        DrawRegion(true);
	}

    public void DrawRegion(bool selected, int currentIndex = -1)
    {
        if (Points.Count == 0)
            return;

        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = Color.white;
        Gizmos.DrawWireMesh(MeshData);
        // Highlights the chosen point with a black post as tall as the region, resting on its
        // base.
        if (currentIndex >= 0 && currentIndex < Points.Count)
        {
            Vector3 thisPoint = Points[currentIndex];
            thisPoint = transform.TransformPoint(thisPoint);
            Gizmos.color = Color.black;
            Gizmos.DrawCube(thisPoint + new Vector3(0, RegionHeight * 0.5f, 0), new Vector3(.2f, RegionHeight, .2f));
        }
    }

	public void AddPoint(Vector3 point)
	{
		Points.Add(point);
		UpdateMesh();
	}

	public void InsertPoint(Vector3 point, int beforeIndex)
	{
		beforeIndex = Mathf.Clamp(beforeIndex, 0, Points.Count);
		Points.Insert(beforeIndex, point);
		UpdateMesh();
	}

	/// <summary>
	/// Gives each point a base vertex and a top vertex RegionHeight higher, and two triangles join
	/// them to the next point's pair. The last point wraps to the first, so with 3 points the third
	/// edge uses vertices 4, 5, 0 and 1.
	/// </summary>
	public void UpdateMesh()
	{
		int numVertices = Points.Count * 2;
		Vector3[] vertices = new Vector3[numVertices];
		int[] triangles = new int[numVertices * (3 * 2)];

		int vIndex = 0;
		int tIndex = 0;
		for (int i = 0; i < Points.Count; ++i)
		{
			int b = vIndex;
			int c = i == Points.Count - 1 ? 0 : (vIndex + 2);

			triangles[tIndex++] = b;
			triangles[tIndex++] = b + 1;
			triangles[tIndex++] = c;
			triangles[tIndex++] = b + 1;
			triangles[tIndex++] = c + 1;
			triangles[tIndex++] = c;

			vertices[vIndex++] = Points[i];
			vertices[vIndex] = Points[i];
			vertices[vIndex].y += RegionHeight;
			vIndex++;
		}

		// Clearing the triangles first stops Unity from rejecting new vertices when old indices
		// would point past the new vertex count.
		MeshData.triangles = null;
		MeshData.vertices = vertices;
		MeshData.triangles = triangles;

		MeshData.RecalculateNormals();
		MeshData.RecalculateBounds();

		if (Collider == null)
		{
			Collider = GetComponent<MeshCollider>();
		}
		if (Collider != null)
		{
			// Setting the mesh to null and back makes the MeshCollider rebuild from the changed
			// mesh.
			Collider.sharedMesh = null;
			Collider.sharedMesh = MeshData;
		}

	}

    private void OnTriggerEnter(Collider other)
    {
        if (GolfBall.IsSimulating) //Coul ball interfere?
            return;

		ActivateTarget(other.gameObject);
    }

    private void OnTriggerStay(Collider other)
    {
        if (GolfBall.IsSimulating) //Coul ball interfere?
            return;

		ActivateTarget(other.gameObject);
	}

    private void OnTriggerExit(Collider other)
    {
        if (GolfBall.IsSimulating) //Coul ball interfere?
            return;

		ActivateTarget(other.gameObject);
	}

	private void ActivateTarget(GameObject collider)
	{
		if (ActivatingObject != null)
		{
			// When ActivatingObject is set, any collider without a GolfBall, or whose ball is not
			// the one its camera follows, leaves here.
			GolfBall ball = collider.GetComponent<GolfBall>();
			if (ball == null || ball.Camera == null || ball.Camera.Ball != ball)
				return;
		}
	}
}

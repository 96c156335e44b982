/*
 * Builds and maintains the wall and mask meshes of a hole in the ground, in the editor and at
 * runtime. The rim is either a circle of NumVertsPerCircle points at Radius or the closed loop of
 * ShapePath nodes. Each rim point is dropped onto CollisionLayers by a short raycast, so the
 * meshes follow the terrain. Once terrain loading allows, TestValidity snaps the hole to the
 * ground, and the meshes are either rebuilt or have their existing vertices rewritten in place.
 * Holes without a ShapePath register with GameScene while enabled in play mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class BaseHole : GameObjectExt
{
	public MeshFilter CylinderFilter;

	public MeshFilter CircleFilter;

	public GameObject CSGCylinder;

	/// <summary>
	/// Angle in degrees of the first rim vertex, measured in the local XZ plane from +X.
	/// </summary>
	public float StartAngleOffset;

	/// <summary>
	/// Rim segment count. A circle gets NumVertsPerCircle + 1 mask vertices (center plus rim) and
	/// (NumVertsPerCircle + 1) * 2 wall vertices.
	/// </summary>
	public int NumVertsPerCircle = 30;

	/// <summary>
	/// Depth of the wall below each rim vertex, in local units.
	/// </summary>
	public float HoleHeight = 4f;

	public float Radius = 0.75f;

	/// <summary>
	/// Runtime scalars folded into ActualRadius; _assistRadiusScalar also widens the rim that
	/// UpdateCircleMesh lays out.
	/// </summary>
	[NonSerialized]
	protected float _radiusScalar = 1f;

	[NonSerialized]
	protected float _assistRadiusScalar = 1f;

	/// <summary>
	/// Lift above the ground hit, applied to rim and center vertices.
	/// </summary>
	public float RaiseVertOffset = 0.02f;

	[HideInInspector]
	public Vector3[] OriginalHoleVerts;

	public float MaskCenterHeightAngle = 12f;

	/// <summary>
	/// Ground probes for mesh vertices start this far above a point and run twice this far, so they
	/// cover ±RaycastOffsetDist.
	/// </summary>
	public float RaycastOffsetDist = 3f;

	/// <summary>
	/// Sets how far TestValidity searches above and below the hole for ground.
	/// </summary>
	public float SnapDist = 8f;

	public LayerMask CollisionLayers = -1;

	protected Vector3 _lastPos;

	[NonSerialized]
	private bool _valid;

	[NonSerialized]
	private bool _testedValidity;

	/// <summary>
	/// World position cached in Awake and CreateCircleMesh. UpdateCircleMesh measures fallback and
	/// intersection vertices as world offsets from it.
	/// </summary>
	private Vector3 _currentPos;

	/// <summary>
	/// When set, the outline comes from the path nodes and the hole is not registered with
	/// GameScene.
	/// </summary>
	public iTweenPath ShapePath;

	public Transform PositionAdjuster;

	[NonSerialized]
	private bool _initialized;

	/// <summary>
	/// Scales by local X only; for example, Radius 0.75 at scale 2 gives 1.5, and ActualRadius with
	/// _radiusScalar 0.5 then gives 0.75.
	/// </summary>
	public float DesiredRadius => Radius * base.transform.localScale.x;

	public float ActualRadius => Radius * base.transform.localScale.x * _radiusScalar * _assistRadiusScalar;

	/// <summary>
	/// Builds the meshes only when both filters are assigned.
	/// </summary>
	protected virtual void Awake()
	{
		_currentPos = base.transform.position;
		if (CylinderFilter != null && CircleFilter != null)
		{
			CreateMesh();
		}
	}

	protected virtual void OnEnable()
	{
		if (Application.isPlaying && ShapePath == null)
		{
			GameScene.RegisterHole(this);
		}
	}

	protected virtual void OnDisable()
	{
		if (ShapePath == null)
		{
			GameScene.UnregisterHole(this);
		}
	}

	/// <summary>
	/// Meshes made with new Mesh belong to this hole and are destroyed in play mode; in the editor
	/// the terrain-loaded handler is unhooked.
	/// </summary>
	private void OnDestroy()
	{
		if (Application.isPlaying)
		{
			UnityEngine.Object.Destroy(CylinderFilter.sharedMesh);
			UnityEngine.Object.Destroy(CircleFilter.sharedMesh);
		}
		else
		{
			TerrainLoader.OnTerrainsLoaded -= new Action(OnTerrainsLoadedInEditor);
		}
	}

	protected virtual void OnStart()
	{
	}

	/// <summary>
	/// Starts the terrain wait before the subclass hook runs.
	/// </summary>
	private void Start()
	{
		StartCoroutine(WaitForTerrain());
		OnStart();
	}

	protected virtual void OnStop()
	{
	}

	/// <summary>
	/// Subclasses return false to keep their placement; TestValidity then marks the hole valid
	/// without probing.
	/// </summary>
	protected virtual bool CanAdjustPosition()
	{
		return true;
	}

	/// <summary>
	/// Unhooks itself after one run, so validity is tested once per terrain load.
	/// </summary>
	private void OnTerrainsLoadedInEditor()
	{
		TestValidity();
		TerrainLoader.OnTerrainsLoaded -= new Action(OnTerrainsLoadedInEditor);
	}

	/// <summary>
	/// With the defaults (SnapDist 8, RaycastOffsetDist 3), the ray starts 7 units above the hole
	/// along its up axis and runs 15 units, reaching 8 below. A hit counts only if its surface
	/// normal is within 45 degrees of the hole's up.
	/// </summary>
	public void TestValidity()
	{
		_testedValidity = true;
		Vector3 position = base.transform.position;
		if (CanAdjustPosition())
		{
			int layerMask = CollisionLayers.value;
			if (Physics.Raycast(new Ray(position + base.transform.up * (SnapDist * 0.5f + RaycastOffsetDist), -base.transform.up), out var hitInfo, SnapDist * 1.5f + RaycastOffsetDist, layerMask) && Vector3.Angle(base.transform.up, hitInfo.normal) < 45f)
			{
				// Without a separate adjuster, the hole itself moves to the hit. Otherwise the
				// adjuster is moved by the same offset and the hole transform is left alone.
				if (PositionAdjuster == null || PositionAdjuster == base.transform)
				{
					base.transform.position = (position = hitInfo.point);
				}
				else
				{
					position = hitInfo.point;
					Vector3 offset = position - base.transform.position;
					PositionAdjuster.position += offset;
				}
				_valid = true;
			}
			else
			{
				_valid = false;
			}
		}
		else
		{
			_valid = true;
		}
	}

	public override void OnUpdate()
	{
		// In edit mode this branch is entered every call, but _initialized limits the work to
		// once. In play mode it waits until no BlockyTerrain is pending.
		if (!Application.isPlaying || (!_initialized && BlockyTerrain.NumTerrainsWaiting == 0))
		{
			if (!_initialized)
			{
				TestValidity();
				_initialized = true;
				// The mask mesh holds one center vertex plus one per rim point, so a count
				// mismatch means the shape changed and the meshes must be rebuilt.
				int expectedVertexCount = ((ShapePath != null) ? (ShapePath.nodes.Count + 1) : (NumVertsPerCircle + 1));
				if (CircleFilter.sharedMesh == null || CircleFilter.sharedMesh.vertexCount != expectedVertexCount)
				{
					CreateMesh();
				}
				else
				{
					UpdateMesh();
				}
			}
		}
	}

	private IEnumerator WaitForTerrain()
	{
		// Waits while not playing, or while terrains are pending and nothing has initialized yet;
		// after the loop it always re-runs validation and the mesh step.
		while (!Application.isPlaying || (!_initialized && BlockyTerrain.NumTerrainsWaiting > 0))
		{
			yield return null;
		}
		TestValidity();
		_initialized = true;
		int expectedVertexCount = ((ShapePath != null) ? (ShapePath.nodes.Count + 1) : (NumVertsPerCircle + 1));
		if (CircleFilter.sharedMesh == null || CircleFilter.sharedMesh.vertexCount != expectedVertexCount)
		{
			CreateMesh();
		}
		else
		{
			UpdateMesh();
		}
	}

	private void CreateMesh()
	{
		if (ShapePath != null)
		{
			List<Vector3> nodes = ShapePath.nodes;
			// The loop visits node 0 twice, opening and closing the loop, so walls get nodes + 1
			// vertex pairs and two triangles per segment.
			int wallVertCount = (nodes.Count + 1) * 2;
			int wallTriCount = nodes.Count * 6;
			Vector3[] wallVerts = new Vector3[wallVertCount];
			Vector2[] wallUVs = new Vector2[wallVertCount];
			int[] wallTris = new int[wallTriCount];
			Vector3[] maskVerts = new Vector3[nodes.Count + 1];
			int[] maskTris = new int[nodes.Count * 3];
			int vertIndex = 0;
			// Mask index 0 is the center, so rim vertices start at 1.
			int maskVertIndex = 1;
			int wallTriIndex = 0;
			int maskTriIndex = 0;
			int layerMask = CollisionLayers.value;
			Vector3 down = -base.transform.up;
			Vector3 rayOffset = base.transform.up * RaycastOffsetDist;
			float rayDist = RaycastOffsetDist * 2f;
			Vector3 raiseOffset = new Vector3(0f, RaiseVertOffset, 0f);
			maskVerts[0] = raiseOffset;
			float totalLength = 0f;
			Vector3 lastNode = Vector3.zero;
			// The closing iteration, i == nodes.Count, reuses node 0 to finish the wall strip and
			// the UV run.
			for (int i = 0; i <= nodes.Count; i++)
			{
				int index = ((i == nodes.Count) ? 0 : i);
				Vector3 point = nodes[index];
				if (i > 0)
				{
					totalLength += Vector3.Distance(point, lastNode);
				}
				lastNode = point;
				if (ShapePath.IsLocal)
				{
					point = base.transform.TransformPoint(point);
				}
				// On a miss, the path point is kept as is, only converted into local space.
				if (Physics.Raycast(point + rayOffset, down, out var hitInfo, rayDist, layerMask))
				{
					point = base.transform.InverseTransformPoint(hitInfo.point);
				}
				else
				{
					point = base.transform.InverseTransformPoint(point);
				}
				point += raiseOffset;
				wallVerts[vertIndex] = point;
				// Each wall vertex pair is the rim point and the same point HoleHeight lower.
				wallVerts[vertIndex + 1] = wallVerts[vertIndex] - new Vector3(0f, HoleHeight, 0f);
				if (i < nodes.Count)
				{
					// Two triangles join this pair to the next one, (v, v+2, v+3) and (v+3, v+1,
					// v).
					wallTris[wallTriIndex] = vertIndex;
					wallTris[wallTriIndex + 1] = vertIndex + 2;
					wallTris[wallTriIndex + 2] = vertIndex + 3;
					wallTris[wallTriIndex + 3] = vertIndex + 3;
					wallTris[wallTriIndex + 4] = vertIndex + 1;
					wallTris[wallTriIndex + 5] = vertIndex;
					maskVerts[i + 1] = point;
					maskTris[maskTriIndex] = 0;
					// Fan triangles around the center. With 4 nodes: i=0 gives (0,4,1), closing
					// the fan, then (0,1,2), (0,2,3) and (0,3,4).
					if (i == 0)
					{
						maskTris[maskTriIndex + 1] = nodes.Count;
						maskTris[maskTriIndex + 2] = maskVertIndex;
					}
					else
					{
						maskTris[maskTriIndex + 1] = maskVertIndex - 1;
						maskTris[maskTriIndex + 2] = maskVertIndex;
					}
					maskTriIndex += 3;
				}
				vertIndex += 2;
				maskVertIndex++;
				wallTriIndex += 6;
			}
			int uvIndex = 0;
			float currentLength = 0f;
			for (int j = 0; j <= nodes.Count; j++)
			{
				int index2 = ((j == nodes.Count) ? 0 : j);
				Vector3 node = nodes[index2];
				if (j > 0)
				{
					currentLength += Vector3.Distance(node, lastNode);
				}
				lastNode = node;
				// u is the distance walked along the raw node positions divided by the loop
				// length, so it runs from 0 to 1 at the closing vertex.
				float u = currentLength / totalLength;
				wallUVs[uvIndex] = new Vector2(u, 0f);
				wallUVs[uvIndex + 1] = new Vector2(u, 1f);
				uvIndex += 2;
			}
			Mesh mesh = new Mesh();
			mesh.name = "GolfHole_walls";
			CylinderFilter.sharedMesh = mesh;
			mesh.vertices = wallVerts;
			mesh.uv = wallUVs;
			mesh.triangles = wallTris;
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			mesh = new Mesh();
			mesh.name = "GolfHole_mask";
			CircleFilter.sharedMesh = mesh;
			mesh.vertices = maskVerts;
			mesh.triangles = maskTris;
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
		}
		else
		{
			CreateCircleMesh();
		}
		// Colliders on either filter are pointed at the new meshes so physics matches what is
		// drawn.
		MeshCollider meshCollider = CylinderFilter.GetComponent<MeshCollider>();
		if (meshCollider != null)
		{
			meshCollider.sharedMesh = CylinderFilter.sharedMesh;
		}
		meshCollider = CircleFilter.GetComponent<MeshCollider>();
		if (meshCollider != null)
		{
			meshCollider.sharedMesh = CircleFilter.sharedMesh;
		}
	}

	private void CreateCircleMesh()
	{
		int wallVertCount = (NumVertsPerCircle + 1) * 2;
		int wallTriCount = NumVertsPerCircle * 6;
		_currentPos = base.transform.position;
		Vector3[] wallVerts = new Vector3[wallVertCount];
		Vector2[] wallUVs = new Vector2[wallVertCount];
		int[] wallTris = new int[wallTriCount];
		Vector3[] maskVerts = new Vector3[NumVertsPerCircle + 1];
		int[] maskTris = new int[NumVertsPerCircle * 3];
		Vector3 localPoint = Vector3.zero;
		int vertIndex = 0;
		float angle = (float)Math.PI / 180f * StartAngleOffset;
		int layerMask = CollisionLayers.value;
		// First rim point at StartAngleOffset. If the probe misses, it stays at ground level in
		// local space and then gets the raise offset.
		localPoint = new Vector3(Radius * Mathf.Cos(angle), 0f, Radius * Mathf.Sin(angle));
		Vector3 firstWorldPoint = base.transform.TransformPoint(localPoint);
		Vector3 down = -base.transform.up;
		Vector3 rayOffset = base.transform.up * RaycastOffsetDist;
		float rayDist = RaycastOffsetDist * 2f;
		Vector3 raiseOffset = new Vector3(0f, RaiseVertOffset, 0f);
		if (Physics.Raycast(firstWorldPoint + rayOffset, down, out var hitInfo, rayDist, layerMask))
		{
			localPoint = base.transform.InverseTransformPoint(hitInfo.point);
		}
		localPoint += raiseOffset;
		wallVerts[0] = localPoint;
		wallVerts[1] = wallVerts[0] - new Vector3(0f, HoleHeight, 0f);
		wallUVs[0] = new Vector2(0f, 0f);
		wallUVs[1] = new Vector2(0f, 1f);
		maskVerts[0] = raiseOffset;
		maskVerts[1] = wallVerts[0];
		vertIndex += 2;
		// For example, NumVertsPerCircle 30 gives a u step of 1/30 and an angle step of 12
		// degrees.
		float uvStep = 1f / NumVertsPerCircle;
		float u = uvStep;
		int wallTriIndex = 0;
		float angleStep = (float)Math.PI / 180f * (360f / NumVertsPerCircle);
		angle += angleStep;
		int maskVertIndex = 2;
		int maskTriIndex = 0;
		// The last iteration lands back on the start angle, duplicating the first rim position so
		// the wall UVs can close.
		for (int i = 1; i <= NumVertsPerCircle; i++)
		{
			localPoint = new Vector3(Radius * Mathf.Cos(angle), 0f, Radius * Mathf.Sin(angle));
			if (Physics.Raycast(base.transform.TransformPoint(localPoint) + rayOffset, down, out hitInfo, rayDist, layerMask))
			{
				localPoint = base.transform.InverseTransformPoint(hitInfo.point);
			}
			localPoint += raiseOffset;
			wallVerts[vertIndex] = localPoint;
			wallVerts[vertIndex + 1] = wallVerts[vertIndex] - new Vector3(0f, HoleHeight, 0f);
			wallUVs[vertIndex] = new Vector2(u, 0f);
			wallUVs[vertIndex + 1] = new Vector2(u, 1f);
			// The duplicate rim point is left out of the mask; each new rim vertex forms fan
			// triangle (0, k, k-1).
			if (i < NumVertsPerCircle)
			{
				maskVerts[maskVertIndex] = wallVerts[vertIndex];
				maskTris[maskTriIndex] = 0;
				maskTris[maskTriIndex + 1] = maskVertIndex;
				maskTris[maskTriIndex + 2] = maskVertIndex - 1;
				maskVertIndex++;
				maskTriIndex += 3;
			}
			// Joins the previous vertex pair (v-2, v-1) to this one with two triangles.
			wallTris[wallTriIndex] = vertIndex + 1;
			wallTris[wallTriIndex + 1] = vertIndex;
			wallTris[wallTriIndex + 2] = vertIndex - 2;
			wallTris[wallTriIndex + 3] = vertIndex - 2;
			wallTris[wallTriIndex + 4] = vertIndex - 1;
			wallTris[wallTriIndex + 5] = vertIndex + 1;
			vertIndex += 2;
			wallTriIndex += 6;
			angle += angleStep;
			u += uvStep;
		}
		// Overwrites the closing pair's u with 1 + uvStep; for example 30 segments gives about
		// 1.033.
		wallUVs[vertIndex - 2] = new Vector2(1f + uvStep, 0f);
		wallUVs[vertIndex - 1] = new Vector2(1f + uvStep, 1f);
		// Closes the fan from the last rim vertex back to vertex 1. With 30 segments that makes 29
		// + 1 = 30 triangles, filling all NumVertsPerCircle * 3 indices.
		maskTris[maskTriIndex] = 0;
		maskTris[maskTriIndex + 1] = 1;
		maskTris[maskTriIndex + 2] = maskVertIndex - 1;
		Mesh mesh = new Mesh();
		mesh.name = "GolfHole_walls_" + base.name;
		CylinderFilter.sharedMesh = mesh;
		mesh.vertices = wallVerts;
		mesh.uv = wallUVs;
		mesh.triangles = wallTris;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		mesh = new Mesh();
		mesh.name = "GolfHole_mask_" + base.name;
		CircleFilter.sharedMesh = mesh;
		mesh.vertices = maskVerts;
		mesh.triangles = maskTris;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}

	/// <summary>
	/// Rewrites the vertices of the existing meshes in place and leaves their triangles as they
	/// are. It relies on the vertex counts still matching the current shape, which the callers
	/// check first.
	/// </summary>
	public void UpdateMesh()
	{
		if (ShapePath != null)
		{
			List<Vector3> nodes = ShapePath.nodes;
			Vector3[] wallVerts = CylinderFilter.sharedMesh.vertices;
			Vector3[] maskVerts = CircleFilter.sharedMesh.vertices;
			int vertIndex = 0;
			int layerMask = CollisionLayers.value;
			Vector3 down = -base.transform.up;
			Vector3 rayOffset = base.transform.up * RaycastOffsetDist;
			float rayDist = RaycastOffsetDist * 2f;
			Vector3 raiseOffset = new Vector3(0f, RaiseVertOffset, 0f);
			Vector3 center = raiseOffset;
			// Unlike CreateMesh, the mask center is also dropped onto the ground here.
			if (Physics.Raycast(base.transform.TransformPoint(center) + rayOffset, down, out var hitInfo, rayDist, layerMask))
			{
				center = base.transform.InverseTransformPoint(hitInfo.point) + raiseOffset;
			}
			maskVerts[0] = center;
			float totalLength = 0f;
			Vector3 lastNode = Vector3.zero;
			for (int i = 0; i <= nodes.Count; i++)
			{
				int index = ((i == nodes.Count) ? 0 : i);
				Vector3 point = nodes[index];
				if (i > 0)
				{
					totalLength += Vector3.Distance(point, lastNode);
				}
				lastNode = point;
				if (ShapePath.IsLocal)
				{
					point = base.transform.TransformPoint(point);
				}
				if (Physics.Raycast(point + rayOffset, down, out hitInfo, rayDist, layerMask))
				{
					point = base.transform.InverseTransformPoint(hitInfo.point);
				}
				else
				{
					point = base.transform.InverseTransformPoint(point);
				}
				point += raiseOffset;
				wallVerts[vertIndex] = point;
				wallVerts[vertIndex + 1] = wallVerts[vertIndex] - new Vector3(0f, HoleHeight, 0f);
				if (i < nodes.Count)
				{
					maskVerts[i + 1] = point;
				}
				vertIndex += 2;
			}
			CylinderFilter.sharedMesh.vertices = wallVerts;
			CylinderFilter.sharedMesh.RecalculateNormals();
			CylinderFilter.sharedMesh.RecalculateBounds();
			CircleFilter.sharedMesh.vertices = maskVerts;
			CircleFilter.sharedMesh.RecalculateNormals();
			CircleFilter.sharedMesh.RecalculateBounds();
		}
		else
		{
			UpdateCircleMesh();
		}
	}

	/// <summary>
	/// Rewrites vertices and wall triangles in place, using a radius widened by
	/// _assistRadiusScalar. wasInside and isInside track whether consecutive rim points fall inside
	/// another hole.
	/// </summary>
	private void UpdateCircleMesh()
	{
		Vector3[] wallVerts = CylinderFilter.sharedMesh.vertices;
		Vector3[] maskVerts = CircleFilter.sharedMesh.vertices;
		int[] triangles = CylinderFilter.sharedMesh.triangles;
		int vertIndex = 0;
		int maskVertIndex = 2;
		float angle = (float)Math.PI / 180f * StartAngleOffset;
		int layerMask = CollisionLayers.value;
		Vector3 down = -base.transform.up;
		Vector3 rayOffset = base.transform.up * RaycastOffsetDist;
		float rayDist = RaycastOffsetDist * 2f;
		Vector3 localPoint = Vector3.zero;
		Vector3 worldPoint = Vector3.zero;
		float radius = Radius * _assistRadiusScalar;
		localPoint = new Vector3(radius * Mathf.Cos(angle), 0f, radius * Mathf.Sin(angle));
		worldPoint = base.transform.TransformPoint(localPoint);
		Vector3 centerPos = worldPoint;
		// The first point is tested with wasInside true and lastPos equal to itself.
		bool wasInside = IsPointInsideAnotherHole(worldPoint, worldPoint, wasInside: true, ref centerPos);
		worldPoint = KeepPointInTerrain(worldPoint);
		Vector3 lastPos = worldPoint;
		// Only a hit adds RaiseVertOffset to this first vertex; on a miss it keeps the flat circle
		// point.
		if (Physics.Raycast(worldPoint + rayOffset, down, out var hitInfo, rayDist, layerMask))
		{
			localPoint = base.transform.InverseTransformPoint(hitInfo.point) + new Vector3(0f, RaiseVertOffset, 0f);
		}
		wallVerts[0] = localPoint;
		wallVerts[1].x = localPoint.x;
		wallVerts[1].z = localPoint.z;
		wallVerts[1].y = localPoint.y - HoleHeight;
		maskVerts[0] = new Vector3(0f, RaiseVertOffset, 0f);
		maskVerts[1] = wallVerts[0];
		vertIndex += 2;
		float angleStep = (float)Math.PI / 180f * (360f / NumVertsPerCircle);
		angle += angleStep;
		int triIndex = 0;
		int lastOutsideVertIndex = 0;
		for (int i = 1; i <= NumVertsPerCircle; i++)
		{
			localPoint = new Vector3(radius * Mathf.Cos(angle), 0f, radius * Mathf.Sin(angle));
			worldPoint = base.transform.TransformPoint(localPoint);
			bool isInside = false;
			centerPos = worldPoint;
			isInside = IsPointInsideAnotherHole(worldPoint, lastPos, wasInside, ref centerPos);
			worldPoint = KeepPointInTerrain(worldPoint);
			if (Physics.Raycast(worldPoint + rayOffset, down, out hitInfo, rayDist, layerMask))
			{
				localPoint = base.transform.InverseTransformPoint(hitInfo.point);
			}
			else
			{
				// On a miss, the point becomes a plain world offset from _currentPos.
				localPoint = worldPoint - _currentPos;
			}
			localPoint += new Vector3(0f, RaiseVertOffset, 0f);
			// Entering another hole moves this vertex to the intersection point. Leaving one moves
			// the previous vertex pair there instead. Segments with both ends inside skip this
			// branch.
			if (!(wasInside && isInside))
			{
				if (isInside && !wasInside)
				{
					centerPos = KeepPointInTerrain(centerPos);
					localPoint.x = centerPos.x - _currentPos.x;
					localPoint.z = centerPos.z - _currentPos.z;
				}
				wallVerts[vertIndex] = localPoint;
				wallVerts[vertIndex + 1].x = localPoint.x;
				wallVerts[vertIndex + 1].z = localPoint.z;
				wallVerts[vertIndex + 1].y = localPoint.y - HoleHeight;
				triangles[triIndex] = vertIndex + 1;
				triangles[triIndex + 1] = vertIndex;
				triangles[triIndex + 2] = vertIndex - 2;
				triangles[triIndex + 3] = vertIndex - 2;
				triangles[triIndex + 4] = vertIndex - 1;
				triangles[triIndex + 5] = vertIndex + 1;
				if (!isInside && wasInside)
				{
					centerPos = KeepPointInTerrain(centerPos);
					localPoint.x = centerPos.x - _currentPos.x;
					localPoint.z = centerPos.z - _currentPos.z;
					int prevVertIndex = vertIndex - 2;
					wallVerts[prevVertIndex] = localPoint;
					wallVerts[prevVertIndex + 1].x = localPoint.x;
					wallVerts[prevVertIndex + 1].z = localPoint.z;
				}
				if (!wasInside)
				{
					lastOutsideVertIndex = vertIndex;
				}
			}
			else
			{
				// A segment inside another hole gets all six indices on one vertex, making
				// zero-area triangles that draw nothing.
				triangles[triIndex] = lastOutsideVertIndex;
				triangles[triIndex + 1] = lastOutsideVertIndex;
				triangles[triIndex + 2] = lastOutsideVertIndex;
				triangles[triIndex + 3] = lastOutsideVertIndex;
				triangles[triIndex + 4] = lastOutsideVertIndex;
				triangles[triIndex + 5] = lastOutsideVertIndex;
			}
			wasInside = isInside;
			// The mask takes the computed rim point, not the vertex that may have been moved to an
			// intersection.
			if (i < NumVertsPerCircle)
			{
				maskVerts[maskVertIndex] = localPoint;
				maskVertIndex++;
			}
			vertIndex += 2;
			triIndex += 6;
			lastPos = worldPoint;
			angle += angleStep;
		}
		CylinderFilter.sharedMesh.vertices = wallVerts;
		CylinderFilter.sharedMesh.triangles = triangles;
		CylinderFilter.sharedMesh.RecalculateNormals();
		CylinderFilter.sharedMesh.RecalculateBounds();
		CircleFilter.sharedMesh.vertices = maskVerts;
		CircleFilter.sharedMesh.RecalculateNormals();
		CircleFilter.sharedMesh.RecalculateBounds();
		// Clearing and then reassigning the mesh makes the collider pick up the edited vertices.
		MeshCollider meshCollider = CircleFilter.GetComponent<MeshCollider>();
		if (meshCollider != null)
		{
			meshCollider.sharedMesh = null;
			meshCollider.sharedMesh = CircleFilter.sharedMesh;
		}
	}

	private bool IsPointInsideAnotherHole(Vector3 sourcePos, Vector3 lastPos, bool wasInside, ref Vector3 intersectPos)
	{
		return false;
	}

	/// <summary>
	/// Finds where the other hole's radius falls between the inner and outer distances from its
	/// center, takes that point on the inner–outer segment, and projects it onto this hole's rim at
	/// Radius from _currentPos.
	/// </summary>
	private Vector3 GetIntersectPos(GolfHole otherHole, Vector3 innerPt, Vector3 outerPt, float innerSquareDist, float outerSquareDist)
	{
		float innerDist = Mathf.Sqrt(innerSquareDist);
		float outerDist = Mathf.Sqrt(outerSquareDist);
		float t = MathHelper.InverseLerp(innerDist, outerDist, otherHole.Radius);
		Vector3 dir = Vector3.Lerp(innerPt, outerPt, t) - _currentPos;
		dir.Normalize();
		return _currentPos + dir * Radius;
	}

	private Vector3 KeepPointInTerrain(Vector3 pos)
	{
		return pos;
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Prepares a modelled terrain for ProBuilderTerrain.Convert: a hidden clone of the object whose
/// mesh is a flat-shaded copy of the source mesh (each triangle with its own three vertices and its
/// face normal, so ground and wall triangles sort cleanly), in the source's local space.
/// </summary>
public static class ProBuilderTerrainHelper
{
	// Same split as ProBuilderTerrain: faces with a normal y above this are ground.
	private const float GROUND_NORMAL_Y = 0.707f;

	/// <summary>
	/// Wall faces whose centre lies inside one of hiddenWalls (each a unit cube scaled and placed by
	/// its transform, as TerrainHiddenWallDisabler draws it) are left out. The lip where ground meets
	/// a wall is bevelled: every vertex there moves down by half of bevel and back from the wall
	/// face by half of bevel, in all the triangles that share it, so ground and wall still meet.
	/// The caller destroys the clone.
	/// </summary>
	public static GameObject PrepareForConvert(GameObject source, float bevel, List<Transform> hiddenWalls)
	{
		GameObject clone = Object.Instantiate(source, source.transform.position, source.transform.rotation, source.transform.parent);
		clone.name = source.name + "_ConvertInput";
		clone.transform.localScale = source.transform.localScale;
		clone.SetActive(false);

		MeshFilter sourceFilter = source.GetComponent<MeshFilter>();
		MeshFilter filter = clone.GetComponent<MeshFilter>();
		if (filter == null)
		{
			filter = clone.AddComponent<MeshFilter>();
		}
		Mesh sourceMesh = sourceFilter != null ? sourceFilter.sharedMesh : null;
		Mesh mesh = new Mesh();
		mesh.name = clone.name;
		filter.sharedMesh = mesh;
		if (sourceMesh == null)
		{
			return clone;
		}

		Vector3[] verts = sourceMesh.vertices;
		Vector2[] uvs = sourceMesh.uv;
		int[] tris = sourceMesh.triangles;
		Transform sourceTransform = source.transform;

		List<Vector3> outVerts = new List<Vector3>();
		List<Vector3> outNormals = new List<Vector3>();
		List<Vector2> outUVs = new List<Vector2>();
		List<bool> outIsWall = new List<bool>();
		for (int i = 0; i + 2 < tris.Length; i += 3)
		{
			Vector3 a = verts[tris[i]];
			Vector3 b = verts[tris[i + 1]];
			Vector3 c = verts[tris[i + 2]];
			Vector3 normal = Vector3.Cross(b - a, c - a).normalized;
			bool isWall = normal.y <= GROUND_NORMAL_Y && normal.y > -GROUND_NORMAL_Y;
			if (isWall && IsHidden(sourceTransform.TransformPoint((a + b + c) / 3f), hiddenWalls))
			{
				continue;
			}
			for (int k = 0; k < 3; k++)
			{
				int index = tris[i + k];
				outVerts.Add(verts[index]);
				outNormals.Add(normal);
				outUVs.Add(uvs != null && index < uvs.Length ? uvs[index] : Vector2.zero);
				outIsWall.Add(isWall);
			}
		}

		if (bevel > 0f)
		{
			Bevel(outVerts, outNormals, outIsWall, bevel);
		}

		int[] outTris = new int[outVerts.Count];
		for (int i = 0; i < outTris.Length; i++)
		{
			outTris[i] = i;
		}
		if (outVerts.Count > 65000)
		{
			mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
		}
		mesh.vertices = outVerts.ToArray();
		mesh.normals = outNormals.ToArray();
		mesh.uv = outUVs.ToArray();
		mesh.triangles = outTris;
		mesh.RecalculateBounds();
		return clone;
	}

	private static bool IsHidden(Vector3 worldPoint, List<Transform> hiddenWalls)
	{
		if (hiddenWalls == null)
		{
			return false;
		}
		for (int i = 0; i < hiddenWalls.Count; i++)
		{
			Transform box = hiddenWalls[i];
			if (box == null)
			{
				continue;
			}
			Vector3 local = box.InverseTransformPoint(worldPoint);
			if (Mathf.Abs(local.x) <= 0.5f && Mathf.Abs(local.y) <= 0.5f && Mathf.Abs(local.z) <= 0.5f)
			{
				return true;
			}
		}
		return false;
	}

	private static IntPoint3 Key(Vector3 v)
	{
		return new IntPoint3(Mathf.RoundToInt(v.x * 1000f), Mathf.RoundToInt(v.y * 1000f), Mathf.RoundToInt(v.z * 1000f));
	}

	private static void Bevel(List<Vector3> verts, List<Vector3> normals, List<bool> isWall, float bevel)
	{
		// For each position: whether ground and wall faces use it, and the summed wall direction.
		Dictionary<IntPoint3, bool> usedByGround = new Dictionary<IntPoint3, bool>();
		Dictionary<IntPoint3, Vector3> wallDirs = new Dictionary<IntPoint3, Vector3>();
		for (int i = 0; i < verts.Count; i++)
		{
			IntPoint3 key = Key(verts[i]);
			if (isWall[i])
			{
				Vector3 dir;
				wallDirs.TryGetValue(key, out dir);
				wallDirs[key] = dir + new Vector3(normals[i].x, 0f, normals[i].z);
			}
			else if (normals[i].y > 0f)
			{
				usedByGround[key] = true;
			}
		}
		float half = bevel * 0.5f;
		for (int i = 0; i < verts.Count; i++)
		{
			IntPoint3 key = Key(verts[i]);
			Vector3 wallDir;
			if (!usedByGround.ContainsKey(key) || !wallDirs.TryGetValue(key, out wallDir))
			{
				continue;
			}
			Vector3 back = wallDir.sqrMagnitude > 1e-8f ? -wallDir.normalized : Vector3.zero;
			verts[i] = verts[i] + back * half + Vector3.down * half;
		}
	}
}

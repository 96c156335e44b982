/*
 * Static helpers for Unity scene objects: transform-hierarchy searches, bounds and frustum tests,
 * collider and renderer toggles, instancing under a parent, and procedural mesh work. The mesh
 * helpers build meshes from vertex, triangle and UV lists, and AddQuadUVs and AddQuadTris produce
 * matching quad data for them. Other mesh helpers flip or recompute normals, merge skinned meshes
 * onto one shared bone list, and weld duplicate vertices. RecalculateNormals groups triangle
 * corners by a quantized position key, and the key's handling of y comes from a static flag set at
 * the start of each call. WeldVertices hands a mesh's arrays to MeshWelder, whose Weld runs four
 * steps in a fixed order and leaves the rebuilt arrays in its public fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ObjectHelper
{
	/// <summary>
	/// Tests the world-space box of the object's Collider against the camera's frustum planes; a
	/// box only partly inside still counts as visible. The object needs a Collider.
	/// </summary>
	public static bool GameObjectInFrustum(GameObject obj, Camera cam)
	{
		Plane[] frustum = GeometryUtility.CalculateFrustumPlanes(cam);
		Bounds objBounds = obj.GetComponent<Collider>().bounds;
		return GeometryUtility.TestPlanesAABB(frustum, objBounds);
	}

	/// <summary>
	/// Depth-first search that checks the transform itself before its children, so it returns the
	/// first match in pre-order (the root itself if it matches) or null.
	/// </summary>
	public static Transform RecursiveFind(Transform transform, string name)
	{
		if (transform.name == name)
		{
			return transform;
		}
		foreach (Transform item in transform)
		{
			Transform found = RecursiveFind(item, name);
			// The cast uses Unity's object test, which is false for null and for destroyed
			// objects.
			if ((bool)found)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Appends the transform and every descendant, parents before children; the list is only added
	/// to, never cleared.
	/// </summary>
	public static void RecursiveFindAllGameObjects(Transform transform, ref List<Transform> list)
	{
		list.Add(transform);
		foreach (Transform item in transform)
		{
			RecursiveFindAllGameObjects(item, ref list);
		}
	}

	/// <summary>
	/// Collects every transform in the subtree, the root included, whose name equals name exactly,
	/// in pre-order.
	/// </summary>
	public static void RecursiveFindAll(Transform transform, string name, ref List<Transform> list)
	{
		if (transform.name == name)
		{
			list.Add(transform);
		}
		foreach (Transform item in transform)
		{
			RecursiveFindAll(item, name, ref list);
		}
	}

	/// <summary>
	/// The transform's own components are never checked: the loop moves to the parent before each
	/// lookup and climbs to the root, returning the nearest ancestor's component or null.
	/// </summary>
	public static T GetComponentInParent<T>(Transform transform) where T : Component
	{
		while (transform.parent != null)
		{
			transform = transform.parent;
			T found = transform.GetComponent<T>();
			if ((bool)(UnityEngine.Object)found)
			{
				return found;
			}
		}
		return (T)null;
	}

	/// <summary>
	/// True only for a strict ancestor at any depth; passing the transform as its own parent gives
	/// false.
	/// </summary>
	public static bool TransformIsChildOfParent(Transform transform, Transform parent)
	{
		while (transform.parent != null)
		{
			transform = transform.parent;
			if (transform == parent)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Like TransformIsChildOfParent, but any ancestor whose name equals parent's name also counts,
	/// so a different object with the same name matches.
	/// </summary>
	public static bool TransformIsChildOfParentOrSameName(Transform transform, Transform parent)
	{
		while (transform.parent != null)
		{
			transform = transform.parent;
			if (transform == parent || transform.name == parent.name)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// GetComponentsInChildren also returns components on the transform itself, so the result may
	/// come from it; the first component in that array that is not objToIgnore is returned, or
	/// null.
	/// </summary>
	public static T GetComponentInChildrenIgnoring<T>(Transform transform, T objToIgnore) where T : Component
	{
		T[] componentsInChildren = transform.GetComponentsInChildren<T>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			if (componentsInChildren[i] != objToIgnore && componentsInChildren[i] != null)
			{
				return componentsInChildren[i];
			}
		}
		return (T)null;
	}

	/// <summary>
	/// A renderer on the object itself wins and its children are then ignored. Otherwise the bounds
	/// of direct children's renderers are merged; grandchildren are not visited. With no renderer
	/// found the result is a zero-size box at the world origin.
	/// </summary>
	public static Bounds GetObjectBounds(GameObject obj)
	{
		if (obj.GetComponent<Renderer>() != null)
		{
			return obj.GetComponent<Renderer>().bounds;
		}
		Bounds result = new Bounds(Vector3.zero, Vector3.zero);
		bool hasBounds = false;
		foreach (Transform item in obj.transform)
		{
			if (item.GetComponent<Renderer>() != null)
			{
				if (hasBounds)
				{
					result.Encapsulate(item.GetComponent<Renderer>().bounds);
					continue;
				}
				// Seeding from the first renderer's bounds, instead of encapsulating into the zero
				// box, keeps the world origin out of the result; e.g. a lone child box centred at
				// (10,0,0) with size 1 stays that box rather than stretching back to (0,0,0).
				hasBounds = true;
				result = item.GetComponent<Renderer>().bounds;
			}
		}
		return result;
	}

	/// <summary>
	/// Pairs transform1's collider with transformWithChildren's own collider and with those of its
	/// direct children only; transform1 must have a Collider. Passing ignore as false restores
	/// collisions.
	/// </summary>
	public static void IgnorePhysicsOnChildColliders(Transform transform1, Transform transformWithChildren, bool ignore)
	{
		if (transformWithChildren.GetComponent<Collider>() != null)
		{
			Physics.IgnoreCollision(transform1.GetComponent<Collider>(), transformWithChildren.GetComponent<Collider>(), ignore);
		}
		foreach (Transform item in transformWithChildren)
		{
			if (item.GetComponent<Collider>() != null)
			{
				Physics.IgnoreCollision(transform1.GetComponent<Collider>(), item.GetComponent<Collider>(), ignore);
			}
		}
	}

	public static Vector3 GetBottomPosFromCharacterControllerCapsule(GameObject obj)
	{
		CharacterController controller = obj.GetComponent<CharacterController>();
		if ((bool)controller)
		{
			Vector3 position = obj.transform.position;
			// Example: height 2, radius 0.5, center.y 1 gives 1 - max(1, 0.5) = 0; the capsule
			// never has less half-height than its radius.
			float offset = controller.center.y - Mathf.Max(controller.height * 0.5f, controller.radius);
			// Local center and height are used without the transform's rotation or scale; with the
			// zero offset from the example above the point sits 0.05 above the object's pivot.
			position.y += offset + 0.05f;
			return position;
		}
		return obj.transform.position;
	}

	public static void SetObjectActiveRecursively(GameObject obj, bool active)
	{
		obj.SetActiveRecursively(active);
	}

	/// <summary>
	/// Toggles MeshRenderers on obj and on descendants that are on active GameObjects; renderers of
	/// other types are only touched when they sit on obj itself.
	/// </summary>
	public static void SetRendererRecursively(GameObject obj, bool rendered)
	{
		foreach (MeshRenderer meshRenderer in obj.GetComponentsInChildren<MeshRenderer>())
		{
			meshRenderer.enabled = rendered;
		}
		if ((bool)obj.GetComponent<Renderer>())
		{
			obj.GetComponent<Renderer>().enabled = rendered;
		}
	}

	/// <summary>
	/// Instantiates with no parent, then reparents; assigning transform.parent keeps the world
	/// pose, so local scale and position are reset afterwards to put the instance at the parent's
	/// origin at unit scale. Rotation is not reset.
	/// </summary>
	public static T InstantiateObject<T>(T prefab, Transform parent) where T : Component
	{
		T instance = UnityEngine.Object.Instantiate(prefab);
		instance.transform.parent = parent;
		instance.transform.localScale = Vector3.one;
		instance.transform.localPosition = Vector3.zero;
		return instance;
	}

	/// <summary>
	/// Same steps as the generic overload, for a GameObject prefab.
	/// </summary>
	public static GameObject InstantiateObject(GameObject prefab, Transform parent)
	{
		GameObject instance = UnityEngine.Object.Instantiate(prefab);
		instance.transform.parent = parent;
		instance.transform.localScale = Vector3.one;
		instance.transform.localPosition = Vector3.zero;
		return instance;
	}

	/// <summary>
	/// The prefab must carry a MeshFilter. Vertices are assigned before triangles because Unity
	/// checks triangle indices against the current vertex count; UVs, when given, must match the
	/// vertex count.
	/// </summary>
	public static T CreateMeshObject<T>(T prefab, string name, List<Vector3> verts, List<int> tris, List<Vector2> UVs, bool calculateNormals = true) where T : Component
	{
		T instance = UnityEngine.Object.Instantiate(prefab);
		instance.name = name;
		Mesh mesh = new Mesh();
		mesh.name = name;
		instance.GetComponent<MeshFilter>().sharedMesh = mesh;
		mesh.vertices = verts.ToArray();
		if (UVs != null)
		{
			mesh.uv = UVs.ToArray();
		}
		mesh.triangles = tris.ToArray();
		mesh.RecalculateBounds();
		if (calculateNormals)
		{
			// Tangents are derived from normals and UVs, so they are rebuilt after the normals.
			mesh.RecalculateNormals();
			mesh.RecalculateTangents();
		}
		return instance;
	}

	/// <summary>
	/// Static flag set by each RecalculateNormals call and read by the VertexKey constructor; when
	/// true the key drops y.
	/// </summary>
	private static bool _recalcNormsIn2D = false;

	/// <summary>
	/// Smoothing-angle normals: each triangle corner gets the sum of its own face normal, of every
	/// other triangle using the same vertex index, and of triangles at the same quantized position
	/// whose face normal is within angle degrees of its own. Face normals are unit length, so
	/// triangles count equally whatever their area. Vertices used by no triangle get a zero normal.
	/// </summary>
	public static void RecalculateNormals(Mesh mesh, float angle, bool TwoDOnly = true)
	{
		_recalcNormsIn2D = TwoDOnly;
		// Comparing cosines avoids an acos per pair: for angle 60 the threshold is 0.5, so face
		// normals up to 60 degrees apart are merged, since a higher dot means a smaller angle.
		var angleClamped = Mathf.Cos(angle * Mathf.Deg2Rad);
		var vertices = mesh.vertices;
		var normals = new Vector3[vertices.Length];
		var _tris = new Vector3[mesh.subMeshCount][];

		var dict = new Dictionary<VertexKey, List<VertexEntry>>(vertices.Length);
		for (var subMeshIndex = 0; subMeshIndex < mesh.subMeshCount; subMeshIndex++)
		{
			var indices = mesh.GetTriangles(subMeshIndex);

			// Triangle normals
			_tris[subMeshIndex] = new Vector3[indices.Length / 3];

			for (var i = 0; i < indices.Length; i += 3)
			{
				var i1 = indices[i + 0];
				var i2 = indices[i + 1];
				var i3 = indices[i + 2];

				var side1 = vertices[i2] - vertices[i1];
				var side2 = vertices[i3] - vertices[i1];
				// The normal's direction follows the triangle's winding order (i1, i2, i3).
				var normal = Vector3.Cross(side1, side2).normalized;

				var triIndex = (i / 3);
				_tris[subMeshIndex][triIndex] = normal;

				// Each corner is filed under its position key, so split vertices at the same spot,
				// such as across a UV seam, fall in one list and can smooth together.
				if (!dict.TryGetValue(new VertexKey(vertices[i1]), out var entry))
				{
					entry = new List<VertexEntry>(4);
					dict.Add(new VertexKey(vertices[i1]), entry);
				}
				entry.Add(new VertexEntry(subMeshIndex, triIndex, i1));

				if (!dict.TryGetValue(new VertexKey(vertices[i2]), out entry))
				{
					entry = new List<VertexEntry>();
					dict.Add(new VertexKey(vertices[i2]), entry);
				}
				entry.Add(new VertexEntry(subMeshIndex, triIndex,  i2));


				if (!dict.TryGetValue(new VertexKey(vertices[i3]), out entry))
				{
					entry = new List<VertexEntry>();
					dict.Add(new VertexKey(vertices[i3]), entry);
				}
				entry.Add(new VertexEntry(subMeshIndex, triIndex, i3));
			}
		}


		// Pairs are compared only within one position bucket, so the cost grows with the square of
		// each bucket's size, not of the whole mesh.
		foreach (var vertList in dict.Values)
		{
			for (var i = 0; i < vertList.Count; ++i)
			{
				var sum = new Vector3();
				var lhsEntry = vertList[i];

				for (var j = 0; j < vertList.Count; ++j)
				{
					var rhsEntry = vertList[j];

					// Corners of the same vertex are summed without the angle test, since that
					// vertex can hold only one normal.
					if (lhsEntry.VertexIndex == rhsEntry.VertexIndex)
					{
						sum += _tris[rhsEntry.MeshIndex][rhsEntry.TriangleIndex];
					}
					else
					{
						// The dot product is the cosine of the angle between the two vectors
						var dot = Vector3.Dot(
							_tris[lhsEntry.MeshIndex][lhsEntry.TriangleIndex],
							_tris[rhsEntry.MeshIndex][rhsEntry.TriangleIndex]);

						if (dot >= angleClamped)
						{
							sum += _tris[rhsEntry.MeshIndex][rhsEntry.TriangleIndex];
						}
					}
				}

				// A vertex index appears once per triangle using it, so this slot is written
				// several times; the last entry for that index in the bucket decides the stored
				// normal.
				normals[lhsEntry.VertexIndex] = sum.normalized;
			}
		}

		mesh.normals = normals;
		mesh.RecalculateTangents();
	}

	/// <summary>
	/// Hash key for a position quantized to 1e-5 units by rounding: 1.000004 becomes 100000 and
	/// matches 1.0, while 1.000006 becomes 100001 and does not. Equals and GetHashCode both use
	/// only the three rounded values, so equal keys hash alike.
	/// </summary>
	private struct VertexKey
	{
		private readonly long _x;
		private readonly long _y;
		private readonly long _z;

		private const int Tolerance = 100000;

		// Magic FNV values. Do not change these.
		private const long FNV32Init = 0x811c9dc5;
		private const long FNV32Prime = 0x01000193;

		public VertexKey(Vector3 position)
		{
			_x = (long)Mathf.Round(position.x * 100000f);
			// With the static 2D flag set, y is stored as 0, so positions that differ only in
			// height share a key.
			_y = _recalcNormsIn2D ? (long)0 : (long)Mathf.Round(position.y * 100000f);
			_z = (long)Mathf.Round(position.z * 100000f);
		}

		/// <summary>
		/// extra check (on top of hashmap) to confirm that keys are equal
		/// </summary>
		public override bool Equals(object obj)
		{
			VertexKey key = (VertexKey)obj;
			return _x == key._x && _y == key._y && _z == key._z;
		}

		/// <summary>
		/// used to make a hash key
		/// </summary>
		public override int GetHashCode()
		{
			// unchecked lets the multiplications wrap instead of throwing under checked
			// arithmetic; long.GetHashCode folds the 64-bit result to an int.
			unchecked
			{
				long rv = FNV32Init;
				rv ^= _x;
				rv *= FNV32Prime;
				rv ^= _y;
				rv *= FNV32Prime;
				rv ^= _z;
				rv *= FNV32Prime;

				return rv.GetHashCode();
			}
		}
	}

	/// <summary>
	/// Identifies one triangle corner: its submesh, its triangle number inside that submesh, and
	/// the mesh vertex it uses.
	/// </summary>
	struct VertexEntry
	{
		public int MeshIndex;
		public int TriangleIndex;
		public int VertexIndex;

		public VertexEntry(int meshIndex, int triIndex, int vertIndex)
		{
			this.MeshIndex = meshIndex;
			this.TriangleIndex = triIndex;
			this.VertexIndex = vertIndex;
		}
	}

	/// <summary>
	/// Like CreateMeshObject on an existing filter, except that UVs are required and normals are
	/// always recalculated, without tangents; vertices again go in before triangles.
	/// </summary>
	public static void AssignMesh(MeshFilter filter, string name, List<Vector3> verts, List<int> tris, List<Vector2> UVs)
	{
		Mesh mesh = new Mesh();
		mesh.name = name;
		filter.sharedMesh = mesh;
		mesh.vertices = verts.ToArray();
		mesh.uv = UVs.ToArray();
		mesh.triangles = tris.ToArray();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}

	/// <summary>
	/// Adds four UVs in corner order 0 to 3, matching the offsets AddQuadTris uses.
	/// </summary>
	public static void AddQuadUVs(List<Vector2> UVs, float x1, float y1, float x2, float y2)
	{
		UVs.Add(new Vector2(x1, y1)); // 0 - top left
		UVs.Add(new Vector2(x2, y1)); // 1 - top right
		UVs.Add(new Vector2(x2, y2)); // 2 = bottom right
		UVs.Add(new Vector2(x1, y2)); // 3 - bottom left
	}

	/// <summary>
	/// Adds two triangles, (3,2,0) and (2,1,0), for the quad whose first vertex is startVertIdx;
	/// e.g. start 8 adds 11,10,8,10,9,8. Pass the vertex count as it was before the quad's four
	/// vertices were added.
	/// </summary>
	public static void AddQuadTris(List<int> tris, int startVertIdx)
	{
		tris.Add(startVertIdx + 3);
		tris.Add(startVertIdx + 2);
		tris.Add(startVertIdx + 0);
		tris.Add(startVertIdx + 2);
		tris.Add(startVertIdx + 1);
		tris.Add(startVertIdx + 0);
	}

	/// <summary>
	/// Can be adjusted to match the vertex order of different shapes
	/// </summary>
	public static void AddQuadTris(List<int> tris, int startVertIdx, int v1, int v2, int v3, int v4)
	{
		// Passing v1 to v4 as 0,1,2,3 reproduces the other overload's triangles.
		tris.Add(startVertIdx + v4);
		tris.Add(startVertIdx + v3);
		tris.Add(startVertIdx + v1);
		tris.Add(startVertIdx + v3);
		tris.Add(startVertIdx + v2);
		tris.Add(startVertIdx + v1);
	}

	/// <summary>
	/// Works in local space; the other two components are kept.
	/// </summary>
	public static void TransformSetX(Transform transform, float newX)
	{
		var newPos = transform.localPosition;
		newPos.x = newX;
		transform.localPosition = newPos;
	}

	public static void TransformSetY(Transform transform, float newY)
	{
		var newPos = transform.localPosition;
		newPos.y = newY;
		transform.localPosition = newPos;
	}

	/// <summary>
	/// Negates each normal and swaps the first two indices of every triangle, so (a,b,c) becomes
	/// (b,a,c) and the winding, hence the front face, flips along with the normals. A null mesh is
	/// left alone.
	/// </summary>
	public static void ReverseNormals(Mesh mesh)
	{
		if (mesh != null)
		{
			Vector3[] normals = mesh.normals;
			for (int i = 0; i < normals.Length; i++)
			{
				normals[i] = -normals[i];
			}
			mesh.normals = normals;

			for (int n = 0; n < mesh.subMeshCount; n++)
			{
				int[] t = mesh.GetTriangles(n);
				for (int j = 0; j < t.Length; j += 3)
				{
					int swap = t[j];
					t[j] = t[j + 1];
					t[j + 1] = swap;
				}
				// GetTriangles returns a copy, so the swapped array has to be written back for
				// each submesh.
				mesh.SetTriangles(t, n);
			}
		}
	}

	/// <summary>
	/// Merges the renderers into one SkinnedMeshRenderer under parent and returns its mesh; the
	/// list must hold at least one renderer. Source meshes are baked into world space through each
	/// renderer's localToWorldMatrix, and the source renderers are disabled.
	/// </summary>
	public static Mesh CombineSkinnedMeshes(Transform parent, List<SkinnedMeshRenderer> smRenderers)
	{
		List<BoneWeight> allBoneWeights = new List<BoneWeight>();
		List<Transform> allBones = new List<Transform>();
		List<CombineInstance> combineInstances = new List<CombineInstance>();
		int subMeshCount = 0;
		foreach (SkinnedMeshRenderer smRenderer in smRenderers)
		{
			subMeshCount += smRenderer.sharedMesh.subMeshCount;
		}
		int[] vertexCounts = new int[subMeshCount];
		for (int i = 0; i < smRenderers.Count; i++)
		{
			SkinnedMeshRenderer skinnedMeshRenderer = smRenderers[i];
			Transform[] bones = skinnedMeshRenderer.bones;
			foreach (Transform bone in bones)
			{
				// allBones keeps each bone once, in first-seen order, and that order defines the
				// combined bone indices.
				if (!allBones.Contains(bone))
				{
					allBones.Add(bone);
				}
			}
			BoneWeight[] boneWeights = skinnedMeshRenderer.sharedMesh.boneWeights;
			foreach (BoneWeight boneWeight in boneWeights)
			{
				BoneWeight remappedWeight = boneWeight;
				// Each weight's indices point into this renderer's own bones array and are
				// translated to positions in allBones; e.g. local index 2 naming a bone that an
				// earlier renderer added at 0 becomes 0.
				remappedWeight.boneIndex0 = allBones.IndexOf(skinnedMeshRenderer.bones[boneWeight.boneIndex0]);
				remappedWeight.boneIndex1 = allBones.IndexOf(skinnedMeshRenderer.bones[boneWeight.boneIndex1]);
				remappedWeight.boneIndex2 = allBones.IndexOf(skinnedMeshRenderer.bones[boneWeight.boneIndex2]);
				remappedWeight.boneIndex3 = allBones.IndexOf(skinnedMeshRenderer.bones[boneWeight.boneIndex3]);
				// Weights are appended renderer by renderer, the same order in which CombineMeshes
				// concatenates vertices, so weight n belongs to combined vertex n.
				allBoneWeights.Add(remappedWeight);
			}
			CombineInstance combineInstance = default(CombineInstance);
			combineInstance.transform = skinnedMeshRenderer.transform.localToWorldMatrix;
			combineInstance.mesh = skinnedMeshRenderer.sharedMesh;
			vertexCounts[i] = combineInstance.mesh.vertexCount;
			combineInstances.Add(combineInstance);
			skinnedMeshRenderer.enabled = false;
		}
		List<Matrix4x4> bindPoses = new List<Matrix4x4>();
		for (int j = 0; j < allBones.Count; j++)
		{
			// Bind poses come from each bone's current world-to-local matrix, matching the
			// world-space vertices baked by CombineMeshes.
			bindPoses.Add(allBones[j].worldToLocalMatrix);
		}
		GameObject combinedObject = new GameObject();
		combinedObject.transform.parent = parent;
		combinedObject.transform.localPosition = Vector3.zero;
		combinedObject.transform.localRotation = Quaternion.identity;
		combinedObject.transform.localScale = Vector3.one;
		SkinnedMeshRenderer combinedRenderer = combinedObject.AddComponent<SkinnedMeshRenderer>();
		combinedRenderer.sharedMesh = new Mesh();
		// With both flags true, all submeshes merge into one and each instance's matrix is
		// applied.
		combinedRenderer.sharedMesh.CombineMeshes(combineInstances.ToArray(), true, true);
		combinedRenderer.bones = allBones.ToArray();
		// Only the first renderer's material is used for the merged mesh.
		combinedRenderer.material = smRenderers[0].sharedMaterial;
		// Bone weights are set after CombineMeshes because their count must equal the combined
		// vertex count.
		combinedRenderer.sharedMesh.boneWeights = allBoneWeights.ToArray();
		combinedRenderer.sharedMesh.bindposes = bindPoses.ToArray();
		combinedRenderer.sharedMesh.RecalculateBounds();
		return combinedRenderer.sharedMesh;
	}

	/// <summary>
	/// Copies the mesh's arrays into a MeshWelder, merges vertices with exactly equal positions and
	/// writes the smaller arrays back.
	/// </summary>
	public static void WeldVertices(Mesh mesh)
	{
		MeshWelder meshWelder = new MeshWelder();
		meshWelder.vertices = mesh.vertices;
		meshWelder.uv = mesh.uv;
		meshWelder.normals = mesh.normals;
		meshWelder.colors = mesh.colors;
		meshWelder.triangles = mesh.triangles;
		meshWelder.Weld(true);
		// Triangles are written before vertices; their remapped indices are already below the new
		// vertex count, which is no larger than the old one, so they stay in range.
		mesh.triangles = meshWelder.triangles;
		mesh.vertices = meshWelder.vertices;
		mesh.normals = meshWelder.normals;
		mesh.uv = meshWelder.uv;
		mesh.colors = meshWelder.colors;
	}

	/// <summary>
	/// Equality and hash use position only, with exact float comparison through Vector3.Equals;
	/// normal, uv1 and color never stop two vertices from merging.
	/// </summary>
	public class Vertex
	{
		public Vector3 pos;
		public Vector3 normal;
		public Vector2 uv1;
		public Color color;

		public Vertex(Vector3 aPos)
		{
			pos = aPos;
		}

		public override bool Equals(object obj)
		{
			Vertex vertex = obj as Vertex;
			return vertex != null && vertex.pos.Equals(pos);
		}

		public override int GetHashCode()
		{
			// Equal positions give equal component hashes, so the hash agrees with Equals.
			return (pos.x.GetHashCode() * 397 ^ pos.y.GetHashCode()) * 397 ^ pos.z.GetHashCode();
		}
	}

	/// <summary>
	/// Works on its public fields: the caller fills vertices, triangles and optionally normals, uv
	/// and colors, calls Weld, then reads the rebuilt arrays back.
	/// </summary>
	public class MeshWelder
	{
		private Vertex[] _verts;

		/// <summary>
		/// Maps each distinct vertex to the original indices that share its position.
		/// </summary>
		private Dictionary<Vertex, List<int>> newVerts;

		/// <summary>
		/// Maps each original vertex index to its new index; filled by AssignNewVertexArrays and
		/// read by RemapTriangles.
		/// </summary>
		private int[] map;

		private EVertexAttribute m_Attributes;
		
		public int[] triangles;
		public Vector3[] vertices;
		public Vector3[] normals;
		public Vector2[] uv;
		public Color[] colors;

		private bool HasAttr(EVertexAttribute aAttr)
		{
			return (m_Attributes & aAttr) != 0;
		}

		/// <summary>
		/// An attribute counts as present only if its array is non-null and non-empty; present
		/// arrays are read at every vertex index, so they must be at least as long as vertices.
		/// </summary>
		private void CreateVertexList()
		{
			m_Attributes = EVertexAttribute.Position;
			if (normals != null && normals.Length != 0)
				m_Attributes = m_Attributes | EVertexAttribute.Normal;
			if (uv != null && uv.Length != 0)
				m_Attributes = m_Attributes | EVertexAttribute.UV1;
			if (colors != null && colors.Length != 0)
				m_Attributes = m_Attributes | EVertexAttribute.Color;
			_verts = new Vertex[vertices.Length];

			for (int i = 0; i < vertices.Length; i++)
			{
				var vertex = new Vertex(vertices[i]);
				if (HasAttr(EVertexAttribute.Normal))
					vertex.normal = normals[i];
				if (HasAttr(EVertexAttribute.UV1))
					vertex.uv1 = uv[i];
				if (HasAttr(EVertexAttribute.Color))
					vertex.color = colors[i];
				_verts[i] = vertex;
			}
		}

		// Put the indexes of the identical vertices together
		private void RemoveDuplicates()
		{
			newVerts = new Dictionary<Vertex, List<int>>(_verts.Length);
			for (var origIndex = 0; origIndex < _verts.Length; origIndex++)
			{
				Vertex origVertex = _verts[origIndex];
				// The first vertex at a position becomes the key, so its normal, UV and colour are
				// the ones kept.
				if (newVerts.TryGetValue(origVertex, out List<int> remap))
				{
					remap.Add(origIndex);
				}
				else
				{
					newVerts.Add(origVertex, new List<int> { origIndex });
				}
			}
		}

		// The last step is here to create the new optimal vertices array, and assign the new indexes for each vertex.
		private void AssignNewVertexArrays()
		{
			// Normals are always reallocated, so a source without normals comes back with zero
			// normals; colours and UVs are rebuilt only when present and are otherwise left as
			// they came in.
			map = new int[_verts.Length];
			vertices = new Vector3[newVerts.Count];
			normals = new Vector3[newVerts.Count];
			if (HasAttr(EVertexAttribute.Color))
				colors = new Color[newVerts.Count];
			if (HasAttr(EVertexAttribute.UV1))
				uv = new Vector2[newVerts.Count];
			var index = 0;
			foreach (KeyValuePair<Vertex, List<int>> remap in newVerts)
			{
				List<int> indexList = remap.Value;
				// Assign the map 
				for (int i = 0; i < indexList.Count; i++)
				{
					// Example: original vertices A,B,A give A the list [0,2]; if A gets new index
					// 0 and B index 1, map becomes [0,1,0].
					map[indexList[i]] = index;
				}

				vertices[index] = remap.Key.pos;
				normals[index] = remap.Key.normal;
				if (HasAttr(EVertexAttribute.Color))
					colors[index] = remap.Key.color;
				if (HasAttr(EVertexAttribute.UV1))
					uv[index] = remap.Key.uv1;
				index++;
			}
		}

		// Update the indexes in the triangles list by updating them to match the new vertices array index positions. 
		private void RemapTriangles()
		{
			int[] tri = triangles;
			for (int i = 0; i < tri.Length; i++)
			{
				// With that map, triangle (0,1,2) over A,B,A becomes (0,1,0).
				tri[i] = map[tri[i]];
			}
			triangles = tri;
		}

		/// <summary>
		/// The steps run in this order because each one reads what the previous one built.
		/// </summary>
		public void Weld(bool hasUV)
		{
			CreateVertexList();
			RemoveDuplicates();
			AssignNewVertexArrays();
			RemapTriangles();
		}
	}

	/// <summary>
	/// Each value is a distinct bit, so values combine with | and are tested one at a time by
	/// HasAttr.
	/// </summary>
	public enum EVertexAttribute
	{
		Position = 0x01,
		Normal = 0x02,
		UV1 = 0x10,
		Color = 0x20,
	}
}

/*
 * Swaps a placement marker, at play start, for an instance of its prop at the marker's position,
 * rotation and parent, then removes the marker. In the editor it previews the prop's mesh at the
 * marker.
 */
using UnityEngine;

public class MapPropSpawner : MonoBehaviour
{
	public TerrainProp PropPrefab;
	public GameObject Prefab;
	
	void Start()
	{
		if (PropPrefab != null)
			Instantiate(PropPrefab, transform.position, transform.rotation, transform.parent);
		else if (Prefab != null)
			Instantiate(Prefab, transform.position, transform.rotation, transform.parent);

		Destroy(gameObject);
	}

	private void OnDrawGizmos()
	{
		if (!Application.isPlaying)
		{
			var mesh = PropPrefab != null ? PropPrefab.MainMesh : Prefab.GetComponentInChildren<MeshFilter>();
			
			if (mesh != null)
			{
				var scale = transform.localScale;
				var _point = transform.rotation;
				var point = _point;
				// When the mesh sits on a child of the prefab, that child's local scale and
				// rotation are folded in; for example, marker scale (2,2,2) with child scale
				// (1,0.5,1) draws at (2,1,2).
				if (mesh.transform != (PropPrefab != null ? PropPrefab.transform : Prefab.transform))
				{
					scale.Scale(mesh.transform.localScale);
					point *= mesh.transform.localRotation;
				}
				
				mesh.GetComponent<MeshRenderer>().sharedMaterial.SetPass(0);

				var matrix = new Matrix4x4();
				matrix.SetTRS(transform.position, point, scale);
				Graphics.DrawMeshNow(mesh.sharedMesh, matrix);
			}
			else
			{	
				Gizmos.color = new Color(0, 1, 1);
				Gizmos.matrix.SetTRS(Vector3.one, transform.rotation, Vector3.one);
				Gizmos.DrawCube(transform.position, transform.localScale);
			}
		}
	}
}

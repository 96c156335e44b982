/*
 * Builds a ring mesh around this object and drapes it over a BlockyTerrain when one exists. Start
 * creates the mesh and reads the terrain and material that DrawSoundWave_PG later fills and
 * recolors, so Start must run before any draw. Subclasses supply the radius and may override
 * GetNoise; HasLOSToPropagator drops ring sections hidden behind geometry.
 */
using UnityEngine;
using System;
using System.Collections;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))] 
[RequireComponent(typeof(MeshRenderer))]

public abstract class SoundWave : MonoBehaviour {

	public float SoundWaveMaxDistance = 10.0f;
	public Color waveColor = Color.green;

	[HideInInspector]
	public Collider ToIgnore;
	[HideInInspector]
	public Material matToMod;

	public bool StoppedByGeometry = true;

	public float CrownWidth = 0.1f;

	public float NoiseAmplitude = 0.1f;

	public float OffsetFromGround = 0.1f;

	protected Mesh mesh;

	protected BlockyTerrain terrain;

	protected void Start () 
	{
		terrain = FindObjectOfType<BlockyTerrain> ();
		GetComponent<MeshFilter> ().mesh = mesh = new Mesh ();
		mesh.name = "SoundWave";
		matToMod = GetComponent<MeshRenderer>().sharedMaterial;
		matToMod.color = waveColor;
	}

	protected virtual float GetNoise(float x, float z)
	{
		return Mathf.PerlinNoise (x, z) * NoiseAmplitude;
	}

	protected void DrawSoundWave_PG(Vector3 position, float radius, Color col)
	{
		float fraction = SoundWaveMaxDistance * 0.5f;
		// Peaks at 1 when radius is half of SoundWaveMaxDistance and falls to 0 at both ends: with
		// max 10, radius 5 adds 0.1 to the offset and radius 10 adds none.
		float percentage = 1.0f - Mathf.Abs(fraction - radius) / fraction;
		float offset = OffsetFromGround + percentage * 0.1f;
		float angularSpacing = 5.0f * Mathf.PI / 180.0f;

		ArrayList vertices = new ArrayList ();
		ArrayList vertsVisible = new ArrayList ();
		ArrayList colors = new ArrayList ();

		// Keeps the inner radius at least 0.05: radius 10 with CrownWidth 0.1 gives 9.9, while
		// radius 0.1 gives 0.05.
		float innerRadius = radius - Mathf.Min (radius - 0.05f, CrownWidth);

		matToMod.color = waveColor;

		// Each step adds an outer then an inner vertex, so odd indices are inner, and both
		// vertices get the outer point's LOS flag.
		for(float theta = 0; theta <= 2 * Mathf.PI; theta += angularSpacing)
		{
			float off1x = radius * Mathf.Cos (theta);
			float off1z = radius * Mathf.Sin (theta);
			Vector3 p1 = FindProjectionOnTerrain (transform.TransformPoint(new Vector3 (off1x, 1.0f, off1z)));
			// With a terrain, p1.y is relative to the object, so the object's world y is added
			// back before raycasting.
			bool LOS = !StoppedByGeometry || HasLOSToPropagator (terrain != null ? p1 + new Vector3 (0.0f, transform.position.y, 0.0f) : p1);
			vertices.Add (new Vector3 (off1x, p1.y + offset, off1z));
			colors.Add (waveColor);
			float off2x = innerRadius * Mathf.Cos (theta);
			float off2z = innerRadius * Mathf.Sin (theta);
			p1 = FindProjectionOnTerrain (transform.TransformPoint(new Vector3 (off2x, 0.0f, off2z)));

			vertices.Add(new Vector3(off2x, p1.y + offset + GetNoise(off2x, off2z), off2z));
			colors.Add (waveColor);

			vertsVisible.Add (LOS);
			vertsVisible.Add (LOS);
		}

		mesh.vertices = (Vector3[])vertices.ToArray (typeof(Vector3));
		mesh.colors = (Color[])colors.ToArray (typeof(Color));

		ArrayList triangles = new ArrayList ();

		for (int i = vertsVisible.Count - 1; i >= 3; i-=2)
		{
			// i-3 and i-2 are the previous angle's outer and inner vertices, and i-1 and i are the
			// current ones; all four must be visible.
			if ((bool)vertsVisible [i] && (bool)vertsVisible [i - 1] && (bool)vertsVisible [i - 2] && (bool)vertsVisible [i - 3]) {
				triangles.Add (i - 2);
				triangles.Add (i - 1);
				triangles.Add (i - 3);
				triangles.Add (i - 1);
				triangles.Add (i - 2);
				triangles.Add (i);
				// These two repeat the first pair with reversed winding, so the ring shows from
				// both sides.
				triangles.Add (i - 3);
				triangles.Add (i - 1);
				triangles.Add (i - 2);
				triangles.Add (i);
				triangles.Add (i - 2);
				triangles.Add (i - 1);
			}
		}

		mesh.triangles = (int[])triangles.ToArray (typeof(int));

		mesh.RecalculateBounds ();
	}

	protected Vector3 FindProjectionOnTerrain(Vector3 pos)
	{
		if (terrain == null) {
			return pos;
		}
		// Returns the terrain height minus the object's world y, keeping world x and z.
		float h = terrain.SampleHeight (pos) - transform.position.y;
		return new Vector3 (pos.x, h, pos.z);
	}

	protected bool HasLOSToPropagator(Vector3 target, GameObject targetObject = null)
	{
		Collider[] objectCollider = null;
		if (targetObject != null) {
			objectCollider = targetObject.GetComponentsInChildren<Collider> ();
		}

		RaycastHit[] hits = Physics.RaycastAll (transform.position, target - transform.position, (target-transform.position).magnitude);

		for (int i = 0; i < hits.Length; ++i) {
			RaycastHit hit = hits [i];
			if (ToIgnore == hit.collider || hit.collider.gameObject == gameObject 
				|| (gameObject.transform.parent != null && hit.collider.gameObject == gameObject.transform.parent.gameObject))
				continue;

			// Players and terrain never block; other hits block unless they are among
			// targetObject's colliders, and no blocking hit means line of sight.
			if (hit.collider.tag != "Player" && hit.collider.gameObject.GetComponent<TerrainCollider> () == null)
			{
				if (objectCollider == null || !Array.Find (objectCollider, (element) => {
					return (element == hit.collider); }
				))
					return false;
			}
		}
		return true;
	}
}

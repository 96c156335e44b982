/*
 * Drives an aiming marker through global shader values: Update advances a frame clock over a
 * sprite sheet of collumns by rows and publishes the chosen cell's UV offset as _AimingTexOffset.
 * SetPosition snaps the marker to whole x and z units, lifts it to terrain or water level, marks
 * which mesh vertices sit over water and publishes _AimingImpactPos. SetScale and SetColor publish
 * radius and color the same way, and Play, Pause and Stop gate the clock. Being global shader
 * values, they hold whatever the most recent call from any instance set.
 */
using UnityEngine;

public class FakeAimingCircle : MonoBehaviour
{
	[Header("Basics")]
	[Tooltip("The number of collumns in the sprite sheet being sampled.")]
	public int collumns;

	[Tooltip("The number of rows in the sprite sheet being sampled.")]
	public int rows;

	[Tooltip("The playback speed, in frames per second.")]
	public float speed;

	[Header("Advanced")]
	[Tooltip("Skip the first x frames of the animation.")]
	public int skipFirst;

	[Tooltip("Skip the last x frames of the animation.")]
	public int skipLast;

	[Tooltip("Sample frames from the bottom instead of the top.")]
	public bool invertY;

	[Tooltip("Start this ratio through the animation [0-1]")]
	public float ratioStartOffset;

	public MeshRenderer Mesh;

	private MeshFilter _meshFilter;

	[System.NonSerialized]
	private Material _material;

	/// <summary>
	/// Playback position counted in frames past skipFirst, not in seconds.
	/// </summary>
	private float _time;

	private bool paused;

	private BlockyTerrain _terrain;

	private Vector3 _desiredPos = Vector3.zero;

	private Vector3 _impactPos = Vector3.zero;

	private WaterBlockReplacement _water;

	private Vector3 _lastPos = Vector3.zero;

	public int TotalFrames
	{
		get
		{
			return collumns * rows;
		}
	}

	public void ResetTime(float timeOffset)
	{
		_time = timeOffset;
		// Playable frame count; an offset wraps once into 0..frameCount, so an offset more than one cycle
		// out of range stays out of range.
		int frameCount = (collumns * rows) - (skipFirst + skipLast);
		if (_time > (float)frameCount)
		{
			_time -= frameCount;
			return;
		}
		if (_time < 0f)
		{
			_time += frameCount;
		}
	}

	private void Awake()
	{
		// Reading renderer.material and MeshFilter.mesh makes per-object copies, so the
		// sharedMaterial and sharedMesh writes in SetPosition change only this marker.
		Mesh.material = Mesh.material;
		_meshFilter = GetComponent<MeshFilter>();
		_meshFilter.mesh = _meshFilter.mesh;
		_material = Mesh.sharedMaterial;
	}

	private void Update()
	{
		int frameCount = (collumns * rows) - (skipFirst + skipLast);
		if (!paused)
		{
			// speed is in frames per second, so at speed 12 a 0.5 s frame adds 6 to _time.
			_time += Time.deltaTime * speed;
		}
		if (_time > (float)frameCount)
		{
			_time -= frameCount;
		}
		// ratioStartOffset shifts the phase by a share of the playable frames; 0.25 of 8 frames
		// adds 2, wrapping once past the end.
		float framePos = _time + ratioStartOffset * (float)frameCount;
		if (framePos > (float)frameCount)
		{
			framePos -= frameCount;
		}
		// Example: 4 columns, skipFirst 2, framePos 5.7 gives frame 7, row 1, column 3, offset (0.75,
		// 0.5) before the flip.
		int frameIndex = skipFirst + Mathf.FloorToInt(framePos);
		Vector2 cellSize = new Vector2(1f / (float)collumns, 1f / (float)rows);
		int row = frameIndex / collumns;
		int column = frameIndex % collumns;
		float offsetX = cellSize.x * (float)column;
		float offsetY = cellSize.y * (float)row;
		// UV v runs upward, so unless invertY is set row 0 maps to the top cell; with 2 rows, row
		// 1 flips from 0.5 to 0.
		if (!invertY)
		{
			offsetY = 1f - cellSize.y - offsetY;
		}
		Shader.SetGlobalVector("_AimingTexOffset", new Vector2(offsetX, offsetY));
	}

	private void OnEnable()
	{
	}

	public void SetPosition(Vector3 pos)
	{
		// x and z snap to whole units with a fixed 0.05 lift, while the impact point built below
		// follows pos exactly.
		_desiredPos = pos;
		_desiredPos.x = Mathf.Round(pos.x);
		_desiredPos.z = Mathf.Round(pos.z);
		_desiredPos.y = 0.05f;
		// A repeated pos with both scene objects cached returns before any work, so the transform
		// and the impact global keep their last values.
		if (_lastPos == pos && _terrain != null && _water != null)
		{
			return;
		}
		_lastPos = pos;
		if (_terrain == null)
		{
			_terrain = Object.FindObjectOfType<BlockyTerrain>();
		}
		if (_water == null)
		{
			_water = Object.FindObjectOfType<WaterBlockReplacement>();
		}
		_desiredPos.y += _terrain.transform.position.y;
		// With fake water the height comes from the water object's y; otherwise from the terrain's
		// WaterHeight.
		if (GameScene.CurrentHole.UsesFakeWater)
		{
			if (_water != null)
			{
				_impactPos = pos + new Vector3(0f, _water.transform.position.y + 0.05f, 0f);
				base.transform.position = _desiredPos + new Vector3(0f, _water.transform.position.y, 0f);
			}
			else
			{
				base.transform.position = _desiredPos;
			}
		}
		else
		{
			_impactPos = pos + new Vector3(0f, _terrain.WaterHeight + 0.05f, 0f);
			if (_terrain != null)
			{
				base.transform.position = _desiredPos + new Vector3(0f, _terrain.WaterHeight, 0f);
				Vector3[] vertices = _meshFilter.sharedMesh.vertices;
				Vector3[] normals = _meshFilter.sharedMesh.normals;
				Vector3 position = base.transform.position;
				// Stores, per vertex, whether the terrain reports water there in the normal's y
				// (+1 over water, -1 elsewhere); mesh.normals returns a copy, so the array is
				// written back afterwards.
				for (int i = 0; i < vertices.Length; i++)
				{
					if (BlockyTerrain.WaterAtPos(position + vertices[i]))
					{
						normals[i].y = 1f;
					}
					else
					{
						normals[i].y = -1f;
					}
				}
				_meshFilter.sharedMesh.normals = normals;
			}
			else
			{
				base.transform.position = _desiredPos;
			}
			if (_water != null)
			{
				// Copies wave texture, tiling, height and speed from the water renderer's
				// material, only when that material has _WaveTex.
				Material sharedMaterial = _water.Filter.GetComponent<MeshRenderer>().sharedMaterial;
				if (sharedMaterial.HasProperty("_WaveTex"))
				{
					_material.SetTextureScale("_WaveTex", sharedMaterial.GetTextureScale("_WaveTex"));
					_material.SetTexture("_WaveTex", sharedMaterial.GetTexture("_WaveTex"));
					_material.SetFloat("_WaveHeight", _water.WaveHeight);
					_material.SetFloat("_WaveSpeed", _water.WaveSpeed);
				}
			}
		}
		Shader.SetGlobalVector("_AimingImpactPos", _impactPos);
	}

	public void SetScale(float scale)
	{
		// Scale is treated as a diameter: 4 gives radius 2.
		Shader.SetGlobalFloat("_AimingTexRadius", scale * 0.5f);
	}

	public void SetColor(Color color)
	{
		Shader.SetGlobalColor("_AimingColor", color);
	}

	public void Play()
	{
		paused = false;
	}

	public void Pause()
	{
		paused = true;
	}

	public void Stop()
	{
		// Unlike Pause, rewinds to the first unskipped frame; ratioStartOffset still applies on
		// top.
		paused = true;
		_time = 0f;
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The terrain of a hole: a grid of one-unit TerrainBlocks, each a child object at local
/// (BlockX, 0, BlockZ) * TILE_SIZE with its own 48-vertex mesh, shared by its MeshFilter and its
/// MeshCollider on the Floor layer. A block may be split along a diagonal into two halves: the
/// second half is a child block of the first, and each half folds the part of its mesh that lies
/// beyond the diagonal onto it. When enabled, the terrain counts as waiting (NumTerrainsWaiting)
/// until its creation pass has run a frame later: a stripped terrain that no TerrainLoader
/// restored is loaded, the blocks are tied to the terrain, grass is added, and the blocks are
/// combined when CombineMeshesOnCreate is set.
/// </summary>
public class BlockyTerrain : MonoBehaviour
{
	// Mesh layout of a block. Surface vertex i (0 to 15) sits at column i % 4 and row i / 4, at
	// x = GridSteps[column] and z = GridSteps[row] (times TILE_SIZE): the inner rows and columns lie
	// a tenth in from the edges, so each edge has a narrow strip that smoothing bends to meet the
	// neighbours. Vertices 16 to 47 are the skirt, 8 per edge e (16 + e * 8 + slot): slots 0 to 3
	// stand at the bottom (SKIRT_BOTTOM) under Edges[e][slot], slots 4 to 7 repeat the surface
	// vertex Edges[e][slot - 4], so the skirt walls the block down from its surface edge. Edge e
	// runs from corner e to corner e + 1; the corners are (0,0), (1,0), (1,1) and (0,1).
	public const float TILE_SIZE = 1f;

	private static readonly float[] GridSteps = new float[4] { 0f, 0.1f, 0.9f, 1f };

	public static int[] Corners = new int[4] { 0, 3, 15, 12 };

	public static int[][] Edges = TerrainBlock.Edges;

	/// <summary>
	/// The surface vertex next to each corner, at (0.1,0.1), (0.9,0.1), (0.9,0.9) and (0.1,0.9);
	/// entry e also sits just inside the first inner vertex of edge e.
	/// </summary>
	public static int[] InnerCorners = new int[4] { 5, 6, 10, 9 };

	/// <summary>
	/// For each of the 48 vertices, the surface vertex it belongs to: itself for the surface, and
	/// the surface edge vertex above it for the skirt.
	/// </summary>
	public static int[] MapsToSurface = BuildMapsToSurface();

	/// <summary>
	/// Height of the water surface above a block's origin for a water object at its prefab height.
	/// Land never goes below 0.5, so water at this height lies just under the lowest ground.
	/// </summary>
	public const float BaseWaterHeight = 0.4f;

	private const float SKIRT_BOTTOM = 0f;
	private const float DEFAULT_HEIGHT = 1f;

	private const float FOLD_EPSILON = 0.0001f;
	private const int SURFACE_VERTS = 16;
	private const int VERTS_PER_BLOCK = 48;

	// Surface vertices on the diagonal x + z = 1 (halves with upper corner 0 or 2) and x = z
	// (upper corner 1 or 3), ordered by their z.
	private static readonly int[] AntiDiagonal = new int[4] { 3, 6, 9, 12 };
	private static readonly int[] MainDiagonal = new int[4] { 0, 5, 10, 15 };

	/// <summary>
	/// Terrains enabled and not yet through their creation pass. Grass, holes and menus wait for 0.
	/// </summary>
	public static int NumTerrainsWaiting;

	/// <summary>
	/// Raised once a terrain's creation pass is done, and again whenever CreateTerrain builds a new
	/// grid after that.
	/// </summary>
	public static event Action<BlockyTerrain> OnTerrainCreated;

	/// <summary>
	/// Raised when a terrain is destroyed, or switched off before it was created.
	/// </summary>
	public static event Action<BlockyTerrain> OnTerrainDestroyed;

	/// <summary>
	/// Raised when a terrain starts waiting for its creation pass.
	/// </summary>
	public static event Action<BlockyTerrain> OnTerrainEnabled;

	private static readonly List<BlockyTerrain> _enabledTerrains = new List<BlockyTerrain>();

	public TerrainConfig TerrainConfig;

	[Header("Data")]
	[Tooltip("Water surface height above the terrain's origin")]
	public float WaterHeight = BaseWaterHeight;
	public int TileWidth = 32;
	public int TileHeight = 32;
	[Tooltip("Playable block range; at run time trees are only loaded for blocks inside it")]
	public int MinX;
	public int MaxX;
	public int MinZ;
	public int MaxZ;
	[Tooltip("Saved terrain data for a terrain whose blocks were stripped from the scene")]
	public TextAsset StrippedTerrainData;
	public bool STRIPPED;
	[NonSerialized]
	public bool MadeChangesSinceSave;
	[Tooltip("Player terrain file the in-game editor's Reset goes back to")]
	public string OriginalTerrainSource;
	public bool HasShaderBubbleCollisions = true;
	[Tooltip("Combine the blocks into one mesh per material and one collider per tile when created")]
	public bool CombineMeshesOnCreate;

	[Header("Painting")]
	public TerrainTile.ETileType PaintTileFilter = TerrainTile.ETileType.None;
	public bool SmoothPaint = true;
	public float PaintTargetHeight = DEFAULT_HEIGHT;
	public int PaintTargetLayer;
	public int PaintTexIndex;
	public bool UsePaintPatterns;
	public int PaintPatternIndex = -1;
	public bool FilterTexturePainting;
	public bool UseHeightLayerFilter;
	public int HeightLayerFilter;

	[Header("Trees")]
	public int PaintTreeIndex;
	public bool DeleteSelectedTreeTypeOnly;
	public float TreesPerTile = 1f;
	public int MinTilesBetweenTrees;
	[Range(0f, 1f)]
	public float TreeRandomness = 0.5f;
	public bool RandomTreeRotations = true;
	public float TreeScaleVariationHoriz;
	public float TreeScaleVariationVert;
	public float DefaultScale = 1f;
	public bool UseUniformScaleVariation = true;

	/// <summary>
	/// True from the moment the terrain is enabled until its creation pass is done.
	/// </summary>
	public bool TerrainBeingCreated { get; private set; }

	private bool _created;
	private bool _waiting;
	private bool _grassAdded;
	private bool _grassVisible = true;

	private Dictionary<IntPoint, TerrainBlock> _blockLocs;
	private bool _blockLocsDirty = true;

	private bool _boundsValid;
	private Vector3 _boundsLocalMin;
	private Vector3 _boundsLocalMax;

	private readonly HashSet<TerrainBlock> _combinedBlocks = new HashSet<TerrainBlock>();
	private readonly List<GameObject> _combinedObjects = new List<GameObject>();
	private readonly List<GameObject> _grassObjects = new List<GameObject>();
	private readonly List<GrassPointCloudRenderer> _grassPrefabs = new List<GrassPointCloudRenderer>();
	private readonly Dictionary<SurfaceData, ParticleGroup> _impactFX = new Dictionary<SurfaceData, ParticleGroup>();
	private readonly Dictionary<SurfaceData, ParticleSystem> _shootFX = new Dictionary<SurfaceData, ParticleSystem>();

	private void Awake()
	{
		EnsureConfig();
	}

	/// <summary>
	/// An unset TerrainConfig is taken from a parent, or else from the scene. Also run before a
	/// grid is built, since a TerrainLoader may load the terrain before its Awake.
	/// </summary>
	private void EnsureConfig()
	{
		if (TerrainConfig == null)
		{
			TerrainConfig = GetComponentInParent<TerrainConfig>();
		}
		if (TerrainConfig == null)
		{
			TerrainConfig = FindObjectOfType<TerrainConfig>();
		}
	}

	private void OnEnable()
	{
		if (!_enabledTerrains.Contains(this))
		{
			_enabledTerrains.Add(this);
		}
		if (_created || _waiting)
		{
			return;
		}
		_waiting = true;
		NumTerrainsWaiting++;
		TerrainBeingCreated = true;
		if (OnTerrainEnabled != null)
		{
			OnTerrainEnabled(this);
		}
		StartCoroutine(CreationPass());
	}

	private void OnDisable()
	{
		_enabledTerrains.Remove(this);
		// Switched off before it was created: the creation pass stopped with it, so it no longer
		// holds up those waiting. It starts again when the terrain is switched on.
		if (_waiting)
		{
			StopWaiting();
			TerrainBeingCreated = false;
			if (OnTerrainDestroyed != null)
			{
				OnTerrainDestroyed(this);
			}
		}
	}

	private void OnDestroy()
	{
		_enabledTerrains.Remove(this);
		StopWaiting();
		for (int i = 0; i < _grassPrefabs.Count; i++)
		{
			GrassPointCloudRenderer.UnregisterGrass(_grassPrefabs[i], this);
		}
		_grassPrefabs.Clear();
		if (OnTerrainDestroyed != null)
		{
			OnTerrainDestroyed(this);
		}
	}

	private void StopWaiting()
	{
		if (_waiting)
		{
			_waiting = false;
			NumTerrainsWaiting = Mathf.Max(0, NumTerrainsWaiting - 1);
		}
	}

	/// <summary>
	/// Runs a frame after the terrain is enabled, once every loader's Awake has restored its data.
	/// </summary>
	private IEnumerator CreationPass()
	{
		yield return null;

		// A stripped terrain that no TerrainLoader restored loads its own data.
		if (STRIPPED && StrippedTerrainData != null)
		{
			TerrainHelper.LoadDevTerrain(this, new List<TerrainBlock>(), new Dictionary<IntPoint, TerrainBlock>());
			STRIPPED = false;
			MadeChangesSinceSave = false;
		}

		TerrainBlock[] blocks = GetComponentsInChildren<TerrainBlock>();
		for (int i = 0; i < blocks.Length; i++)
		{
			TerrainBlock block = blocks[i];
			if (block == null || _combinedBlocks.Contains(block))
			{
				continue;
			}
			block.Terrain = this;
			if (block.Config == null)
			{
				block.Config = TerrainConfig;
			}
			if (block.MeshHits != null && block.Filter != null && block.MeshHits.sharedMesh == null)
			{
				block.MeshHits.sharedMesh = block.Filter.sharedMesh;
			}
		}
		Dictionary<IntPoint, TerrainBlock> blockLocs = BuildBlockLocs(blocks);
		_blockLocs = blockLocs;
		_blockLocsDirty = false;
		RecalculateBounds();

		if (!_grassAdded)
		{
			yield return AddGrass(blocks, blockLocs);
		}

		if (CombineMeshesOnCreate && _combinedObjects.Count == 0)
		{
			GenerateCombinedTerrainMeshes(GetComponentsInChildren<TerrainBlock>(), true, blockLocs, false);
		}

		_created = true;
		StopWaiting();
		TerrainBeingCreated = false;
		if (OnTerrainCreated != null)
		{
			OnTerrainCreated(this);
		}
	}

	// ---------------- grid ----------------

	/// <summary>
	/// Destroys every block (with its trees, water and split half), the combined meshes and the
	/// grass of this terrain, at once so a new grid can be built straight after. Level props stay.
	/// </summary>
	public void DestroyTerrain()
	{
		List<GameObject> toDestroy = new List<GameObject>();
		foreach (Transform child in transform)
		{
			if (child.GetComponent<TerrainBlock>() != null || child.GetComponent<TerrainProp>() != null)
			{
				toDestroy.Add(child.gameObject);
			}
		}
		toDestroy.AddRange(_combinedObjects);
		toDestroy.AddRange(_grassObjects);
		for (int i = 0; i < toDestroy.Count; i++)
		{
			if (toDestroy[i] != null)
			{
				DestroyImmediate(toDestroy[i]);
			}
		}
		_combinedObjects.Clear();
		_combinedBlocks.Clear();
		_grassObjects.Clear();
		_grassAdded = false;
		_blockLocs = null;
		_blockLocsDirty = true;
		_boundsValid = false;
	}

	/// <summary>
	/// Builds a flat grid of new blocks for the block coordinates from min (inclusive) to
	/// maxExclusive, at DEFAULT_HEIGHT with the first grass tile. An unset playable range
	/// (MinX..MaxZ all 0) is set to the new grid. autoCenter is accepted for the callers; no
	/// behaviour of it could be worked out from them, so it changes nothing.
	/// </summary>
	public void CreateTerrain(Vector2 min, Vector2 maxExclusive, bool autoCenter)
	{
		int x0 = Mathf.RoundToInt(min.x);
		int z0 = Mathf.RoundToInt(min.y);
		int x1 = Mathf.RoundToInt(maxExclusive.x);
		int z1 = Mathf.RoundToInt(maxExclusive.y);
		EnsureConfig();
		int tileIndex = GetDefaultTileIndex();
		bool canUpdateSurface = TerrainConfig != null && TerrainConfig.TerrainTiles.Count > 0;
		for (int z = z0; z < z1; z++)
		{
			for (int x = x0; x < x1; x++)
			{
				TerrainBlock block = CreateBlockObject(x, z, transform, null);
				block.TileIndex = tileIndex;
				if (canUpdateSurface)
				{
					block.UpdateSurface();
				}
			}
		}
		if (MinX == 0 && MaxX == 0 && MinZ == 0 && MaxZ == 0 && x1 > x0 && z1 > z0)
		{
			MinX = x0;
			MaxX = x1 - 1;
			MinZ = z0;
			MaxZ = z1 - 1;
		}
		_blockLocsDirty = true;
		_boundsValid = false;
		MadeChangesSinceSave = true;
		if (_created && OnTerrainCreated != null)
		{
			OnTerrainCreated(this);
		}
	}

	/// <summary>
	/// One entry per block coordinate. Where a block is split, the first half (the parent) is the
	/// entry; its OtherSplitBlock leads to the second half. Combined meshes are left out.
	/// </summary>
	public Dictionary<IntPoint, TerrainBlock> BuildBlockLocs(TerrainBlock[] blocks)
	{
		Dictionary<IntPoint, TerrainBlock> blockLocs = new Dictionary<IntPoint, TerrainBlock>();
		if (blocks == null)
		{
			return blockLocs;
		}
		for (int i = 0; i < blocks.Length; i++)
		{
			TerrainBlock block = blocks[i];
			if (block == null || _combinedBlocks.Contains(block))
			{
				continue;
			}
			IntPoint key = new IntPoint(block.BlockX, block.BlockZ);
			TerrainBlock existing;
			if (!blockLocs.TryGetValue(key, out existing) || existing == null || (existing.IsSplitChild() && !block.IsSplitChild()))
			{
				blockLocs[key] = block;
			}
		}
		return blockLocs;
	}

	/// <summary>
	/// The XZ area covered by the blocks, in world space; the rect's y is world z.
	/// </summary>
	public Rect GetBounds()
	{
		if (!_boundsValid)
		{
			RecalculateBounds();
		}
		if (!_boundsValid)
		{
			Vector3 pos = transform.position;
			return new Rect(pos.x, pos.z, 0f, 0f);
		}
		Vector3 a = transform.TransformPoint(_boundsLocalMin);
		Vector3 b = transform.TransformPoint(_boundsLocalMax);
		float xMin = Mathf.Min(a.x, b.x);
		float zMin = Mathf.Min(a.z, b.z);
		return new Rect(xMin, zMin, Mathf.Max(a.x, b.x) - xMin, Mathf.Max(a.z, b.z) - zMin);
	}

	private void RecalculateBounds()
	{
		TerrainBlock[] blocks = GetComponentsInChildren<TerrainBlock>(true);
		bool any = false;
		Vector3 min = Vector3.zero;
		Vector3 max = Vector3.zero;
		for (int i = 0; i < blocks.Length; i++)
		{
			TerrainBlock block = blocks[i];
			if (block == null || _combinedBlocks.Contains(block))
			{
				continue;
			}
			Vector3 c0 = transform.InverseTransformPoint(block.transform.position);
			Vector3 c1 = transform.InverseTransformPoint(block.transform.TransformPoint(new Vector3(TILE_SIZE, 0f, TILE_SIZE)));
			Vector3 lo = Vector3.Min(c0, c1);
			Vector3 hi = Vector3.Max(c0, c1);
			min = any ? Vector3.Min(min, lo) : lo;
			max = any ? Vector3.Max(max, hi) : hi;
			any = true;
		}
		_boundsValid = any;
		_boundsLocalMin = new Vector3(min.x, 0f, min.z);
		_boundsLocalMax = new Vector3(max.x, 0f, max.z);
	}

	/// <summary>
	/// World height of this terrain's ground under pos (its highest block surface there), the
	/// water surface over water, or the terrain's own height off the grid.
	/// </summary>
	public float SampleHeight(Vector3 pos)
	{
		float top = transform.position.y;
		Vector3 origin = new Vector3(pos.x, top + 1000f, pos.z);
		RaycastHit[] hits = Physics.RaycastAll(origin, Vector3.down, 2000f);
		bool found = false;
		float best = 0f;
		for (int i = 0; i < hits.Length; i++)
		{
			Collider collider = hits[i].collider;
			if (collider == null || collider.isTrigger || !collider.transform.IsChildOf(transform) || collider.GetComponent<TerrainBlock>() == null)
			{
				continue;
			}
			if (!found || hits[i].point.y > best)
			{
				best = hits[i].point.y;
				found = true;
			}
		}
		if (found)
		{
			return best;
		}
		if (WaterAtLocalPos(transform.InverseTransformPoint(pos)))
		{
			return top + WaterHeight;
		}
		return top;
	}

	/// <summary>
	/// True when a block (or split half) of water lies under pos on any enabled terrain.
	/// </summary>
	public static bool WaterAtPos(Vector3 pos)
	{
		for (int i = 0; i < _enabledTerrains.Count; i++)
		{
			BlockyTerrain terrain = _enabledTerrains[i];
			if (terrain != null && terrain.WaterAtLocalPos(terrain.transform.InverseTransformPoint(pos)))
			{
				return true;
			}
		}
		return false;
	}

	private bool WaterAtLocalPos(Vector3 local)
	{
		int x = Mathf.FloorToInt(local.x / TILE_SIZE);
		int z = Mathf.FloorToInt(local.z / TILE_SIZE);
		TerrainBlock block = FindBlock(new IntPoint(x, z));
		if (block == null)
		{
			return false;
		}
		Vector3 inBlock = new Vector3(local.x - x * TILE_SIZE, 0f, local.z - z * TILE_SIZE);
		if (block.IsSplit && block.OtherSplitBlock != null && FoldSide(inBlock, block.SplitUpperCorner) > 0f)
		{
			block = block.OtherSplitBlock;
		}
		return block.IsWater;
	}

	private TerrainBlock FindBlock(IntPoint point)
	{
		for (int attempt = 0; attempt < 2; attempt++)
		{
			if (_blockLocs == null || _blockLocsDirty)
			{
				_blockLocs = BuildBlockLocs(GetComponentsInChildren<TerrainBlock>(true));
				_blockLocsDirty = false;
			}
			TerrainBlock block;
			if (!_blockLocs.TryGetValue(point, out block))
			{
				return null;
			}
			if (block != null)
			{
				return block;
			}
			// The block was destroyed behind our back: look again.
			_blockLocsDirty = true;
		}
		return null;
	}

	// ---------------- split and merge ----------------

	/// <summary>
	/// Splits block on a diagonal and returns the new half: a child block holding the triangle at
	/// upperCorner with tile splitTileIndex and pattern splitPatternIndex, while block keeps the
	/// opposite triangle (its SplitUpperCorner becomes upperCorner + 2). A block already split is
	/// merged first. Unless managed (a split restored from saved data), TerrainHelper.OnBlockSplit
	/// is raised. With autoMergeWeights a split whose tile and pattern equal the block's own is not
	/// made, since the halves would merge straight back; the block is returned instead.
	/// </summary>
	public static TerrainBlock CreateSplitBlock(TerrainBlock block, int upperCorner, BlockyTerrain terrain, int splitTileIndex, int splitPatternIndex, bool managed = false, bool autoMergeWeights = false)
	{
		if (block == null)
		{
			return null;
		}
		if (terrain == null)
		{
			terrain = block.Terrain != null ? block.Terrain : block.GetComponentInParent<BlockyTerrain>();
		}
		terrain.EnsureConfig();
		if (block.IsSplit)
		{
			block = block.IsSplitChild() ? terrain.MergeBlocks(block.OtherSplitBlock, block) : terrain.MergeBlocks(block, block.OtherSplitBlock);
		}
		if (autoMergeWeights && splitTileIndex == block.TileIndex && splitPatternIndex == block.PatternIndex)
		{
			return block;
		}
		upperCorner = ((upperCorner % 4) + 4) % 4;

		TerrainBlock split = terrain.CreateBlockObject(block.BlockX, block.BlockZ, block.transform, block.Filter.sharedMesh.vertices);
		split.name = block.name + "_Split";
		split.gameObject.layer = block.gameObject.layer;
		split.TileIndex = splitTileIndex;
		split.PatternIndex = splitPatternIndex;
		split.HeightLayer = block.HeightLayer;
		split.FlowDir = block.FlowDir;
		split.IsLocked = block.IsLocked;
		split.SplitUpperCorner = upperCorner;
		block.SplitUpperCorner = TerrainBlock.IncCorner(upperCorner, 2);
		split.OtherSplitBlock = block;
		block.OtherSplitBlock = split;
		FoldBlock(block);
		FoldBlock(split);

		// Trees standing in the new half move to it.
		for (int i = block.Trees.Count - 1; i >= 0; i--)
		{
			TerrainProp tree = block.Trees[i];
			if (tree == null)
			{
				continue;
			}
			Vector3 inBlock = block.transform.InverseTransformPoint(tree.transform.position);
			if (FoldSide(inBlock, block.SplitUpperCorner) > 0f)
			{
				block.Trees.RemoveAt(i);
				split.Trees.Add(tree);
				tree.Block = split;
				tree.transform.SetParent(split.transform, true);
			}
		}

		if (terrain.TerrainConfig != null && terrain.TerrainConfig.TerrainTiles.Count > 0)
		{
			split.UpdateSurface();
		}
		terrain._blockLocsDirty = true;
		if (!managed && TerrainHelper.OnBlockSplit != null)
		{
			TerrainHelper.OnBlockSplit(terrain, block, split);
		}
		return split;
	}

	/// <summary>
	/// Joins the two halves of a split block into parent, which keeps its tile and takes each
	/// surface height from the half that holds that vertex. child is destroyed at once after
	/// handing its trees over; if parent was the lower object in the hierarchy it moves up to
	/// child's place first. Returns parent.
	/// </summary>
	public TerrainBlock MergeBlocks(TerrainBlock parent, TerrainBlock child)
	{
		if (parent == null)
		{
			return child;
		}
		if (child == null || child == parent)
		{
			return parent;
		}
		int parentCorner = parent.IsSplit ? parent.SplitUpperCorner : -1;
		int childCorner = child.IsSplit ? child.SplitUpperCorner : -1;
		Vector3[] parentVerts = parent.Filter.sharedMesh.vertices;
		Vector3[] childVerts = child.Filter.sharedMesh.vertices;
		Vector3[] verts = new Vector3[VERTS_PER_BLOCK];
		for (int i = 0; i < SURFACE_VERTS; i++)
		{
			Vector3 grid = GridPoint(i);
			bool parentHolds = parentCorner < 0 || FoldSide(grid, parentCorner) <= FOLD_EPSILON;
			bool childHolds = childCorner < 0 || FoldSide(grid, childCorner) <= FOLD_EPSILON;
			float y = (!parentHolds && childHolds) ? childVerts[i].y : parentVerts[i].y;
			verts[i] = new Vector3(grid.x, y, grid.z);
		}
		WriteSkirt(verts, -1);

		if (parent.transform.parent == child.transform)
		{
			parent.transform.SetParent(child.transform.parent, true);
		}
		for (int i = 0; i < child.Trees.Count; i++)
		{
			TerrainProp tree = child.Trees[i];
			if (tree == null)
			{
				continue;
			}
			tree.Block = parent;
			tree.transform.SetParent(parent.transform, true);
			parent.Trees.Add(tree);
		}
		child.Trees.Clear();
		parent.OtherSplitBlock = null;
		child.OtherSplitBlock = null;
		DestroyImmediate(child.gameObject);

		ApplyMesh(parent, verts, BuildTriangles(-1));
		_blockLocsDirty = true;
		return parent;
	}

	// ---------------- combined meshes ----------------

	/// <summary>
	/// Replaces the land blocks by combined children: one mesh per material ("Mesh_...", drawn
	/// only) and one collider per tile and layer ("Hits_...", a TerrainBlock carrying the tile, so
	/// the ball still finds its surface). Trees move up to the terrain. The combined blocks are
	/// destroyed when destroyBlocks is set, otherwise only switched off so they can come back.
	/// Water, hidden and fake blocks, and a block whose other half is one of those, stay as they
	/// are. addGrass adds the grass first, from blockLocs (built here when null).
	/// </summary>
	public void GenerateCombinedTerrainMeshes(TerrainBlock[] blocks, bool destroyBlocks, Dictionary<IntPoint, TerrainBlock> blockLocs, bool addGrass)
	{
		if (blocks == null)
		{
			blocks = GetComponentsInChildren<TerrainBlock>();
		}
		if (blockLocs == null)
		{
			blockLocs = BuildBlockLocs(blocks);
		}
		// Measured while every block is still there.
		if (!_boundsValid)
		{
			RecalculateBounds();
		}
		if (addGrass && !_grassAdded)
		{
			IEnumerator grass = AddGrass(blocks, blockLocs);
			while (grass.MoveNext())
			{
			}
		}

		Dictionary<Material, MeshBuilder> drawn = new Dictionary<Material, MeshBuilder>();
		Dictionary<long, MeshBuilder> hits = new Dictionary<long, MeshBuilder>();
		List<TerrainBlock> combined = new List<TerrainBlock>();
		Matrix4x4 worldToTerrain = transform.worldToLocalMatrix;
		for (int i = 0; i < blocks.Length; i++)
		{
			TerrainBlock block = blocks[i];
			if (!CanCombine(block))
			{
				continue;
			}
			Mesh mesh = block.Filter.sharedMesh;
			Matrix4x4 toTerrain = worldToTerrain * block.transform.localToWorldMatrix;
			if (block.Renderer != null && block.Renderer.enabled)
			{
				Material material = block.Renderer.sharedMaterial;
				MeshBuilder builder;
				if (material != null)
				{
					if (!drawn.TryGetValue(material, out builder))
					{
						builder = new MeshBuilder();
						drawn[material] = builder;
					}
					builder.Add(mesh, toTerrain);
				}
			}
			if (block.MeshHits != null && block.MeshHits.enabled)
			{
				long key = ((long)block.TileIndex << 32) | (uint)block.gameObject.layer;
				MeshBuilder builder;
				if (!hits.TryGetValue(key, out builder))
				{
					builder = new MeshBuilder();
					builder.TileIndex = block.TileIndex;
					builder.Layer = block.gameObject.layer;
					builder.SurfaceType = block.SurfaceType;
					hits[key] = builder;
				}
				builder.Add(mesh, toTerrain);
			}
			combined.Add(block);
		}
		if (combined.Count == 0)
		{
			return;
		}

		foreach (KeyValuePair<Material, MeshBuilder> pair in drawn)
		{
			GameObject go = new GameObject("Mesh_" + pair.Key.name);
			go.transform.SetParent(transform, false);
			go.AddComponent<MeshFilter>().sharedMesh = pair.Value.Build(go.name);
			go.AddComponent<MeshRenderer>().sharedMaterial = pair.Key;
			_combinedObjects.Add(go);
		}
		foreach (KeyValuePair<long, MeshBuilder> pair in hits)
		{
			MeshBuilder builder = pair.Value;
			GameObject go = new GameObject("Hits_" + builder.TileIndex + "_" + LayerMask.LayerToName(builder.Layer));
			go.layer = builder.Layer;
			go.transform.SetParent(transform, false);
			Mesh mesh = builder.Build(go.name);
			MeshFilter filter = go.AddComponent<MeshFilter>();
			filter.sharedMesh = mesh;
			MeshCollider collider = go.AddComponent<MeshCollider>();
			collider.sharedMesh = mesh;
			SurfaceData surface = TerrainConfig != null ? TerrainConfig.GetSurfaceDataFromIndex(builder.TileIndex) : null;
			collider.sharedMaterial = surface != null ? surface.Material : null;
			TerrainBlock block = go.AddComponent<TerrainBlock>();
			block.Config = TerrainConfig;
			block.Filter = filter;
			block.MeshHits = collider;
			block.TileIndex = builder.TileIndex;
			block.SurfaceType = builder.SurfaceType;
			block.Terrain = this;
			block.BlockX = int.MinValue;
			block.BlockZ = int.MinValue;
			_combinedBlocks.Add(block);
			_combinedObjects.Add(go);
		}

		for (int i = 0; i < combined.Count; i++)
		{
			TerrainProp[] props = combined[i].GetComponentsInChildren<TerrainProp>(true);
			for (int p = 0; p < props.Length; p++)
			{
				if (props[p].Block != null)
				{
					props[p].transform.SetParent(transform, true);
				}
			}
		}
		for (int i = 0; i < combined.Count; i++)
		{
			if (destroyBlocks)
			{
				Destroy(combined[i].gameObject);
			}
			else
			{
				combined[i].gameObject.SetActive(false);
			}
		}
		_blockLocsDirty = true;
	}

	private bool CanCombine(TerrainBlock block)
	{
		if (block == null || _combinedBlocks.Contains(block) || !block.gameObject.activeInHierarchy || !block.IsLandBlock)
		{
			return false;
		}
		if (block.Filter == null || block.Filter.sharedMesh == null)
		{
			return false;
		}
		// Switching off a first half would hide a second half that is not combined.
		if (block.IsSplitParent() && !block.OtherSplitBlock.IsLandBlock)
		{
			return false;
		}
		return block.Water == null && block.HiddenBlock == null && block.FakeBlock == null;
	}

	private class MeshBuilder
	{
		public int TileIndex;
		public int Layer;
		public TerrainTile.ETileType SurfaceType;
		private readonly List<Vector3> _verts = new List<Vector3>();
		private readonly List<Vector2> _uvs = new List<Vector2>();
		private readonly List<int> _tris = new List<int>();

		public void Add(Mesh mesh, Matrix4x4 toTerrain)
		{
			int start = _verts.Count;
			Vector3[] verts = mesh.vertices;
			Vector2[] uvs = mesh.uv;
			for (int i = 0; i < verts.Length; i++)
			{
				_verts.Add(toTerrain.MultiplyPoint3x4(verts[i]));
				_uvs.Add(uvs != null && i < uvs.Length ? uvs[i] : Vector2.zero);
			}
			int[] tris = mesh.triangles;
			for (int i = 0; i < tris.Length; i++)
			{
				_tris.Add(start + tris[i]);
			}
		}

		public Mesh Build(string name)
		{
			Mesh mesh = new Mesh();
			mesh.name = name;
			if (_verts.Count > 65000)
			{
				mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
			}
			mesh.vertices = _verts.ToArray();
			mesh.uv = _uvs.ToArray();
			mesh.triangles = _tris.ToArray();
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			return mesh;
		}
	}

	// ---------------- grass and effects ----------------

	/// <summary>
	/// Shows or hides the grass of this terrain (its grass particles and point clouds). Point
	/// clouds also stay hidden while grass is off in the options.
	/// </summary>
	public void SetGrassVisibility(bool visible)
	{
		_grassVisible = visible;
		for (int i = 0; i < _grassObjects.Count; i++)
		{
			GameObject grass = _grassObjects[i];
			if (grass == null)
			{
				continue;
			}
			bool show = visible;
			if (grass.GetComponent<GrassPointCloudRenderer>() != null)
			{
				show = visible && GameData.UseGrass;
			}
			if (grass.activeSelf != show)
			{
				grass.SetActive(show);
			}
		}
	}

	/// <summary>
	/// Grass for the land blocks whose surface CanSpawnGrass: a point cloud per grass prefab
	/// (the tile's override, or the surface's), and the surface's grass particles, emitted by each
	/// block into one particle system per surface.
	/// </summary>
	private IEnumerator AddGrass(TerrainBlock[] blocks, Dictionary<IntPoint, TerrainBlock> blockLocs)
	{
		if (TerrainConfig == null)
		{
			yield break;
		}
		_grassAdded = true;
		Transform mainLight = null;
		if (MainLightSource.Instance != null)
		{
			mainLight = MainLightSource.Instance.transform;
		}
		else if (RenderSettings.sun != null)
		{
			mainLight = RenderSettings.sun.transform;
		}
		Vector3 mainLightPos = mainLight != null ? mainLight.position : Vector3.zero;
		Dictionary<SurfaceData, ParticleSystem> particles = new Dictionary<SurfaceData, ParticleSystem>();
		int emitted = 0;
		for (int i = 0; i < blocks.Length; i++)
		{
			TerrainBlock block = blocks[i];
			if (block == null || _combinedBlocks.Contains(block) || !block.IsLandBlock)
			{
				continue;
			}
			if (block.TileIndex < 0 || block.TileIndex >= TerrainConfig.TerrainTiles.Count)
			{
				continue;
			}
			TerrainTile tile = TerrainConfig.TerrainTiles[block.TileIndex];
			SurfaceData surface = tile != null ? tile.SurfaceData : null;
			if (surface == null || !surface.CanSpawnGrass)
			{
				continue;
			}
			GrassPointCloudRenderer cloud = tile.GrassPrefabOverride != null ? tile.GrassPrefabOverride : surface.GrassPrefab;
			if (cloud != null && !_grassPrefabs.Contains(cloud))
			{
				_grassPrefabs.Add(cloud);
				GrassPointCloudRenderer grass = GrassPointCloudRenderer.SpawnForTerrain(cloud, this, TerrainConfig, true);
				if (grass != null)
				{
					_grassObjects.Add(grass.gameObject);
				}
			}
			if (surface.GrassParticles == null)
			{
				continue;
			}
			ParticleSystem system;
			if (!particles.TryGetValue(surface, out system))
			{
				system = Instantiate(surface.GrassParticles, transform);
				system.name = "GrassParticles_" + surface.name;
				if (system.GetComponent<TerrainParticles>() == null)
				{
					system.gameObject.AddComponent<TerrainParticles>();
				}
				particles[surface] = system;
				_grassObjects.Add(system.gameObject);
			}
			block.AddGrassParticles(system, null, surface, mainLight, mainLightPos, blockLocs);
			// Spread over frames: each block casts a few rays per particle.
			if (++emitted % 100 == 0)
			{
				yield return null;
			}
		}
		SetGrassVisibility(_grassVisible);
	}

	/// <summary>
	/// This terrain's impact effect for the tile's surface, made once from SurfaceData.ImpactFX
	/// and left switched off for the caller to place and start. Null when the surface has none.
	/// </summary>
	public ParticleGroup GetImpactFxForSurface(int tileIndex)
	{
		SurfaceData surface = TerrainConfig != null ? TerrainConfig.GetSurfaceDataFromIndex(tileIndex) : null;
		if (surface == null || surface.ImpactFX == null)
		{
			return null;
		}
		ParticleGroup fx;
		if (_impactFX.TryGetValue(surface, out fx) && fx != null)
		{
			return fx;
		}
		// Made under a switched-off holder so it does not play on creation, then moved out.
		GameObject holder = new GameObject("FXHolder");
		holder.SetActive(false);
		fx = Instantiate(surface.ImpactFX, holder.transform);
		fx.name = "ImpactFX_" + surface.name;
		fx.gameObject.SetActive(false);
		fx.transform.SetParent(transform, true);
		Destroy(holder);
		_impactFX[surface] = fx;
		return fx;
	}

	/// <summary>
	/// This terrain's shot effect for the tile's surface, made once from SurfaceData.ShootFX for
	/// the caller to place and play. Null when the surface has none.
	/// </summary>
	public ParticleSystem GetShootFxForSurface(int tileIndex)
	{
		SurfaceData surface = TerrainConfig != null ? TerrainConfig.GetSurfaceDataFromIndex(tileIndex) : null;
		if (surface == null || surface.ShootFX == null)
		{
			return null;
		}
		ParticleSystem fx;
		if (_shootFX.TryGetValue(surface, out fx) && fx != null)
		{
			return fx;
		}
		fx = Instantiate(surface.ShootFX, transform);
		fx.name = "ShootFX_" + surface.name;
		fx.Stop();
		_shootFX[surface] = fx;
		return fx;
	}

	// ---------------- block meshes ----------------

	/// <summary>
	/// A new block object under parent: at its grid place under the terrain, or on top of its
	/// first half under a block. Its mesh is flat at DEFAULT_HEIGHT, or takes the given vertices'
	/// heights.
	/// </summary>
	private TerrainBlock CreateBlockObject(int x, int z, Transform parent, Vector3[] heightsFrom)
	{
		GameObject go = new GameObject("Block_" + x + "_" + z);
		int floor = LayerMask.NameToLayer("Floor");
		go.layer = floor >= 0 ? floor : 0;
		go.transform.SetParent(parent, false);
		go.transform.localPosition = parent == transform ? new Vector3(x * TILE_SIZE, 0f, z * TILE_SIZE) : Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;

		MeshFilter filter = go.AddComponent<MeshFilter>();
		MeshRenderer renderer = go.AddComponent<MeshRenderer>();
		MeshCollider collider = go.AddComponent<MeshCollider>();
		Mesh mesh = BuildBlockMesh(heightsFrom);
		mesh.name = go.name;
		filter.sharedMesh = mesh;
		collider.sharedMesh = mesh;
		renderer.sharedMaterial = TerrainConfig != null ? TerrainConfig.Material : null;

		TerrainBlock block = go.AddComponent<TerrainBlock>();
		block.Config = TerrainConfig;
		block.Filter = filter;
		block.MeshHits = collider;
		block.Renderer = renderer;
		block.BlockX = x;
		block.BlockZ = z;
		block.Terrain = this;
		_blockLocsDirty = true;
		return block;
	}

	private int GetDefaultTileIndex()
	{
		if (TerrainConfig == null)
		{
			return 0;
		}
		List<TerrainTile> tiles = TerrainConfig.TerrainTiles;
		for (int i = 0; i < tiles.Count; i++)
		{
			if (tiles[i] != null && !tiles[i].Unused && tiles[i].TileType == TerrainTile.ETileType.Grass)
			{
				return i;
			}
		}
		for (int i = 0; i < tiles.Count; i++)
		{
			if (tiles[i] != null && !tiles[i].Unused)
			{
				return i;
			}
		}
		return 0;
	}

	private static int[] BuildMapsToSurface()
	{
		int[] map = new int[VERTS_PER_BLOCK];
		for (int i = 0; i < SURFACE_VERTS; i++)
		{
			map[i] = i;
		}
		for (int e = 0; e < 4; e++)
		{
			for (int slot = 0; slot < 8; slot++)
			{
				map[SURFACE_VERTS + e * 8 + slot] = TerrainBlock.Edges[e][slot % 4];
			}
		}
		return map;
	}

	private static Vector3 GridPoint(int surfaceIndex)
	{
		return new Vector3(GridSteps[surfaceIndex % 4] * TILE_SIZE, 0f, GridSteps[surfaceIndex / 4] * TILE_SIZE);
	}

	/// <summary>
	/// Signed distance (in tile units, times a constant) of a point inside a block from the
	/// diagonal of a half with the given upper corner: negative on the half's own side, positive
	/// on the side it folds away.
	/// </summary>
	private static float FoldSide(Vector3 p, int upperCorner)
	{
		float x = p.x / TILE_SIZE;
		float z = p.z / TILE_SIZE;
		switch (upperCorner)
		{
			case 0:
				return x + z - 1f;
			case 1:
				return z - x;
			case 2:
				return 1f - x - z;
			default:
				return x - z;
		}
	}

	/// <summary>
	/// The point moved straight onto the half's diagonal.
	/// </summary>
	private static Vector3 ProjectOntoDiagonal(Vector3 p, int upperCorner)
	{
		if (upperCorner == 0 || upperCorner == 2)
		{
			float shift = (p.x + p.z - TILE_SIZE) * 0.5f;
			return new Vector3(p.x - shift, p.y, p.z - shift);
		}
		float mid = (p.x + p.z) * 0.5f;
		return new Vector3(mid, p.y, mid);
	}

	private static Mesh BuildBlockMesh(Vector3[] heightsFrom)
	{
		Vector3[] verts = new Vector3[VERTS_PER_BLOCK];
		for (int i = 0; i < SURFACE_VERTS; i++)
		{
			Vector3 grid = GridPoint(i);
			float y = heightsFrom != null && i < heightsFrom.Length ? heightsFrom[i].y : DEFAULT_HEIGHT;
			verts[i] = new Vector3(grid.x, y, grid.z);
		}
		WriteSkirt(verts, -1);
		Vector2[] uvs = new Vector2[VERTS_PER_BLOCK];
		for (int i = 0; i < SURFACE_VERTS; i++)
		{
			uvs[i] = new Vector2(GridSteps[i % 4], GridSteps[i / 4]);
		}
		for (int e = 0; e < 4; e++)
		{
			for (int slot = 0; slot < 8; slot++)
			{
				uvs[SURFACE_VERTS + e * 8 + slot] = new Vector2(GridSteps[slot % 4], slot < 4 ? 0f : 1f);
			}
		}
		Mesh mesh = new Mesh();
		mesh.vertices = verts;
		mesh.uv = uvs;
		mesh.triangles = BuildTriangles(-1);
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}

	/// <summary>
	/// Sets the skirt from the surface: slots 4 to 7 copy the surface edge vertex, slots 0 to 3
	/// stand under it at SKIRT_BOTTOM. For a half (upperCorner 0 to 3) the bottom of a folded edge
	/// lies on the diagonal too, so the skirt there walls the half off along its diagonal.
	/// </summary>
	private static void WriteSkirt(Vector3[] verts, int upperCorner)
	{
		for (int e = 0; e < 4; e++)
		{
			for (int slot = 0; slot < 8; slot++)
			{
				int index = SURFACE_VERTS + e * 8 + slot;
				int surface = TerrainBlock.Edges[e][slot % 4];
				if (slot >= 4)
				{
					verts[index] = verts[surface];
					continue;
				}
				Vector3 grid = GridPoint(surface);
				if (upperCorner >= 0 && FoldSide(grid, upperCorner) > FOLD_EPSILON)
				{
					grid = ProjectOntoDiagonal(grid, upperCorner);
				}
				verts[index] = new Vector3(grid.x, SKIRT_BOTTOM, grid.z);
			}
		}
	}

	/// <summary>
	/// Triangles of a whole block (upperCorner -1) or of a half. Each surface quad is cut along
	/// the diagonal the half uses; a half keeps only the surface triangles that reach into its own
	/// side, so the folded part adds nothing. All faces point out of the block: the surface up,
	/// the skirt outwards.
	/// </summary>
	private static int[] BuildTriangles(int upperCorner)
	{
		List<int> tris = new List<int>(126);
		bool antiDiagonal = upperCorner == 0 || upperCorner == 2;
		for (int row = 0; row < 3; row++)
		{
			for (int col = 0; col < 3; col++)
			{
				int v0 = row * 4 + col;
				int v1 = v0 + 1;
				int v2 = v0 + 4;
				int v3 = v0 + 5;
				if (antiDiagonal)
				{
					AddSurfaceTriangle(tris, v0, v2, v1, upperCorner);
					AddSurfaceTriangle(tris, v1, v2, v3, upperCorner);
				}
				else
				{
					AddSurfaceTriangle(tris, v0, v2, v3, upperCorner);
					AddSurfaceTriangle(tris, v0, v3, v1, upperCorner);
				}
			}
		}
		for (int e = 0; e < 4; e++)
		{
			for (int slot = 0; slot < 3; slot++)
			{
				int low0 = SURFACE_VERTS + e * 8 + slot;
				int low1 = low0 + 1;
				int high0 = low0 + 4;
				int high1 = low0 + 5;
				tris.Add(low0);
				tris.Add(high0);
				tris.Add(high1);
				tris.Add(low0);
				tris.Add(high1);
				tris.Add(low1);
			}
		}
		return tris.ToArray();
	}

	private static void AddSurfaceTriangle(List<int> tris, int a, int b, int c, int upperCorner)
	{
		if (upperCorner >= 0 && FoldSide(GridPoint(a), upperCorner) >= -FOLD_EPSILON && FoldSide(GridPoint(b), upperCorner) >= -FOLD_EPSILON && FoldSide(GridPoint(c), upperCorner) >= -FOLD_EPSILON)
		{
			return;
		}
		tris.Add(a);
		tris.Add(b);
		tris.Add(c);
	}

	/// <summary>
	/// Turns block into the half at its SplitUpperCorner: surface vertices beyond the diagonal
	/// move onto it (so the corner opposite the upper corner sits at the centre of the block,
	/// which is how TerrainBlock.UpdateSplitCorner finds the fold), at the height of the diagonal
	/// there, and the other vertices keep their grid place and height.
	/// </summary>
	private static void FoldBlock(TerrainBlock block)
	{
		int upperCorner = block.SplitUpperCorner;
		Vector3[] verts = block.Filter.sharedMesh.vertices;
		int[] diagonal = (upperCorner == 0 || upperCorner == 2) ? AntiDiagonal : MainDiagonal;
		float[] diagonalHeights = new float[4];
		for (int k = 0; k < 4; k++)
		{
			diagonalHeights[k] = verts[diagonal[k]].y;
		}
		for (int i = 0; i < SURFACE_VERTS; i++)
		{
			Vector3 grid = GridPoint(i);
			if (FoldSide(grid, upperCorner) > FOLD_EPSILON)
			{
				Vector3 onDiagonal = ProjectOntoDiagonal(grid, upperCorner);
				onDiagonal.y = DiagonalHeight(diagonalHeights, onDiagonal.z / TILE_SIZE);
				verts[i] = onDiagonal;
			}
			else
			{
				verts[i] = new Vector3(grid.x, verts[i].y, grid.z);
			}
		}
		WriteSkirt(verts, upperCorner);
		ApplyMesh(block, verts, BuildTriangles(upperCorner));
	}

	/// <summary>
	/// Height along a diagonal whose four surface vertices sit at z = 0, 0.1, 0.9 and 1.
	/// </summary>
	private static float DiagonalHeight(float[] heights, float z)
	{
		for (int k = 0; k < 3; k++)
		{
			if (z <= GridSteps[k + 1] || k == 2)
			{
				float t = Mathf.InverseLerp(GridSteps[k], GridSteps[k + 1], z);
				return Mathf.Lerp(heights[k], heights[k + 1], t);
			}
		}
		return heights[3];
	}

	private static void ApplyMesh(TerrainBlock block, Vector3[] verts, int[] tris)
	{
		Mesh mesh = block.Filter.sharedMesh;
		mesh.vertices = verts;
		mesh.triangles = tris;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		if (block.MeshHits != null)
		{
			// Reassigning rebakes the collider.
			block.MeshHits.sharedMesh = null;
			block.MeshHits.sharedMesh = mesh;
		}
	}
}

/*
 * Keeps one square terrain cell in step with its tile settings, its editable mesh and its child
 * objects. The mesh holds 16 surface vertices first, then a skirt in groups of 8 per edge whose
 * slots 4..7 mirror that edge's surface vertices. UpdateSurface picks the tile, swaps the water,
 * hidden or fake child and rebuilds UVs, while PatchBlock repairs child links, split halves and
 * collider meshes against a BlockyTerrain. The brush methods change surface heights, re-copy the
 * skirt tops, and write the mesh back with new normals and bounds. A split cell is two
 * TerrainBlocks linked through OtherSplitBlock, one parented under the other, with
 * SplitUpperCorner saying how the square is cut.
 */
using System;
using System.Collections.Generic;
using Peltelix.Core;
using UnityEngine;

public class TerrainBlock : MonoBehaviour
{
	public static int NoOverhangLayer = 10;

	/// <summary>
	/// Count of surface vertices (a 4x4 grid); every index at or above this belongs to the edge
	/// skirt.
	/// </summary>
	public static int EdgeVertStartIdx = 4 * 4;

	/// <summary>
	/// Each edge lists its four surface vertex indices in order around the square; skirt group k
	/// copies Edges[k] into its slots 4..7.
	/// </summary>
	public static int[] Edge1 = new int[4] { 0, 1, 2, 3 };

	public static int[] Edge2 = new int[4] { 3, 7, 11, 15 };

	public static int[] Edge3 = new int[4] { 15, 14, 13, 12 };

	public static int[] Edge4 = new int[4] { 12, 8, 4, 0 };

	/// <summary>
	/// Surface vertex indices of the four corners, in the same order as _cornerPositions and as the
	/// corner numbers 0..3 used by IncCorner and DecCorner.
	/// </summary>
	private static int[] _corners = new int[4] { 0, 3, 15, 12 };

	/// <summary>
	/// Unit-square positions of corners 0..3, used only to derive the split directions.
	/// </summary>
	private static Vector3[] _cornerPositions = new Vector3[4]
	{
		new Vector3(0f, 0f, 0f),
		new Vector3(1f, 0f, 0f),
		new Vector3(1f, 0f, 1f),
		new Vector3(0f, 0f, 1f)
	};

	public static int[][] Edges = new int[4][] { Edge1, Edge2, Edge3, Edge4 };

	public TerrainConfig Config;

	public MeshFilter Filter;

	public MeshCollider MeshHits;

	public Renderer Renderer;

	public TerrainTile.ETileType SurfaceType;

	public int TileIndex;

	public int BlockX;

	public int BlockZ;

	[HideInInspector]
	public bool CheapenParallaxOnSwitch;

	public float[] CachedHeights;

	[NonSerialized]
	public Vector3[] CachedVerts;

	[NonSerialized]
	public int[] CachedTris;

	[NonSerialized]
	public Vector2[] CachedUVs;

	[NonSerialized]
	public bool[] HasOverhang;

	[NonSerialized]
	public TerrainBlock[] NeighbouringBlocks;

	[NonSerialized]
	public float[] VertBevelFactors;

	[NonSerialized]
	public int[] VertBevelLookups;

	/// <summary>
	/// Per-vertex target heights read through BlockyTerrain.MapsToSurface; a value of -100 or below
	/// means no stamp for that vertex.
	/// </summary>
	[NonSerialized]
	public float[] StampHeights;

	public bool CachedWater;

	public int HeightLayer;

	/// <summary>
	/// Corner number 0..3 set by UpdateSplitCorner as the corner opposite the first corner found
	/// moved off the square.
	/// </summary>
	public int SplitUpperCorner;

	/// <summary>
	/// Partner half of a split cell; the two halves are told apart by which transform is the parent
	/// of the other.
	/// </summary>
	public TerrainBlock OtherSplitBlock;

	/// <summary>
	/// Static UV template shared by every block, filled once from the first mesh that reaches
	/// UpdateSurface and kept for all later blocks.
	/// </summary>
	public static Vector2[] baseUVs = null;

	[NonSerialized]
	public float[] VertDistToBoundary;

	public WaterBlock Water;

	public HiddenBlock HiddenBlock;

	public FakeBlock FakeBlock;

	public bool IsLocked;

	public List<TerrainProp> Trees = new List<TerrainProp>();

	public int PatternIndex = -1;

	public Vector3 FlowDir = new Vector3(0.005f, 0f, 0f);

	[NonSerialized]
	private float[] _additiveBaseHeights;

	[NonSerialized]
	public BlockyTerrain Terrain;

	/// <summary>
	/// True also when a water child or the cached flag is present, even if SurfaceType says
	/// otherwise.
	/// </summary>
	public bool IsWater => CachedWater || Water != null || SurfaceType == TerrainTile.ETileType.Water;

	public bool IsHidden => SurfaceType == TerrainTile.ETileType.Hidden;

	public bool IsFake => SurfaceType == TerrainTile.ETileType.Fake;

	/// <summary>
	/// True for hidden and fake cells, the two types whose own renderer is turned off in favour of
	/// a child object.
	/// </summary>
	public bool IsInvisible
	{
		get
		{
			if (SurfaceType != TerrainTile.ETileType.Hidden)
			{
				return SurfaceType == TerrainTile.ETileType.Fake;
			}
			return true;
		}
	}

	/// <summary>
	/// Land means none of hidden, water or fake.
	/// </summary>
	public bool IsLandBlock
	{
		get
		{
			if (SurfaceType != TerrainTile.ETileType.Hidden && SurfaceType != TerrainTile.ETileType.Water)
			{
				return SurfaceType != TerrainTile.ETileType.Fake;
			}
			return false;
		}
	}

	public bool IsSplit => OtherSplitBlock != null;

	/// <summary>
	/// HasAnyWater, HasAnyHidden and HasAnyWaterOrHidden look at both halves of a split cell,
	/// checking this half first.
	/// </summary>
	public bool HasAnyWater()
	{
		if (!IsWater)
		{
			if (OtherSplitBlock != null)
			{
				return OtherSplitBlock.IsWater;
			}
			return false;
		}
		return true;
	}

	public bool HasAnyHidden()
	{
		if (!IsHidden)
		{
			if (OtherSplitBlock != null)
			{
				return OtherSplitBlock.IsHidden;
			}
			return false;
		}
		return true;
	}

	public bool HasAnyWaterOrHidden()
	{
		if (!HasAnyWater())
		{
			return HasAnyHidden();
		}
		return true;
	}

	/// <summary>
	/// The parent half is the one whose transform owns the partner.
	/// </summary>
	public bool IsSplitParent()
	{
		if (OtherSplitBlock == null)
		{
			return false;
		}
		if (OtherSplitBlock.transform.parent != base.transform)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// The child half is the one parented under its partner.
	/// </summary>
	public bool IsSplitChild()
	{
		if (OtherSplitBlock == null)
		{
			return false;
		}
		if (OtherSplitBlock.transform != base.transform.parent)
		{
			return false;
		}
		return true;
	}

	private void Awake()
	{
		if (Renderer == null)
		{
			Renderer = GetComponent<Renderer>();
		}
	}

	/// <summary>
	/// Needs Config and a valid TileIndex before Start; the collider takes the tile's surface
	/// material, or none when the tile has no SurfaceData.
	/// </summary>
	private void Start()
	{
		SurfaceData surfaceDataFromIndex = Config.TerrainTiles[TileIndex].SurfaceData;
		if (MeshHits != null)
		{
			MeshHits.sharedMaterial = ((surfaceDataFromIndex != null) ? surfaceDataFromIndex.Material : null);
		}
	}

	/// <summary>
	/// Drops neighbour and split links so other blocks are not held through this destroyed one.
	/// </summary>
	private void OnDestroy()
	{
		if (NeighbouringBlocks != null)
		{
			for (int i = 0; i < 4; i++)
			{
				NeighbouringBlocks[i] = null;
			}
		}
		OtherSplitBlock = null;
	}

	/// <summary>
	/// Water, hidden and fake cells pass any filter; other types pass only on an exact match.
	/// </summary>
	public bool MatchesFilter(TerrainTile.ETileType filter)
	{
		if (SurfaceType != filter && SurfaceType != TerrainTile.ETileType.Water && SurfaceType != TerrainTile.ETileType.Hidden)
		{
			return SurfaceType == TerrainTile.ETileType.Fake;
		}
		return true;
	}

	/// <summary>
	/// Picks the tile, then creates or removes the water, hidden or fake child to match its type,
	/// and for land tiles rebuilds the mesh UVs. Returns early without changes when there is no
	/// mesh or config.
	/// </summary>
	public void UpdateSurface()
	{
		if (Filter.sharedMesh == null || Config == null)
		{
			return;
		}
		if (TileIndex >= Config.TerrainTiles.Count)
		{
			TileIndex = 1;
		}
		if (PatternIndex >= 0 && PatternIndex < Config.Patterns.Count)
		{
			TerrainPattern terrainPattern = Config.Patterns[PatternIndex];
			// Negative block coordinates are shifted by a large multiple of the pattern size so %
			// gives a non-negative index; e.g. BlockX -1 with Width 3 becomes 2999, giving column
			// 2.
			int shiftedX = ((BlockX >= 0) ? BlockX : (BlockX + terrainPattern.Width * 1000));
			int patternX = shiftedX % terrainPattern.Width;
			int shiftedZ = ((BlockZ >= 0) ? BlockZ : (BlockZ + terrainPattern.Height * 1000));
			int patternZ = shiftedZ % terrainPattern.Height;
			TileIndex = terrainPattern.Matrix[patternZ].Tiles[patternX];
			TileIndex = Mathf.Clamp(TileIndex, 0, Config.TerrainTiles.Count - 1);
		}
		TerrainTile terrainTile = Config.TerrainTiles[TileIndex];
		// An unused tile falls back to the entry just before it in the list.
		if (terrainTile.Unused)
		{
			TileIndex--;
			terrainTile = Config.TerrainTiles[TileIndex];
		}
		Renderer.sharedMaterial = ((terrainTile.Material != null) ? terrainTile.Material : Config.Material);
		SurfaceType = terrainTile.TileType;
		if (SurfaceType == TerrainTile.ETileType.Water)
		{
			WaterBlock block = terrainTile.Block;
			// A water child from a different water block is replaced, matched by UID.
			if (Water != null && Water.UID != block.UID)
			{
				UnityEngine.Object.DestroyImmediate(Water.gameObject);
				Water = null;
			}
			if (Water == null)
			{
				// The new water child is placed at the block origin and takes over, so the block's
				// own renderer and collider are switched off.
				Water = UnityEngine.Object.Instantiate(block, base.transform.position, base.transform.rotation);
				Water.transform.parent = base.transform;
				Water.transform.localPosition = Vector3.zero;
				Water.transform.localRotation = Quaternion.identity;
				Renderer.enabled = false;
				MeshHits.enabled = false;
				if (Terrain != null)
				{
					// Water height follows the owning terrain, which is only known once PatchBlock
					// has set Terrain.
					SetWaterHeight(Terrain, Terrain.WaterHeight);
				}
			}
		}
		else if (Water != null)
		{
			UnityEngine.Object.DestroyImmediate(Water.gameObject);
			Water = null;
		}
		if (SurfaceType == TerrainTile.ETileType.Hidden)
		{
			if (HiddenBlock == null)
			{
				HiddenBlock = UnityEngine.Object.Instantiate(Config.HiddenBlockPrefab, base.transform.position, base.transform.rotation);
				HiddenBlock.transform.parent = base.transform;
				HiddenBlock.transform.localPosition = Vector3.zero;
				HiddenBlock.transform.localRotation = Quaternion.identity;
				Renderer.enabled = false;
				MeshHits.enabled = true;
			}
		}
		else if (HiddenBlock != null)
		{
			UnityEngine.Object.DestroyImmediate(HiddenBlock.gameObject);
			HiddenBlock = null;
		}
		if (SurfaceType == TerrainTile.ETileType.Fake)
		{
			if (FakeBlock == null)
			{
				FakeBlock = UnityEngine.Object.Instantiate(Config.FakeBlockPrefab, base.transform.position, base.transform.rotation);
				FakeBlock.transform.parent = base.transform;
				FakeBlock.transform.localPosition = Vector3.zero;
				FakeBlock.transform.localRotation = Quaternion.identity;
				Renderer.enabled = false;
				MeshHits.enabled = true;
			}
		}
		else if (FakeBlock != null)
		{
			UnityEngine.Object.DestroyImmediate(FakeBlock.gameObject);
			FakeBlock = null;
		}
		if (SurfaceType != TerrainTile.ETileType.Hidden && SurfaceType != TerrainTile.ETileType.Water && SurfaceType != TerrainTile.ETileType.Fake)
		{
			Filter.GetComponent<Renderer>().enabled = true;
			MeshHits.enabled = true;
			SurfaceData surfaceData = terrainTile.SurfaceData;
			MeshHits.sharedMaterial = ((surfaceData != null) ? surfaceData.Material : null);
			// First-time setup of the static template: surface UVs 0..15 are normalised between
			// uv[0] and uv[15], and skirt UVs between uv[16] and the last UV, both into 0..1.
			if (baseUVs == null)
			{
				if (Filter.sharedMesh.uv == null)
				{
					return;
				}
				Vector2 firstUV = Filter.sharedMesh.uv[0];
				Vector2 lastUV = Filter.sharedMesh.uv[EdgeVertStartIdx - 1];
				baseUVs = Filter.sharedMesh.uv.Clone() as Vector2[];
				for (int i = 0; i < EdgeVertStartIdx; i++)
				{
					baseUVs[i] = new Vector2(Mathf.InverseLerp(firstUV.x, lastUV.x, baseUVs[i].x), Mathf.InverseLerp(firstUV.y, lastUV.y, baseUVs[i].y));
				}
				firstUV = Filter.sharedMesh.uv[EdgeVertStartIdx];
				lastUV = Filter.sharedMesh.uv[baseUVs.Length - 1];
				for (int j = EdgeVertStartIdx; j < baseUVs.Length; j++)
				{
					baseUVs[j] = new Vector2(Mathf.InverseLerp(firstUV.x, lastUV.x, baseUVs[j].x), Mathf.InverseLerp(firstUV.y, lastUV.y, baseUVs[j].y));
				}
			}
			// Surface UVs are rebuilt per block from vertex positions, so each call overwrites the
			// mesh's UV set.
			Vector3[] vertices = Filter.sharedMesh.vertices;
			Vector2[] tileUVs = new Vector2[baseUVs.Length];
			ApplyTileUVs(vertices, baseUVs, ref tileUVs);
			Filter.sharedMesh.uv = tileUVs;
		}
	}

	/// <summary>
	/// Skirt UVs are copied from the template unchanged; surface UVs map vertex x and z into a
	/// square of side 1/Scale picked by the block's position within the tile's repeat. With Scale 4
	/// and BlockX 5, uvSize is 0.25 and the x offset gains 5 % 4 * 0.25 = 0.25.
	/// </summary>
	public void ApplyTileUVs(Vector3[] verts, Vector2[] BaseUVs, ref Vector2[] uvs)
	{
		if (baseUVs == null)
		{
			baseUVs = BaseUVs;
		}
		float tileScale = Config.TerrainTiles[TileIndex].Scale;
		// Scale below 1 is treated as 1, which makes the square the full texture and skips the
		// position offset.
		tileScale = Mathf.Max(tileScale, 1f);
		float uvSize = 1f / tileScale;
		for (int i = EdgeVertStartIdx; i < baseUVs.Length; i++)
		{
			uvs[i] = baseUVs[i];
		}
		float uvX = 0f;
		float uvY = 0f;
		// Both offsets start from a two-texel shift; tracing the arithmetic, uvY ends at 1 +
		// 2/height before any block offset is added.
		uvX += 2f / (float)Config.SourceTexture.width;
		uvY -= 2f / (float)Config.SourceTexture.height;
		uvY = 2f - uvY - 1f;
		if (uvSize != 1f)
		{
			// Same large-multiple shift as the pattern lookup, so negative block coordinates still
			// give a non-negative remainder.
			uvX += (((float)BlockX >= 0f) ? ((float)BlockX) : ((float)BlockX + tileScale * 1000f)) % tileScale * uvSize;
			uvY += (((float)BlockZ >= 0f) ? ((float)BlockZ) : ((float)BlockZ + tileScale * 1000f)) % tileScale * uvSize;
		}
		Rect uVRect = new Rect(uvX, uvY, uvSize, uvSize);
		for (int j = 0; j < EdgeVertStartIdx; j++)
		{
			uvs[j] = new Vector2(Mathf.Lerp(uVRect.xMin, uVRect.xMax, verts[j].x), Mathf.Lerp(uVRect.yMin, uVRect.yMax, verts[j].z));
		}
	}

	/// <summary>
	/// Places the water child at the terrain's base y plus the level above
	/// BlockyTerrain.BaseWaterHeight; blocks without water are left unchanged.
	/// </summary>
	public void SetWaterHeight(BlockyTerrain terrain, float waterHeight)
	{
		if (Water != null)
		{
			Vector3 position = Water.transform.position;
			position.y = terrain.transform.position.y + waterHeight - BlockyTerrain.BaseWaterHeight;
			Water.transform.position = position;
		}
	}

	/// <summary>
	/// Repairs a block against its terrain: adopts water, hidden or fake children found in the
	/// hierarchy, relinks split halves both ways, destroys extra children of each kind, and syncs
	/// collider and render meshes. It may end by asking the terrain to merge two matching halves,
	/// so callers should not assume this or its partner survives.
	/// </summary>
	public void PatchBlock(BlockyTerrain terrain)
	{
		Terrain = terrain;
		// GetComponentInChildren also reaches the split child's children, which is why the owner
		// is taken from each found object's parent rather than assumed to be this.
		WaterBlock childWater = base.transform.GetComponentInChildren<WaterBlock>();
		HiddenBlock childHidden = base.transform.GetComponentInChildren<HiddenBlock>();
		FakeBlock childFake = base.transform.GetComponentInChildren<FakeBlock>();
		if (childWater != null)
		{
			TerrainBlock waterOwner = childWater.transform.parent.GetComponent<TerrainBlock>();
			if (waterOwner != null)
			{
				if (Water != childWater || waterOwner.Renderer.enabled)
				{
					waterOwner.Renderer.enabled = false;
					waterOwner.MeshHits.enabled = false;
					waterOwner.Water = childWater;
				}
				waterOwner.SurfaceType = TerrainTile.ETileType.Water;
				// TileIndex becomes the first water tile whose block UID matches the child; it is
				// left as is when none matches.
				for (int i = 0; i < terrain.TerrainConfig.TerrainTiles.Count; i++)
				{
					TerrainTile terrainTile = terrain.TerrainConfig.TerrainTiles[i];
					if (terrainTile.TileType == TerrainTile.ETileType.Water && terrainTile.Block.UID == childWater.UID)
					{
						waterOwner.TileIndex = i;
						break;
					}
				}
			}
		}
		if (childHidden != null)
		{
			TerrainBlock hiddenOwner = childHidden.transform.parent.GetComponent<TerrainBlock>();
			if (hiddenOwner != null)
			{
				// A split half with no child object of its own takes the fake child from its
				// partner, which then makes the owner's type Fake instead of Hidden.
				if (FakeBlock == null && HiddenBlock == null && OtherSplitBlock != null && OtherSplitBlock.FakeBlock != null)
				{
					FakeBlock = OtherSplitBlock.FakeBlock;
				}
				if ((HiddenBlock != childHidden && FakeBlock != childHidden) || hiddenOwner.Renderer.enabled)
				{
					hiddenOwner.Renderer.enabled = false;
					hiddenOwner.MeshHits.enabled = false;
					hiddenOwner.HiddenBlock = childHidden;
				}
				hiddenOwner.SurfaceType = ((FakeBlock != null) ? TerrainTile.ETileType.Fake : TerrainTile.ETileType.Hidden);
				// Hidden and fake owners both point at the first Hidden tile in the config.
				for (int j = 0; j < terrain.TerrainConfig.TerrainTiles.Count; j++)
				{
					if (terrain.TerrainConfig.TerrainTiles[j].TileType == TerrainTile.ETileType.Hidden)
					{
						hiddenOwner.TileIndex = j;
						break;
					}
				}
			}
		}
		TerrainBlock otherHalf = ObjectHelper.GetComponentInChildrenIgnoring<TerrainBlock>(base.transform, this);
		if (otherHalf != OtherSplitBlock)
		{
			// Only a block that is not parented under its partner takes the found block as
			// partner; a split child keeps its existing parent link.
			if (OtherSplitBlock == null || base.transform.parent != OtherSplitBlock.transform)
			{
				OtherSplitBlock = otherHalf;
			}
			else
			{
				otherHalf = OtherSplitBlock;
			}
		}
		if (otherHalf != null)
		{
			if (otherHalf.OtherSplitBlock != this)
			{
				otherHalf.OtherSplitBlock = this;
			}
			// When the two meshes differ the render mesh wins, and the collider mesh is copied
			// back only when the render mesh is missing.
			if (otherHalf.MeshHits != null && otherHalf.MeshHits.sharedMesh != otherHalf.Filter.sharedMesh)
			{
				if (otherHalf.Filter.sharedMesh != null)
				{
					otherHalf.MeshHits.sharedMesh = otherHalf.Filter.sharedMesh;
				}
				else if (otherHalf.MeshHits.sharedMesh != null)
				{
					otherHalf.Filter.sharedMesh = otherHalf.MeshHits.sharedMesh;
				}
			}
			// Both halves recompute their upper corner, since either mesh may have changed.
			UpdateSplitCorner();
			otherHalf.UpdateSplitCorner();
		}
		// A water parent with a water child half needs no split, so the child is destroyed.
		if (Water != null && OtherSplitBlock != null && OtherSplitBlock.transform.parent == base.transform && OtherSplitBlock.Water != null)
		{
			UnityEngine.Object.DestroyImmediate(OtherSplitBlock.gameObject);
			OtherSplitBlock = null;
		}
		if (Water != null)
		{
			SetWaterHeight(terrain, terrain.WaterHeight);
		}
		// Walks children from last to first because DestroyImmediate removes them and would shift
		// the later indices.
		for (int childIdx = base.transform.childCount - 1; childIdx >= 0; childIdx--)
		{
			Transform child = base.transform.GetChild(childIdx);
			if (!(child != null))
			{
				continue;
			}
			if (Water != null && Water.transform != child && (bool)child.GetComponent<WaterBlock>())
			{
				UnityEngine.Object.DestroyImmediate(child.gameObject);
			}
			else if (HiddenBlock != null && HiddenBlock.transform != child && (bool)child.GetComponent<HiddenBlock>())
			{
				UnityEngine.Object.DestroyImmediate(child.gameObject);
			}
			else if (FakeBlock != null && FakeBlock.transform != child && (bool)child.GetComponent<FakeBlock>())
			{
				UnityEngine.Object.DestroyImmediate(child.gameObject);
			}
			else if (OtherSplitBlock != null && OtherSplitBlock.transform != child && (bool)child.GetComponent<TerrainBlock>())
			{
				UnityEngine.Object.DestroyImmediate(child.gameObject);
			}
		}
		if (MeshHits != null && MeshHits.sharedMesh != Filter.sharedMesh)
		{
			if (Filter.sharedMesh != null)
			{
				MeshHits.sharedMesh = Filter.sharedMesh;
			}
			else if (MeshHits.sharedMesh != null)
			{
				Filter.sharedMesh = MeshHits.sharedMesh;
			}
		}
		// Halves with the same tile and height layer are handed to the terrain to merge, only from
		// the parent side.
		if (otherHalf != null && otherHalf.TileIndex == TileIndex && otherHalf.transform.parent == base.transform && otherHalf.HeightLayer == HeightLayer)
		{
			terrain.MergeBlocks(this, otherHalf);
		}
	}

	/// <summary>
	/// Checks the corners in order 0..3 and stops at the first whose XZ position is more than 0.1
	/// (squared distance) from its square corner; the split's upper corner is the opposite one.
	/// Returns true only when SplitUpperCorner changed.
	/// </summary>
	public bool UpdateSplitCorner()
	{
		if (Filter == null)
		{
			return false;
		}
		Vector3[] vertices = Filter.sharedMesh.vertices;
		for (int i = 0; i < 4; i++)
		{
			Vector3 cornerPos = vertices[BlockyTerrain.Corners[i]];
			Vector3 squareCornerPos = Vector3.zero;
			switch (i)
			{
			case 0:
				squareCornerPos = new Vector3(0f, 0f, 0f);
				break;
			case 1:
				squareCornerPos = new Vector3(BlockyTerrain.TILE_SIZE, 0f, 0f);
				break;
			case 2:
				squareCornerPos = new Vector3(BlockyTerrain.TILE_SIZE, 0f, BlockyTerrain.TILE_SIZE);
				break;
			case 3:
				squareCornerPos = new Vector3(0f, 0f, BlockyTerrain.TILE_SIZE);
				break;
			}
			if (cornerPos.SquareDistanceXZ(squareCornerPos) > 0.1f)
			{
				// E.g. corner 3 moved gives upper corner IncCorner(3, 2) = 1.
				int upperCorner = IncCorner(i, 2);
				if (upperCorner == SplitUpperCorner)
				{
					break;
				}
				SplitUpperCorner = upperCorner;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Raises each surface vertex by opacity * 0.1 * brush weight, damped near the boundary, then
	/// rebuilds the skirt tops. Heights never go below 0.5; the return value says whether any
	/// vertex got a non-zero step.
	/// </summary>
	public bool RaiseTerrain(Vector3 sourcePos, float innerRadius, float outerRadius, float opacity, bool smooth)
	{
		Vector3[] vertices = Filter.sharedMesh.vertices;
		Vector3 position = base.transform.position;
		float falloffWidth = outerRadius - innerRadius;
		bool result = false;
		for (int i = 0; i < EdgeVertStartIdx; i++)
		{
			// Weight comes from the XZ distance between brush centre and vertex, measured against
			// the two radii and clamped to 0..1.
			float weight = Mathf.Clamp01(MathHelper.GetFraction(sourcePos.DistanceXZ(position + vertices[i]), outerRadius, innerRadius));
			if (smooth)
			{
				weight = MathHelper.SmoothLerp(0f, 1f, weight);
			}
			float step = opacity * 0.1f * weight;
			if (VertDistToBoundary != null)
			{
				float distToBoundary = VertDistToBoundary[i];
				if (distToBoundary < falloffWidth)
				{
					// Vertices closer to the boundary than the falloff width get a smaller step;
					// the brush radii set that width.
					step *= MathHelper.GetFraction(distToBoundary, 0f, falloffWidth);
				}
			}
			if (step != 0f)
			{
				result = true;
				vertices[i].y += step;
				vertices[i].y = Mathf.Max(vertices[i].y, 0.5f);
			}
		}
		// Slots 4..7 of each 8-vertex skirt group copy the matching surface vertex so the sides
		// meet the top; e.g. vertex 29 is skirt index 13, slot 5, edge 1, copying surface vertex
		// Edges[1][1] = 7. Starting at +4 skips slots 0..3 of the first group, which this loop
		// leaves unchanged anyway.
		for (int j = EdgeVertStartIdx + 4; j < vertices.Length; j++)
		{
			int skirtIdx = j - EdgeVertStartIdx;
			int slot = skirtIdx % 8;
			if (slot >= 4)
			{
				int edgeIdx = Mathf.FloorToInt(skirtIdx / 8);
				int surfaceIdx = Edges[edgeIdx][slot - 4];
				vertices[j] = vertices[surfaceIdx];
			}
		}
		Filter.sharedMesh.vertices = vertices;
		Filter.sharedMesh.RecalculateNormals();
		Filter.sharedMesh.RecalculateBounds();
		return result;
	}

	/// <summary>
	/// Moves surface vertices toward their stored base height plus height by at most one step per
	/// call, so repeating the call within a stroke levels off instead of piling up. The first call
	/// must pass storeBaseHeights, since the snapshot array is only created there.
	/// </summary>
	public bool AddHeight(Vector3 sourcePos, float height, float innerRadius, float outerRadius, float opacity, bool smooth, bool storeBaseHeights)
	{
		Vector3[] vertices = Filter.sharedMesh.vertices;
		Vector3 position = base.transform.position;
		float falloffWidth = outerRadius - innerRadius;
		bool result = false;
		if (storeBaseHeights)
		{
			if (_additiveBaseHeights == null)
			{
				_additiveBaseHeights = new float[4 * 4];
			}
			for (int i = 0; i < 16; i++)
			{
				_additiveBaseHeights[i] = vertices[i].y;
			}
		}
		for (int j = 0; j < vertices.Length; j++)
		{
			int skirtIdx = j - EdgeVertStartIdx;
			if (j < EdgeVertStartIdx)
			{
				float weight = Mathf.Clamp01(MathHelper.GetFraction(sourcePos.DistanceXZ(position + vertices[j]), outerRadius, innerRadius));
				if (smooth)
				{
					weight = MathHelper.SmoothLerp(0f, 1f, weight);
				}
				float step = opacity * 0.1f * weight;
				if (VertDistToBoundary != null)
				{
					float distToBoundary = VertDistToBoundary[j];
					if (distToBoundary < falloffWidth)
					{
						step *= MathHelper.GetFraction(distToBoundary, 0f, falloffWidth);
					}
				}
				if (step != 0f)
				{
					result = true;
					vertices[j].y = Mathf.MoveTowards(vertices[j].y, _additiveBaseHeights[j] + height, step);
					vertices[j].y = Mathf.Max(vertices[j].y, 0.5f);
				}
			}
			else
			{
				int slot = skirtIdx % 8;
				if (slot >= 4)
				{
					int edgeIdx = Mathf.FloorToInt(skirtIdx / 8);
					int surfaceIdx = Edges[edgeIdx][slot - 4];
					vertices[j] = vertices[surfaceIdx];
				}
			}
		}
		Filter.sharedMesh.vertices = vertices;
		Filter.sharedMesh.RecalculateNormals();
		Filter.sharedMesh.RecalculateBounds();
		return result;
	}

	/// <summary>
	/// Pulls this block's surface and skirt-top vertices toward the heights of the nearest surface
	/// vertices on blocks of other height layers. Only blocks whose origin lies within outerRadius
	/// + 2 in XZ are searched, and the mesh is written back only if some match was found.
	/// </summary>
	public bool JoinSeams(TerrainBlock[] otherBlocks, float innerRadius, float outerRadius, float opacity, bool smooth, Vector3 sourcePos)
	{
		Vector3[] vertices = Filter.sharedMesh.vertices;
		Vector3 position = base.transform.position;
		bool result = false;
		float[] nearestDist = new float[vertices.Length];
		float[] nearestHeight = new float[vertices.Length];
		for (int i = 0; i < vertices.Length; i++)
		{
			nearestDist[i] = float.MaxValue;
		}
		_ = position - sourcePos;
		float searchRadiusSq = MathHelper.Square(outerRadius + 2f);
		for (int j = 0; j < otherBlocks.Length; j++)
		{
			TerrainBlock otherBlock = otherBlocks[j];
			// Blocks on the same height layer are skipped, so only seams between layers are
			// joined.
			if (this == otherBlock || otherBlock.HeightLayer == HeightLayer)
			{
				continue;
			}
			Vector3 otherPos = otherBlock.transform.position;
			if (otherPos.SquareDistanceXZ(position) >= searchRadiusSq)
			{
				continue;
			}
			Vector3[] otherVerts = otherBlock.Filter.sharedMesh.vertices;
			// Nearest is judged in XZ over all candidate blocks together, keeping the height of
			// the single closest vertex for each of this block's vertices.
			for (int k = 0; k < EdgeVertStartIdx; k++)
			{
				Vector3 worldVert = position + vertices[k];
				float bestDist = nearestDist[k];
				for (int l = 0; l < EdgeVertStartIdx; l++)
				{
					Vector3 otherVert = otherVerts[l];
					float dist = worldVert.DistanceXZ(otherVert + otherPos);
					if (dist < bestDist)
					{
						nearestDist[k] = (bestDist = dist);
						nearestHeight[k] = otherVert.y;
						result = true;
					}
				}
			}
			for (int m = EdgeVertStartIdx; m < vertices.Length; m++)
			{
				// Because the skirt starts at 16, m % 8 here gives the same slot as the skirt
				// index, so only slots 4..7 are matched.
				if (m % 8 < 4)
				{
					continue;
				}
				Vector3 worldVert = position + vertices[m];
				float bestDist = nearestDist[m];
				for (int n = 0; n < EdgeVertStartIdx; n++)
				{
					Vector3 otherVert = otherVerts[n];
					float dist = worldVert.DistanceXZ(otherVert + otherPos);
					if (dist < bestDist)
					{
						nearestDist[m] = (bestDist = dist);
						nearestHeight[m] = otherVert.y;
						result = true;
					}
				}
			}
		}
		if (result)
		{
			for (int i = 0; i < vertices.Length; i++)
			{
				// The pull is scaled both by how close the matched vertex is and by how close this
				// vertex is to the brush, then applied with Lerp, so a zero step leaves the height
				// unchanged.
				if (nearestDist[i] < outerRadius)
				{
					float weight = Mathf.Clamp01(MathHelper.GetFraction(nearestDist[i], outerRadius, innerRadius));
					if (smooth)
					{
						weight = MathHelper.SmoothLerp(0f, 1f, weight);
					}
					float step = opacity * weight * 0.1f;
					float brushDist = sourcePos.DistanceXZ(vertices[i] + position);
					step *= Mathf.InverseLerp(outerRadius, innerRadius, brushDist);
					vertices[i].y = Mathf.Lerp(vertices[i].y, nearestHeight[i], step);
				}
			}
			Filter.sharedMesh.vertices = vertices;
			Filter.sharedMesh.RecalculateNormals();
			Filter.sharedMesh.RecalculateBounds();
		}
		return result;
	}

	/// <summary>
	/// Same shape as AddHeight, but every surface vertex moves toward one absolute height, never
	/// below 0.5.
	/// </summary>
	public bool SetHeight(Vector3 sourcePos, float height, float innerRadius, float outerRadius, float opacity, bool smooth)
	{
		Vector3[] vertices = Filter.sharedMesh.vertices;
		Vector3 position = base.transform.position;
		float falloffWidth = outerRadius - innerRadius;
		bool result = false;
		for (int i = 0; i < vertices.Length; i++)
		{
			int skirtIdx = i - EdgeVertStartIdx;
			if (i < EdgeVertStartIdx)
			{
				float weight = Mathf.Clamp01(MathHelper.GetFraction(sourcePos.DistanceXZ(position + vertices[i]), outerRadius, innerRadius));
				if (smooth)
				{
					weight = MathHelper.SmoothLerp(0f, 1f, weight);
				}
				float step = opacity * 0.1f * weight;
				if (VertDistToBoundary != null)
				{
					float distToBoundary = VertDistToBoundary[i];
					if (distToBoundary < falloffWidth)
					{
						step *= MathHelper.GetFraction(distToBoundary, 0f, falloffWidth);
					}
				}
				if (step != 0f)
				{
					result = true;
					vertices[i].y = Mathf.MoveTowards(vertices[i].y, height, step);
					vertices[i].y = Mathf.Max(vertices[i].y, 0.5f);
				}
			}
			else
			{
				int slot = skirtIdx % 8;
				if (slot >= 4)
				{
					int edgeIdx = Mathf.FloorToInt(skirtIdx / 8);
					int surfaceIdx = Edges[edgeIdx][slot - 4];
					vertices[i] = vertices[surfaceIdx];
				}
			}
		}
		Filter.sharedMesh.vertices = vertices;
		Filter.sharedMesh.RecalculateNormals();
		Filter.sharedMesh.RecalculateBounds();
		return result;
	}

	/// <summary>
	/// Moves vertices toward their stamp heights: with additiveOnly only vertices below the stamp
	/// rise, otherwise only vertices above it sink. Vertices with no stamp or a zero step are left
	/// alone.
	/// </summary>
	public bool MatchStampHeights(Vector3 sourcePos, float innerRadius, float outerRadius, float opacity, bool smooth, bool additiveOnly)
	{
		Vector3[] vertices = Filter.sharedMesh.vertices;
		Vector3 position = base.transform.position;
		float falloffWidth = outerRadius - innerRadius;
		bool result = false;
		for (int i = 0; i < vertices.Length; i++)
		{
			int skirtIdx = i - EdgeVertStartIdx;
			if (i < EdgeVertStartIdx)
			{
				float weight = Mathf.Clamp01(MathHelper.GetFraction(sourcePos.DistanceXZ(position + vertices[i]), outerRadius, innerRadius));
				if (smooth)
				{
					weight = MathHelper.SmoothLerp(0f, 1f, weight);
				}
				float step = opacity * 0.1f * weight;
				if (VertDistToBoundary != null)
				{
					float distToBoundary = VertDistToBoundary[i];
					if (distToBoundary < falloffWidth)
					{
						step *= MathHelper.GetFraction(distToBoundary, 0f, falloffWidth);
					}
				}
				if (!(step != 0f))
				{
					continue;
				}
				int surfaceIdx = BlockyTerrain.MapsToSurface[i];
				float stampHeight = StampHeights[surfaceIdx];
				if (stampHeight > -100f)
				{
					float currentHeight = vertices[i].y;
					if ((additiveOnly && stampHeight > currentHeight) || (!additiveOnly && stampHeight < currentHeight))
					{
						result = true;
						vertices[i].y = Mathf.MoveTowards(currentHeight, stampHeight, step);
						vertices[i].y = Mathf.Max(vertices[i].y, 0.5f);
					}
				}
			}
			else
			{
				int slot = skirtIdx % 8;
				if (slot >= 4)
				{
					// Skirt tops here take their source index from BlockyTerrain.MapsToSurface
					// rather than from Edges.
					int surfaceIdx = BlockyTerrain.MapsToSurface[i];
					vertices[i] = vertices[surfaceIdx];
				}
			}
		}
		Filter.sharedMesh.vertices = vertices;
		Filter.sharedMesh.RecalculateNormals();
		Filter.sharedMesh.RecalculateBounds();
		return result;
	}

	/// <summary>
	/// Mean of the four corner heights only; the inner vertices are not counted.
	/// </summary>
	public float GetAverageHeight()
	{
		Vector3[] vertices = Filter.sharedMesh.vertices;
		float heightSum = 0f;
		for (int i = 0; i < _corners.Length; i++)
		{
			heightSum += vertices[_corners[i]].y;
		}
		return heightSum / 4f;
	}

	public void GetCorners(out Vector3 corner1, out Vector3 corner2, out Vector3 corner3, out Vector3 corner4)
	{
		Vector3[] vertices = Filter.sharedMesh.vertices;
		corner1 = vertices[_corners[0]];
		corner2 = vertices[_corners[1]];
		corner3 = vertices[_corners[2]];
		corner4 = vertices[_corners[3]];
	}

	/// <summary>
	/// Wraps corner numbers around 0..3 for steps up to 4; e.g. IncCorner(3, 2) = 1 and
	/// DecCorner(0, 2) = 2.
	/// </summary>
	public static int IncCorner(int corner, int inc = 1)
	{
		int newCorner = corner + inc;
		if (newCorner <= 3)
		{
			return newCorner;
		}
		return newCorner - 4;
	}

	public static int DecCorner(int corner, int dec = 1)
	{
		int newCorner = corner - dec;
		if (newCorner >= 0)
		{
			return newCorner;
		}
		return newCorner + 4;
	}

	/// <summary>
	/// True when this cell is split and the asked edge is one of its diagonal sides.
	/// </summary>
	public bool BlockNeighboursSelf(int edgeNumber, int diagSide1, int diagSide2)
	{
		if (IsSplit)
		{
			if (diagSide1 != edgeNumber)
			{
				return diagSide2 == edgeNumber;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Diagonal sides are upper corner - 2 and upper corner + 1; e.g. upper corner 0 gives 2 and 1.
	/// Unsplit blocks get -1 for both.
	/// </summary>
	public void GetSplitDiagonalEdges(out int diagEdge1, out int diagEdge2)
	{
		if (IsSplit)
		{
			diagEdge1 = DecCorner(SplitUpperCorner, 2);
			diagEdge2 = IncCorner(SplitUpperCorner, 1);
			return;
		}
		diagEdge2 = (diagEdge1 = -1);
	}

	/// <summary>
	/// For a split cell, picks which half lies along the given edge: when the edge is not a
	/// diagonal side and neither of its two corners (edge - 1 and edge - 2) is the upper corner,
	/// the partner half owns it.
	/// </summary>
	public TerrainBlock GetBlockNeighbouringEdge(int otherEdgeNumber, int otherDiagSide1, int otherDiagSide2)
	{
		if (IsSplit && otherDiagSide1 != otherEdgeNumber && otherDiagSide2 != otherEdgeNumber)
		{
			int edgeCorner1 = DecCorner(otherEdgeNumber, 1);
			int edgeCorner2 = DecCorner(edgeCorner1, 1);
			if (edgeCorner1 != SplitUpperCorner && edgeCorner2 != SplitUpperCorner)
			{
				return OtherSplitBlock;
			}
		}
		return this;
	}

	/// <summary>
	/// Folded edges are upper corner + 1 and + 2; unsplit blocks have none.
	/// </summary>
	public bool EdgeIsFolded(int edgeIdx)
	{
		if (IsSplit)
		{
			if (edgeIdx != IncCorner(SplitUpperCorner, 1))
			{
				return edgeIdx == IncCorner(SplitUpperCorner, 2);
			}
			return true;
		}
		return false;
	}

	public int GetFoldedCorner()
	{
		return IncCorner(SplitUpperCorner, 2);
	}

	/// <summary>
	/// GetWaterBlock, GetHiddenBlock and GetFakeBlock return the half with that type, checking this
	/// half first, or null.
	/// </summary>
	public TerrainBlock GetWaterBlock()
	{
		if (IsWater)
		{
			return this;
		}
		if (OtherSplitBlock != null && OtherSplitBlock.IsWater)
		{
			return OtherSplitBlock;
		}
		return null;
	}

	public TerrainBlock GetHiddenBlock()
	{
		if (IsHidden)
		{
			return this;
		}
		if (OtherSplitBlock != null && OtherSplitBlock.IsHidden)
		{
			return OtherSplitBlock;
		}
		return null;
	}

	public TerrainBlock GetFakeBlock()
	{
		if (IsFake)
		{
			return this;
		}
		if (OtherSplitBlock != null && OtherSplitBlock.IsFake)
		{
			return OtherSplitBlock;
		}
		return null;
	}

	/// <summary>
	/// Only water and hidden are excluded here, so a fake half can be returned.
	/// </summary>
	public TerrainBlock GetLandBlock()
	{
		if (!IsWater && !IsHidden)
		{
			return this;
		}
		if (OtherSplitBlock != null && !OtherSplitBlock.IsWater && !OtherSplitBlock.IsHidden)
		{
			return OtherSplitBlock;
		}
		return null;
	}

	/// <summary>
	/// Unit XZ direction in the square from the folded corner to the upper corner; e.g. upper 0,
	/// folded 2 gives (-0.71, 0, -0.71).
	/// </summary>
	public Vector3 GetSplitDirFromFoldToUpperCorner()
	{
		int foldedCorner = GetFoldedCorner();
		return (_cornerPositions[SplitUpperCorner] - _cornerPositions[foldedCorner]).normalized;
	}

	/// <summary>
	/// Unit direction from the corner after the upper corner to the one before it; e.g. upper 0
	/// gives (1,0,0) to (0,0,1), so (-0.71, 0, 0.71).
	/// </summary>
	public Vector3 GetDirAlongSplit()
	{
		int prevCorner = DecCorner(SplitUpperCorner, 1);
		int nextCorner = IncCorner(SplitUpperCorner, 1);
		return (_cornerPositions[prevCorner] - _cornerPositions[nextCorner]).normalized;
	}

	/// <summary>
	/// Snaps each tree onto this block's collider by casting down from 10 units above over 20
	/// units; trees the ray misses keep their height.
	/// </summary>
	public void UpdateTrees()
	{
		foreach (TerrainProp tree in Trees)
		{
			if (!(tree != null))
			{
				continue;
			}
			Vector3 position = tree.transform.position;
			Ray ray = new Ray(position + new Vector3(0f, 10f, 0f), Vector3.down);
			if (MeshHits.Raycast(ray, out var hitInfo, 20f))
			{
				position.y = hitInfo.point.y;
				tree.transform.position = position;
			}
		}
	}

	/// <summary>
	/// A neighbour cell counts as ground when it, or its land half if split, is land on this
	/// block's height layer or higher.
	/// </summary>
	private bool SurfaceBlockExists(IntPoint pos, Dictionary<IntPoint, TerrainBlock> blockLocs)
	{
		if (blockLocs.TryGetValue(pos, out var block))
		{
			if (!block.IsLandBlock && block.IsSplit && block.OtherSplitBlock.IsLandBlock)
			{
				block = block.OtherSplitBlock;
			}
			if (block.IsLandBlock && block.HeightLayer >= HeightLayer)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Scatters grass particles over the cell by ray casts onto the Floor layer, skipping hole
	/// points, darkening those shaded from the main light, and recording each emitted point on
	/// TerrainParticles. A split cell gets a small cluster on one side of the cut; a whole cell
	/// gets a jittered grid.
	/// </summary>
	public void AddGrassParticles(ParticleSystem Particles, ParticleSystem ReflectiveParticles, SurfaceData surface, Transform mainLight, Vector3 mainLightPos, Dictionary<IntPoint, TerrainBlock> blockLocs)
	{
		Vector3[] verts = CachedVerts ?? Filter.sharedMesh.vertices;
		// Centre height is halfway between inner grid vertices 5 and 10, and rays start one unit
		// above it.
		float centerHeight = Mathf.Lerp(verts[5].y, verts[10].y, 0.5f);
		Vector3 rayOrigin = base.transform.position + new Vector3(0f, centerHeight + 1f, 0f);
		Vector3 offset = new Vector3(0f, surface.ParticleHeightOffset, 0f);
		Quaternion rotation = base.transform.rotation;
		float yawOffset = 0f;
		int floorMask = MiscHelper.GetLayerMask("Floor");
		int shadowCasterMask = MiscHelper.GetLayerMask("Default") | MiscHelper.GetLayerMask("Tree");
		// Shaded particles use the start colour at half brightness, alpha unchanged.
		Color shadowColor = Particles.main.startColor.color;
		shadowColor.r *= 0.5f;
		shadowColor.g *= 0.5f;
		shadowColor.b *= 0.5f;
		Vector3 lightRayOffset = ((mainLight != null) ? (mainLight.forward * 100f) : Vector3.forward);
		IntPoint blockPoint = new IntPoint(BlockX, BlockZ);
		// Edges with land beyond them let particles reach the cell border; other edges keep one
		// spacing inward.
		bool landNegX = SurfaceBlockExists(blockPoint.Add(-1, 0), blockLocs);
		bool landPosX = SurfaceBlockExists(blockPoint.Add(1, 0), blockLocs);
		bool landPosZ = SurfaceBlockExists(blockPoint.Add(0, 1), blockLocs);
		bool landNegZ = SurfaceBlockExists(blockPoint.Add(0, -1), blockLocs);
		float randomRotationFactor = (surface.ParticleRandomRotation ? 1 : 0);
		TerrainParticles mainTerrainParticles = Particles.GetComponent<TerrainParticles>();
		TerrainParticles reflectiveTerrainParticles = null;
		if (ReflectiveParticles != null)
		{
			reflectiveTerrainParticles = ReflectiveParticles.GetComponent<TerrainParticles>();
		}
		if (IsSplit)
		{
			Vector3 splitCenter = rayOrigin + rotation * new Vector3(0.5f, 0f, 0.5f);
			// Yaw points the cluster away from the upper corner; e.g. SplitUpperCorner 1 gives -90
			// + 45 = -45 degrees.
			float splitYaw = (float)(-SplitUpperCorner * 90) + 45f + yawOffset;
			Vector3 vector2 = Quaternion.Euler(0f, splitYaw, 0f) * Vector3.back;
			if (RaycastExt.SafeRaycast(splitCenter + vector2 * 0.15f, Vector3.down, out var hitInfo, 3f, floorMask) && !GameScene.PointIsInHole(hitInfo.point))
			{
				ParticleSystem.EmitParams emitParams = default(ParticleSystem.EmitParams);
				Vector3 localPos = Particles.transform.InverseTransformPoint(hitInfo.point + offset);
				emitParams.position = localPos;
				emitParams.velocity = Vector3.zero;
				emitParams.startSize = Particles.main.startSize.constant;
				emitParams.startLifetime = float.MaxValue;
				emitParams.startColor = Particles.main.startColor.color;
				if (mainLight != null && RaycastExt.SafeRaycast(emitParams.position - lightRayOffset, mainLight.forward, 100f, shadowCasterMask))
				{
					emitParams.startColor = shadowColor;
				}
				if (surface.AlignParticlesUp)
				{
					emitParams.rotation3D = new Vector3(90f, (float)UnityEngine.Random.Range(-180, 180) * randomRotationFactor, 0f);
				}
				else
				{
					emitParams.rotation3D = new Vector3(UnityEngine.Random.Range(-10, 10) * randomRotationFactor, splitYaw, 0f);
				}
				if (UnityEngine.Random.value <= surface.GrassParticlesProbability)
				{
					if (mainTerrainParticles != null)
					{
						mainTerrainParticles.AddSpawnPoint(localPos, emitParams.rotation3D, emitParams.startColor);
					}
					Particles.Emit(emitParams, 1);
					if (ReflectiveParticles != null)
					{
						ReflectiveParticles.Emit(emitParams, 1);
						if (reflectiveTerrainParticles != null)
						{
							reflectiveTerrainParticles.AddSpawnPoint(localPos, emitParams.rotation3D, emitParams.startColor);
						}
					}
				}
				// The extra three particles are spread along two directions 45 degrees either side
				// of the cluster direction, each with its own probability roll.
				vector2 = Quaternion.Euler(0f, splitYaw + 45f, 0f) * Vector3.back;
				Vector3 vector4 = Quaternion.Euler(0f, splitYaw - 45f, 0f) * Vector3.back;
				if (UnityEngine.Random.value <= surface.GrassParticlesProbability)
				{
					emitParams.position = localPos + vector2 * -0.1f + vector4 * 0.3f;
					if (surface.AlignParticlesUp)
					{
						emitParams.rotation3D = new Vector3(90f, (float)UnityEngine.Random.Range(-180, 180) * randomRotationFactor, 0f);
					}
					else
					{
						emitParams.rotation3D = new Vector3(0f, yawOffset, 0f);
					}
					Particles.Emit(emitParams, 1);
					if (mainTerrainParticles != null)
					{
						mainTerrainParticles.AddSpawnPoint(emitParams.position, emitParams.rotation3D, emitParams.startColor);
					}
				}
				if (UnityEngine.Random.value <= surface.GrassParticlesProbability)
				{
					emitParams.position = localPos + vector4 * -0.1f + vector2 * 0.3f;
					if (surface.AlignParticlesUp)
					{
						emitParams.rotation3D = new Vector3(90f, (float)UnityEngine.Random.Range(-180, 180) * randomRotationFactor, 0f);
					}
					else
					{
						emitParams.rotation3D = new Vector3(0f, 90f + yawOffset, 0f);
					}
					Particles.Emit(emitParams, 1);
					if (mainTerrainParticles != null)
					{
						mainTerrainParticles.AddSpawnPoint(emitParams.position, emitParams.rotation3D, emitParams.startColor);
					}
				}
				if (UnityEngine.Random.value <= surface.GrassParticlesProbability)
				{
					emitParams.position = localPos + vector4 * 0.3f + vector2 * 0.3f;
					if (surface.AlignParticlesUp)
					{
						emitParams.rotation3D = new Vector3(90f, (float)UnityEngine.Random.Range(-180, 180) * randomRotationFactor, 0f);
					}
					else
					{
						emitParams.rotation3D = new Vector3(0f, 90f + yawOffset, 0f);
					}
					Particles.Emit(emitParams, 1);
					if (mainTerrainParticles != null)
					{
						mainTerrainParticles.AddSpawnPoint(emitParams.position, emitParams.rotation3D, emitParams.startColor);
					}
				}
			}
			return;
		}
		// num5 stays 0 here, so every grid particle also goes to the reflective system when one
		// exists.
		int num5 = 0;
		// E.g. 4 per width gives spacing 0.25 and limits 0.25..0.75; column 3 lands at 1.0 and is
		// clamped to 0.75 unless land lies in +X.
		float spacing = 1f / surface.MaxGrassParticlesPerTileWidth;
		float minPos = spacing;
		float maxPos = 1f - spacing;
		float jitter = minPos * surface.ParticleSpreadRandomness;
		for (int i = 0; i < surface.MaxGrassParticlesPerTileWidth; i++)
		{
			for (int j = 0; j < surface.MaxGrassParticlesPerTileWidth; j++)
			{
				if (!(UnityEngine.Random.value <= surface.GrassParticlesProbability) || !RaycastExt.SafeRaycast(rayOrigin + rotation * new Vector3(Mathf.Clamp(minPos + spacing * (float)i + UnityEngine.Random.Range(0f - jitter, jitter) * randomRotationFactor, landNegX ? 0f : minPos, landPosX ? 1f : maxPos), 0f, Mathf.Clamp(minPos + spacing * (float)j + UnityEngine.Random.Range(0f - jitter, jitter), landNegZ ? 0f : minPos, landPosZ ? 1f : maxPos)), Vector3.down, out var hitInfo, 3f, floorMask) || GameScene.PointIsInHole(hitInfo.point))
				{
					continue;
				}
				ParticleSystem.EmitParams emitParams = default(ParticleSystem.EmitParams);
				Vector3 localPos = Particles.transform.InverseTransformPoint(hitInfo.point + offset);
				emitParams.startLifetime = float.MaxValue;
				emitParams.position = localPos;
				emitParams.velocity = Vector3.zero;
				emitParams.startSize = Particles.main.startSize.constant;
				emitParams.startLifetime = float.MaxValue;
				emitParams.startColor = Particles.main.startColor.color;
				if (mainLight != null && RaycastExt.SafeRaycast(emitParams.position - lightRayOffset, mainLight.forward, 100f, shadowCasterMask))
				{
					emitParams.startColor = shadowColor;
				}
				// Half the particles get an extra 180 degree turn.
				float flipYaw = ((UnityEngine.Random.value > 0.5f) ? 180 : 0);
				if (surface.AlignParticlesUp)
				{
					emitParams.rotation3D = new Vector3(90f, (float)UnityEngine.Random.Range(-180, 180) * randomRotationFactor, 0f);
				}
				else
				{
					emitParams.rotation3D = new Vector3(UnityEngine.Random.Range(-10, 10), (float)UnityEngine.Random.Range(-180, 180) * randomRotationFactor + flipYaw + yawOffset, 0f);
				}
				Particles.Emit(emitParams, 1);
				if (mainTerrainParticles != null)
				{
					mainTerrainParticles.AddSpawnPoint(localPos, emitParams.rotation3D, emitParams.startColor);
				}
				if (num5 == 0 || num5 == 2)
				{
					if (ReflectiveParticles != null)
					{
						ReflectiveParticles.Emit(emitParams, 1);
					}
					if (reflectiveTerrainParticles != null)
					{
						reflectiveTerrainParticles.AddSpawnPoint(localPos, emitParams.rotation3D, emitParams.startColor);
					}
				}
			}
		}
	}

	/// <summary>
	/// Falls back to the BlockyTerrain in the parents when none is passed, and returns null if none
	/// is found.
	/// </summary>
	public SurfaceData GetSurface(BlockyTerrain terrain)
	{
		if (terrain == null)
		{
			terrain = GetComponentInParent<BlockyTerrain>();
		}
		if (terrain != null)
		{
			return terrain.TerrainConfig.GetSurfaceDataFromIndex(TileIndex);
		}
		return null;
	}

	/// <summary>
	/// Centre of the tile square from its origin corner along the block's forward and right axes.
	/// </summary>
	public Vector3 GetCenter()
	{
		return base.transform.position + base.transform.forward * BlockyTerrain.TILE_SIZE * 0.5f + base.transform.right * BlockyTerrain.TILE_SIZE * 0.5f;
	}
}

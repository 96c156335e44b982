/*
 * Holds terrain rendering settings for a scene object: the source texture, materials, block
 * prefabs, the tile, prop and pattern lists, and options for undersides and UV generation. Its
 * methods look up a tile's surface data by list index or by tile type. They also match a physics
 * material to a tile to test whether a grass prefab belongs to that surface. The material
 * dictionary is not serialized, so CacheTileMaterials must run before the cached grass check can
 * find anything.
 */
using System.Collections.Generic;
using UnityEngine;
using Peltelix.Core;

public class TerrainConfig : MonoBehaviour
{
    public Texture2D SourceTexture;
    public Material Material;
    public Material HighlightMaterial;
    public Material PropHighlightMaterial;
    public Material SelectedPropHighlightMaterial;
    public int TextureSourceWidth;
    public int TextureSourceHeight;
    public MeshFilter ShadowMeshPrefab;
    public MeshFilter CornerShadowMeshPrefab;

    public TerrainBlock TerrainBlockCombinedPrefab;
    public TerrainBlock TerrainHitsCombinedPrefab;
    public TerrainBlock TerrainWallsCombinedPrefab;
    public TerrainBlock TerrainInvisibleWallsPrefab;
    public TerrainBlock TerrainUndersidesPrefab;

    public TerrainBlock TerrainBlockPrefab;
    public HiddenBlock HiddenBlockPrefab;
    public FakeBlock FakeBlockPrefab;

    public GameObject TerrainShadowMenuReplacement;

    public int TileWidth = 64;

    public List<TerrainTile> TerrainTiles = new List<TerrainTile>();
    public List<TerrainProp> TerrainTrees = new List<TerrainProp>();
    public List<TerrainPattern> Patterns = new List<TerrainPattern>();
    public List<LevelProp> Props = new List<LevelProp>();

    /// <summary>
    /// Returns null for an index outside TerrainTiles and also for a null entry at a valid index;
    /// for example, index 5 with 3 tiles gives null.
    /// </summary>
    public SurfaceData GetSurfaceDataFromIndex(int index)
    {
        if (index >= 0 && index < TerrainTiles.Count)
        {
            TerrainTile tile = TerrainTiles[index];
            if (tile == null)
            {
                return null;
            }
            return tile.SurfaceData;
        }
        return null;
    }

    /// <summary>
    /// Scans in list order and returns the first tile whose type matches, so later tiles of the
    /// same type are never reached.
    /// </summary>
    public SurfaceData GetSurfaceDataFromSurfaceType(TerrainTile.ETileType SurfaceType)
    {
        for (int i = 0; i < TerrainTiles.Count; i++)
        {
            if (TerrainTiles[i].TileType == SurfaceType)
            {
                return TerrainTiles[i].SurfaceData;
            }
        }
        return null;
    }

    public TerrainTile GetTileDataFromSurfaceType(TerrainTile.ETileType SurfaceType)
    {
        for (int i = 0; i < TerrainTiles.Count; i++)
        {
            if (TerrainTiles[i].TileType == SurfaceType)
            {
                return TerrainTiles[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Empty after loading because it is not serialized, until CacheTileMaterials fills it.
    /// </summary>
    [System.NonSerialized] private Dictionary<PhysicMaterial, TerrainTile> _tileMaterialLookup = new Dictionary<PhysicMaterial, TerrainTile>();

    public void CacheTileMaterials()
    {
        _tileMaterialLookup.Clear();
        for (int i = 0; i < TerrainTiles.Count; i++)
        {
            var t = TerrainTiles[i];
            if (t != null && t.SurfaceData != null && t.SurfaceData.Material != null)
            {
                // Keeps only the first tile for each physics material, matching the first-match
                // order of the list lookups; later tiles that share that material are ignored.
                if (!_tileMaterialLookup.ContainsKey(t.SurfaceData.Material))
                    _tileMaterialLookup[t.SurfaceData.Material] = t;
            }
        }
    }

    /// <summary>
    /// Reads only the cache, so a material that was never cached returns false with tile left null.
    /// The result is true when either the tile's override or its surface's grass prefab is the
    /// given prefab.
    /// </summary>
    public bool HasGrassPrefabForSurfaceCached(PhysicMaterial material, GrassPointCloudRenderer prefab, out TerrainTile tile)
    {
        if (material == null)
        {
            tile = null;
            return false;
        }
        if (_tileMaterialLookup.TryGetValue(material, out tile))
        {
            // tile.SurfaceData is non-null here because the cache only holds tiles that have
            // surface data.
            return tile != null && (tile.GrassPrefabOverride == prefab || tile.SurfaceData.GrassPrefab == prefab);
        }
        return false;
    }

    /// <summary>
    /// Searches the list on every call instead of using the cache, so it works before
    /// CacheTileMaterials has run. tile is set even when the result is false.
    /// </summary>
    public bool HasGrassPrefabForSurface(PhysicMaterial material, GrassPointCloudRenderer prefab, out TerrainTile tile)
    {
        tile = TerrainTiles.Find(t => t.SurfaceData != null && t.SurfaceData.Material == material);
        return tile != null && (tile.GrassPrefabOverride == prefab || tile.SurfaceData.GrassPrefab == prefab);
    }

    /// <summary>
    /// Indices outside the list count as out of bounds as well as tiles typed OutOfBounds; for
    /// example, -1 gives true before the list is indexed.
    /// </summary>
    public bool TileIsOutOfBounds(int index)
    {
        return index < 0 || index >= TerrainTiles.Count || (TerrainTiles[index].TileType == TerrainTile.ETileType.OutOfBounds);
    }

    public List<AnimationCurve> UndersideCurves = new List<AnimationCurve>();

    public iTween.EaseType UndersidePullInEasingFunction;

    public float UndersideHeight = 10.0f;
    public float UndersideExtrudeDist = 0.5f;
    public float UndersidePullInRatio = 0.3f;

    public bool GenerateUndersides = false;

    public bool GenerateContinuousUVs = false;

    public bool TileWallUVs = false;

    public float WaterEdgeHeightScalar = 2f;

    public bool ForceNonReflectiveGround = false;

    public Shader NormalVisualizerShader;
    public Shader SlopeVisualizerShader;
    public Shader HeightsVisualizeShader;
}

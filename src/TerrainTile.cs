/*
 * Holds the serialized settings for one terrain tile type: material, surface, fringe and overhang
 * references, and a graphics height offset. GetHeightOffset gives that offset as either a fixed
 * value or a noise-varied one.
 */
using UnityEngine;
using System;


// This contains all the data for a specific terrain tile.
[Serializable]
public class TerrainTile {
    public enum ETileType
    {
        None,
        Edge,
        Water,
        Grass,
        CutGrass,
        LongGrass,
        Rock,
        Dirt,
        Sand,
        OutOfBounds,
        Hidden,
        Fake
    };

    /// <summary>
    /// Counts the ETileType names once at static init; with the twelve members shown it is 12.
    /// </summary>
    public static int MaxTiles = Enum.GetNames(typeof(ETileType)).Length;

    public ETileType TileType;
    public int Index;
    public ETileType[] FringeAgainst = new ETileType[0];
    public Material Material;
    public SurfaceData SurfaceData;
    public GrassPointCloudRenderer GrassPrefabOverride;
    public WaterBlock Block;
    public TerrainFringe Fringe;
    public TerrainOverhangPath Overhang;
    public bool CanBevel = false;
    public bool Unused = false;
    public float Scale = 1f;
    public float GraphicsHeightOffset = 0f;
    public float GraphicsHeightOffsetMin = 0f;
    public bool RandomizeHeightOffset = false;
    public float RandomHeightOffsetScale = 1f;
    public bool ApplyOffsetToEdges = true;
    public TerrainBlock BlockOverridePrefab = null;

    /// <summary>
    /// Without randomizing, returns GraphicsHeightOffset. Otherwise it samples Perlin noise on XZ
    /// scaled by RandomHeightOffsetScale and blends from GraphicsHeightOffsetMin to
    /// GraphicsHeightOffset. Mathf.Lerp clamps the noise to 0..1, so noise 0.5 with min 0 and max 1
    /// gives 0.5.
    /// </summary>
    public float GetHeightOffset(Vector3 pos)
    {
        if( RandomizeHeightOffset == false )
        {
            return GraphicsHeightOffset;
        }
        else
        {
            float noise = (float) PerlinNoise.GetNoise(pos.x * RandomHeightOffsetScale, 0, pos.z * RandomHeightOffsetScale);

            return Mathf.Lerp(GraphicsHeightOffsetMin, GraphicsHeightOffset, noise);
        }
    }
}

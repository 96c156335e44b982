/*
 * Serializable snapshot of one terrain block, used to write a block out and rebuild it. FromBlock
 * records the block's state, including the heights of its first 16 mesh vertices as strings, its
 * split partner and its placed props. ToBlock writes heights and fields back into an existing
 * block's mesh and instantiates the props, and ManagedSplitBlock recreates the split partner.
 * GetTrees is the hook a subclass overrides to give ToBlock its own prop array.
 */
using System.Linq;
using Peltelix.Core;
using UnityEngine;

[System.Serializable]
public class DevTerrainBlockData_Base
{
}

[System.Serializable]
public class DevTerrainBlockData
{
    public int X;
    public int Z;
    public int Tile;
    public int Pattern;
    public PropData[] trees;

    public int Layer;

    public int FlowX;
    public int FlowZ;

    public int SplitTile;
    public int SplitPattern;
    /// <summary>
    /// -1 means the block has no split partner, and ManagedSplitBlock then creates nothing.
    /// </summary>
    public int SplitCorner = -1;
    /// <summary>
    /// Filled only when the partner sits on a different height layer; otherwise its heights are
    /// folded into Heights.
    /// </summary>
    public string[] SplitHeights;
    public int SplitLayer;

    /// <summary>
    /// One entry per main grid vertex; on load, the mesh's edge vertices after these are rebuilt
    /// from them.
    /// </summary>
    public string[] Heights = new string[16];

    public DevTerrainBlockData(TerrainBlock block)
    {
        FromBlock(block);
    }

    protected virtual PropData_Base[] GetTrees()
    {
        return trees;
    }

    public virtual void FromBlock(TerrainBlock block)
    {
        X = block.BlockX;
        Z = block.BlockZ;

        Tile = block.TileIndex;
        Pattern = block.PatternIndex;
        Layer = block.HeightLayer;
        Vector3[] sharedV = block.Filter.sharedMesh.vertices;
        

        // Flow is scaled by 200 into ints: 0.37 becomes 74 and reads back as 0.37, while the cast
        // truncates 0.123 to 24, which reads back as 0.12.
        FlowX = (int)(block.FlowDir.x * 200);
        FlowZ = (int)(block.FlowDir.z * 200);

        // Partners on the same layer are saved as one surface, with their shared edges and inner
        // corners merged into this block's heights.
        if (block.OtherSplitBlock != null && block.OtherSplitBlock.HeightLayer == block.HeightLayer)
        {
            sharedV = GetSimulatedMergedVertices(block);
        }


        for (int i = 0; i < 16; i++)
        {
            Heights[i] = TerrainHelper.ToJsonString(sharedV[i].y);
        }

        if (block.OtherSplitBlock != null)
        {
            SplitTile = block.OtherSplitBlock.TileIndex;
            SplitCorner = block.OtherSplitBlock.SplitUpperCorner;
            SplitPattern = block.OtherSplitBlock.PatternIndex;
            SplitLayer = block.OtherSplitBlock.HeightLayer;

            if (block.OtherSplitBlock.HeightLayer != block.HeightLayer)
            {
                Vector3[] split = block.OtherSplitBlock.Filter.sharedMesh.vertices;
                SplitHeights = new string[16];
                for (int i = 0; i < 16; i++)
                {
                    SplitHeights[i] = TerrainHelper.ToJsonString(split[i].y);
                }
            }
        }
        // Counts non-null props first so the array has no empty slots.
        int count = 0;
        foreach (var tree in block.Trees)
        {
            if (tree != null)
            {
                count++;
            }
        }

        trees = new PropData[count];

        int j = 0;
        foreach (var tree in block.Trees)
        {
            if (tree != null)
            {
                PropData find = new PropData(tree.transform);
                find.propIndexInCategory = tree.PropIndexInCategory;
                find.PropIDInWorld = tree.PropIDInWorld;

                trees[j] = find;
                j++;
            }
        }
    }

    public virtual void ToBlock(BlockyTerrain terrain, TerrainBlock block, int version)
    {
        Vector3[] sharedV = block.Filter.sharedMesh.vertices;
        for (int i = 0; i < 16; i++)
        {
            sharedV[i].y = TerrainHelper.FromJsonString(Heights[i]);
            // Loaded heights are clamped to at least 0.5.
            sharedV[i].y = Mathf.Max(sharedV[i].y, 0.5f);
        }

        // Edge vertices come in groups of 8 per edge, and the last four of each group copy the
        // main vertex named in Edges for that edge; for j = 13, that is Edges[1][1].
        for (int i = TerrainBlock.EdgeVertStartIdx; i < sharedV.Length; i++)
        {
            int j = i - TerrainBlock.EdgeVertStartIdx;
            if (j % 8 >= 4)
            {
                int corner = Mathf.FloorToInt(j / 8);
                int pos = TerrainBlock.Edges[corner][j % 8 - 4];
                sharedV[i] = sharedV[pos];
            }
        }


        // Mesh.vertices returns a copy, so the edited array must be assigned back before normals
        // and bounds are recalculated.
        block.Filter.sharedMesh.vertices = sharedV;
        block.Filter.sharedMesh.RecalculateNormals();
        block.Filter.sharedMesh.RecalculateBounds();

        block.TileIndex = Tile;
        block.PatternIndex = Pattern;
        block.HeightLayer = Layer;
        block.FlowDir.x = FlowX * 0.005f;
        block.FlowDir.z = FlowZ * 0.005f;


        PropData_Base[] treesToRead = GetTrees();
        if (treesToRead != null)
        {
            bool loadTrees = true;
            if (Application.isPlaying)
            {
                // During play, props on blocks outside the terrain's Min/Max range are skipped.
                if (block.BlockX < terrain.MinX || block.BlockX > terrain.MaxX ||
                block.BlockZ < terrain.MinZ || block.BlockZ > terrain.MaxZ)
                {
                    //IN RUNTIME PROPS ARE ONLY REQUIRED WHEN/FROM/IN PLAYABLE BLOCKS
                    loadTrees = false;
                }
            }
            if (loadTrees)
            {
                foreach (var tree in treesToRead)
                {
                    // Only data newer than version 2 calls Load on a prop before it is read.
                    if (version > 2)
                    {
                        tree.Load();
                    }
                    // Prop indexes outside the configured tree list are skipped rather than
                    // instantiated.
                    if (tree.propIndexInCategory >= 0 && tree.propIndexInCategory < terrain.TerrainConfig.TerrainTrees.Count)
                    {
                        TerrainProp instance = null;
                        instance = UnityEngine.Object.Instantiate(terrain.TerrainConfig.TerrainTrees[tree.propIndexInCategory]);
                        instance.transform.parent = block.transform;


                        tree.To(instance.transform);

                        instance.Block = block;
                        instance.PropIndexInCategory = tree.propIndexInCategory;
                        instance.PropIDInWorld = tree.PropIDInWorld;

                        block.Trees.Add(instance);
                    }
                }
            }

        }

    }

    public TerrainBlock ManagedSplitBlock(BlockyTerrain terrain, TerrainBlock block)
    {
        if (SplitCorner == -1)
        {
            return null;
        }

        TerrainBlock split = BlockyTerrain.CreateSplitBlock(block, SplitCorner, terrain, SplitTile, SplitPattern, managed: true);
        split.gameObject.name += "_newlySplit";
        split.HeightLayer = SplitLayer;

        // Heights are restored only when the layers differ and SplitHeights has 16 entries; the
        // edge vertices are then rebuilt as in ToBlock, without the 0.5 clamp.
        if (Layer != SplitLayer && SplitHeights.Length == 16)
        {
            Vector3[] sharedV = split.Filter.sharedMesh.vertices;
            for (int i = 0; i < 16; i++)
            {
                sharedV[i].y = TerrainHelper.FromJsonString(SplitHeights[i]);
            }

            for (int i = TerrainBlock.EdgeVertStartIdx; i < sharedV.Length; i++)
            {
                int j = i - TerrainBlock.EdgeVertStartIdx;
                if (j % 8 >= 4)
                {
                    int corner = Mathf.FloorToInt(j / 8);
                    int pos = TerrainBlock.Edges[corner][j % 8 - 4];
                    sharedV[i] = sharedV[pos];
                }
            }

            split.Filter.sharedMesh.vertices = sharedV;
            split.Filter.sharedMesh.RecalculateNormals();
            split.Filter.sharedMesh.RecalculateBounds();

        }

        return split;
    }

    /// <summary>
    /// Builds the 16 heights saved for a same-layer split pair. The two edges after the upper
    /// corner come from the partner, with the four main vertices and the two morph vertices of each
    /// step, at 16 + 8i + e and 4 beyond. Each inner corner then takes the vertex, from either
    /// mesh's first 16, nearest in XZ to a probe point.
    /// </summary>
    private Vector3[] GetSimulatedMergedVertices(TerrainBlock block)
    {
        Vector3[] otherSharedV = block.OtherSplitBlock.Filter.sharedMesh.vertices;
        Vector3[] sharedV = block.Filter.sharedMesh.vertices;
        Vector3[] under = sharedV;
        int split = TerrainBlock.IncCorner(block.SplitUpperCorner, 1);
        int nonSplit = TerrainBlock.IncCorner(split, 1);

        for (int i = 0; i < BlockyTerrain.Edges.Length; i++)
        {
            //shared edges
            if (i == split || i == nonSplit)
            {
                var edge = BlockyTerrain.Edges[i];
                for (int e = 0; e < 4; e++)
                {
                    sharedV[edge[e]] = otherSharedV[edge[e]];
                    int morph = 16 + 8 * i + e;
                    sharedV[morph] = otherSharedV[morph];
                    sharedV[morph + 4] = otherSharedV[morph + 4];
                }
            }
        }

        // The probe starts at (0.1, 0.1) and moves to (0.9, 0.1), then (0.9, 0.9), then (0.1,
        // 0.9).
        Vector3 lookFor = new Vector3(0.1f, 0, 0.1f);
        //then find some morphed corner between split/split, non-split/non-split to get != non-split/split merged inner corners
        for (int i = 0; i < BlockyTerrain.InnerCorners.Length; i++)
        {
            // Only vertices within a squared XZ distance of 10 can be picked; on ties the first
            // found wins, with this block checked before its partner at each index.
            float best = 10;
            Vector3 bestV = Vector3.zero;

            for (int j = 0; j < 16; j++)
            {
                Vector3 other = under[j];
                if (lookFor.SquareDistanceXZ(other) < best)
                {
                    best = lookFor.SquareDistanceXZ(other);
                    bestV = other;
                }
                other = otherSharedV[j];
                if (lookFor.SquareDistanceXZ(other) < best)
                {
                    best = lookFor.SquareDistanceXZ(other);
                    bestV = other;
                }
            }
            sharedV[BlockyTerrain.InnerCorners[i]] = bestV;

            if (lookFor.x == 0.1f)
            {
                lookFor.x = 0.9f;
            }
            else if (lookFor.z == 0.1f)
            {
                lookFor.z = 0.9f;
            }
            else
            {
                lookFor.x = 0.1f;
            }
        }
        return sharedV;
    }
}

[System.Serializable]
public class DevTerrainBlockData_Ver2 : DevTerrainBlockData
{
    public PropData_Ver2[] trees2;

    public DevTerrainBlockData_Ver2(TerrainBlock block) : base(block)
    {
    }

    /// <summary>
    /// ToBlock reads props from trees2 instead of the base trees array.
    /// </summary>
    protected override PropData_Base[] GetTrees()
    {
        return trees2;
    }
}

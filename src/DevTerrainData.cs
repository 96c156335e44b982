/*
 * Serializes a BlockyTerrain into plain data classes and rebuilds it from them. Saving walks the
 * TerrainBlock components, records the grid bounds, and keeps one entry per block that is not a
 * split child; TerrainBlockData folds a split half into its owner's entry. Loading destroys and
 * recreates the grid, then runs two passes: the first writes heights, tiles and trees onto the
 * block at each saved X,Z, and the second recreates split halves. Surfaces are refreshed only
 * after both passes, and then the block meshes are updated. PlayerTerrainData follows the same two
 * passes and also restores props, the tee, the hole and par.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using Peltelix.Core;

/// <summary>
/// Editor-side level data made of grid bounds plus per-block entries. Load branches on the version
/// stored in the data, not on CURRENT_VERSION.
/// </summary>
[System.Serializable]
public class DevTerrainData
{
    // 1 - original
    // 0 - oldest? (or unused)
    // independent of the version of Template, we increment the CURRENT_VERSION when we think
    //   there is important info missing from the levelData
    // e.g. level data v1 might always have split terrains loaded as merged
    // e.g. level data v1 does not save progress / if a ball was sunk
    // when we increase CURRENT_VERSION, we know when we get older data what to expect
    // and handle basically like an upgrade
    // note that whenever we increase CURRENT_VERSION, the updated editor must be able to save
    // using the new data.
    // ** make sure to add logic in this Load function to handle `if (version == 1)` or whatever
    public int version = 1;

    /// <summary>
    /// Save copies this into version, so newly saved data carries this number while Load still sees
    /// whatever number older data stored.
    /// </summary>
    public static int CURRENT_VERSION = 3;

    /// <summary>
    /// Inclusive block-grid bounds, found by Save over every block including split children. Load
    /// turns them into the terrain size.
    /// </summary>
    public int MinX;
    public int MinZ;
    public int MaxX;
    public int MaxZ;

    public DevTerrainBlockData[] blocksData;
    /// <summary>
    /// Load reads entries only through this, so a subclass that keeps its entries in another field
    /// can supply them.
    /// </summary>
    protected virtual DevTerrainBlockData[] GetBlocksData() {
        return blocksData;
    }

    public void Save(BlockyTerrain terrain) {
        // Prepares the terrain's trees before any block is captured, so the entries built below
        // see the trees in that prepared state.
        TerrainHelper.PrepareTreesForIndexing(terrain);

        TerrainBlock[] blocks = terrain.GetComponentsInChildren<TerrainBlock>();
        version = CURRENT_VERSION;
        int blockCount = 0;
        // The bounds start at the opposite extremes so the first block sets all four. With no
        // blocks they keep these values and blocksData ends up empty.
        MinX = int.MaxValue;
        MinZ = int.MaxValue;
        MaxX = int.MinValue;
        MaxZ = int.MinValue;
        // This first pass sizes the array: the bounds include split children, but only blocks that
        // are not split children get an entry.
        foreach (TerrainBlock block in blocks) {
            MinX = Mathf.Min(MinX, block.BlockX);
            MinZ = Mathf.Min(MinZ, block.BlockZ);
            MaxX = Mathf.Max(MaxX, block.BlockX);
            MaxZ = Mathf.Max(MaxZ, block.BlockZ);
            if (!block.IsSplitChild()) {
                blockCount++;
            }
        }

        blocksData = new DevTerrainBlockData[blockCount];
        int idx = 0;
        // The second pass fills the array in component order and skips split children, so idx
        // stops at exactly blockCount.
        foreach (TerrainBlock block in blocks) {
            if (block.IsSplitChild()) {
                continue;
            }

            DevTerrainBlockData blockData = new DevTerrainBlockData(block);
            blocksData[idx] = blockData;
            idx++;
        }
    }

    /// <summary>
    /// Has no yield, so everything before the return runs as soon as Load is called. blocksEdited
    /// is appended to, not cleared, and collects each block whose mesh needs rebuilding; the
    /// returned enumerator is whatever TerrainHelper.UpdateBlockMeshes gives back.
    /// </summary>
    public IEnumerator Load(BlockyTerrain terrain, LevelProp currentPropTemplate, List<TerrainBlock> blocksEdited, Dictionary<IntPoint, TerrainBlock> blockLocs)
    {
        terrain.DestroyTerrain();

        // Grid size comes from the inclusive bounds: MinX = -2 and MaxX = 3 give 3 - (-2) + 1 = 6
        // tiles, and the far corner passed below then has x = MaxX + 1 = 4.
        terrain.TileWidth = (MaxX - MinX + 1);
        terrain.TileHeight = MaxZ - MinZ + 1;
        terrain.CreateTerrain(new Vector2(MinX, MinZ), new Vector2(MaxX + 1, MaxZ + 1), autoCenter: true);// clear terrain

        // Snapshot taken right after creation, so split halves made in the second pass are not in
        // this array.
        TerrainBlock[] blocks3 = terrain.GetComponentsInChildren<TerrainBlock>();
        // Version 1 data is not applied block by block. The fresh grid is kept and only its
        // top-level blocks get their surfaces rebuilt.
        if (version == 1)
        {
            int idx3 = 0;
            foreach (TerrainBlock block in blocks3)
            {
                // pruning logic to remove nested blocks
                bool isSplitChild = block.transform.parent.GetComponent<TerrainBlock>() != null;
                if (isSplitChild) { // we dont want to update these blocks
                    continue;
                }
                block.UpdateSurface();
                blocksEdited.Add(block);
                idx3++;
            }
        }
        else
        {
            // Entries come through the virtual getter, so DevTerrainData_Ver2 can supply its own
            // array.
            DevTerrainBlockData[] makedataArr = GetBlocksData();

            // load first pass
            foreach (DevTerrainBlockData data in makedataArr)
            {
                // Linear search for each entry, so this pass costs entries times blocks; only the
                // first block found at the entry's X,Z receives it.
                foreach (TerrainBlock block in blocks3)
                {
                    if (block.BlockX == data.X && block.BlockZ == data.Z)
                    {
                        data.ToBlock(terrain, block, version);
                        blocksEdited.Add(block);
                        break;
                    }
                }
            }

            // load second pass; handle split blocks
            foreach (TerrainBlock block in blocks3)
            {
                // If the matching entry has no split half (ManagedSplitBlock returns null), the
                // search continues over the remaining entries. If it has one, the new half is
                // recorded and the search stops.
                foreach (DevTerrainBlockData data in makedataArr)
                {
                    if (block.BlockX == data.X && block.BlockZ == data.Z)
                    {
                        TerrainBlock splitBlockOptional = data.ManagedSplitBlock(terrain, block);
                        if (splitBlockOptional == null) {
                            continue;
                        }
                        blocksEdited.Add(splitBlockOptional);
                        break;
                    }
                }
            }

            // we prompt the updating of the Block MeshCollider at the very end to save time
            foreach (TerrainBlock block in blocksEdited)
            {
                // Unity's overloaded equality makes destroyed blocks compare equal to null, so any
                // block in the list that has been destroyed is skipped.
                if (block != null) {
                    block.UpdateSurface();
                }
            }
        }

        // update prop positions
        foreach (TerrainBlock block in blocks3)
        {
            // blocks3 was captured before the passes above, so entries destroyed since then read
            // as null here.
            if (block == null) {
                continue;
            }
            // Top-level means parented directly to the terrain, because split halves sit under
            // another block.
            bool isTopLevel = block.transform.parent == terrain.transform;
            if (!isTopLevel) { // only top level applies
                continue;
            }
            block.PatchBlock(terrain);
        }

        // The edited blocks and the caller's blockLocs map are handed to the mesh update in
        // RaiseTerrain mode.
        return TerrainHelper.UpdateBlockMeshes(EEditMode.RaiseTerrain, terrain, blocksEdited, blockLocs);
    }
}

[System.Serializable]
public class DevTerrainData_Ver2 : DevTerrainData
{
    /// <summary>
    /// Entries are stored under their own field name. The override below returns them as the base
    /// entry type through an array cast, so the non-version-1 branch of Load works unchanged.
    /// </summary>
    public DevTerrainBlockData_Ver2[] blocksData2;
    protected override DevTerrainBlockData[] GetBlocksData() {
        return (DevTerrainBlockData[])blocksData2;
    }
}

[System.Serializable]
public class DevTerrainData_VersionReader 
{
    /// <summary>
    /// Holds only the version field, so deserializing saved data into this reads the version
    /// without building any block data.
    /// </summary>
    public int version = 1;
}

/// <summary>
/// Player-facing level data: block entries plus props, the tee, the main hole and par. It stores no
/// bounds, so Load builds from (0,0) using the terrain's current TileWidth and TileHeight.
/// </summary>
[System.Serializable]
public class PlayerTerrainData
{
    public int version = 1;
    public TerrainBlockData[] blocksData;
    /// <summary>
    /// Copied to GameScene.CurrentHole at the end of Load when a current hole exists.
    /// </summary>
    public int Par = 10;

    /// <summary>
    /// Null for data without props, in which case Load skips prop creation.
    /// </summary>
    public PropData[] props;

    public PropData Tee;
    public PropData MainHole;

    public void Load(BlockyTerrain terrain, LevelProp currentPropTemplate, List<TerrainBlock> _blocksEdited)
    {
        terrain.DestroyTerrain();

        // The grid size is taken from the terrain as it already is, not from the data.
        terrain.CreateTerrain(new Vector2(0, 0), new Vector2(terrain.TileWidth, terrain.TileHeight), autoCenter: true);// clear terrain

        // FindObjectsOfType returns only active objects, so inactive props are left alone.
        // DestroyImmediate removes the others now instead of at the end of the frame, so they are
        // gone before the saved props are created below.
        foreach (LevelProp prop in GameObject.FindObjectsOfType<LevelProp>())
        {
            // destroy all level props belonging to the terrain, except the current template
            if (prop.transform.parent != terrain.transform || currentPropTemplate == prop) {
                continue;
            }
            UnityEngine.Object.DestroyImmediate(prop.gameObject);
        }

        TerrainBlock[] blocks3 = terrain.GetComponentsInChildren<TerrainBlock>();
        if (version == 1)
        {
            int idx3 = 0;
            foreach (TerrainBlock block in blocks3)
            {
                // pruning logic to remove nested blocks
                bool isSplitChild = block.transform.parent.GetComponent<TerrainBlock>() != null;
                if (isSplitChild) 
                { // we dont want to update these blocks
                    continue;
                }
                block.UpdateSurface();
                _blocksEdited.Add(block);
                idx3++;
            }
        }
        else
        {
            // load first pass
            foreach (TerrainBlockData data in blocksData)
            {
                // Same two-pass restore as DevTerrainData.Load, except that ToBlock takes no
                // version.
                foreach (TerrainBlock block in blocks3)
                {
                    if (block.BlockX == data.X && block.BlockZ == data.Z)
                    {
                        data.ToBlock(terrain, block);
                        _blocksEdited.Add(block);
                        break;
                    }
                }
            }

            // load second pass; handle split blocks
            foreach (TerrainBlock block in blocks3)
            {
                foreach (TerrainBlockData data in blocksData)
                {
                    if (block.BlockX == data.X && block.BlockZ == data.Z)
                    {
                        TerrainBlock splitBlockOptional = data.ManagedSplitBlock(terrain, block);
                        if (splitBlockOptional == null) {
                            continue;
                        }
                        _blocksEdited.Add(splitBlockOptional);
                        break;
                    }
                }
            }

            // we prompt the updating of the Block MeshCollider at the very end to save time
            foreach (TerrainBlock block in _blocksEdited)
            {
                if (block != null) {
                    block.UpdateSurface();
                }
            }
        }

        if (props != null)
        {
            foreach (PropData prop in props) {
                // The prefab is chosen by propIndexInCategory in TerrainConfig.Props, so an index
                // outside that array throws and stops the rest of Load.
                GameObject newProp = UnityEngine.Object.Instantiate(terrain.TerrainConfig.Props[prop.propIndexInCategory].gameObject);
                // Parenting happens before To runs, so the stored local transform is applied
                // relative to the terrain.
                newProp.transform.SetParent(terrain.transform);
                LevelProp lp = newProp.GetComponent<LevelProp>();
                lp.PropIndexInCategory = prop.propIndexInCategory;
                // Setting the ID before LevelProp.Start runs on the new object keeps the saved ID;
                // only an ID of -1 is replaced there.
                lp.PropIDInWorld = prop.PropIDInWorld;
                lp.elevationOffset = prop.elevationOffset;
                prop.To(newProp.transform);
            }
        }

        // Only the first PlayerStart with SpawnsPlayer is considered, and the loop stops there
        // whether or not Tee is set.
        PlayerStart[] starts = GameObject.FindObjectsOfType<PlayerStart>();
        foreach (PlayerStart start in starts) {
            if (start.SpawnsPlayer) {
                if (Tee == null) {
                    break;
                }
                Tee.To(start.transform);
                break;
            }
        }

        // Uses whichever GolfHole FindObjectOfType returns; MainHole is applied only when the data
        // has one.
        GolfHole hole = GameObject.FindObjectOfType<GolfHole>();
        if (MainHole != null) {
            MainHole.To(hole.transform);
        }

        if (GameScene.CurrentHole != null) {
            GameScene.CurrentHole.Par = Par;
        }
    }
}


/// <summary>
/// Here -1 marks an unset index or ID. Load and To do nothing in this base class, and subclasses
/// supply the transform storage.
/// </summary>
[System.Serializable]
public class PropData_Base
{
    public int propIndexInCategory = -1;
    public int PropIDInWorld = -1; // uniquely identifies (to the block) this prop

    public virtual void Load() {}
    public virtual void To(Transform to) {}
}

/// <summary>
/// Keeps the local transform as Unity values directly; TerrainBlockData uses it for trees.
/// </summary>
[System.Serializable]
public class PropData_Ver2 : PropData_Base
{
    public Vector3 localPosition;
    public Quaternion localRotation;
    public Vector3 localScale;

    public PropData_Ver2(Transform from) {
        localPosition = from.localPosition;
        localRotation = from.localRotation;
        localScale = from.localScale;
    }

    public override void To(Transform to) {
        to.localPosition = localPosition;
        to.localRotation = localRotation;
        to.localScale = localScale;
    }
}


/// <summary>
/// Keeps the transform as strings in pos, rot and scale. The NonSerialized vectors are only working
/// copies, filled by the constructor or by Load.
/// </summary>
[System.Serializable]
public class PropData : PropData_Base
{
    // we have to store these "as strings" because unity lacks
    //   proper JsonUtility.ToJson(float) style
    public float elevationOffset;
    /// <summary>
    /// The lengths fix the layout: pos holds x,y,z, rot holds x,y,z,w and scale holds x,y,z. Load
    /// and Save index them directly, so shorter arrays throw.
    /// </summary>
    public string[] pos = new string[3];
    public string[] rot = new string[4];
    public string[] scale = new string[3];

    [System.NonSerialized]
    public Vector3 localPosition;
    [System.NonSerialized]
    public Quaternion localRotation;
    [System.NonSerialized]
    public Vector3 localScale;

    /// <summary>
    /// Captures the local transform and encodes it at once, so a new instance already has its
    /// strings filled.
    /// </summary>
    public PropData(Transform from) {
        localPosition = from.localPosition;
        localRotation = from.localRotation;
        localScale = from.localScale;
        Save();
    }

    // important note, it only transfers the transform not propindex's and such
    public override void To(Transform to) {
        // Decodes the strings first, because deserialization does not fill the NonSerialized
        // fields; this way they hold the saved values before being applied.
        Load();
        to.localPosition = localPosition;
        to.localRotation = localRotation;
        to.localScale = localScale;
    }

    public override void Load() {
        localPosition = new Vector3(
            TerrainHelper.FromJsonString(pos[0]),
            TerrainHelper.FromJsonString(pos[1]),
            TerrainHelper.FromJsonString(pos[2]));

        localRotation = new Quaternion(
            TerrainHelper.FromJsonString(rot[0]),
            TerrainHelper.FromJsonString(rot[1]),
            TerrainHelper.FromJsonString(rot[2]),
            TerrainHelper.FromJsonString(rot[3]));
        
        localScale = new Vector3(
            TerrainHelper.FromJsonString(scale[0]),
            TerrainHelper.FromJsonString(scale[1]),
            TerrainHelper.FromJsonString(scale[2]));
    }

    /// <summary>
    /// Encodes each component with TerrainHelper.ToJsonStringLessPrecision, and Load reads them
    /// back with TerrainHelper.FromJsonString.
    /// </summary>
    public void Save() {
        pos[0] = TerrainHelper.ToJsonStringLessPrecision(localPosition.x);
        pos[1] = TerrainHelper.ToJsonStringLessPrecision(localPosition.y);
        pos[2] = TerrainHelper.ToJsonStringLessPrecision(localPosition.z);

        rot[0] = TerrainHelper.ToJsonStringLessPrecision(localRotation.x);
        rot[1] = TerrainHelper.ToJsonStringLessPrecision(localRotation.y);
        rot[2] = TerrainHelper.ToJsonStringLessPrecision(localRotation.z);
        rot[3] = TerrainHelper.ToJsonStringLessPrecision(localRotation.w);
        
        scale[0] = TerrainHelper.ToJsonStringLessPrecision(localScale.x);
        scale[1] = TerrainHelper.ToJsonStringLessPrecision(localScale.y);
        scale[2] = TerrainHelper.ToJsonStringLessPrecision(localScale.z);
    }
}


/// <summary>
/// One block's saved state: its grid position, the heights of its first 16 mesh vertices as
/// strings, its tile and pattern, its trees, and, when it is split, the tile, pattern and corner of
/// the other half.
/// </summary>
[System.Serializable]
public class TerrainBlockData
{
    public int X;
    public int Z;
    public bool CachedWater;
    /// <summary>
    /// One slot for each vertex index from 0 to 15, so FromBlock and ToBlock both need at least 16
    /// mesh vertices.
    /// </summary>
    public string[] CachedHeights = new string[16];
    public int TileIndex; // tileIndex corresponds to TerrainConfig.Tiles[tileIndex]
    public int TilePattern;
    public PropData_Ver2[] trees;

    public int SplitTileIndex;
    public int SplitTilePattern;
    /// <summary>
    /// Stays -1 unless FromBlock finds a split half, so unsplit blocks restore without one.
    /// </summary>
    public int SplitUpperCorner = -1;

    public TerrainBlockData(TerrainBlock block)
    {
        FromBlock(block);
    }

    public void FromBlock(TerrainBlock block)
    {
        X = block.BlockX;
        Z = block.BlockZ;
        CachedWater = block.Water != null;
        TileIndex = block.TileIndex;
        TilePattern = block.PatternIndex;

        Vector3[] vertsToUse = block.Filter.sharedMesh.vertices;
        // For a split block the heights come from a merged view of both halves, so the 16 saved
        // heights describe the whole tile. The other half's tile, corner and pattern are stored
        // separately below.
        if (block.OtherSplitBlock != null) 
        {
            vertsToUse = GetSimulatedMergedVertices(block);
        }
        for (int i = 0; i < 16; i++) 
        {
            // Heights go through TerrainHelper.ToJsonString here, while PropData uses the
            // LessPrecision variant.
            CachedHeights[i] = TerrainHelper.ToJsonString(vertsToUse[i].y);
        }
        if (block.OtherSplitBlock != null) {
            SplitTileIndex = block.OtherSplitBlock.TileIndex;
            SplitUpperCorner = block.OtherSplitBlock.SplitUpperCorner;
            SplitTilePattern = block.OtherSplitBlock.PatternIndex;
        }

        // Each tree keeps its transform relative to the block, plus its prefab index and world ID.
        trees = new PropData_Ver2[block.Trees.Count];
        int idx2 = 0;
        foreach (TerrainProp tree in block.Trees) {
            PropData_Ver2 td = new PropData_Ver2(tree.transform);
            td.propIndexInCategory = tree.PropIndexInCategory;
            td.PropIDInWorld = tree.PropIDInWorld;
            trees[idx2] = td;
            idx2 += 1;
        }
    }

    public void ToBlock(BlockyTerrain terrain, TerrainBlock block) 
    {
        // Starts from the block's current vertices, so x and z and every vertex past the first 16
        // are kept; the first loop replaces only heights.
        Vector3[] updatedVerts = block.Filter.sharedMesh.vertices;

        for (int i = 0; i < 16; i++) {
            updatedVerts[i].y = TerrainHelper.FromJsonString(CachedHeights[i]);
        }

        // update the shared/edge verts to match (so no seam appears)
        for (int i = 0; i < updatedVerts.Length; i++) {
            int edgeVertIdx = i - TerrainBlock.EdgeVertStartIdx;

            if (i < TerrainBlock.EdgeVertStartIdx) { // its an inner vert
                // Raises any height under 0.5 to 0.5: 0.2 becomes 0.5, while 1.3 is kept.
                updatedVerts[i].y = Mathf.Max(updatedVerts[i].y, 0.5f);
            }
            else if (edgeVertIdx % 8 >= 4) { // its a seam vert
                // make it mirror its proper neighbor vert at the start of array
                int edgeIdx = Mathf.FloorToInt(edgeVertIdx / 8);
                // Each edge owns eight slots after EdgeVertStartIdx, and slots 4 to 7 copy
                // Edges[edge][slot - 4]. For example, edgeVertIdx 13 gives edge 1 and slot 5, so
                // it copies the whole vertex at Edges[1][1], position included.
                int edgeModOffset = (edgeVertIdx % 8) - 4;
                int ownerVertIdx = TerrainBlock.Edges[edgeIdx][edgeModOffset];
                updatedVerts[i] = updatedVerts[ownerVertIdx];
            }
        }

        // The vertices are written back to the shared mesh, and then normals and bounds are
        // recomputed to match the new heights.
        block.Filter.sharedMesh.vertices = updatedVerts;
        block.Filter.sharedMesh.RecalculateNormals();
        block.Filter.sharedMesh.RecalculateBounds();

        block.TileIndex = this.TileIndex;
        block.PatternIndex = this.TilePattern;
        // Null when the data has no tree array. Each tree prefab comes from
        // TerrainConfig.TerrainTrees by its stored index, is parented to the block before its
        // local transform is set, and is added to block.Trees.
        if (trees != null) {
            foreach(PropData_Ver2 i in trees) {
                GameObject newProp = UnityEngine.Object.Instantiate(terrain.TerrainConfig.TerrainTrees[i.propIndexInCategory].gameObject);
                TerrainProp tree = newProp.GetComponent<TerrainProp>();
                newProp.transform.SetParent(block.transform);
                i.To(tree.transform);
                tree.Block = block;
                tree.PropIndexInCategory = i.propIndexInCategory;
                tree.PropIDInWorld = i.PropIDInWorld;
                block.Trees.Add(tree);
            }
        }
    }

    

    public TerrainBlock ManagedSplitBlock(BlockyTerrain terrain, TerrainBlock block)
    {
        TerrainBlock splitBlock = null;
        // -1 used to indicate no split block for this data
        if (this.SplitUpperCorner != -1) {
            // Recreates the other half from the stored corner, tile and pattern; the name suffix
            // marks it in the hierarchy.
            splitBlock = BlockyTerrain.CreateSplitBlock(block, this.SplitUpperCorner, terrain, this.SplitTileIndex, this.SplitTilePattern, true);
            splitBlock.gameObject.name += "_newlySplit";
        }

        return splitBlock;
    }

    /// <summary>
    /// Builds the vertex array the block would have if its halves were merged. It starts from this
    /// half's vertices, copies two edges from the other half, and recomputes the inner corners.
    /// </summary>
    private Vector3[] GetSimulatedMergedVertices(TerrainBlock block) 
    {
        var sharedMesh2 = block.OtherSplitBlock.Filter.sharedMesh;
        Vector3[] thisVerts = block.Filter.sharedMesh.vertices;
        Vector3[] vertsToUse = sharedMesh2.vertices;
        Vector3[] origVerts = thisVerts;

        // The two corner indices that follow SplitUpperCorner, via IncCorner, pick which two edges
        // are taken from the other half.
        int extraCorner = TerrainBlock.IncCorner(block.SplitUpperCorner, 1);
        int extraCorner2 = TerrainBlock.IncCorner(extraCorner, 1);
        // copy the edges because we need to recalculate the block outward corners who are obtained from these edges
        for (int i = 0; i < BlockyTerrain.Edges.Length; i++) {
            if (i != extraCorner && i != extraCorner2) { // we only need to copy 2 edges from the other part
                continue;
            }
            int[] edge = BlockyTerrain.Edges[i];
            for (int j = 0; j < 4; j++) { // copy the inner vert, then the matching outer verts
                thisVerts[edge[j]] = vertsToUse[edge[j]];

                // Outer vertices start at 16 with eight per edge, so for edge 1 and j = 0 the pair
                // copied is 24 and 28.
                int outerVert1 = 16 + (i * 8) + j;
                thisVerts[outerVert1] = vertsToUse[outerVert1];
                thisVerts[outerVert1 + 4] = vertsToUse[outerVert1 + 4];
            }
        }

        // recalculate the corners
        Vector3 testPosition = new Vector3(0.1f, 0, 0.1f);
        for (int i = 0; i < BlockyTerrain.InnerCorners.Length; i++) {
            // A vertex counts only if its squared XZ distance is under 10; if none is, the corner
            // is set to Vector3.zero.
            float closestDist = 10f;
            Vector3 closestVert = Vector3.zero;
            // Checks the first 16 vertices of both halves and keeps the nearest in XZ. The strict
            // comparison keeps whichever was found first on a tie, and this half is checked before
            // the other for each j.
            for (int j = 0; j < 16; j++) {
                float newDist = testPosition.SquareDistanceXZ(origVerts[j]);
                if (newDist < closestDist) {
                    closestDist = newDist;
                    closestVert = origVerts[j];
                }
                newDist = testPosition.SquareDistanceXZ(vertsToUse[j]);
                if (newDist < closestDist) {
                    closestDist = newDist;
                    closestVert = vertsToUse[j];
                }
            }

            thisVerts[BlockyTerrain.InnerCorners[i]] = closestVert;

            // increment test position by making it offset in each direction
            if (testPosition.x == 0.1f) {
                testPosition.x = 0.9f;
            }
            else if (testPosition.z == 0.1f) {
                testPosition.z = 0.9f;
            }
            else { // i = 3
                testPosition.x = 0.1f;
            }
        }

        return thisVerts;
    }
}

/// <summary>
/// A placeable level object. Its IDs and elevation offset are saved through PropData and restored
/// by PlayerTerrainData.Load.
/// </summary>
public class LevelProp : MonoBehaviour
{
    public int PropIndexInCategory;
    [HideInInspector]
    public int PropIDInWorld = -1;   // unique per LevelProp within the same world
    public float MinScale = 0.1f;
    public float MaxScale = 10f;
    public float MinElevationOffset = -1f;
    public float MaxElevationOffset = 1f;
    public float elevationOffset;

    public void Start()
    {
        // Only an unassigned ID (-1) is replaced, so IDs set while loading are kept.
        if (PropIDInWorld == -1) {
            PropIDInWorld = TerrainHelper.FindFirstUnusedInWorldIndex();
        }
    }
}

/*
 * Records a height edit on one block's mesh as two 16-float snapshots, one before and one after.
 * The previous heights are handed in when the action is created. The new heights are read from the
 * mesh by FinalizeAction once the edit ends, so FinalizeAction must run before the action is
 * redone or converted, or CachedHeights keeps its initial zeros. Undo and redo write one snapshot
 * back through AppliedHeightsTo and register the block with the controller. Heights round-trip
 * through JSON as strings via TerrainHelper.
 */
using System;
using UnityEngine;

public class ChangeBlockGeometry : BlockAction
{
    /// <summary>
    /// Only the first 16 vertex heights are stored; edge vertices that mirror a parent vertex are
    /// rebuilt from them in AppliedHeightsTo.
    /// </summary>
    protected float[] CachedHeights = new float[16];
    protected float[] PrevCachedHeights = new float[16];

    public ChangeBlockGeometry(HistoryActionForJSON actionJson) : base(actionJson)
    {
        for (int i = 0; i < 16; i++)
        {
            CachedHeights[i] = TerrainHelper.FromJsonString(actionJson.CachedHeightsStr[i]);
            PrevCachedHeights[i] = TerrainHelper.FromJsonString(actionJson.PrevCachedHeightsStr[i]);
        }
    }

    public ChangeBlockGeometry(TerrainBlock block, float[] prevCachedHeights) : base(block)
    {
        // The array is kept by reference, so the caller must not reuse it for later edits.
        PrevCachedHeights = prevCachedHeights;
    }

    public override void Redo(BlockyTerrain terrain, TerrainEditorController ctrler)
    {
        RefreshCachedBlock(terrain);
        AppliedHeightsTo(cachedBlock, CachedHeights);
        // Undo and redo both register the block with the same RaiseTerrain mode.
        ctrler.AddEditedBlock(cachedBlock, EEditMode.RaiseTerrain);
    }

    public override void Undo(BlockyTerrain terrain, TerrainEditorController ctrler)
    {
        RefreshCachedBlock(terrain);
        AppliedHeightsTo(cachedBlock, PrevCachedHeights);
        ctrler.AddEditedBlock(cachedBlock, EEditMode.RaiseTerrain);
    }

    public override void FinalizeAction()
    {
        for (int i = 0; i < 16; i++)
        {
            // Reads the mesh after the user's edit to capture the new heights, using cachedBlock
            // as set by the constructor.
            CachedHeights[i] = cachedBlock.Filter.sharedMesh.vertices[i].y;
        }
    }

    protected void AppliedHeightsTo(TerrainBlock block, float[] heights)
    {
        // Mesh.vertices returns a copy, so the array is edited locally and only takes effect when
        // assigned back below.
        Vector3[] verts = block.Filter.sharedMesh.vertices;
        for (int i = 0; i < 16; i++)
        {
            verts[i].y = heights[i];
        }

        for (int i = 0; i < verts.Length; i++)
        {
            int offset = i - TerrainBlock.EdgeVertStartIdx;
            if (i < TerrainBlock.EdgeVertStartIdx)
            {
                // Vertices before EdgeVertStartIdx are clamped to at least 0.5. For example, a
                // stored 0.2 becomes 0.5, so heights below that are not restored exactly.
                verts[i].y = Mathf.Max(verts[i].y, 0.5f);
            }
            else if (offset % 8 >= 4)
            {
                // Edge vertices come in groups of 8 per shape, and slots 4 to 7 copy a whole
                // parent vertex. For example, i = EdgeVertStartIdx + 13 gives offset 13, and 13 %
                // 8 = 5, so it copies Edges[1][1]. Slots 0 to 3 are left as they are.
                var shapeIdx = Mathf.FloorToInt((float) (offset / 8));
                var parentVertIdx = TerrainBlock.Edges[shapeIdx][(offset % 8) - 4];
                verts[i] = verts[parentVertIdx];
            }
        }

        block.Filter.sharedMesh.vertices = verts;
        // Normals and bounds are recomputed so lighting and culling follow the new heights.
        block.Filter.sharedMesh.RecalculateNormals();
        block.Filter.sharedMesh.RecalculateBounds();
    }

    public override HistoryActionForJSON Convert()
    {
        var actionJson = base.Convert();
        actionJson.ActionType = HistoryActionType.ChangeBlockGeometry;
        actionJson.CachedHeightsStr = new string[16];
        actionJson.PrevCachedHeightsStr = new string[16];
        for (int i = 0; i < 16; i++)
        {
            actionJson.CachedHeightsStr[i] = TerrainHelper.ToJsonString(CachedHeights[i]);
            actionJson.PrevCachedHeightsStr[i] = TerrainHelper.ToJsonString(PrevCachedHeights[i]);
        }

        return actionJson;
    }
}

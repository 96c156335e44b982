/*
 * Base for edits that target one terrain block. The block is identified by its X/Z grid
 * coordinates rather than by object reference, so an action rebuilt from JSON can locate its block
 * again. The block reference is only a cache resolved by RefreshCachedBlock, and Convert writes
 * just the coordinates, which subclasses extend.
 */
using System;
using UnityEngine;

public abstract class BlockAction : InGameEditorAction
{
    protected int XCoordinate, ZCoordinate;

    public BlockAction(HistoryActionForJSON actionJson)
    {
        XCoordinate = actionJson.XCoordinate;
        ZCoordinate = actionJson.ZCoordinate;
    }

    public BlockAction(TerrainBlock block)
    {
        cachedBlock = block;
        XCoordinate = block.BlockX;
        ZCoordinate = block.BlockZ;
    }

    /// <summary>
    /// Keeps the cache while it still matches the coordinates. Otherwise it scans every
    /// TerrainBlock under the terrain and takes the first match, leaving null when none exists, so
    /// callers must check.
    /// </summary>
    protected void RefreshCachedBlock(BlockyTerrain terrain)
    {
        if (cachedBlock != null && cachedBlock.BlockX == XCoordinate && cachedBlock.BlockZ == ZCoordinate)
            return;

        cachedBlock = null;
        var blocks = terrain.GetComponentsInChildren<TerrainBlock>();
        foreach (var b in blocks)
        {
            if (b.BlockX == XCoordinate && b.BlockZ == ZCoordinate)
            {
                cachedBlock = b;
                return;
            }
        }
    }

    public override HistoryActionForJSON Convert()
    {
        return new HistoryActionForJSON
        {
            XCoordinate = XCoordinate,
            ZCoordinate = ZCoordinate
        };
    }
    
    /// <summary>
    /// Excluded from serialization and rebuilt from the coordinates when needed.
    /// </summary>
    [NonSerialized]
    protected TerrainBlock cachedBlock;
}

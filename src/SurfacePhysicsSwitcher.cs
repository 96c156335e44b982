/*
 * Swaps the physics material on terrain block colliders whose tile uses one surface for another
 * surface's material while this component is enabled, and puts the old material back on disable. A
 * static map from old surface to enabled switcher lets TryToMapSurface redirect surface lookups to
 * the replacement surface during that time.
 */
using System.Collections.Generic;
using UnityEngine;

public class SurfacePhysicsSwitcher : MonoBehaviour
{
    public static SurfaceData TryToMapSurface(SurfaceData oldSurface)
    {
        if (oldSurface == null)
        {
            return null;
        }
        
        SurfacePhysicsSwitcher currentSwitcher = null;
        // Returns null for null input, the registered replacement when a switcher is registered
        // for that surface, and the input unchanged otherwise.
        if (PhysicsSwitchers.TryGetValue(oldSurface, out currentSwitcher))
        {
            return currentSwitcher.NewSurface;
        }

        return oldSurface;
    }

    public BlockyTerrain Terrain;
    public SurfaceData OldSurface;
    public SurfaceData NewSurface;
    public static Dictionary<SurfaceData, SurfacePhysicsSwitcher> PhysicsSwitchers = new Dictionary<SurfaceData, SurfacePhysicsSwitcher>();
    public void ApplyNewSurfaceIfValid(TerrainBlock block)
    {
        var collider = block.GetComponent<MeshCollider>();
        // Only blocks with a MeshCollider whose tile's SurfaceData is OldSurface are changed, and
        // each changed block is recorded so OnDisable can restore it.
        if (collider != null && Terrain.TerrainConfig.TerrainTiles[block.TileIndex].SurfaceData == OldSurface)
        {
            collider.sharedMaterial = NewSurface.Material;
            _appliedBlocks.Add(block);
        }
    }

    private List<TerrainBlock> _appliedBlocks = new List<TerrainBlock>();
    private void OnEnable()
    {
        // Indexer assignment replaces any switcher already registered for OldSurface instead of
        // throwing.
        PhysicsSwitchers[OldSurface] = this;
        
        TerrainBlock[] blocks = Terrain.GetComponentsInChildren<TerrainBlock>(true);
        foreach(TerrainBlock block in blocks)
        {
            if (!block.name.StartsWith("Mesh"))
            {
                ApplyNewSurfaceIfValid(block);
            }
        }
    }

    private void OnDisable()
    {
        PhysicsSwitchers.Remove(OldSurface);
        for (int i = 0; i < _appliedBlocks.Count; i++)
        {
            _appliedBlocks[i].GetComponent<MeshCollider>().sharedMaterial = OldSurface.Material;
        }
    }
}

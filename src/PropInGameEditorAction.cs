/*
 * Shared base for steps on props. It identifies a prop by a world id stored on its LevelProp or
 * TerrainProp component, assigning a fresh id on first use. It also snapshots the local transform,
 * store index and prop type, plus the parent tile coordinates for terrain props. Subclasses call
 * RefreshInWorldObject to get the live object back from the id, then RestoreParent before
 * RestoreTransform, since the transform is local to the parent. The same fields convert to and
 * from a HistoryActionForJSON.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = System.Random;

public abstract class PropInGameEditorAction : InGameEditorAction
{
    /// <summary>
    /// Live scene reference that is not saved; PropIDInWorld is the persistent handle.
    /// </summary>
    [NonSerialized]
    protected GameObject PropInWorld;

    /// <summary>
    /// Index into the terrain config prefab list that Type selects.
    /// </summary>
    protected int PropIndexInStore;
    
    protected Vector3 LocalPosition;
    protected Vector3 LocalScale;
    protected Quaternion LocalRotation;
    protected bool HasParentTile;
    protected int TileParentX, TileParentZ;

    protected PropType Type;
    /// <summary>
    /// A value of -1 means no id has been assigned yet, and Init assigns one.
    /// </summary>
    protected int PropIDInWorld = -1;

    public PropInGameEditorAction(GameObject propObject)
    {
        // LevelProp is tried first, and TerrainProp only when there is none. If neither exists, no
        // fields are set and PropIDInWorld stays -1.
        if (Init(propObject.GetComponent<LevelProp>()))
        {
            return;
        }

        Init(propObject.GetComponent<TerrainProp>());
    }

    public PropInGameEditorAction(HistoryActionForJSON actionForJson)
    {
        PropIDInWorld = actionForJson.PropIDInWorld;
        PropIndexInStore = actionForJson.PropIndexInCategory;
        // For prop records, XCoordinate and ZCoordinate hold the parent tile coordinates.
        TileParentX = actionForJson.XCoordinate;
        TileParentZ = actionForJson.ZCoordinate;
        LocalPosition = actionForJson.LocalPosition;
        LocalScale = actionForJson.LocalScale;
        LocalRotation = actionForJson.LocalRotation;
        Type = actionForJson.PropType;
        HasParentTile = actionForJson.HasParentTile;
    }

    public override HistoryActionForJSON Convert()
    {
        return new HistoryActionForJSON
        {
            PropType = Type,
            PropIDInWorld = PropIDInWorld,
            PropIndexInCategory = PropIndexInStore,
            XCoordinate = TileParentX,
            ZCoordinate = TileParentZ,
            LocalPosition = LocalPosition,
            LocalScale = LocalScale,
            LocalRotation = LocalRotation,
            HasParentTile = HasParentTile
        };
    }

    public bool Init(LevelProp prop)
    {
        if (prop == null)
            return false;
        
        // The id is written back to the component so later steps on the same prop reuse it instead
        // of taking a new one.
        if (prop.PropIDInWorld == -1)
        {
            prop.PropIDInWorld = TerrainHelper.FindFirstUnusedInWorldIndex();
        }
        PropIDInWorld = prop.PropIDInWorld;
        
        PropInWorld = prop.gameObject;
        PropIndexInStore = prop.PropIndexInCategory;
        Type = PropType.Level;
        // Runs after PropInWorld is set, because InitTransform reads it.
        InitTransform();
        return true;
    }
    
    public bool Init(TerrainProp prop)
    {
        if (prop == null)
            return false;
        
        if (prop.PropIDInWorld == -1)
        {
            prop.PropIDInWorld = TerrainHelper.FindFirstUnusedInWorldIndex();
        }
        PropIDInWorld = prop.PropIDInWorld;
        
        PropInWorld = prop.gameObject;
        PropIndexInStore = prop.PropIndexInCategory;
        Type = PropType.Terrain;
        InitTransform();

        // Only terrain props record a parent tile; level props keep HasParentTile false.
        HasParentTile = prop.Block != null;
        if (HasParentTile)
        {
            TileParentX = prop.Block.BlockX;
            TileParentZ = prop.Block.BlockZ;
        }

        return true;
    }

    protected void RefreshInWorldObject()
    {
        // Unity's null check treats a destroyed object as null, so a destroyed or missing
        // reference triggers a lookup by id. The lookup can still leave the reference null if no
        // prop carries that id.
        if (PropInWorld != null) 
            return;

        PropInWorld = TerrainHelper.FindPropOfWorldIndex(PropIDInWorld);
    }

    protected void InitTransform()
    {
        var propTransform = PropInWorld.transform;
        LocalScale = propTransform.localScale;
        LocalPosition = propTransform.localPosition;
        LocalRotation = propTransform.localRotation;
    }

    protected void RestoreTransform()
    {
        var propTransform = PropInWorld.transform;
        propTransform.localScale = LocalScale;
        propTransform.localPosition = LocalPosition;
        propTransform.localRotation = LocalRotation;
    }

    protected void RestoreParent(BlockyTerrain terrain)
    {
        // The terrain root is set first, so a prop with no saved tile, or whose tile is not found,
        // ends up directly under the terrain.
        PropInWorld.transform.parent = terrain.transform;

        if (!HasParentTile)
            return;

        ReparentTo(terrain, TileParentX, TileParentZ);
    }

    protected void ReparentTo(BlockyTerrain terrain, int X, int Z)
    {
        // Level props are skipped and stay wherever the caller put them.
        var terrainProp = PropInWorld.GetComponent<TerrainProp>();
        if (terrainProp == null)
            return;
        
        var allBlocks = terrain.GetComponentsInChildren<TerrainBlock>();
        // Linear scan over every block under the terrain; the first block with matching
        // coordinates wins.
        foreach (var b in allBlocks)
        {
            if (b.BlockX == X && Z == b.BlockZ)
            {
                // The prop leaves its old block's Trees list before joining the new one, so it is
                // listed in one block only.
                if (terrainProp.Block != null)
                    terrainProp.Block.Trees.Remove(terrainProp);
                
                terrainProp.Block = b;
                b.Trees.Add(terrainProp);
                PropInWorld.transform.parent = b.transform;
                break;
            }
        }
    }
}

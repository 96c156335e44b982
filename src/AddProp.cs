/*
 * Records placing a prop so the placement can be replayed or reverted. Redo builds a fresh
 * instance from the terrain config prefab lists using the stored store index. It then attaches the
 * instance to the terrain or its saved tile, applies the saved local transform, and writes the
 * index and world id onto its LevelProp or TerrainProp. Undo looks the object up again and
 * destroys it. Serialization adds only the action type to the shared prop fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AddProp : PropInGameEditorAction
{
    public AddProp(GameObject propObject) : base(propObject)
    {
    }

    public AddProp(HistoryActionForJSON actionForJson) : base(actionForJson)
    {
    }

    public override HistoryActionForJSON Convert()
    {
        var actionForJson = base.Convert();
        actionForJson.ActionType = HistoryActionType.AddProp;
        return actionForJson;
    }

    public override void Redo(BlockyTerrain terrain, TerrainEditorController ctrler)
    {
        RefreshInWorldObject();
        
        GameObject propToInstantiate = null;
        // The prop type picks the prefab list: Terrain uses TerrainTrees and Level uses Props. Any
        // other type leaves the prefab null, and redo then does nothing.
        switch (Type)
        {
            case PropType.Terrain:
                propToInstantiate = terrain.TerrainConfig.TerrainTrees[PropIndexInStore].gameObject;
                break;
            
            case PropType.Level:
                propToInstantiate = terrain.TerrainConfig.Props[PropIndexInStore].gameObject;
                break;
        }

        if (propToInstantiate == null)
            return;

        // The new instance replaces whatever PropInWorld held, so later undo and redo steps work
        // on this clone.
        PropInWorld = GameObject.Instantiate(propToInstantiate);
        
        // The parent is set before the transform because the stored values are local, and applying
        // them under another parent would place the prop elsewhere.
        RestoreParent(terrain);
        RestoreTransform();
        
        // Writing the id back keeps it stable, so a later RefreshInWorldObject or a reloaded
        // history can find this instance.
        var levelProp = PropInWorld.GetComponent<LevelProp>();
        if (levelProp != null)
        {
            levelProp.PropIndexInCategory = PropIndexInStore;
            levelProp.PropIDInWorld = PropIDInWorld;
        }
        
        var terrainProp = PropInWorld.GetComponent<TerrainProp>();
        if (terrainProp != null)
        {
            terrainProp.PropIndexInCategory = PropIndexInStore;
            terrainProp.PropIDInWorld = PropIDInWorld;
        }
    }
    
    public override void Undo(BlockyTerrain terrain, TerrainEditorController ctrler)
    {
        RefreshInWorldObject();
        
        // A terrain prop is taken out of its block's Trees list before destruction, so the block
        // keeps no entry for a destroyed object.
        var terrainProp = PropInWorld.GetComponent<TerrainProp>();
        if (terrainProp != null && terrainProp.Block != null)
        {
            terrainProp.Block.Trees.Remove(terrainProp);
        }
        
        MonoBehaviour.Destroy(PropInWorld);
    }
}

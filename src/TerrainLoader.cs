/*
 * On play start, finds every BlockyTerrain in the scene and rebuilds the ones flagged STRIPPED
 * through TerrainHelper.LoadDevTerrain. Before each rebuild it deactivates active
 * DynamicShadowProjector draw targets. It then starts the returned mesh-update coroutine and
 * clears the flag. OnTerrainsLoaded fires once the loop has started every coroutine, so those
 * coroutines may still be running when listeners are called.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// This component loads a terrain on launch from its strippedterrain string if that's being cached
[ExecuteInEditMode]
public class TerrainLoader : MonoBehaviour
{
    private BlockyTerrain[] terrains = new BlockyTerrain[0];

    [NonSerialized]
    private bool LoadTerrains = false;

    public static Action OnTerrainsLoaded;

    private void Awake()
    {
        // The terrain list is captured once here, so terrains added to the scene later are never
        // restored.
        terrains = GameObject.FindObjectsOfType<BlockyTerrain>();

        if(Application.isPlaying)
        {
            LoadAllTerrains();
        }
    }

    private void LoadAllTerrains()
    {
        int numReloaded = 0;
        for(int i = 0; i < terrains.Length; ++i)
        {
            BlockyTerrain terrain = terrains[i];
            // Only STRIPPED terrains count toward numReloaded.
            if (terrain.STRIPPED)
            {
                LoadDevTerrain(terrain);
                numReloaded++;
            }
        }

        Debug.Log(numReloaded == 0 ? "No terrains restored on load." : "RESTORED " + numReloaded + " terrains on load!");
        LoadTerrains = false;
        // Fires even when no terrain was restored.
        if(OnTerrainsLoaded != null)
        {
            OnTerrainsLoaded.Invoke();
        }
    }

    private void LoadDevTerrain(BlockyTerrain terrain)
    {
        if (terrain.STRIPPED)
        {
            List<GameObject> foundObj = new List<GameObject>();
            // Draw targets that were already inactive are not added to foundObj, so a restore
            // would not switch them on.
            DynamicShadowProjector.DrawTargetObject[] ddisableFirst = GameObject.FindObjectsOfType<DynamicShadowProjector.DrawTargetObject>();
            for (int i = 0; i < ddisableFirst.Length; ++i)
            {
                DynamicShadowProjector.DrawTargetObject draw = ddisableFirst[i];
                if (draw.gameObject.activeSelf)
                {
                    draw.gameObject.SetActive(false);
                    foundObj.Add(draw.gameObject);
                }
            }

            // The scratch list and dictionary are fresh for each terrain and are passed into
            // TerrainHelper to fill.
            terrain.MadeChangesSinceSave = false;
            List<TerrainBlock> blocksTemp = new List<TerrainBlock>();
            Dictionary<IntPoint, TerrainBlock> tempOccupied = new Dictionary<IntPoint, TerrainBlock>();
            // The returned mesh update (smoothing and colliders) has to be run.
            IEnumerator meshUpdate = TerrainHelper.LoadDevTerrain(terrain, blocksTemp, tempOccupied);
            if (meshUpdate != null)
            {
                // StartCoroutine runs the coroutine up to its first yield before returning, so the
                // rest of the smoothing and collider work continues on later frames.
                StartCoroutine(meshUpdate);
            }
            RestoreDisabledObjects(terrain, foundObj);

            if (terrain.STRIPPED)
            {
                terrain.STRIPPED = false;
            }

            Debug.Log("RESTORED terrain " + terrain.name);
        }
    }

    private void RestoreDisabledObjects(BlockyTerrain terrain, List<GameObject> disabledObjects)
    {
        // In play mode this returns at once, so the draw targets deactivated earlier stay inactive
        // and the list keeps its entries.
        if(Application.isPlaying)
            return;

        foreach(GameObject disabledObj in disabledObjects)
        {
            disabledObj.SetActive(true);
        }
        disabledObjects.Clear();
    }
}

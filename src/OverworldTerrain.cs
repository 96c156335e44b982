/*
 * Tints overworld terrain meshes by map progress. Each terrain lists the map nodes it belongs to;
 * through a material property block shared by all terrains, every node gets a greyscale array
 * entry holding a position and reveal radius. Start registers the terrain with its nodes and
 * applies their current reveal, and later calls to SetColours update one node's entry and push the
 * block to the wall, surface, overhang and grass renderers.
 */
using System.Collections.Generic;
using Peltelix.Core;
using UnityEngine;

[ExecuteInEditMode]
public class OverworldTerrain : MonoBehaviour
{
    public List<MeshRenderer> GrassRenderers { get; set; }
    public MeshRenderer WallMesh;
    public MeshRenderer SurfaceMesh;
    public MeshRenderer OverhangMesh;
    public MeshRenderer FoamMesh;
    public MeshCollider SurfaceCollider;
    public GrassPointCloudRenderer Grass { get; set; }
    public ProBuilderTerrain SourceTerrain;
    public List<TerrainNodeData> Nodes = new List<TerrainNodeData>();
    /// <summary>
    /// Holds the latest reveal vector for each node slot of this terrain. Because the property
    /// block is shared, all of them are written back into it on every update before it is applied.
    /// </summary>
    private Dictionary<string, Vector4> _revealData = new Dictionary<string, Vector4>();
    public int UID;

    private void Awake()
    {
        if (Application.isPlaying && SurfaceCollider.sharedMesh == null)
        {
            SurfaceCollider.sharedMesh = GetComponent<MeshFilter>().sharedMesh;
        }
    }

    private void Start()
    {
        if (Application.isPlaying)
        {
            // The first terrain to start creates the shared block and each one increments the
            // count, so SetColours and ApplyPropertyBlocksToGrass need at least one started
            // terrain.
            if (_mapPropertyBlock == null)
            {
                _mapPropertyBlock = new MaterialPropertyBlock();
            }
            _numTerrains++;

            for (int i = 0; i < Nodes.Count; i++)
            {
                if (Nodes[i].Node == null)
				{
                    Debug.LogErrorFormat(this, "no node for " + name + " node " + i);
                    continue;
                }

                var mapNode = Nodes[i].Node;

                // When a props holder sits under a MapNode, that node replaces the configured one,
                // both for colouring and for the registration below.
                if (Nodes[i].PropsHolder != null)
                {
                    var propsHolderParentNode = Nodes[i].PropsHolder.GetComponentInParent<MapNode>();
                    if (propsHolderParentNode != null)
                    {
                        mapNode = propsHolderParentNode;
                        Nodes[i].Node = propsHolderParentNode;
                    }
                }
                SetColours(mapNode, mapNode.RevealFactor * Nodes[i].RevealRadius);
            }

            for (int i = 0; i < Nodes.Count; i++)
            {
                if (Nodes[i].Node != null)
                {
                    Nodes[i].Node.TerrainObjects.Add(this);
                }
            }
        }
    }

    private void OnDestroy()
    {
        if (Application.isPlaying)
        {
            _numTerrains--;
            // The shared block is dropped once the last playing terrain is destroyed; the next
            // terrain to start creates a new one.
            if (_numTerrains <= 0 && _mapPropertyBlock != null)
            {
                _mapPropertyBlock = null;
            }
        }
    }

    public void SetColours(MapNode node, float radius, int indexOverride = -1, bool inAnim = false)
    {
        MaterialPropertyBlock matProps = _mapPropertyBlock;

        // A terrain with no nodes gets one greyscale entry at the origin with radius 99999.
        if (Nodes.Count == 0)
        {
            matProps.SetFloat("_GreyScaleCount", 1);
            matProps.SetVector("_GreyScaleArray1", new Vector4(0, 0, 0, 99999));

            WallMesh.SetPropertyBlock(matProps);
            SurfaceMesh.SetPropertyBlock(matProps);

            if (OverhangMesh != null)
				OverhangMesh.SetPropertyBlock(matProps);

            if (GrassRenderers != null)
            {
                GrassRenderers.ForEach(delegate (MeshRenderer ren)
                {
                    ren.SetPropertyBlock(matProps);
                });
            }
        }
        else
        {
            matProps.SetFloat("_GreyScaleCount", Nodes.Count);

            // Finds the slot for this node, and when a slot has its own props holder, only one
            // matching the node's props holder; indexOverride replaces the result.
            var currIndex = Nodes.FindIndex(n => n != null && n.Node == node && (n.PropsHolder == null || node.PropsHolder == n.PropsHolder));

            if (indexOverride != -1)
                currIndex = indexOverride;

            if (currIndex != -1)
            {
                var data = Nodes[currIndex];
                if (data.Node == node)
                {
                    if (data != null && data.Node != null)
                    {
                        // For example, a position of (10, 2, 30) with radius 15 and RevealRadius
                        // 20 becomes (10, 30, 30, 15): xy hold the ground-plane position and w
                        // holds the smaller of the two radii.
                        var revealData = (Vector4)(data.PropsHolder != null ? data.PropsHolder.transform.position : data.Node.transform.position);
                        revealData.y = revealData.z;
                        revealData.w = Mathf.Min(radius, data.RevealRadius);
                        // Slots map to one-based shader names, so slot 0 writes _GreyScaleArray1.
                        _revealData["_GreyScaleArray" + (currIndex + 1)] = revealData;

                        Vector3 nodePos = node.transform.position;

                        if (GrassRenderers != null)
                        {
                            GrassRenderers.ForEach(delegate (MeshRenderer ren)
                            {
                                ren.SetPropertyBlock(matProps);
                                if (Grass != null)
                                    Grass.SetRevealFXVisibility(ren, node, nodePos, revealData.w, inAnim);
                            });
                        }
                    }

                    foreach (var revealProp in _revealData)
                        matProps.SetVector(revealProp.Key, revealProp.Value);
                }
            }
        }

        WallMesh.SetPropertyBlock(matProps);
        SurfaceMesh.SetPropertyBlock(matProps);

        if (OverhangMesh != null)
            OverhangMesh.SetPropertyBlock(matProps);

        if (GrassRenderers != null)
        {
            GrassRenderers.ForEach(delegate (MeshRenderer ren)
			{
				ren.SetPropertyBlock(matProps);
			});
        }
    }

    /// <summary>
    /// Applies the current reveal of each node in turn; it does nothing until grass renderers are
    /// assigned and the shared block exists.
    /// </summary>
    public void ApplyPropertyBlocksToGrass()
    {
        if (GrassRenderers != null && _mapPropertyBlock != null)
        {
            for (int i = 0; i < Nodes.Count; i++)
            {
                if (Nodes[i].Node != null)
                {
                    var node = Nodes[i].Node;
                    SetColours(node, node.RevealFactor * Nodes[i].RevealRadius);
                }
            }
        }
    }

    private static MaterialPropertyBlock _mapPropertyBlock;
    private static int _numTerrains;
}

/// <summary>
/// Links a terrain to a map node. RevealRadius scales the node's reveal factor and caps the radius
/// passed to the shader.
/// </summary>
[System.Serializable]
public class TerrainNodeData
{
    public MapNode Node;
    public GameObject PropsHolder;
    public float RevealRadius = 20;
    public float ColourRevealRatio = 1;
}

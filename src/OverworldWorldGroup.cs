/*
 * Renders the map's path lines into a 1024×1024 mask texture and hands it to the surface materials
 * of the child terrains. BuildTexture collects lines from the connections of active child MapNodes
 * and centres a MaxWidth-square window on their bounds, or on CachedCenter when cached grass data
 * is set. It draws the lines with LinesMaterial into a float render texture and reads the result
 * back into OutputTexture. The window's corner and inverse size go out as MaskTextureStartAndScale
 * so shaders can map world XZ to mask UVs. The first build also copies the surface materials and
 * spawns grass.
 */
using System;
using System.Collections.Generic;
using Peltelix.Core;
using Rewired;
using UnityEngine;

public class OverworldWorldGroup : MonoBehaviour
{
    public Material LinesMaterial;

    public int MaxWidth = 800;
    public Texture2D OutputTexture
    {
        get { return _outputTexture; }
    }

    public Texture2D _outputTexture;

    public GrassPointCloudRenderer GrassPrefab;
    public ParticleGroup RevealFX;

    public WindObject Wind;

    public Vector4 MaskTextureStartAndScale { get; private set; }

    /// <summary>
    /// Filled by AddLine during BuildTexture and nulled at its end, so it must be created again
    /// before each further build.
    /// </summary>
    private List<Line2D> _lines = new List<Line2D>();

    private class Line2D
    {
        public Vector2 Start;
        public Vector2 End;

        public Line2D(Vector2 start, Vector2 end)
        {
            Start = start;
            End = end;
        }
    }

    /// <summary>
    /// Starts a fresh line list, because BuildTexture leaves it null, then rebuilds without copying
    /// materials or spawning grass again.
    /// </summary>
    private void RebuildTexture()
    {
        _lines = new List<Line2D>();

        BuildTexture(false);
    }

    void Start()
    {
        BuildTexture(true);
    }

    RenderTexture RenderTexture;

    public TextAsset CachedGrassData;
    public Vector3 CachedCenter;

    private void BuildTexture(bool isInit, bool isBake = false)
    {
        var terrains = GetComponentsInChildren<OverworldTerrain>(false);
        var nodes = GetComponentsInChildren<MapNode>(false);

        float minX = float.MaxValue, minZ = float.MaxValue,
            maxX = float.MinValue, maxZ = float.MinValue;

        for (int i = 0; i < nodes.Length; i++)
        {
            var fromNode = nodes[i];
            for (int c = 0; c < fromNode.Connections.Count; c++)
            {
                var outConnection = fromNode.Connections[c];
                if (outConnection.IsTeleport)
                    continue;
                // && binds tighter than ||, so a line is added for each original connection, or
                // for a connection whose end node is not among this group's active nodes;
                // teleports never add one.
                if (outConnection.IsOriginalConnection || outConnection.EndNode != null && nodes.ContainsItem(outConnection.EndNode) == false)
                {
                    AddLine(fromNode.transform.position, outConnection.Node.transform.position, 
                        ref minX, ref minZ, ref maxX, ref maxZ);
                }
            }
        }

        // For example, with MaxWidth 800 and line bounds x 0..200, z 100..300, the centre is (100,
        // 200) and the corner (-300, -200); the point (0, 100) then maps to (0.375, 0.375).
        var scale3 = new Vector2(MaxWidth, MaxWidth);
        var centre = new Vector2(minX + (maxX - minX) * .5f, minZ + (maxZ - minZ) * .5f);

        if (CachedGrassData != null)
        {
            centre = CachedCenter.ToVector2FromXZ();
        }
        
        var start2 = centre - new Vector2(MaxWidth * .5f, MaxWidth * .5f);

        var mat = new Material(LinesMaterial);

        // The shader arrays have a fixed length of 1020; unused slots stay zero, and NumLines
        // tells the shader how many are real.
        var starts = new Vector4[1020];
        var ends = new Vector4[1020];
        for (int i = 0; i < _lines.Count; i++)
        {
            starts[i] = (_lines[i].Start - start2) / scale3;
            ends[i] = (_lines[i].End - start2) / scale3;
        }
        mat.SetVectorArray("LineStarts", starts);
        mat.SetVectorArray("LineEnds", ends);

        mat.SetFloat("NumLines", _lines.Count);

        if (RenderTexture == null)
        {
            RenderTexture = new RenderTexture(1024, 1024, 24, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Linear);
            RenderTexture.wrapMode = TextureWrapMode.Clamp;
            RenderTexture.enableRandomWrite = true;
            RenderTexture.Create();

            _outputTexture = new Texture2D(1024, 1024, TextureFormat.RGB24, false);
        }

        Rect rect = new Rect(0, 0, 1024, 1024);

        RenderTexture.active = RenderTexture;
        GL.PushMatrix();

        var col = new Color(0, 0, 0);

        GL.Clear(true, true, col);
        GL.LoadPixelMatrix(0, 512, 512, 0);

        mat.SetColor("ClearColor", col);

        Graphics.Blit(RenderTexture, mat);

        // With the render texture active, ReadPixels copies the GPU result into the CPU-side
        // texture, and Apply uploads it for use as _MaskTex.
        _outputTexture.ReadPixels(rect, 0, 0);
        _outputTexture.Apply();

        GL.PopMatrix();
        RenderTexture.active = null;

        var _originalMaterialToNewMaterial = new Dictionary<Material, Material>();

        _lines = null;
        
        // The scale is 1/MaxWidth, for example 0.00125 for 800, so (worldXZ - start) * scale gives
        // mask UVs in 0..1.
        var startAndScale = new Vector4(start2.x, start2.y, 1f / MaxWidth, 1f / MaxWidth);
        MaskTextureStartAndScale = startAndScale;
        
        if (isInit)
        {
            for (int i = 0; i < terrains.Length; i++)
            {
                var terrain = terrains[i];
                // Terrains that share a surface material get one shared copy, made the first time
                // that material is seen.
                if (_originalMaterialToNewMaterial.TryGetValue(terrain.SurfaceMesh.sharedMaterial, out var originalMaterial))
                {
                    terrain.SurfaceMesh.sharedMaterial = originalMaterial;
                    continue;
                }

                var surfaceMat = terrain.SurfaceMesh.sharedMaterial;
                terrain.SurfaceMesh.sharedMaterial = originalMaterial = new Material(surfaceMat);
                _originalMaterialToNewMaterial[surfaceMat] = originalMaterial;
                originalMaterial.SetTexture("_MaskTex", _outputTexture);
                originalMaterial.SetVector("_MaskStartAndScale", startAndScale);
            }

            if (GrassPrefab != null)
            {
                // Grass covers the same MaxWidth square around the mask centre, with y set to
                // zero.
                var center3 = new Vector3(centre.x, 0, centre.y);
                var grass = GrassPointCloudRenderer.SpawnForOverworld(GrassPrefab, center3, MaxWidth, this);
                grass.SpecificWindObject = Wind;
                grass.transform.parent = transform;

                if (CachedGrassData != null)
                {
                    grass.CachedGrassData = CachedGrassData;
                }
            }
        }
        else
        {
            // Rebuilds only update the window on the materials assigned at init; the mask texture
            // object itself is reused.
            for (int i = 0; i < terrains.Length; i++)
            {
                terrains[i].SurfaceMesh.sharedMaterial.SetVector("_MaskStartAndScale", startAndScale);
            }
        }
    }

    /// <summary>
    /// Projects both ends onto the XZ plane and widens the running bounds to include them.
    /// </summary>
    void AddLine(Vector3 start, Vector3 end, ref float minX, ref float minZ, ref float maxX, ref float maxZ)
    {
        var line = new Line2D(start.ToVector2FromXZ(), end.ToVector2FromXZ());
        _lines.Add(line);

        minX = Mathf.Min(minX, end.x, start.x);
        minZ = Mathf.Min(minZ, end.z, start.z);
        maxX = Mathf.Max(maxX, end.x, start.x);
        maxZ = Mathf.Max(maxZ, end.z, start.z);
    }
}

/*
 * Builds point-cloud grass over a rectangular XZ area. It casts rays down from a jittered grid and
 * keeps the points whose surface, terrain tile, overworld path mask and grass circles allow them,
 * grouping them into per-chunk or per-overworld-terrain point meshes. Instances can be shared per
 * prefab across several terrains, whose combined bounds set the area. Update calls InitGrass once
 * terrains finish loading, and again whenever Reinitialize is set; InitGrass then calls
 * DrawCircles, which renders grass circles into a plant-split texture and an optional height
 * texture, reads the split texture back to move points into extra meshes, and hands both textures
 * to the material copies. BakeCollisionsForPos writes ray results in the same sample order so
 * InitGrass can later read them from CachedGrassData instead of casting rays. The reveal methods
 * precompute per-node distances to every point, then emit particles for points inside a radius and
 * remember which ones were revealed.
 */
using System.Collections.Generic;
using UnityEngine;
using Peltelix.Core;
using Rewired;
using System.IO;
using System.Linq;
using System.Globalization;

/// <summary>
/// Also runs in the editor. When not playing and not baking, a non-overworld point starts out
/// accepted in InitGrass without a surface match, so the whole area fills for preview.
/// </summary>
[ExecuteInEditMode]
public class GrassPointCloudRenderer : MonoBehaviour
{
    /// <summary>
    /// Each entry adds one more point mesh under every chunk, filled in DrawCircles with points
    /// moved out of the main mesh. Order matters: a point goes to the first entry whose colour and
    /// noise test it passes.
    /// </summary>
    public List<MeshData> ExtraMeshes = new List<MeshData>();

    /// <summary>
    /// Settings for one extra mesh, read by the split pass in DrawCircles and by the reveal methods
    /// through the same list index.
    /// </summary>
    [System.Serializable]
    public class MeshData
    {
        public Material Material;
        /// <summary>
        /// Multiplies the point's UV before Perlin sampling, so larger values give smaller, more
        /// frequent patches.
        /// </summary>
        public float NoiseScale = 1000f;
        [Tooltip("Noise must be > this to draw")]
        public float NoiseThreshold = 0.75f;
        [Tooltip("Colors must be +ive in this channel to draw")]
        public EColorChannel ColorChannel = EColorChannel.Green;
        [Tooltip("Scales color threshold for minimum plant density. If color > 1 then it will ignore noise")]
        public float MinColorValue = 0.5f;
        [Tooltip("When scaled the min noise threshold will become this")]
        public float MinThreshold = 0f;
        /// <summary>
        /// Emitter for this mesh's points in SetRevealFXVisibility. When null, InitRevealFXForAnim
        /// skips the distance precompute for this mesh.
        /// </summary>
        public PointEmittingParticles RevealFX;
    }

    /// <summary>
    /// Selects which channel of the plant-split texture an extra mesh reads.
    /// </summary>
    public enum EColorChannel
    {
        Red,
        Green,
        Blue,
    }

    /// <summary>
    /// One shared grass instance plus every terrain registered to it. SpawnForTerrain unions the
    /// terrains' rectangles to size the instance.
    /// </summary>
    class GrassLookupData
    {
        public GrassPointCloudRenderer Grass;
        public List<BlockyTerrain> Terrains = new List<BlockyTerrain>();
    }

    /// <summary>
    /// World-space box grown by every placed point, including grassOffset and tile height offsets.
    /// </summary>
    public Bounds Bounds
    {
        get { return _bounds; }
    }

    /// <summary>
    /// Rays start at this world height and travel twice this far, so they reach down to minus
    /// startHeight.
    /// </summary>
    public float startHeight = 1000f;
    public LayerMask CollisionLayers = ~0;
    public LayerMask IgnoredLayers = 0;
    public Material Material;
    public PointEmittingParticles RevealFX;

    /// <summary>
    /// Seeds Unity's random generator before the grid jitter, both in baking and in InitGrass, so
    /// both walk the same jittered positions.
    /// </summary>
    public int seed;
    /// <summary>
    /// UVs run from 0 to this value across the area. The split pass divides by it again to find the
    /// texture pixel.
    /// </summary>
    public float UvScalar = 1f;
    public float PhysicsScalar = .1f;
    /// <summary>
    /// Grid spacing in world units along X and Z. For example, an area of 10 by 10 with spacing 1
    /// gives 100 samples.
    /// </summary>
    public float DistPerGrass = 1f;
    /// <summary>
    /// Each sample is jittered by up to this distance in X and in Z, independently.
    /// </summary>
    public float VariationDist = .3f;
    public float SwitchScalar = 1f;
    /// <summary>
    /// Chunk edge length. The count per axis is the integer part of size over this, plus one; a
    /// size of 12 with 5 gives 3 chunks per axis.
    /// </summary>
    public float MaxMeshSize = 5f;
    
    /// <summary>
    /// XZ footprint centred on the transform; y holds the Z extent.
    /// </summary>
    public Vector2 size;
    private Vector3 _lastPosition;
    private List<Matrix4x4> _matrices;
    private Bounds _bounds;

    /// <summary>
    /// Shared instances keyed by prefab. Only SpawnForTerrain fills it and only UnregisterGrass
    /// removes entries.
    /// </summary>
    static Dictionary<GrassPointCloudRenderer, GrassLookupData> _grassLookups = new Dictionary<GrassPointCloudRenderer, GrassLookupData>();

    /// <summary>
    /// Prefab this instance was spawned from, passed to surface matching. SpawnForOverworld does
    /// not set it.
    /// </summary>
    GrassPointCloudRenderer _prefab { get; set; }
    
    public Shader CircleShader;
    public Shader AdditiveCircleShader;
    /// <summary>
    /// Height added to every placed point above the hit or cached height.
    /// </summary>
    public float grassOffset;
    /// <summary>
    /// When false, the plant-split texture is rendered only if at least one circle modifies colour.
    /// </summary>
    public bool ApplyCirclesAlways = true;

    /// <summary>
    /// Set to make the next InitGrass run again. InitGrass clears it straight away.
    /// </summary>
    public bool Reinitialize;
    protected Material _circleMaterial;
    protected Material _additiveCircleMaterial;
    /// <summary>
    /// When false, SpawnForTerrain always instantiates a new renderer.
    /// </summary>
    public bool ShareWithSimilarInstances = true;

    public Material MaterialInstance
    {
        get { return _materialInstance; }
    }

    public List<Material> ExtraMeshMaterialInstances
    {
        get { return _extraMeshMaterialInstances; }
    }

    /// <summary>
    /// Colour the plant-split texture is cleared to before circles are drawn. Black is written as
    /// the same 0.51 red a default circle uses.
    /// </summary>
    public GrassCircle.EColour SplitPlantsClearColor = GrassCircle.EColour.Black;

    /// <summary>
    /// 512 by 512 float texture holding circle colours. It is created once and reused by later
    /// DrawCircles calls.
    /// </summary>
    private RenderTexture _splitPlantsRenderTexture;

    /// <summary>
    /// 512 by 512 texture for circle height modifiers. It is created only when a circle has a
    /// nonzero MaxHeightModifier.
    /// </summary>
    private RenderTexture _heightsRenderTexture;

    public float LODGroupScreenRelativeHeight = .25f;

    /// <summary>
    /// When true, InitGrass skips ray casting, mesh building and the extra-mesh split, but still
    /// draws circles and updates wind.
    /// </summary>
    public bool MeshBaked;
    /// <summary>
    /// Switches placement to the overworld path mask and groups points per OverworldTerrain instead
    /// of per grid chunk.
    /// </summary>
    public bool IsOverworldGrass;
    bool _doneInit;
    /// <summary>
    /// Set by SpawnForTerrain. When present, it answers surface matches from its cached tile
    /// materials instead of GameData.
    /// </summary>
    TerrainConfig _parentTerrainConfig;
    /// <summary>
    /// Set by SpawnForOverworld. It supplies the path mask texture and the parent transform a hit
    /// must lie under.
    /// </summary>
    OverworldWorldGroup _overworldGroup;
    /// <summary>
    /// A point is dropped when the red value of the path mask at its position is above this.
    /// </summary>
    public float OverworldPathThresholdRatio = .5f;

    /// <summary>
    /// When assigned, its wind vector is written to _WindDir on every material copy made in
    /// InitGrass.
    /// </summary>
    public WindObject SpecificWindObject;

    /// <summary>
    /// Copy of Material used by every main chunk renderer. DrawCircles and UpdateWind do nothing to
    /// it while it is null.
    /// </summary>
    public Material _materialInstance;
    public List<Material> _extraMeshMaterialInstances;

    /// <summary>
    /// One entry per non-empty chunk, in creation order. Both reveal methods require it to be built
    /// by InitGrass.
    /// </summary>
    List<SubMeshData> _subMeshes;

    public bool DoneInit
    {
        get { return _doneInit; }
    }

    /// <summary>
    /// Lines written by BakeCollisionsForPos. When set, InitGrass uses them instead of casting
    /// rays, and pairs them with samples by index.
    /// </summary>
    public TextAsset CachedGrassData;

    // When enabled, watch for when grass is shown/hidden
    private void Awake()
    {
        GameData.OnGrassChanged += OnUseGrassChanged;
    }

    // When destroyed, cleanup watch
    private void OnDestroy()
    {
        GameData.OnGrassChanged -= OnUseGrassChanged;
    }

    /// <summary>
    /// Returns the grass instance covering this terrain, creating one or reusing the shared one for
    /// the prefab. It then registers the terrain, resizes the area to cover every registered
    /// terrain, and recentres the instance.
    /// </summary>
    public static GrassPointCloudRenderer SpawnForTerrain(GrassPointCloudRenderer prefab, BlockyTerrain terrain, TerrainConfig terrainConfig, bool parentToTerrain)
    {
        GrassLookupData data = null;

        Transform parentToTerrainTransform = parentToTerrain ? terrain.transform : null;

        // The shared instance is reused only when the terrain is not parented, sharing is on, and
        // the prefab already has an entry. Otherwise a new instance replaces the prefab's entry,
        // so later shared calls attach to this newest instance.
        if (parentToTerrainTransform != null || !prefab.ShareWithSimilarInstances || !_grassLookups.TryGetValue(prefab, out data))
        {
            var grass = Instantiate(prefab, parentToTerrainTransform);
            grass._prefab = prefab;
            data = new GrassLookupData();
            data.Grass = grass;
            _grassLookups[prefab] = data;
        }

        // The latest terrain's config wins for the shared instance.
        data.Grass._parentTerrainConfig = terrainConfig;

        if (parentToTerrainTransform != null)
        {
            // A parented instance is unrotated so its area stays aligned to world axes under a
            // rotated terrain.
            data.Grass.transform.eulerAngles = Vector3.zero;
        }

        data.Terrains.Add(terrain);
        var bounds = terrain.GetBounds();

        // The loop covers every registered terrain, including the one just added, so bounds
        // becomes the union of all their rectangles. In these rectangles, y is world Z.
        foreach(var terr in data.Terrains)
        {
            var rect = terr.GetBounds();
            bounds.xMin = Mathf.Min(bounds.xMin, rect.xMin);
            bounds.xMax = Mathf.Max(bounds.xMax, rect.xMax);

            bounds.yMin = Mathf.Min(bounds.yMin, rect.yMin);
            bounds.yMax = Mathf.Max(bounds.yMax, rect.yMax);
        }

        // Example: a union of 100 by 80 gives a size of 110 by 88 when shared, or 143 by 114.4
        // when parented.
        data.Grass.size = parentToTerrainTransform != null ? bounds.size * 1.43f : bounds.size * 1.1f;
        // World Y is set to 0; the ray start height comes from startHeight rather than the
        // transform.
        data.Grass.transform.position = new Vector3(bounds.center.x, 0, bounds.center.y);

        return data.Grass;
    }

    /// <summary>
    /// Always creates a new, unshared instance with a square area of width on each side, centred on
    /// midPos.
    /// </summary>
    public static GrassPointCloudRenderer SpawnForOverworld(GrassPointCloudRenderer prefab, Vector3 midPos, float width, OverworldWorldGroup overworldGroup)
    {
        GrassPointCloudRenderer grass = Instantiate(prefab, midPos, Quaternion.identity);
        grass.size = new Vector2(width, width);
        grass._overworldGroup = overworldGroup;
        return grass;
    }

    /// <summary>
    /// Removes the terrain from the prefab's shared entry. Once no terrains remain, the entry is
    /// dropped and the next SpawnForTerrain creates a new instance; the old grass object is left as
    /// it is.
    /// </summary>
    public static void UnregisterGrass(GrassPointCloudRenderer prefab, BlockyTerrain terrain)
    {
        GrassLookupData data;

        if (_grassLookups.TryGetValue(prefab, out data))
        {
            data.Terrains.Remove(terrain);

            if (data.Terrains.Count == 0)
            {
                _grassLookups.Remove(prefab);
            }
        }
    }

    // Called when grass visibility settings changed - apply show/hide
    private void OnUseGrassChanged()
    {
        gameObject.SetActive(GameData.UseGrass);
    }

    // Update is called once per frame
    void Update()
    {
        // Building waits while any terrain is still pending, because its colliders are what the
        // rays must hit.
        if (BlockyTerrain.NumTerrainsWaiting > 0)
        {
            return;
        }

        InitGrass(false);
    }

    /// <summary>
    /// Casts the same jittered grid as InitGrass over a square of width centred on center. For each
    /// hit under the overworld group, it writes one line: sample index, hit height and
    /// OverworldTerrain UID (or -1). It returns the written file path.
    /// </summary>
    public string BakeCollisionsForPos(Vector3 center, float width, OverworldWorldGroup overworldGroup)
    {
        Vector2 TerrainSize = new Vector2(width, width) * .5f;

        // Writes beneath the project's data folder using this object's name, so each grass object
        // gets its own file.
        string startPath = Application.dataPath + "/TerrainData/GrassData/";
        System.IO.Directory.CreateDirectory(startPath);
        string realPath = startPath + name + ".json";
        StreamWriter writer = new StreamWriter(realPath);
        int numSamples = 0;
        int numValidSamples = 0;
        float distPerGrass = DistPerGrass;
        float variationDist = VariationDist;
        // Seeding here and in InitGrass, with the same two Random.Range calls per sample in the
        // same order, is what lets a line's sample index match InitGrass's running count.
        Random.InitState(seed);
        for (float h = -TerrainSize.y; h < TerrainSize.y; h += distPerGrass)
        {
            for (float w = -TerrainSize.x; w < TerrainSize.x; w += distPerGrass)
            {
                Vector3 newPos = center;
                newPos.y = startHeight;
                newPos.x += w + Random.Range(-variationDist, variationDist);
                newPos.z += h + Random.Range(-variationDist, variationDist);

                RaycastHit hitInfo;

                // The ray goes from startHeight down twice that distance against CollisionLayers,
                // as in InitGrass.
                if(Physics.Raycast(new Ray(newPos, Vector3.down), out hitInfo, startHeight + startHeight, CollisionLayers))
                {
                    // Hits outside the overworld group are not written, so the file lists only the
                    // valid samples.
                    if (ObjectHelper.TransformIsChildOfParentOrSameName(hitInfo.transform, overworldGroup.transform))
                    {
                        var terr = hitInfo.transform.GetComponent<OverworldTerrain>();
                        int gridId = terr != null ? terr.UID : -1;
                        // InvariantCulture keeps a decimal point in the height, matching the
                        // invariant parse in InitGrass.
                        string text = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", numSamples, hitInfo.point.y, gridId);

                        writer.WriteLine(text);
                        ++numValidSamples;
                    }
                }
                
                // Counted for every sample, hit or not, so the written index is the sample's
                // position in grid order.
                ++numSamples;
            }
        }

        writer.Close();
        Debug.Log(name + " : wrote " + numSamples);

        return realPath;
    }

    /// <summary>
    /// Does nothing unless this is the first run or Reinitialize is set. If grass is turned off,
    /// the object is deactivated and the run is not marked done, so it is attempted again later.
    /// </summary>
    public void InitGrass(bool isBaking)
    {
        if (Reinitialize || !_doneInit)
        {
            if (!GameData.UseGrass)
            {
                gameObject.SetActive(false);
                return;
            }
            // Marked done before the build, so a return on a null GameData.Instance below also
            // counts as a finished run.
            _doneInit = true;
            Reinitialize = false;

            // Maps terrain UIDs from the cached file to scene OverworldTerrains.
            Dictionary<int, OverworldTerrain> uidLookUp = new Dictionary<int, OverworldTerrain>();
            // Maps each OverworldTerrain to the chunk index holding its points.
            var gridGrassLookUp = new Dictionary<OverworldTerrain, int>();

            var windDir = Vector4.zero;
            bool dirUpdated = false;

            if (SpecificWindObject)
            {
                windDir = SpecificWindObject.GetWindShaderVector();
                dirUpdated = true;
            }

            // Calculate size
            if (!MeshBaked)
            {
                // Seeded before any jitter so positions match BakeCollisionsForPos and earlier
                // runs.
                Random.InitState(seed);
                // The integer part of the size plus one always leaves room for the last partial
                // chunk. For a size of 12 and a chunk size of 5, that is 2 plus 1, or 3 per axis,
                // 9 chunks in all.
                int numXMeshes = (int)(size.x / MaxMeshSize) + 1;
                int numYMeshes = (int)(size.y / MaxMeshSize) + 1;
                int meshCount = numXMeshes * numYMeshes;
                var subMeshVerts = new List<List<Vector3>>(meshCount);
                var subUvs = new List<List<Vector2>>(meshCount);
                var subIndices = new List<List<int>>(meshCount);
                var subNormals = new List<List<Vector3>>(meshCount);
                Vector3 startPos = transform.position;
                Vector2 halfSize = size * .5f;

                // Leaves the run marked done with no meshes built.
                if (GameData.Instance == null)
                {
                    return;
                }

                // Pre-creates one empty list set per grid chunk so chunk indices can be used
                // directly. Overworld terrain chunks are appended later.
                for (int i = 0; i < meshCount; ++i)
                {
                    subMeshVerts.Add(new List<Vector3>());
                    subUvs.Add(new List<Vector2>());
                    subIndices.Add(new List<int>());
                    subNormals.Add(new List<Vector3>());
                }

                RaycastHit hit = new RaycastHit();
                int pos = 0;
                bool readCacheLine = true;
                int terrainGridId = 0;
                float fileHeight = 0;
                Vector3 meshPos = Vector3.zero;
                Vector3 meshNormal = Vector3.up;
                OverworldTerrain overworldTerrain = null;

                StringReader reader = null;

                if (CachedGrassData != null)
                {
                    // The cached path needs every OverworldTerrain under the overworld root to
                    // turn file UIDs back into terrains.
                    reader = new StringReader(CachedGrassData.text);
                    var overworldTerrains = OverworldRoot.Instance.GetComponentsInChildren<OverworldTerrain>();
                    foreach(var terr in overworldTerrains)
                    {
                        uidLookUp[terr.UID] = terr;
                    }
                }

                float distPerGrass = DistPerGrass;
                float variationDist = VariationDist;

                if(_parentTerrainConfig != null)
                {
                    // Filled once here so the per-point HasGrassPrefabForSurfaceCached calls below
                    // read from this cache.
                    _parentTerrainConfig.CacheTileMaterials();
                }

                // Walks rows in Z, then columns in X, from minus half size, drawing X jitter
                // before Z jitter for each sample. The same order is used in baking.
                for (float h = -halfSize.y; h < halfSize.y; h += distPerGrass)
                {
                    for (float w = -halfSize.x; w < halfSize.x; w += distPerGrass)
                    {
                        Vector3 newPos = startPos;
                        newPos.y = startHeight;
                        newPos.x += w + Random.Range(-variationDist, variationDist);
                        newPos.z += h + Random.Range(-variationDist, variationDist);
                        Ray r = new Ray(newPos, Vector3.down);
                        float heightOff = 0f;
                        bool hitSuccess = false;
                        
                        // The cached path holds one pending line. The point is placed only when
                        // the running sample count reaches that line's index, which then lets the
                        // next line be read. Samples with no line are skipped.
                        if (CachedGrassData != null)
                        {
                            if (readCacheLine)
                            {
                                // Line fields are: sample index, height, terrain UID. An unknown
                                // UID leaves overworldTerrain null.
                                string line = reader.ReadLine();
                                if(line != null)
                                {
                                    string[] split = line.Split(',');
                                    terrainGridId = MiscHelper.IntParseFast(split[0]);
                                    fileHeight = (float)System.Convert.ToDouble(split[1], CultureInfo.InvariantCulture);
                                    int terrainUID = System.Convert.ToInt32(split[2], CultureInfo.InvariantCulture);

                                    uidLookUp.TryGetValue(terrainUID, out overworldTerrain);
                                }
                                else
                                {
                                    // At the end of the file, -1 never equals pos, so no later
                                    // sample is placed.
                                    terrainGridId = -1;
                                }
                                readCacheLine = false;
                            }

                            if(terrainGridId == pos)
                            {
                                hitSuccess = true;
                                meshPos = new Vector3(newPos.x, fileHeight, newPos.z);

                                readCacheLine = true;
                            }
                        }
                        else if (ShaderBubble.NumBubbles > 0)
                        {
                            // While bubbles exist, up to two hits are examined and the last one
                            // not under a TronBubbleDynamic is used, so grass can sit on the
                            // surface behind a bubble.
                            var hits = Physics.RaycastAll(r, startHeight + startHeight, CollisionLayers);
                            int numHits = Mathf.Min(2, hits.Length);

                            for (int j = 0; j < numHits; ++j)
                            {
                                if (!hits[j].collider.GetComponentInParent<TronBubbleDynamic>())
                                {
                                    hit = hits[j];
                                    meshPos = hit.point;
                                    meshNormal = hit.normal;
                                    hitSuccess = true;
                                }
                            }
                        }
                        else if (Physics.Raycast(r, out hit, startHeight + startHeight, CollisionLayers))
                        {
                            // Without cache or bubbles, the first hit on CollisionLayers gives the
                            // position and normal.
                            meshPos = hit.point;
                            meshNormal = hit.normal;
                            hitSuccess = true;
                        }

                        // Counts every grid sample, hit or not, matching numSamples in
                        // BakeCollisionsForPos.
                        pos++;

                        // Points that GameScene reports as inside a hole are skipped even when the
                        // ray hit.
                        if (hitSuccess && !GameScene.PointIsInHole(meshPos))
                        {
                            TerrainTile matchingTile = null;
                            // True only in edit mode outside baking; otherwise each point must be
                            // accepted by one of the checks below.
                            bool result = !Application.isPlaying && !isBaking;
                            bool skipMatch = false;

                            if (IsOverworldGrass)
                            {
                                // With cached data the hit is not consulted, since the file lists
                                // only hits that were under the group.
                                result = CachedGrassData != null || ObjectHelper.TransformIsChildOfParent(hit.transform, _overworldGroup.transform);

                                if(result)
                                {
                                    var tex = _overworldGroup.OutputTexture;
                                    // Maps world XZ into the mask: subtract the start in xy and
                                    // multiply by the scale in zw. For example, a start at 0, a
                                    // scale of 0.01 and x of 25 give u 0.25, which is pixel 128 of
                                    // a 512-wide texture.
                                    var texUV = new Vector2(newPos.x - _overworldGroup.MaskTextureStartAndScale.x, newPos.z - _overworldGroup.MaskTextureStartAndScale.y) * new Vector2(_overworldGroup.MaskTextureStartAndScale.z, _overworldGroup.MaskTextureStartAndScale.w);
                                    // With no texture the sample is white, so red is 1 and the
                                    // point is dropped whenever the threshold is below 1.
                                    var pathData = tex != null ? tex.GetPixel(Mathf.FloorToInt(texUV.x * tex.width), Mathf.FloorToInt(texUV.y * tex.height)) : Color.white;

                                    if(pathData.r > OverworldPathThresholdRatio)
                                    {
                                        result = false;
                                    }
                                }
                            }

                            // skipMatch records that the tile lookup below has already run, so it
                            // is not repeated for the height offset.
                            if (!result)
                            {
                                skipMatch = true;

                                if (!IsOverworldGrass)
                                {
                                    if (_parentTerrainConfig != null)
                                    {
                                        result = _parentTerrainConfig.HasGrassPrefabForSurfaceCached(hit.collider.sharedMaterial, _prefab, out matchingTile);
                                    }
                                    else
                                    {
                                        result = GameData.Instance.HasGrassPrefabForSurface(hit.collider.sharedMaterial, _prefab, out matchingTile);
                                    }
                                }

                                // Reached only for non-overworld grass, since overworld leaves
                                // matchingTile null.
                                if (!result && matchingTile != null)
                                {
                                    // If the match was due to the terrain tile, scroll through a small radius to see if there are any point caches for this area that stop plants
                                    result = GrassCircle.CanPlaceGrassHere(newPos, matchingTile);
                                }
                            }

                            // Only non-overworld grass uses the matching tile's height offset.
                            if (result && !IsOverworldGrass)
                            {
                                if (!skipMatch) //this stops us looking up the tile data twice if we've already done it as a result of the first available grass (i.e. baked)
                                {
                                    if (_parentTerrainConfig != null)
                                    {
                                        _parentTerrainConfig.HasGrassPrefabForSurfaceCached(hit.collider.sharedMaterial, _prefab, out matchingTile);
                                    }
                                    else
                                    {
                                        GameData.Instance.HasGrassPrefabForSurface(hit.collider.sharedMaterial, _prefab, out matchingTile);
                                    }
                                }

                                if (matchingTile != null)
                                {
                                    // The matching tile may add a height offset
                                    heightOff = matchingTile.GetHeightOffset(newPos);
                                }
                            }

                            // Applied after every other check: a circle that removes grass at the
                            // jittered XZ drops the point whatever accepted it.
                            result &= !GrassCircle.RemoveGrassHere(newPos);

                            if (result)
                            {
                                // meshPos has the jittered XZ with the hit or cached height. Only
                                // X and Z are made relative to the origin, so stored vertices keep
                                // world-height Y.
                                newPos = meshPos;
                                newPos.y += grassOffset + heightOff;
                                _bounds.Encapsulate(newPos);
                                newPos.x -= startPos.x;
                                newPos.z -= startPos.z;

                                // Chunks are chosen from the unjittered grid offsets. For a size
                                // of 12 and a chunk size of 5, w of 5 gives column 2 and h of -6
                                // gives row 0, so index 3 times 0 plus 2 is 2.
                                int meshXIndex = (int)((w + halfSize.x) / MaxMeshSize);
                                int meshYIndex = (int)((h + halfSize.y) / MaxMeshSize);
                                int meshIndex = numXMeshes * meshYIndex + meshXIndex;

                                // When the terrain is unknown, the point stays in its grid chunk.
                                if (IsOverworldGrass)
                                {
                                    var grassOverworldTerrain = CachedGrassData != null ? overworldTerrain : hit.transform.GetComponent<OverworldTerrain>();
                                    if (grassOverworldTerrain != null)
                                    {
                                        // A terrain's first point creates a new chunk after every
                                        // existing one and raises meshCount, so the build loop
                                        // below includes it.
                                        if (!gridGrassLookUp.TryGetValue(grassOverworldTerrain, out meshIndex))
                                        {
                                            meshIndex = subMeshVerts.Count;
                                            gridGrassLookUp[grassOverworldTerrain] = meshIndex;

                                            //Ugly, but let's duplicate arrays to represent individual OverworldTerrain grass arrays
                                            subMeshVerts.Add(new List<Vector3>());
                                            subUvs.Add(new List<Vector2>());
                                            subIndices.Add(new List<int>());
                                            subNormals.Add(new List<Vector3>());
                                            ++meshCount;
                                        }
                                    }
                                }

                                // Point topology: each vertex is its own index, so the index
                                // equals the list length before the add.
                                subMeshVerts[meshIndex].Add(newPos);
                                subIndices[meshIndex].Add(subIndices[meshIndex].Count);
                                subNormals[meshIndex].Add(meshNormal);

                                // UVs use the unjittered grid position. With a size of 10, w of -5
                                // gives u 0 and w of 0 gives 0.5, before scaling by UvScalar.
                                Vector2 uv = new Vector2(w, h);
                                uv.x = Mathf.InverseLerp(-halfSize.x, halfSize.x, w);
                                uv.y = Mathf.InverseLerp(-halfSize.y, halfSize.y, h);
                                uv *= UvScalar;

                                subUvs[meshIndex].Add(uv);
                            }
                        }
                    }
                }

                // Holds only non-empty chunks, so its index can differ from the number i in the
                // GameObject name.
                _subMeshes = new List<SubMeshData>(meshCount);

                // Fresh material copies on every build, so setting textures or wind on them does
                // not change the shared assets.
                _materialInstance = new Material(Material);
                _extraMeshMaterialInstances = new List<Material>(ExtraMeshes.Count);

                if (dirUpdated)
                {
                    _materialInstance.SetVector("_WindDir", windDir);
                }

                for (int i = 0; i < ExtraMeshes.Count; ++i)
                {
                    _extraMeshMaterialInstances.Add(new Material(ExtraMeshes[i].Material));

                    if (dirUpdated)
                    {
                        _extraMeshMaterialInstances[i].SetVector("_WindDir", windDir);
                    }
                }

                for (int i = 0; i < meshCount; ++i)
                {
                    // Empty chunks get no GameObject and no SubMeshData.
                    if (subMeshVerts[i].Count > 0)
                    {
                        SubMeshData subData = new SubMeshData();
                        var GO = new GameObject(string.Format("GrassMesh_{0}", i));
                        GO.transform.SetParent(transform, false);
                        GO.layer = gameObject.layer;
                        MeshFilter rend = GO.AddComponent<MeshFilter>();
                        MeshRenderer mesh = GO.AddComponent<MeshRenderer>();
                        mesh.sharedMaterial = _materialInstance;
                        mesh.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                        var data = new Mesh();
                        // 32-bit indices allow more than 65535 points in one chunk.
                        data.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                        data.SetVertices(subMeshVerts[i]);
                        data.SetIndices(subIndices[i], MeshTopology.Points, 0);
                        data.SetNormals(subNormals[i]);
                        data.SetUVs(0, subUvs[i]);

                        rend.mesh = data;

                        // Uses the bubble replacement material when bubbles exist and the call
                        // reports that this renderer's bounds are not inside a bubble. The same
                        // decision applies to the chunk's extra renderers.
                        bool canApplyBubbleMaterial = ShaderBubble.NumBubbles > 0 && !ShaderBubble.AreBoundsInsideBubble(mesh.bounds);

                        if (canApplyBubbleMaterial)
                        {
                            var bubbleMat = ShaderBubble.GetOverrideBubbleMaterialReplacement(_materialInstance);
                            mesh.sharedMaterial = bubbleMat;
                        }

                        OverworldTerrain parentTerrain = null;
                        if (IsOverworldGrass)
                        {
                            foreach (var kvp in gridGrassLookUp)
                            {
                                if (kvp.Value == i)
                                {
                                    parentTerrain = kvp.Key;
                                    // Gives the owning terrain a fresh renderer list holding this
                                    // chunk's renderer; the extra renderers are added below. It
                                    // also points the terrain back at this component.
                                    parentTerrain.GrassRenderers = new List<MeshRenderer>();
                                    parentTerrain.GrassRenderers.Add(mesh);
                                    parentTerrain.Grass = this;
                                }
                            }
                        }

                        subData.Renderers.Add(mesh);
                        subData.Renderer = mesh;
                        subData.Filter = rend;
                        subData.ExtraMeshData = new List<ExtraMeshData>(ExtraMeshes.Count);

                        // One child per ExtraMeshes entry, in the same order, so ExtraMeshData[m]
                        // matches ExtraMeshes[m] everywhere.
                        for (int m = 0; m < ExtraMeshes.Count; ++m)
                        {
                            ExtraMeshData meshData = new ExtraMeshData();

                            var extraGO = new GameObject("ExtraGrassMesh");
                            extraGO.transform.SetParent(GO.transform, false);
                            extraGO.layer = gameObject.layer;
                            rend = extraGO.AddComponent<MeshFilter>();
                            mesh = extraGO.AddComponent<MeshRenderer>();
                            mesh.sharedMaterial = _extraMeshMaterialInstances[m];
                            mesh.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                            if(parentTerrain != null)
                            {
                                parentTerrain.GrassRenderers.Add(mesh);
                            }

                            subData.Renderers.Add(mesh);

                            // Extra meshes start empty; the split pass in DrawCircles fills them.
                            data = new Mesh();
                            data.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                            rend.mesh = data;

                            if (canApplyBubbleMaterial)
                            {
                                var bubbleMat = ShaderBubble.GetOverrideBubbleMaterialReplacement(_extraMeshMaterialInstances[m]);
                                mesh.sharedMaterial = bubbleMat;
                            }

                            // Lets the reveal code find an extra mesh's data from its renderer.
                            subData.MeshLookUp[mesh] = meshData;
                            meshData.Renderer = mesh;
                            meshData.Filter = rend;
                            meshData.Index = m;

                            subData.ExtraMeshData.Add(meshData);
                        }
                        _subMeshes.Add(subData);

                    }
                }
                
                _lastPosition = transform.position;
            }

            // Runs whether or not meshes were built; with MeshBaked set, only the textures are
            // redrawn.
            DrawCircles();
            
            // gridGrassLookUp is filled only by this build, so property blocks are applied only
            // after a fresh overworld build.
            if(!MeshBaked && IsOverworldGrass)
            {
                foreach (var kvp in gridGrassLookUp)
                {
                    kvp.Key.ApplyPropertyBlocksToGrass();
                }
            }

            // With no wind object, the global override direction is zeroed; otherwise the current
            // wind drives the material copies.
            if (WindObject.WindInstance == null)
            {
                Shader.SetGlobalVector("_OverrideWindDir", new Vector4(0, 0, 0, 0));
            }
            else
            {
                UpdateWind();
            }
        }
    }

    /// <summary>
    /// Applies only when the wind asks to override grass values and materials exist. Strength is
    /// mapped from 0 to MaxStrengthForMaxFlutter onto 0 up to each override, then set on the main
    /// material, each extra material, and their bubble replacements.
    /// </summary>
    void UpdateWind()
    {
        var wind = WindObject.WindInstance;

        if (wind != null && wind.OverrideOtherGrassShaderValues && _materialInstance != null)
        {
            var flutter = MathHelper.MapValueOntoRange(wind.Strength, 0, wind.MaxStrengthForMaxFlutter, 0, wind.GrassFlutterSpeedOverride);
            _materialInstance.SetFloat("_WindFlutterSpeed", flutter);
            var windMax = MathHelper.MapValueOntoRange(wind.Strength, 0, wind.MaxStrengthForMaxFlutter, 0, wind.MaxWindBendOverride);
            _materialInstance.SetFloat("_WindMax", windMax);

            // Bubble renderers use replacement materials, so those receive the same values.
            if (ShaderBubble.NumBubbles > 0)
            {
                var matInstance = ShaderBubble.GetOverrideBubbleMaterialReplacement(_materialInstance);
                matInstance.SetFloat("_WindFlutterSpeed", flutter);
                matInstance.SetFloat("_WindMax", windMax);
            }

            for (int i = 0; i < _extraMeshMaterialInstances.Count; ++i)
            {
                _extraMeshMaterialInstances[i].SetFloat("_WindFlutterSpeed", flutter);
                _extraMeshMaterialInstances[i].SetFloat("_WindMax", windMax);

                if (ShaderBubble.NumBubbles > 0)
                {
                    var matInstance = ShaderBubble.GetOverrideBubbleMaterialReplacement(_extraMeshMaterialInstances[i]);
                    matInstance.SetFloat("_WindFlutterSpeed", flutter);
                    matInstance.SetFloat("_WindMax", windMax);
                }
            }
        }
    }

    /// <summary>
    /// Renders colour circles into the plant-split texture, moves points into extra meshes by the
    /// read-back colours, then renders height circles when any are present. It must follow
    /// InitGrass, which creates the material copies and _subMeshes.
    /// </summary>
    void DrawCircles()
    {
        if (CircleShader == null)
        {
            return;
        }
        var circles = GrassCircle.Circles;
        if (_materialInstance == null)
        {
            return;
        }
        // Capacity shared by the colour pass and the height pass; the shaders get the number of
        // filled entries in NumCircles.
        Vector4[] data = new Vector4[1020];
        Color[] colors = new Color[1020];
        Vector3 grassObjectPosition = transform.position;
        int i = 0;
        bool needsHeightMap = false;

        for (int j = 0; j < circles.Count; ++j)
        {
            var circle = circles[j];

            // Only circles that modify colour are written to this pass. Any circle with a height
            // modifier marks the height pass as needed.
            if(circle.ModifyColour)
            {
                var circlePos = circle.transform.position;
                // Position as a fraction of the grass area, unclamped, so circles outside it fall
                // below 0 or above 1. With an area from 0 to 100, x 75 gives 0.75 and x 120 gives
                // 1.2.
                float xPos = MathHelper.InverseLerpUnclamped(grassObjectPosition.x - size.x * .5f, grassObjectPosition.x + size.x * .5f, circlePos.x);
                float zPos = MathHelper.InverseLerpUnclamped(grassObjectPosition.z - size.y * .5f, grassObjectPosition.z + size.y * .5f, circlePos.z);
                // Radius as a fraction of the X size, used for both axes. A MaxRange of 10 with a
                // size of 100 gives 0.1, stored as 0.105 after the margin.
                float maxRange = circle.MaxRange / size.x;
                // Red 0.51 is the default for any colour not matched below.
                Color c = new Color(0.51f, 0, 0);

                if (circle.Colour == GrassCircle.EColour.Green)
                {
                    c = new Color(0, 0.51f, 0);
                }
                else if (circle.Colour == GrassCircle.EColour.Blue)
                {
                    c = new Color(0, 0, 0.51f);
                }

                // An IntensityRatio of 0.5 raises 0.51 to 0.765 in that channel.
                c = c * (circle.IntensityRatio + 1f);

                colors[i] = c;
                data[i] = new Vector4(xPos, zPos, (maxRange) + .005f, 1);

                i++;
            }

            if (circle.MaxHeightModifier != 0)
            {
                needsHeightMap = true;
            }
        }

        Texture2D tex = null;

        // Creates the circle material and split texture on first use and keeps them for later
        // calls.
        if (ApplyCirclesAlways || i > 0)
        {
            if (_circleMaterial == null)
            {
                _circleMaterial = new Material(CircleShader);
            }

            _circleMaterial.SetVectorArray("CircleData", data);
            _circleMaterial.SetColorArray("CircleColors", colors);
            _circleMaterial.SetFloat("NumCircles", i);
            
            if (_splitPlantsRenderTexture == null)
            {
                _splitPlantsRenderTexture = new RenderTexture(512, 512, 24, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Linear);
                _splitPlantsRenderTexture.wrapMode = TextureWrapMode.Clamp;
                _splitPlantsRenderTexture.enableRandomWrite = true;
                _splitPlantsRenderTexture.Create();
            }

            // A new CPU-side texture each call receives the read-back pixels used by the split
            // pass.
            tex = new Texture2D(512, 512, TextureFormat.RGB24, false);
            Rect rect = new Rect(0, 0, 512, 512);
            // ReadPixels below copies from the active render texture, so the split texture is made
            // active first.
            RenderTexture.active = _splitPlantsRenderTexture;

            GL.PushMatrix();
            Color clearColor = new Color(0, 0, 0);

            if (SplitPlantsClearColor == GrassCircle.EColour.Green)
            {
                clearColor = new Color(0, 0.51f, 0);
            }
            else if (SplitPlantsClearColor == GrassCircle.EColour.Blue)
            {
                clearColor = new Color(0, 0, 0.51f);
            }
            else if (SplitPlantsClearColor == GrassCircle.EColour.Black)
            {
                clearColor = new Color(0.51f, 0, 0);
            }

            // Clears to the chosen colour, sets a 512-pixel projection, draws the circle shader,
            // then copies the 512 by 512 result into tex.
            GL.Clear(true, true, clearColor);
            GL.LoadPixelMatrix(0, 512, 512, 0);
            _circleMaterial.SetColor("ClearColor", clearColor);
            Graphics.Blit(_splitPlantsRenderTexture, _circleMaterial);
            tex.ReadPixels(rect, 0, 0);
            tex.Apply();
            GL.PopMatrix();
            RenderTexture.active = null;

            // Points read the same texture in the shader through _PlantSplit.
            _materialInstance.SetTexture("_PlantSplit", _splitPlantsRenderTexture);
            for (int j = 0; j < _extraMeshMaterialInstances.Count; ++j)
            {
                _extraMeshMaterialInstances[j].SetTexture("_PlantSplit", _splitPlantsRenderTexture);
            }
        }

        // Splitting needs meshes built in this pass and either extra meshes or overworld grass,
        // because it also fills the world positions and XZ bounds that reveal uses.
        if (!MeshBaked)
        {
            if (ExtraMeshes.Count > 0 || IsOverworldGrass)
            {
                for (int j = 0; j < _subMeshes.Count; ++j)
                {
                    var subMesh = _subMeshes[j];
                    var rend = subMesh.Filter;
                    var verts = rend.sharedMesh.vertices;
                    var normals = rend.sharedMesh.normals;
                    var uvs = rend.sharedMesh.uv;
                    rend.sharedMesh.GetIndices(0);
                    var newVerts = new List<Vector3>();
                    var newNormals = new List<Vector3>();
                    var newUvs = new List<Vector2>();
                    var indices = new List<int>();

                    // UVs run from 0 to UvScalar, so dividing by it and multiplying by 512 gives
                    // the pixel. With UvScalar 2, u 1 reads pixel 256.
                    float sat = 512f / UvScalar;

                    bool firstVert = true;
                    
                    for (int vertIndex = 0; vertIndex < verts.Length; ++vertIndex)
                    {
                        Vector2 lookUpUV = uvs[vertIndex];
                        // With no read-back texture each point reads white, which passes a
                        // MinColorValue of 1 or less in every channel.
                        Color col = tex != null ? tex.GetPixel(Mathf.FloorToInt(lookUpUV.x * sat), Mathf.FloorToInt(lookUpUV.y * sat)) : Color.white;

                        bool foundMesh = false;

                        // Tests extra meshes in order; the first one the point passes takes it.
                        for (int t = 0; t < subMesh.ExtraMeshData.Count; ++t)
                        {
                            var extraData = subMesh.ExtraMeshData[t];
                            var settings = ExtraMeshes[t];

                            // Noise is sampled at the point's UV scaled by this mesh's NoiseScale,
                            // so it is fixed for a given point and settings.
                            float noise = Mathf.PerlinNoise(lookUpUV.x * settings.NoiseScale, lookUpUV.y * settings.NoiseScale);

                            float colVal = col.r;

                            if (settings.ColorChannel == EColorChannel.Green)
                            {
                                colVal = col.g;
                            }
                            else if(settings.ColorChannel == EColorChannel.Blue)
                            {
                                colVal = col.b;
                            }

                            if (colVal >= settings.MinColorValue)
                            {
                                // A MinColorValue of exactly 1 would map from an empty range, so
                                // NoiseThreshold is used directly. Otherwise the threshold goes
                                // from NoiseThreshold at MinColorValue to just below MinThreshold
                                // at 1.
                                float scaledThreshold = settings.MinColorValue == 1f ? settings.NoiseThreshold : MathHelper.MapValueOntoRange(colVal, settings.MinColorValue, 1, settings.NoiseThreshold, settings.MinThreshold - 0.001f);
                                
                                if (noise > scaledThreshold)
                                {
                                    extraData.Verts.Add(verts[vertIndex]);
                                    extraData.Normals.Add(normals[vertIndex]);
                                    extraData.UVs.Add(uvs[vertIndex]);
                                    extraData.Indices.Add(extraData.Indices.Count);

                                    var vertPos = transform.TransformPoint(verts[vertIndex]);
                                    extraData.WorldVerts.Add(vertPos);

                                    if (firstVert)
                                    {
                                        firstVert = false;
                                        subMesh.Bounds = new Rect(vertPos.ToVector2FromXZ(), Vector2.zero);
                                    }
                                    else
                                    {
                                        subMesh.Bounds = subMesh.Bounds.Encapsulate(vertPos.ToVector2FromXZ());
                                    }

                                    foundMesh = true;
                                    // Stops the search, so a point lands in at most one extra
                                    // mesh.
                                    break;
                                }
                            }
                        }

                        // Unmatched points stay in the main mesh. Their world positions and XZ
                        // bounds are recorded for reveal.
                        if(!foundMesh)
                        {
                            newVerts.Add(verts[vertIndex]);
                            newNormals.Add(normals[vertIndex]);
                            newUvs.Add(uvs[vertIndex]);
                            indices.Add(indices.Count);

                            var vertPos = transform.TransformPoint(verts[vertIndex]);
                            subMesh.WorldVerts.Add(vertPos);

                            if (firstVert)
                            {
                                firstVert = false;
                                subMesh.Bounds = new Rect(vertPos.ToVector2FromXZ(), Vector2.zero);
                            }
                            else
                            {
                                subMesh.Bounds = subMesh.Bounds.Encapsulate(vertPos.ToVector2FromXZ());
                            }
                        }
                    }

                    // Indices are replaced before the shorter vertex array, so no index points
                    // past the new vertices.
                    rend.sharedMesh.SetIndices(indices.ToArray(), MeshTopology.Points, 0);
                    rend.sharedMesh.vertices = newVerts.ToArray();
                    rend.sharedMesh.normals = newNormals.ToArray();
                    rend.sharedMesh.uv = newUvs.ToArray();

                    // Extra meshes start empty, so vertices are set before the indices that refer
                    // to them.
                    for (int k = 0; k < subMesh.ExtraMeshData.Count; ++k)
                    {
                        var extraData = subMesh.ExtraMeshData[k];
                        rend = extraData.Filter;
                        rend.sharedMesh.vertices = extraData.Verts.ToArray();
                        rend.sharedMesh.normals = extraData.Normals.ToArray();
                        rend.sharedMesh.uv = extraData.UVs.ToArray();
                        rend.sharedMesh.SetIndices(extraData.Indices.ToArray(), MeshTopology.Points, 0);
                    }
                }
            }
        }


        // Reuses the arrays from index 0. Entries beyond the new count keep values from the colour
        // pass, but NumCircles limits what is drawn.
        if (needsHeightMap)
        {
            i = 0;
            for (int j = 0; j < GrassCircle.Circles.Count; ++j)
            {
                var circle = GrassCircle.Circles[j];

                if (circle.MaxHeightModifier != 0)
                {
                    var circlePos = circle.transform.position;
                    float xPos = MathHelper.InverseLerpUnclamped(grassObjectPosition.x - size.x * .5f, grassObjectPosition.x + size.x * .5f, circlePos.x);
                    float zPos = MathHelper.InverseLerpUnclamped(grassObjectPosition.z - size.y * .5f, grassObjectPosition.z + size.y * .5f, circlePos.z);
                    float maxRange = circle.MaxRange / size.x;
                    // Red carries the height modifier. w holds an inner radius equal to the
                    // normalised radius times MinRangeRatioForHeights: 0.1 times 0.5 gives 0.05.
                    Color c = new Color(circle.MaxHeightModifier, 0, 0);
                    colors[i] = c;
                    data[i] = new Vector4(xPos, zPos, (maxRange) + .005f, maxRange * circle.MinRangeRatioForHeights);

                    i++;
                }
            }

            if (_heightsRenderTexture == null)
            {
                _heightsRenderTexture = new RenderTexture(512, 512, 24, RenderTextureFormat.RG32, RenderTextureReadWrite.Linear);
                _heightsRenderTexture.wrapMode = TextureWrapMode.Repeat;
                _heightsRenderTexture.enableRandomWrite = true;
                _heightsRenderTexture.Create();
            }

            if (_additiveCircleMaterial == null)
            {
                _additiveCircleMaterial = new Material(AdditiveCircleShader);
            }

            _additiveCircleMaterial.SetVectorArray("CircleData", data);
            _additiveCircleMaterial.SetColorArray("CircleColors", colors);
            _additiveCircleMaterial.SetFloat("NumCircles", i);
            // The shader's clear colour and the render-texture clear share red 0.5.
            _additiveCircleMaterial.SetColor("ClearColor", new Color(.5f, 0, 0));

            RenderTexture.active = _heightsRenderTexture;
            GL.PushMatrix();
            GL.Clear(true, true, new Color(.5f, 0, 0));
            GL.LoadPixelMatrix(0, 512, 512, 0);
            Graphics.Blit(_heightsRenderTexture, _additiveCircleMaterial);
            GL.PopMatrix();
            RenderTexture.active = null;

            // Shared by every material copy, like _PlantSplit.
            _materialInstance.SetTexture("_AdditiveHeightMap", _heightsRenderTexture);
            for (int j = 0; j < _extraMeshMaterialInstances.Count; ++j)
            {
                _extraMeshMaterialInstances[j].SetTexture("_AdditiveHeightMap", _heightsRenderTexture);
            }
        }
    }

    /// <summary>
    /// Draws the grass area as a yellow box 10 units tall at the transform.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(transform.position, new Vector3(size.x, 10, size.y));
    }

    /// <summary>
    /// Points and reveal state for one extra mesh within one chunk. Verts are local to the grass;
    /// WorldVerts are the same points in world space, in the same order.
    /// </summary>
    public class ExtraMeshData
    {
        public MeshFilter Filter;
        public MeshRenderer Renderer;

        public List<Vector3> Verts = new List<Vector3>();
        public List<Vector3> Normals = new List<Vector3>();
        public List<Vector2> UVs = new List<Vector2>();
        public List<int> Indices = new List<int>();

        public List<Vector3> WorldVerts = new List<Vector3>();

        /// <summary>
        /// Index into ExtraMeshes, used to find this mesh's RevealFX emitter.
        /// </summary>
        public int Index;

        /// <summary>
        /// For each node, the XZ distance from the reveal source to every world vertex, aligned
        /// with WorldVerts by index.
        /// </summary>
        public Dictionary<MapNode, List<float>> Distances = new Dictionary<MapNode, List<float>>();

        /// <summary>
        /// Indices of world vertices already revealed, so each point emits at most once until
        /// cleared.
        /// </summary>
        public HashSet<int> Revealed = new HashSet<int>();
    }

    /// <summary>
    /// One built chunk: the main point mesh, its extra meshes, every renderer it owns, and reveal
    /// state for the main mesh's points.
    /// </summary>
    class SubMeshData
    {
        public MeshFilter Filter;
        public MeshRenderer Renderer;
        /// <summary>
        /// XZ rectangle around every point of the chunk, main and extra, filled by the split pass.
        /// It stays the default empty rectangle when that pass did not run.
        /// </summary>
        public Rect Bounds;

        public List<Material> ExtraMaterialInstances = new List<Material>();
        public List<ExtraMeshData> ExtraMeshData = new List<ExtraMeshData>();

        public List<Vector3> WorldVerts = new List<Vector3>();
        public Dictionary<MapNode, List<float>> Distances = new Dictionary<MapNode, List<float>>();

        public HashSet<int> Revealed = new HashSet<int>();
        /// <summary>
        /// Main and extra renderers, used to check that a reveal call targets this chunk.
        /// </summary>
        public HashSet<MeshRenderer> Renderers = new HashSet<MeshRenderer>();
        /// <summary>
        /// Maps each extra renderer to its data; the main renderer is not in it.
        /// </summary>
        public Dictionary<MeshRenderer, ExtraMeshData> MeshLookUp = new Dictionary<MeshRenderer, ExtraMeshData>();
    }

    /// <summary>
    /// Precomputes XZ distances from sourcePos to every point, per chunk and per extra mesh with an
    /// emitter, and stores them under node. firstNode clears every stored node first. It requires
    /// _subMeshes from InitGrass.
    /// </summary>
    public void InitRevealFXForAnim(Vector3 sourcePos, MapNode node, bool firstNode)
    {
        _subMeshes.ForEach((data) =>
        {
            if (RevealFX != null)
            {
                if (firstNode)
                {
                    data.Distances.Clear();
                }

                List<float> distances = null;
                // If node already has a list, new distances are appended after the old ones, and
                // lookups by vertex index keep reading the first set.
                if (!data.Distances.TryGetValue(node, out distances))
                {
                    distances = new List<float>();
                }
                
                for (int i = 0; i < data.WorldVerts.Count; ++i)
                {
                    distances.Add(sourcePos.DistanceXZ(data.WorldVerts[i]));
                }

                data.Distances[node] = distances;
            }

            for (int i = 0; i < ExtraMeshes.Count; ++i)
            {
                var extraFX = ExtraMeshes[i].RevealFX;
                // Every chunk has one entry per ExtraMeshes item, so indexing by i matches even
                // when this mesh has no emitter.
                var extraData = data.ExtraMeshData[i];
                if (extraFX != null)
                {
                    if (firstNode)
                    {
                        extraData.Distances.Clear();
                    }

                    List<float> distances = null;
                    if (!extraData.Distances.TryGetValue(node, out distances))
                    {
                        distances = new List<float>();
                    }

                    for (int k = 0; k < extraData.WorldVerts.Count; ++k)
                    {
                        distances.Add(sourcePos.DistanceXZ(extraData.WorldVerts[k]));
                    }
                    extraData.Distances[node] = distances;
                }
            }
        });
    }

    /// <summary>
    /// Reveals points of the given renderer within radius of sourcePos. With playFX, it emits
    /// particles using the distances stored for node; without it, it only marks points revealed by
    /// direct distance. Points already revealed are skipped either way.
    /// </summary>
    public void SetRevealFXVisibility(MeshRenderer renderer, MapNode node, Vector3 sourcePos, float radius, bool playFX)
    {
        // Square around the reveal circle used to skip chunks cheaply. A radius of 2 at (10, 5)
        // gives a rectangle from (8, 3) of size 4 by 4.
        var circleRect = new Rect(sourcePos.ToVector2FromXZ() - new Vector2(radius, radius), new Vector2(radius * 2, radius * 2));
        var squareRadius = radius * radius;

        _subMeshes.ForEach((data) =>
        {
            // The renderer must belong to this chunk and the chunk's XZ bounds must overlap the
            // square.
            if (data.Renderers.Contains(renderer) && data.Bounds.Overlaps(circleRect))
            {
                // The main mesh's points are handled only when the call targets the main renderer
                // itself.
                if (RevealFX != null && renderer == data.Renderer)
                {
                    for (int i = 0; i < data.WorldVerts.Count; ++i)
                    {
                        if (playFX)
                        {
                            List<float> dist = null;

                            // Needs InitRevealFXForAnim to have run for this node; otherwise
                            // nothing is emitted.
                            if (data.Distances.TryGetValue(node, out dist) && dist[i] <= radius && !data.Revealed.Contains(i))
                            {
                                // Direction is outward in XZ, then given a random upward part and
                                // normalised again. A point 3 units east with a ratio of 0.5 gives
                                // (1, 0.5, 0), about (0.894, 0.447, 0).
                                Vector3 velocityXZ = data.WorldVerts[i] - sourcePos;
                                velocityXZ.y = 0;
                                velocityXZ.Normalize();
                                velocityXZ.y = UnityEngine.Random.Range(RevealFX.MinYVelRatio, RevealFX.MaxYVelRatio);
                                velocityXZ.Normalize();

                                RevealFX.Emit(data.WorldVerts[i], velocityXZ);
                                data.Revealed.Add(i);
                            }
                        }
                        else if (!data.Revealed.Contains(i) && sourcePos.SquareDistanceXZ(data.WorldVerts[i]) <= squareRadius)
                        {
                            // Without playFX, points inside the radius are marked revealed
                            // silently, so a later playFX call does not emit for them.
                            data.Revealed.Add(i);
                        }
                    }
                }

                ExtraMeshData meshData = null;

                // The extra-mesh branch runs only when the renderer is one of this chunk's extra
                // renderers.
                if (data.MeshLookUp.TryGetValue(renderer, out meshData))
                {
                    var emitter = ExtraMeshes[meshData.Index].RevealFX;

                    if (emitter != null)
                    {
                        for (int i = 0; i < meshData.WorldVerts.Count; ++i)
                        {
                            if (playFX)
                            {
                                List<float> dist = null;

                                // Same rule as the main mesh, using this extra mesh's stored
                                // distances and its own emitter.
                                if (meshData.Distances.TryGetValue(node, out dist) && dist[i] <= radius && !meshData.Revealed.Contains(i))
                                {
                                    Vector3 velocityXZ = meshData.WorldVerts[i] - sourcePos;
                                    velocityXZ.y = 0;
                                    velocityXZ.Normalize();
                                    velocityXZ.y = UnityEngine.Random.Range(emitter.MinYVelRatio, emitter.MaxYVelRatio);
                                    velocityXZ.Normalize();

                                    emitter.Emit(meshData.WorldVerts[i], velocityXZ);
                                    meshData.Revealed.Add(i);
                                }
                            }
                            else if (!meshData.Revealed.Contains(i) && sourcePos.SquareDistanceXZ(meshData.WorldVerts[i]) <= squareRadius)
                            {
                                meshData.Revealed.Add(i);
                            }
                        }
                    }
                }
            }
        });
    }
}

/*
 * Rain effect. Awake gathers spawn points from terrain blocks that fall inside a local rectangle
 * and pass layer and surface filters, then starts a looping rain sound. Each frame emits drops at
 * a fixed rate from random spawn points; a point's ground height is found by a downward linecast
 * the first time it is picked. Each drop queues a splash that a later Update emits after
 * SplashDelay. A static RainInstance holds the most recently awakened instance.
 */
using DarkTonic.MasterAudio;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RainObject : MonoBehaviour
{
    /// <summary>
    /// Drops per second; Update advances the next emit time by its reciprocal, e.g. 3 gives one
    /// drop every 0.333 seconds.
    /// </summary>
    public float ParticleEmitFrequency = 3.0f;

    public ParticleSystem RainParticles;
    public ParticleSystem SplashParticles;

    /// <summary>
    /// Seconds from a drop to its splash; a spawn point is not picked again until its splash time
    /// has passed.
    /// </summary>
    public float SplashDelay = 0.7f;

    /// <summary>
    /// Drops start at a random height between min and max above the ground point; equal values give
    /// a fixed height.
    /// </summary>
    public float ParticleSpawnHeightMin = 30;
    public float ParticleSpawnHeightMax = 30;

    /// <summary>
    /// Local x/z size of the centred rectangle that spawn points must fall inside; the Vector3
    /// converts to Vector2 by dropping z.
    /// </summary>
    public Vector2 Bounds = new Vector3(200, 200);

    public float FrictionScalar = 1.5f;
    public float PuttingFrictionScalar = 1.4f;

    public float BounceScalar = 0.4f;

    public float InaccuracyScalar = 1.2f;
    public float MaxInaccuracy = 3.0f;
    public float PuttingStrengthScalar = 1.5f;

    static RainObject _rainInstance;
    public static RainObject RainInstance
    {
        get { return _rainInstance; }
    }

    /// <summary>
    /// Game time at which the next drop is due; starting at 0, the first Update emits every drop
    /// due since time zero, e.g. 15 drops at 5 seconds with frequency 3.
    /// </summary>
    private float _nextEmitTime = 0;

    BlockyTerrain _terrain;

    public BlockyTerrain TargetTerrain;

    [SoundGroup]
    public string RainSound = "AMB_England_Rain";

    /// <summary>
    /// -1 means all layers: every block passes the layer test, and the ground linecast uses the
    /// Floor, Default, Water and OOB layers instead.
    /// </summary>
    public LayerMask SpawnOverLayersMask = -1;

    /// <summary>
    /// An empty list accepts any surface.
    /// </summary>
    public List<SurfaceData> ValidSurfaces = new List<SurfaceData>();

    public bool ModifyVelocity;

    /// <summary>
    /// With ModifyVelocity on, each axis component gets its own random factor between MinVelocity
    /// and MaxVelocity.
    /// </summary>
    public Vector3 VelocityAxis;
    public float MinVelocity;
    public float MaxVelocity;

    SoundGroupVariation _loopSound;

    /// <summary>
    /// One spawn point: world x/z of the block, y set by the first ground linecast, hasGround
    /// marking that the linecast has run, and SplashTime when its pending splash is due.
    /// </summary>
    [Serializable]
    public class SpawnData
    {
        public Vector3 pos;
        public bool hasGround;
        public float SplashTime;

        public SpawnData(float x, float z)
        {
            pos = new Vector3(x, 0, z);
        }
    }

    /// <summary>
    /// If Cached is already true on Awake, the serialized list is kept and no terrain is scanned.
    /// </summary>
    public List<SpawnData> TerrainPositions;

    [HideInInspector]
    public bool Cached = false;

    /// <summary>
    /// Awake appends the main terrain to this list.
    /// </summary>
    public List<BlockyTerrain> OtherTerrains = new List<BlockyTerrain>();

    /// <summary>
    /// Terrains already scanned, so each one adds its points only once.
    /// </summary>
    List<BlockyTerrain> _terrainsCached = new List<BlockyTerrain>();

    private void Awake()
    {
        _rainInstance = this;
        // Without an assigned terrain, the first BlockyTerrain found in the scene is used.
        _terrain = TargetTerrain != null ? TargetTerrain : FindObjectOfType<BlockyTerrain>();
        if (!Cached)
        {
            TerrainPositions = new List<SpawnData>();
        }

        OtherTerrains.Add(_terrain);

        CacheTerrains(false);

        _splashParticles = new Queue<SpawnData>();

        // The loop starts only if a sound group is named and this instance has no variation
        // already playing.
        if (!string.IsNullOrEmpty(RainSound)  && (_loopSound == null || !_loopSound.IsPlaying))
        {
            var result = MasterAudio.PlaySound(RainSound);
            _loopSound = result.ActingVariation;
        }
    }

    /// <summary>
    /// After any terrain has been scanned Cached is true, and later calls return without scanning.
    /// </summary>
    void CacheTerrains(bool forceUpdate)
    {
        if (!Cached)
        {
            foreach (var terrain in OtherTerrains)
            {
                CacheTerrain(terrain, forceUpdate);
            }
        }
    }

    void CacheTerrain(BlockyTerrain terrain, bool forceUpdate)
    {
        if (terrain == null)
        {
            return;
        }

        // A terrain is scanned only while it is flagged as being created, unless forceUpdate is
        // passed; every call here passes false.
        if (!terrain.TerrainBeingCreated && !forceUpdate)
        {
            return;
        }

        if (_terrainsCached.Contains(terrain))
        {
            return;
        }

        _terrainsCached.Add(terrain);

        List<TerrainTile> terrainTiles = terrain.TerrainConfig.TerrainTiles;
        Transform terrainTransform = terrain.transform;
        TerrainBlock[] tiles = terrain.GetComponentsInChildren<TerrainBlock>();
        // Centred on the object's origin: Bounds of 200 by 200 covers -100 to 100 on local x and
        // z.
        Rect bounds = new Rect(-Bounds / 2, Bounds);

        for (int i = 0; i < tiles.Length; ++i)
        {
            TerrainBlock block = tiles[i];
            // Only direct children of the terrain are used.
            if (block.transform.parent != terrainTransform)
            {
                continue;
            }

            bool valid = SpawnOverLayersMask == -1;
            // Setting the block's layer bit leaves the mask unchanged only when that bit is
            // already in it, e.g. layer 8 passes only if bit 256 is set.
            if (!valid && SpawnOverLayersMask == (SpawnOverLayersMask | (1 << block.gameObject.layer))) //floor, default layers
            {
                valid = true;
            }

            // A block on another layer still qualifies if its water object's layer is in the mask.
            if (!valid && block.Water != null)
            {
                if (SpawnOverLayersMask == (SpawnOverLayersMask | (1 << block.Water.gameObject.layer)))
                {
                    valid = true;
                }
            }

            if (!valid)
            {
                continue;
            }

            if (ValidSurfaces.Count == 0 || ValidSurfaces.Contains(terrainTiles[block.TileIndex].SurfaceData))
            {
                Vector3 pos = tiles[i].transform.position;
                var localPos = transform.InverseTransformPoint(pos);
                if (bounds.Contains(new Vector2(localPos.x, localPos.z)))
                {
                    // Stored in world space with y at 0 until the ground linecast fills it in.
                    TerrainPositions.Add(new SpawnData(pos.x + 0.5f, pos.z + 0.5f));
                }
            }
        }
        // Set even when no points were found, which ends further scans through CacheTerrains.
        Cached = true;
    }

    void OnDestroy()
    {
        // Cleared only if this is still the registered instance, so a newer instance is not unset.
        if (_rainInstance == this)
        {
            _rainInstance = null;
        }

        if (_loopSound != null && _loopSound.IsPlaying)
        {
            _loopSound.Stop(false);
            _loopSound = null;
        }
    }

    Queue<SpawnData> _splashParticles;

    private void Update()
    {
        // While there are no points, the scan is retried and emitting is skipped, since picking
        // from an empty list would fail.
        if (TerrainPositions.Count == 0)
        {
            CacheTerrains(false);
        }

        if (TerrainPositions.Count == 0)
        {
            return;
        }

        // Asks for another scan when terrains were added later; CacheTerrains returns early once
        // Cached is true.
        if (_terrainsCached.Count != OtherTerrains.Count)
        {
            CacheTerrains(false);
        }

        // Splash times are current time plus a fixed delay, so the queue is in due order and the
        // loop stops at the first splash not yet due.
        if (SplashParticles != null && _splashParticles.Count > 0)
        {
            bool emitParticle = true;
            do
            {
                SpawnData splash = _splashParticles.Peek();
                if (Time.time >= splash.SplashTime)
                {
                    _splashParticles.Dequeue();

                    ParticleSystem.EmitParams splashEmitParams = new ParticleSystem.EmitParams();
                    splashEmitParams.position = splash.pos;
                    SplashParticles.Emit(splashEmitParams, 1);
                }
                else
                {
                    emitParticle = false;
                }
                if (!emitParticle)
                {
                    break;
                }
            } while (_splashParticles.Count > 0);
        }

        // Catch-up loop emitting one drop for each 1/ParticleEmitFrequency seconds that have
        // passed, so a long frame emits several drops.
        while (Time.time > _nextEmitTime)
        {
            ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();

            _terrain.GetBounds();
            // From a random start, the search walks forward past points whose previous splash is
            // still pending; reaching the end stops emitting for this frame with _nextEmitTime
            // unchanged, so the drop is retried next frame.
            int rnd = UnityEngine.Random.Range(0, TerrainPositions.Count);
            var terrainObj = TerrainPositions[rnd];
            while (Time.time <= terrainObj.SplashTime)
            {
                rnd++;
                if (rnd == TerrainPositions.Count)
                {
                    terrainObj = null;
                    break;
                }
                terrainObj = TerrainPositions[rnd];
            }

            if (terrainObj == null)
            {
                break;
            }

            Vector3 point = terrainObj.pos;
            if (!terrainObj.hasGround)
            {
                RaycastHit hit;
                int floorDefaultMask = SpawnOverLayersMask != -1 ? SpawnOverLayersMask.value : MiscHelper.GetLayerMask("Floor") | MiscHelper.GetLayerMask("Default") | MiscHelper.GetLayerMask("Water") | MiscHelper.GetLayerMask("OOB");
                // Casts from 30 above to 60 below the point; on a miss y stays 0, and hasGround is
                // still set, so the cast is not repeated.
                if (Physics.Linecast(point + new Vector3(0, 30, 0), point - new Vector3(0, 60, 0), out hit, floorDefaultMask))
                {
                    point.y = hit.point.y;
                    terrainObj.pos = point;
                }
                terrainObj.hasGround = true;
            }
            // Set before queuing, so this point cannot be picked again until the splash is due.
            terrainObj.SplashTime = Time.time + SplashDelay;
            if (SplashParticles != null)
            {
                _splashParticles.Enqueue(terrainObj);
            }

            emitParams.position = point + new Vector3(0, UnityEngine.Random.Range(ParticleSpawnHeightMin, ParticleSpawnHeightMax), 0);
            if (ModifyVelocity)
            {
                emitParams.velocity = new Vector3(VelocityAxis.x * (UnityEngine.Random.Range(MinVelocity, MaxVelocity)), 
                    VelocityAxis.y * (UnityEngine.Random.Range(MinVelocity, MaxVelocity)), 
                    VelocityAxis.z * (UnityEngine.Random.Range(MinVelocity, MaxVelocity)));
            }

            RainParticles.Emit(emitParams, 1);

            _nextEmitTime += 1.0f / ParticleEmitFrequency;
        }
    }

    /// <summary>
    /// Draws the spawn rectangle in the object's local space, 10 units tall.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.matrix = transform.localToWorldMatrix;
        DebugExtension.DrawBounds(new Bounds(Vector3.zero, new Vector3(Bounds.x, 10, Bounds.y)));
    }
}

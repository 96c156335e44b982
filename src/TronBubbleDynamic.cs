/*
 * Scales a bubble in response to the ball coming to rest, undoes those effects on a map reset, and
 * sets a completion flag once every listed gem is collected. Start subscribes to three static
 * events and OnDestroy removes them. A ball rest picks a target size from the current player's
 * shot count and starts UpdateSize unless one is already running. UpdateSize reads _targetSize
 * every frame, so a retarget during a running animation is picked up without a second coroutine.
 * OnReset restores scale, gravity, terrain layers, music and the disabled object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using Peltelix.Core;

public class TronBubbleDynamic : MonoBehaviour
{
    public ShaderBubble Bubble;
    public float AnimDelay = 0;

    // first hit fx
    public bool GrowOnHit = false;
    public bool DefaultGravityOnFirstHit = false;
    public bool RestoreTronTerrainLayerOnFirstHit = false;
    public GameObject TronTerrain;
    public GameObject DisableOnFirstHit;
    public CutCamera CameraOnFirstHit;
    public bool IgnoreHitCount = false;
    public bool ChangeMusicCategory;

    private Vector3 _originalSize;
    private Vector3 _targetSize;
    private bool _isChangingSize = false;

    public StateFlagRef CompletionFlag;
    public bool KeepActiveIfVanished = false;
    public UnityEvent FireEvent;

    private void Start()
    {
        // The flag is checked before subscribing, so an already completed bubble is destroyed
        // without ever hooking the events.
        if(CompletionFlag.IsSet)
        {
            Destroy(gameObject);
            return;
        }

        Bubble.gameObject.SetActive(true);
        // Every target is derived from this captured scale, not the current one: with (2,2,2) and
        // a ratio of 0.5 the first-shot target is (1,1,1) however the bubble is scaled now.
        _originalSize = Bubble.transform.localScale; 

        GolfBall.OnAnyBallRest += OnBallRest;
        GameScene.OnResetMap += OnReset;
        SpecialCollectible.OnCollected += OnCollectibleCollected;
    }
    private void OnDestroy()
    {
        GolfBall.OnAnyBallRest -= OnBallRest;
        GameScene.OnResetMap -= OnReset;
        SpecialCollectible.OnCollected -= OnCollectibleCollected;
    }

    private void OnBallRest(GolfBall ball)
    {
        // ShrinksOnHit (true by default) wins; GrowOnHit is only considered when shrinking is off.
        if(ShrinksOnHit)
        {
            // The first shot halves the size and the second drives it to zero, which makes
            // UpdateSize hide the gems; later shots change nothing.
            if(GameScene.CurrentPlayer.NumShotsThisHole == 1)
            {
                _targetSize = _originalSize * ShrinkRatioOnFirstHit;
                // If an animation is running, only _targetSize changes and the running loop picks
                // it up.
                if(!_isChangingSize)
                {
                    StartCoroutine(UpdateSize());
                };
            }
            else if(GameScene.CurrentPlayer.NumShotsThisHole == 2)
            {
                _targetSize = Vector3.zero;
                if(!_isChangingSize)
                {
                    StartCoroutine(UpdateSize());
                };
            }
        }
        else if(GrowOnHit)
        {
            if(GameScene.CurrentPlayer.NumShotsThisHole == 1)
            {
                _targetSize = _originalSize * GrowSizeOnFirstHit;
                if(!_isChangingSize)
                {
                    StartCoroutine(UpdateSize());
                };

                if(DefaultGravityOnFirstHit)
                {
                    // Gravity is hard-set here; OnReset puts back the current hole's own gravity
                    // value.
                    Physics.gravity = new Vector3(0, -9.81f, 0);
                    PlayerCamera.Instance.Ball.SetToDefaultShootPitch();
                }

                if(RestoreTronTerrainLayerOnFirstHit && TronTerrain != null)
                {
                    MeshFilter[] terrainMeshFilters = TronTerrain.GetComponentsInChildren<MeshFilter>();
                    // Children on NoReflect are moved to Floor; OnReset reverses this by moving
                    // every Floor-layer child back to NoReflect.
                    int tronReflectLayer = LayerMask.NameToLayer("NoReflect");
                    int floorLayer = LayerMask.NameToLayer("Floor");
                    for(int i = 0; i < terrainMeshFilters.Length; i++)
                    {
                        MeshFilter meshFilter = terrainMeshFilters[i];
                        if(meshFilter != null && meshFilter.gameObject.layer == tronReflectLayer)
                        {
                            meshFilter.gameObject.layer = floorLayer;
                        }
                    }

                }
            }
        }
    }

    /// <summary>
    /// Applies the first-shot shrink target without checking the shot count or ShrinksOnHit.
    /// </summary>
    public void Shrink()
    {
        _targetSize = _originalSize * ShrinkRatioOnFirstHit;
        if(!_isChangingSize)
        {
            StartCoroutine(UpdateSize());
        };
    }

    private IEnumerator UpdateSize()
    {
        // Camera, delay, music and event run only on the first shot or with IgnoreHitCount, so the
        // second-shot shrink to zero skips them.
        if(GameScene.CurrentPlayer.NumShotsThisHole == 1 || IgnoreHitCount)
        {
            if(CameraOnFirstHit != null)
            {
                CameraOnFirstHit.ShowCamera();
            }
            if(AnimDelay > 0)
            {
                GameTimer delayTimer = new GameTimer(AnimDelay);
                while(!delayTimer.Expired)
                {
                    yield return null;
                }
            }
            if(ChangeMusicCategory)
            {
                GameScene.Instance.StartMusicForCategory(MusicCategoryWhenHit);
            }

            FireEvent.Invoke();
        }
        // The busy flag is raised only after the optional delay.
        _isChangingSize = true;
        GameTimer timer = new GameTimer(2f);
        Vector3 startScale = Bubble.transform.localScale;
        float lastTargetSize = _targetSize.x;
        while(!timer.Expired)
        {
            yield return null;
            // The eased t runs from 0 to 1 over the two-second timer.
            float t = iTween.FloatInterp(0f, 1f, timer.ElapsedFraction, iTween.EaseType.easeInOutCubic);
            Bubble.transform.localScale = Vector3.Lerp(startScale, _targetSize, t);
            // Only x is compared, so the scale must stay uniform for a retarget to be noticed. On
            // a change the start is rebased to the current scale, and the timer is not restarted,
            // so the new target is reached in whatever remains of the two seconds.
            if(_targetSize.x != lastTargetSize) 
            {
                startScale = Bubble.transform.localScale;
                lastTargetSize = _targetSize.x;
            }
        }
        // An x of exactly zero comes from the second-shot target (or a zero ratio) and hides the
        // gems, and the bubble too unless KeepActiveIfVanished is set.
        if(_targetSize.x == 0)
        {
            Gems.ForEach((SpecialCollectible gem) => { 
                gem.gameObject.SetActive(false);
            });
            if(!KeepActiveIfVanished)
            {
                Bubble.gameObject.SetActive(false);
            }
        }

        // Runs at the end of every completed resize, not just the first.
        if(DisableOnFirstHit != null)
        {
            DisableOnFirstHit.SetActive(false);
        }
        _isChangingSize = false;
    }

    private void OnReset()
    {
        Bubble.transform.localScale = _originalSize;
        Bubble.gameObject.SetActive(true);
        // Coroutines are stopped before the busy flag is cleared, so the next ball rest can start
        // a fresh animation.
        StopAllCoroutines();
        _isChangingSize = false;
        _collectedGems.Clear();
        Gems.ForEach((SpecialCollectible gem) =>
        {
            gem.Reset();
        });
        // Destroy takes effect at the end of the frame, so the rest of this reset still runs.
        if(CompletionFlag.IsSet)
        {
            Destroy(gameObject);
        }

        if(DefaultGravityOnFirstHit)
        {
            Physics.gravity = new Vector3(0, GameScene.CurrentHole.Gravity, 0);
            PlayerCamera.Instance.Ball.RestoreHoleShootPitch();
        }

        if(RestoreTronTerrainLayerOnFirstHit && TronTerrain != null)
        {
            MeshFilter[] terrainMeshFilters = TronTerrain.GetComponentsInChildren<MeshFilter>();
            int tronReflectLayer = LayerMask.NameToLayer("NoReflect");
            int floorLayer = LayerMask.NameToLayer("Floor");
            for(int i = 0; i < terrainMeshFilters.Length; i++)
            {
                MeshFilter meshFilter = terrainMeshFilters[i];
                if(meshFilter != null && meshFilter.gameObject.layer == floorLayer)
                {
                    meshFilter.gameObject.layer = tronReflectLayer;
                }
            }
        }

        if(ChangeMusicCategory)
        {
            GameScene.Instance.StartMusicForCategory(GameScene.CurrentHole.MusicCategories);
        }

        if(DisableOnFirstHit != null) 
        {
            DisableOnFirstHit.SetActive(true);
        }
    }

    public bool ShrinksOnHit = true;
    public float ShrinkRatioOnFirstHit = 0.5f;
    /// <summary>
    /// A multiplier on the original scale, like the shrink ratio.
    /// </summary>
    public float GrowSizeOnFirstHit = 999f;
    public MusicEntry.ECategory MusicCategoryWhenHit = MusicEntry.ECategory.Generic;
    public List<SpecialCollectible> Gems = new List<SpecialCollectible>();
    /// <summary>
    /// A set, so collecting the same gem twice counts once.
    /// </summary>
    private HashSet<SpecialCollectible> _collectedGems = new HashSet<SpecialCollectible>();

    private void OnCollectibleCollected(SpecialCollectible collectible)
    {
        if(Gems.Contains(collectible))
        {
            _collectedGems.Add(collectible);
            // Completion needs one distinct collected gem per Gems entry; if the list names a gem
            // twice, the counts never match.
            if(_collectedGems.Count == Gems.Count)
            {
                CompletionFlag.SetBool(true, false);
                if(SpecialCollectible.OnGotGem != null)
                {
                    SpecialCollectible.OnGotGem();
                }
            }
        }
    }
}

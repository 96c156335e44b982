/*
 * Simulates one golf ball. It moves either under normal Rigidbody physics or in a kinematic
 * "stuck" rolling mode, where Update slides it along the ground by hand with friction and slope
 * pull. Update probes the ground each frame and animates hole sinking, stuck rolling, wind and
 * battle input. The collision callbacks apply surface bounces, switch into stuck mode or call
 * Rest. Launch records the shot in LastShot and the launch history; Rest, water, death and
 * out-of-bounds coroutines end a shot and raise the rest events or reset to the launch position.
 * Replays feed recorded samples back every 0.4 seconds, and shared actions go out as Photon RPCs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using DarkTonic.MasterAudio;
using Peltelix.Core;
using Photon.Pun;
using Rewired;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;
using RaycastHit = UnityEngine.RaycastHit;
using Time = UnityEngine.Time;
using Ray = UnityEngine.Ray;

/// <summary>
/// As an IPunObservable the ball streams only its aim direction and aiming flag; everything else
/// that must reach other clients goes through the PunRPC methods further down.
/// </summary>
public class GolfBall : MonoBehaviour, IPunObservable
{
    /// <summary>
    /// Raised from Rest only on the frame the ball changes from moving to at rest on a
    /// non-out-of-bounds surface. The static OnAnyBallRest is also raised at the end of the water,
    /// death and out-of-bounds coroutines.
    /// </summary>
    public Action<GolfBall> OnBallRest;
    public static Action<GolfBall> OnAnyBallRest;
    public static Action OnBeginEnterHole;
    public static Action<bool> OnBallLaunched;
    public static Action OnBallCollide;
    /// <summary>
    /// When set in an offline game, Update moves the ball to the camera position, raises or lowers
    /// it with the Zoom axis and skips all of the ball's physics handling for that frame.
    /// </summary>
    public static bool DebugMoveBall;

    public float MinStrength = 2f;
    public float MaxStrength = 15f;
    public float MaxPuttStrength = 5f;
    public float MinShootPitch = 31f;
    public float MaxShootPitch = 30f;
    /// <summary>
    /// Filled in Awake only when the current hole sets a non-zero pitch override, so
    /// SetToDefaultShootPitch can put back the inspector value.
    /// </summary>
    private float _cachedMaxShootPitch;
    /// <summary>
    /// Scales a tile's graphics height offset before it is applied to the renderer; for example a
    /// tile offset of 0.2 lifts the visible ball by 0.17 while the physics body stays put.
    /// </summary>
    private static float HeightOffsetAdjustScalar = 0.85f;

    /// <summary>
    /// Hole the ball is over but still too high to drop into. Update enters it once the ball is
    /// below the hole's y plus 0.4 and within its ActualRadius in XZ; leaving its trigger clears
    /// it.
    /// </summary>
    private GolfHole _wantedHole;
    /// <summary>
    /// Hole currently being entered. While it is set and _gotHole is false, Update animates the
    /// ball sliding and sinking into it instead of running the rolling code.
    /// </summary>
    private GolfHole _hole;

    /// <summary>
    /// Backing store for _puttingVelocity, the velocity used while the ball is in kinematic
    /// stuck-rolling mode rather than driven by the Rigidbody.
    /// </summary>
    private Vector3 _putVel;
    private Vector3 _lastPos; 
    /// <summary>
    /// Rigidbody velocity snapshot taken at the end of each Update. OnCollisionEnter reflects this
    /// value, not the body's current velocity, so bounces are computed from the speed the ball had
    /// before the contact.
    /// </summary>
    private Vector3 _velocity;
    /// <summary>
    /// Horizontal speed at the moment of hole entry; Update slides toward the hole centre at no
    /// less than 1 unit per second using it.
    /// </summary>
    private float _lastVelocity = 1f;
    /// <summary>
    /// Sink speed into the hole. It starts as the absolute vertical speed at entry and grows by the
    /// gravity magnitude each second, so the drop accelerates.
    /// </summary>
    private float _yVel;
    private PhotonView _photonView;
    private PlayerInfo _player;
    private int _playerId;

    public PlayerCamera Camera;
    [SoundGroup]
    public string HitBallSound;
    [SoundGroup] 
    public string HitBallStrongSound;
    [SoundGroup] 
    public string HitBallWeakSound;
    [SoundGroup] 
    public string PuttSound;
    [SoundGroup] 
    public string PuttWeakSound;    
    [SoundGroup] 
    public string ShootFromWindHoleSound;
    [SoundGroup] 
    public string BallRollSound;
    [SoundGroup] 
    public string TreePassSound;
    [SoundGroup] 
    public string EnterHoleSound = "EnterHole";
    [SoundGroup] 
    public string EnterHoleFastSound = "SFX_Ball_Enter_Hole_Fast";
    public float EnterHoldFastSpeed = 7f;
    [SoundGroup]
    public string BounceSound;

    /// <summary>
    /// Set by every Launch and by ApplyVelocity whenever the new velocity points upward. For 0.1
    /// seconds after it, the collision callbacks skip upward-facing contacts and stay contacts, so
    /// the ball can leave the surface it was hit from.
    /// </summary>
    private float _launchTime;
    private Vector3 _launchPos;
    /// <summary>
    /// Reference height for wind: wind strength grows with height above it, and each bounce soon
    /// after wind blends it toward the bounce height.
    /// </summary>
    private float _launchHeightForWind;
    private Rigidbody _rigid;
    private SphereCollider _collider;
    private bool _inWater;
    private bool _outOfBounds;
    private bool _doneFirstBounce;

    /// <summary>
    /// Ground transform and collider from the last contact or stuck-rolling step, used when Update
    /// has to rest the ball without a fresh contact this frame.
    /// </summary>
    private Transform _lastCollision;
    private Collider _lastCollider;
    /// <summary>
    /// _lastBlock/_lastSurfaceOnly hold the surface of the last launch position and are copied back
    /// into _currentBlock/_currentSurfaceOnly whenever the ball is reset there. _currentSurfaceOnly
    /// is a physics-material surface used only where no terrain block gives one.
    /// </summary>
    private TerrainBlock _lastBlock;
    private TerrainBlock _currentBlock;
    private SurfaceData _lastSurfaceOnly;
    private SurfaceData _currentSurfaceOnly;

    /// <summary>
    /// In OnCollisionStay a contact with a terrain block switches the ball to stuck rolling when
    /// total speed is below this, or when vertical speed is below it on a StickToSurface surface.
    /// </summary>
    public float MinBounceSpeed = 2f;
    public float StickyDrag = 0.3f;
    public float RestSpeed = 0.5f;
    public float MinTimeToRest = 0.5f;

    /// <summary>
    /// One entry per distinct launch position, newest last. ResetBallToLaunchPos can walk it
    /// backwards to find a valid respawn point, and the prune and reset methods below trim it.
    /// </summary>
    private List<LaunchHistoryItem> _launchPosHistory = new List<LaunchHistoryItem>();
    public float LaunchTime => _launchTime;
    public int LaunchPosHistoryCount => _launchPosHistory.Count;

    /// <summary>
    /// Keeps the first newCount entries and restores the launch state from the new last one. For
    /// example, with 5 entries and newCount 3, indices 3 and 4 are removed and index 2 becomes the
    /// launch point. A newCount outside 0 to Count minus 1 does nothing; newCount 0 empties the
    /// list but leaves the launch state as it was.
    /// </summary>
    public void PruneLaunchHistory(int newCount)
    {
        if (newCount < _launchPosHistory.Count && newCount >= 0)
        {
            _launchPosHistory.RemoveRange(newCount, _launchPosHistory.Count - newCount);
            if (_launchPosHistory.Count > 0)
            {
                var lastItem = _launchPosHistory[_launchPosHistory.Count - 1];
                _launchPos = lastItem.Pos;
                _lastBlock = lastItem.Block;
                _lastSurfaceOnly = lastItem.Surface;
            }
        }
    }

    /// <summary>
    /// Collapses the history to its newest entry, after first making that entry the current launch
    /// position. Does nothing on an empty history.
    /// </summary>
    public void ResetLaunchHistoryToLastShot()
    {
        if (_launchPosHistory.Count > 0)
        {
            var lastItem = _launchPosHistory[_launchPosHistory.Count - 1];
            _launchPos = lastItem.Pos;
            _lastBlock = lastItem.Block;
            _lastSurfaceOnly = lastItem.Surface;
            _launchPosHistory.Clear();
            _launchPosHistory.Add(lastItem);
        }
    }

    public Vector3 LaunchPos => _launchPos;
    public Rigidbody RigidBody => _rigid;
    public bool DoneFirstBounce => _doneFirstBounce;

    private Vector3 _puttingVelocity
    {
        get => _putVel;
        set => _putVel = value;
    }
    public TerrainBlock CurrentBlock => _currentBlock;
    /// <summary>
    /// A block under a BlockyTerrain wins over the physics-material surface in _currentSurfaceOnly.
    /// Either way the result goes through SurfacePhysicsSwitcher.TryToMapSurface, so callers see
    /// the mapped surface rather than the raw tile data.
    /// </summary>
    public SurfaceData CurrentSurface
    {
        get
        {
            var surface = _currentSurfaceOnly;
            if (_currentBlock != null)
            {
                var blockyTerrain = _currentBlock.GetComponentInParent<BlockyTerrain>();
                if (blockyTerrain != null)
                {
                    surface = blockyTerrain.TerrainConfig.GetSurfaceDataFromIndex(_currentBlock.TileIndex);
                }
            }
            return SurfacePhysicsSwitcher.TryToMapSurface(surface);
        }
    }

    public bool GotHole => _gotHole;
    public bool IsReplay => _isReplay;
    public PlayerInfo Player { get => _player; set => _player = value; }
    public Vector3 AimDir { get; private set; }
    public bool Dead { get; private set; }
    public bool IsExploding { get; private set; }
    public int NumKills { get; private set; }
    public bool DidRiskyShot => _isRiskyShot;

    /// <summary>
    /// Starts at 999 until the first ground probe. Update and GetGroundHit set it to -999 and then
    /// to the hit point's y when ground is found.
    /// </summary>
    private float _groundY = 999f;

    public float GroundY => _groundY;
    /// <summary>
    /// World-space radius: for example, a collider radius of 0.05 on a ball scaled 2 in y gives
    /// 0.1.
    /// </summary>
    public float Radius => Collider.radius * Transform.localScale.y;
    public bool CanDash()
    {
        return false;
    }

    public bool IsAttached => _attachedTransform != null;
    public Transform AttachedTransform => _attachedTransform;

    /// <summary>
    /// Counts as resting when the body sleeps or has been awake for at most one frame, and the
    /// stuck-rolling speed is below about 0.316 (squared 0.1). Launch and ApplyVelocity set the
    /// frame counter to 10, so a freshly hit ball is not treated as resting before physics wakes
    /// it.
    /// </summary>
    public bool IsResting()
    {
        return (RigidBody.IsSleeping() || _numFramesNotSleeping <= 1) && _puttingVelocity.sqrMagnitude < 0.1f;
    }

    /// <summary>
    /// Subscriptions made here are removed in OnDestroy. The hole's pitch override replaces
    /// MaxShootPitch only when it is non-zero, and the original is cached first so it can be
    /// restored.
    /// </summary>
    private void Awake()
    {
        Animator.enabled = false;
        _rigid = GetComponent<Rigidbody>();
        _collider = GetComponent<SphereCollider>();
        Transform = transform;
        BlockyTerrain.OnTerrainCreated += OnTerrainCreated;
        GameScene.OnResetMap += OnResetMap;

        if (GameScene.CurrentHole != null)
        {
            if (GameScene.CurrentHole.MaxShootPitchOverride != 0f)
            {
                _cachedMaxShootPitch = MaxShootPitch;
                MaxShootPitch = GameScene.CurrentHole.MaxShootPitchOverride;
            }
        }
    }

    /// <summary>
    /// The Ball/Tree ignore set in Rest is a global layer-collision setting, so it is turned back
    /// on here when this ball is destroyed while it is active.
    /// </summary>
    private void OnDestroy()
    {
        BlockyTerrain.OnTerrainCreated -= OnTerrainCreated;
        QualitySettingData.OnSettingChanged -= OnQualitySettingChanged;
        GameScene.OnResetMap -= OnResetMap;
        if (_ignoringTreeHits)
        {
            _ignoringTreeHits = false;
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Ball"), 
                LayerMask.NameToLayer("Tree"), false);
        }

        if (_tronLoopSound != null && _tronLoopSound.IsPlaying)
        {
            _tronLoopSound.FadeOutNow();
            _tronLoopSound = null;
        }
    }

    public void SetToDefaultShootPitch()
    {
        MaxShootPitch = _cachedMaxShootPitch;
    }

    public void RestoreHoleShootPitch()
    {
        MaxShootPitch = GameScene.CurrentHole.MaxShootPitchOverride;
    }

    /// <summary>
    /// A rebuilt terrain goes through a full Reset, which snaps the ball down onto the new floor.
    /// </summary>
    private void OnTerrainCreated(BlockyTerrain terrain)
    {
        Reset();
    }

    private void OnQualitySettingChanged(string newSetting, QualitySettingData.QualityInfo info)
    {
        FakeShadow.gameObject.SetActive(info.EnableBallShadow);
    }

    public bool LocallyOwned { get; private set; }

    /// <summary>
    /// Each instantiation-data entry must be a string or null, because of the cast. An entry such
    /// as "Id;2" makes this ball player 2, named "GolfBall_2", and links the player, ball and
    /// camera to each other.
    /// </summary>
    private void OnEnable()
    {
        _photonView = GetComponent<PhotonView>();
        object[] instanceData = _photonView.InstantiationData;
        // The dash effect is detached so it keeps its own orientation; UpdateDashFX moves it along
        // with the ball.
        DashFX.transform.parent = null;
        
        if (instanceData != null)
        {
            for (int i = 0; i < instanceData.Length; i++)
            {
                string strData = (string)instanceData[i];
                if (strData != null)
                {
                    string[] tokens = strData.Split(';');
                    if (tokens[0] == "Id")
                    {
                        _playerId = Convert.ToInt32(tokens[1], CultureInfo.InvariantCulture);
                        name = "GolfBall_" + _playerId;
                        _player = GameScene.Players[_playerId];
                        if (_player.IsLocal)
                        {
                            _player.InitLocal();
                        }

                        _player.Ball = this;
                        _player.PlayerCamera = Camera;
                        Camera.Player = _player;
                    }
                }
            }
        }

        // Online, only the ball whose id matches the local player index is owned and shows its
        // camera; other balls show a name tag instead. Offline, every ball counts as locally
        // owned.
        if (GameScene.InOnlineGame)
        {
            if (OnlineGameManager.LocalPlayerIndex == _playerId)
            {
                LocallyOwned = true;
                Camera.gameObject.SetActive(true);
            }
            else
            {
                NameTag.gameObject.SetActive(true);
                NameTag.text = _player.PlayerName;
                LocallyOwned = false;
            }
        }
        else
        {
            LocallyOwned = true;
            Camera.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Runs after OnEnable has linked Player, so the skin index is available here.
    /// </summary>
    private void Start()
    {
        if (GameScene.CurrentHole.BallFakeFalls) {
            FakeFallingTrail.SetActive(true);
        }
        
        Camera.OnInitialCameraFinished += OnInitialCameraFinished;
        Camera.OnBeginAiming += OnBeginAiming;

        // Assigning Renderer.material and then ReflectedBall.material gives each renderer its own
        // material instance. The following sharedMaterial edits then tint only this ball's
        // reflection, and NonHighlightedBall is pointed at that same instance.
        Renderer.material = GameData.Instance.Skins[Player.BallSkinIndex].Material;
        Renderer.material = Renderer.material;
        ReflectedBall.material = ReflectedBall.material;
        ReflectedBall.sharedMaterial.mainTexture = Renderer.material.mainTexture;
        ReflectedBall.sharedMaterial.color = Renderer.material.color;
        NonHighlightedBall.sharedMaterial = ReflectedBall.sharedMaterial;
        // The shadow is unparented so it does not spin with the rolling ball; UpdateFakeShadow
        // places it 1 unit above the ball.
        FakeShadow.parent = null;

        QualitySettingData.OnSettingChanged += OnQualitySettingChanged;
        FakeShadow.gameObject.SetActive(QualitySettingData.CurrentQuality.EnableBallShadow);
        Reset();
        AimArrow.SetActive(false);

        DoStartAnim();
    }

    /// <summary>
    /// Unfreezes the fall animation that DoStartAnim paused at speed 0, shows the ball, and
    /// schedules the animator to be switched off once the clip ends.
    /// </summary>
    private void OnInitialCameraFinished()
    {
        Animator.speed = 1f;
        Renderer.enabled = ReflectedBall.enabled = true;
        StartCoroutine(StopAnimatorWhenFinished());
    }

    /// <summary>
    /// Poses the first frame of FallFromSky with Update(0), then freezes it at speed 0 with the
    /// renderers hidden until the intro camera finishes.
    /// </summary>
    private void DoStartAnim()
    {
        if (GameScene.CurrentHole.DoFallDownAnim)
        {
            Animator.enabled = true;
            Animator.Rebind();
            Animator.Play("FallFromSky");
            Animator.Update(0f);
            Animator.speed = 0f;
            _playingFallAnim = true;
            Renderer.enabled = ReflectedBall.enabled = false;
        }
    }
    
    /// <summary>
    /// Waits for the current clip length plus 0.1 seconds, then disables the animator and recentres
    /// the renderer it was offsetting.
    /// </summary>
    private IEnumerator StopAnimatorWhenFinished()
    {
        float animLength = Animator.GetCurrentAnimatorStateInfo(0).length + 0.1f;
        GameTimer timer = new GameTimer(animLength);
        while (!timer.Expired)
        {
            yield return null;
        }
        Animator.enabled = false;
        Renderer.transform.localPosition = Vector3.zero;
        _playingFallAnim = false;
    }

    /// <summary>
    /// Starting to aim cuts the intro animation short. Both camera handlers are removed here, so
    /// the intro sequence runs at most once.
    /// </summary>
    private void OnBeginAiming()
    {
        Animator.Rebind();
        Animator.enabled = false;
        Camera.OnInitialCameraFinished -= OnInitialCameraFinished;
        Camera.OnBeginAiming -= OnBeginAiming;
        Renderer.enabled = ReflectedBall.enabled = true;
        _playingFallAnim = false;
        Renderer.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// _lastWarpPoint and _lastWarpPointTime stop the ball from re-entering a warp hole it was just
    /// launched from. _ignoredColliders maps each shader-bubble collider made non-colliding to its
    /// original layer so the layer can be restored.
    /// </summary>
    private PlayerStart _lastWarpPoint;
    private bool _launchFromHole;
    private const float MaxHeightToEnterHole = .4f;
    private float _timeRestingOnTree;
    private Vector3 _lastPosRestingOnTree;
    private bool _ignoringTreeHits;
    private Dictionary<Collider, int> _ignoredColliders = new Dictionary<Collider, int>();
    /// <summary>
    /// -1 means no replay sample has been applied yet for the current shot.
    /// </summary>
    private int _lastSyncedShotDataIndex = -1;
    private float _lastWarpPointTime = -1f;

    /// <summary>
    /// Returns at once for balls that are not locally owned, so ground probing, rest detection,
    /// wind and input all run only on the owning client.
    /// </summary>
    private void Update()
    {
        if (!LocallyOwned) return;
        Shader.SetGlobalVector("_BallPos" ,transform.position);
        if (DebugMoveBall && !GameScene.InOnlineGame)
        {
            float zoom = Player.PlayerInput.GetAxis("Zoom");
            float newHeight = transform.position.y + zoom * Time.deltaTime * 2f; 
            Vector3 pos = this.Camera.transform.position;
            pos.y = newHeight;
            transform.position = pos;
            Camera.LookTarget.position = pos;
            UpdateFakeShadow();
            return;
        }

        // On bubble levels, crossing the bubble boundary plays enter or exit effects only while
        // the ball is moving. Being inside the bubble restores every collider that was ignored
        // while outside it.
        if (GameScene.CurrentHole.HasShaderBubbleCollisions || ShaderBubble.NumBubbles > 0)
        {
            bool curInBubble = ShaderBubble.IsPointInsideBubble(transform.position, 0f);
            if (_insideBubble != curInBubble)
            {
                _insideBubble = curInBubble;
                if (!IsResting() && !_atRest)
                {
                    TronEnterFX.StartParticles();
                    if (_insideBubble)
                    {
                        MasterAudio.PlaySound(EnterTronSound);
                    }
                    else
                    {
                        MasterAudio.PlaySound(ExitTronSound);
                    }

                }
            }

            if (curInBubble && GameScene.CurrentHole.HasShaderBubbleCollisions)
            {
                foreach (var collider in _ignoredColliders)
                {
                    var col = collider.Key;
                    if (col != null)
                    {
                        col.gameObject.layer = collider.Value;
                        Physics.IgnoreCollision(Collider, col, false);
                    }
                }
                _ignoredColliders.Clear();
            }
        }
        // Sphere-casts from 1 unit above the ball straight down over 2 units, with 0.7 of the
        // scaled radius, against Floor. A single hit is used unless it is a bubble collidable
        // lying outside the bubble. With several hits the first one in the array is used.
        _groundY = -999f;
        int floorLayerMask = MiscHelper.GetLayerMask("Floor");
        int firstHit = -1;
        int highestRestPrio = -999;
        bool foundBlock = false;

        var allGroundHits = Physics.SphereCastAll(Transform.position + Vector3.up, Collider.radius * Transform.localScale.x * 0.7f, Vector3.down, 2f, floorLayerMask);
        if (allGroundHits.Length == 1)
        {

            if (!GameScene.CurrentHole.HasShaderBubbleCollisions) firstHit = 0;
            else
            {
                if (allGroundHits[0].collider.GetComponentInParent<ShaderBubbleCollidable>() == null ||
                   ShaderBubble.IsPointInsideBubble(allGroundHits[0].point, Collider.radius))
                {
                    firstHit = 0;
                }
            }
        }
        else if (allGroundHits.Length > 1)
        {
            BlockyTerrain ignoredTerrain = null;
            for (int i = 0; i < allGroundHits.Length; i++)
            {
                var curGround = allGroundHits[i].collider.GetComponentInParent<TerrainBlock>();
                if (curGround == null) continue;
                if (ignoredTerrain == null && _currentBlock != null)
                    ignoredTerrain = _currentBlock.GetComponentInParent<BlockyTerrain>();
                if (ignoredTerrain == null) continue;
                if (GameScene.CurrentHole.HasShaderBubbleCollisions && ignoredTerrain.HasShaderBubbleCollisions &&
                    ShaderBubble.IsPointInsideBubble(allGroundHits[i].point, Collider.radius) == false)
                {
                    continue;
                }
                
                var curSurface = ignoredTerrain.TerrainConfig.GetSurfaceDataFromIndex(curGround.TileIndex);
                if (curSurface == null) continue;
                if (highestRestPrio <= curSurface.RestPriority)
                {
                    highestRestPrio = curSurface.RestPriority;
                }
            }
            //First one fallback
            if (firstHit == -1)
            {
                firstHit = 0;
            }
        }
        var groundHit = firstHit != -1 ? allGroundHits[firstHit] : new RaycastHit();
        //double check the normal to correct slight floating ball near edges
        if (firstHit != -1) {
            RaycastHit newGroundHit;
            Vector3 fixedPos = groundHit.point.SetY(transform.position.y);
            // The ray starts 1 unit above the hit point's XZ at the ball's height and runs 2 units
            // down against that collider only. If it misses, the sphere-cast hit is kept.
            if (groundHit.collider.Raycast(new Ray(fixedPos + Vector3.up, Vector3.down), out newGroundHit, 2f)) {
                groundHit = newGroundHit;
            }
            _groundY = groundHit.point.y;
            foundBlock = true;
        }
        
        // Hole sinking: while the ball is farther from the hole centre than ActualRadius minus
        // 0.15 (at least 0.1), it moves toward a point 0.15 below the hole. For example,
        // ActualRadius 0.2 gives a threshold of 0.1. Inside that distance it snaps to the centre
        // in XZ and drops toward 0.3 below the hole.
        if (_hole != null)
        {
            if (!_gotHole)
            {
                var position = Transform.position;
                Vector3 holePos = _hole.transform.position;
                float dist = position.DistanceXZ(holePos);
                float minDist = Mathf.Max(_hole.ActualRadius - 0.15f, 0.1f);
                if (dist > minDist && !_hole.IsMoving)
                {
                    holePos.y -= 0.15f;
                    position = Vector3.MoveTowards(position, holePos, Mathf.Max(_lastVelocity, 1f) * Time.deltaTime);
                }
                else
                {
                    position.x = holePos.x;
                    position.z = holePos.z;
                    float endPosY = holePos.y - 0.3f;
                    position.y = Mathf.MoveTowards(position.y, endPosY, _yVel * Time.deltaTime);
                    _yVel -= Physics.gravity.y * Time.deltaTime;
                    // A moving hole ends the sink at once rather than letting the ball chase it.
                    if (position.y <= endPosY || _hole.IsMoving)
                    {
                        _gotHole = true;
                        FinishEnteringHole(_hole);
                    }
                }

                // FinishEnteringHole can start the warp coroutine, whose part before its first
                // yield may call MovePosition and clear _hole, so _hole is checked again here.
                if (_hole != null)
                {
                    Vector3 deltaPos = position - Transform.position;
                    if (Time.deltaTime > 0f)
                        deltaPos /= Time.deltaTime;
                    float speed = deltaPos.magnitude;

                    Vector3 cross = -Vector3.Cross(_dirToHole.normalized, Vector3.up);
                    // Spins the ball to match its sink speed: 200 degrees per unit of speed per
                    // second, about an axis at right angles to the direction of the hole.
                    Transform.RotateAround(position, cross, speed * 200f * Time.deltaTime);
                    Transform.position = position;
                }
            }
            else
            {
                _puttingVelocity = Vector3.zero;
            }
        }
        else if (_wasStuckLastFrame)
        {
            bool gotBounce = false;
            _wasStuckLastFrame = false;
            if (!_rigid.IsSleeping() || _puttingVelocity.sqrMagnitude > Mathf.Epsilon)
            {
                // With RestSpeed 0.5, an XZ speed of 0.3 adds time only to _timeAtRestSpeed and
                // resets _timeAtStop, while 0.2 adds to both; 0.6 resets both.
                if (_puttingVelocity.magnitudeXZ() < RestSpeed)
                {
                    _timeAtRestSpeed += Time.deltaTime;
                    if (_puttingVelocity.magnitudeXZ() < RestSpeed * 0.5f)
                    {
                        _timeAtStop += Time.deltaTime;
                    }
                    else
                    {
                        _timeAtStop = 0f;
                    }
                }
                else
                {
                    _timeAtRestSpeed = 0f;
                    _timeAtStop = 0f;
                }
                
                if (foundBlock)
                {
                    Vector3 move = _puttingVelocity * Time.deltaTime;
                    var newPosition = Transform.position + move;
                    
                    int treeAndFloor = MiscHelper.GetLayerMask("Tree") | MiscHelper.GetLayerMask("Default");
                    // The ray reaches the move distance plus the radius, so trees and
                    // Default-layer geometry deflect the ball just before its surface would touch
                    // them. The bounce volume is the deflected speed.
                    if (Physics.Raycast(Transform.position, _puttingVelocity.normalized, out RaycastHit treeHit,
                        move.magnitude + Radius, treeAndFloor))
                    {
                        _puttingVelocity = MathHelper.Vector3Deflect(_puttingVelocity, treeHit.normal);
                        MasterAudio.PlaySoundAndForget(BounceSound, volume: _puttingVelocity.magnitude);
                    }
                    
                    // Height is clamped so the ball sits exactly one scaled radius above the
                    // ground hit, following slopes without leaving the surface.
                    newPosition.y = groundHit.point.y + Collider.radius * Transform.localScale.y;
                    Vector3 curPosition = Transform.position;
                    _rigid.MovePosition(newPosition);
                    
                    Transform.position = newPosition;
                    
                    Vector3 delta = newPosition - curPosition;
                    float mag = delta.magnitude;
                    delta.Normalize();
                    var rotCross = -Vector3.Cross(delta, Vector3.up);
                    Transform.RotateAround(Transform.position, rotCross, mag * 200f);
                    
                    _lastCollision = groundHit.transform;
                    _lastCollider = groundHit.collider;
                    var block = groundHit.transform.GetComponentInParent<TerrainBlock>();
                    if (block != null)
                    {
                        var terrain = block.GetComponentInParent<BlockyTerrain>();
                        if (terrain != null)
                        {
                            var surface = terrain.TerrainConfig.GetSurfaceDataFromIndex(block.TileIndex);
                            if (surface != null)
                            {
                                surface = SurfacePhysicsSwitcher.TryToMapSurface(surface);
                                _wasStuckLastFrame = true;
                                // On the first stuck frame after physics motion the body is still
                                // dynamic, so its velocity becomes the putting velocity.
                                if (!RigidBody.isKinematic)
                                    _puttingVelocity = RigidBody.velocity;
                                
                                if (surface.Material != null)
                                {
                                    // Friction is the mean of the surface and ball friction,
                                    // scaled by rain and capped at 1. Speed loses friction cubed
                                    // times 25 of itself per second. For example, friction 0.4
                                    // gives 1.6 per second, about 3.2 percent per 0.02-second
                                    // frame; friction 1 stops the ball in one frame of 0.04
                                    // seconds or longer.
                                    float friction = 0.5f * (surface.Material.dynamicFriction + Collider.material.dynamicFriction);
                                    if (RainObject.RainInstance != null)
                                    {
                                        friction = Mathf.Min(1f, friction * (surface.StickToSurface ?
                                                RainObject.RainInstance.PuttingFrictionScalar :
                                                RainObject.RainInstance.FrictionScalar));
                                    }

                                    float mag2 = _puttingVelocity.magnitude;
                                    mag2 -= friction * friction * friction * 25f * Time.deltaTime * mag2;
                                    mag2 = Mathf.Max(0f, mag2);
                                    _puttingVelocity = _puttingVelocity.normalized * mag2;

                                    // A dead stop adds time to both rest timers, so the ball
                                    // settles sooner.
                                    if (mag2 == 0f)
                                    {
                                        _timeAtRestSpeed += Time.deltaTime;
                                        _timeAtStop += Time.deltaTime;
                                    }

                                    if (!_isSimulating)
                                    {
                                        var tile = terrain.TerrainConfig.TerrainTiles[block.TileIndex];
                                        _targetGraphicsOffset = tile != null ? tile.GetHeightOffset(transform.position) * HeightOffsetAdjustScalar : 0f;
                                    }
                                }

                                // The body stays kinematic while this code moves it, with its
                                // velocity mirroring the putting velocity.
                                RigidBody.isKinematic = true;
                                RigidBody.velocity = _puttingVelocity;
                            }
                        }
                    }

                    // The rotation turns world down into the downhill direction along the slope.
                    // Scaling its x and z by minus its y weights the horizontal pull by steepness,
                    // and subtracting gravity.y times it accelerates the ball downhill. Strength
                    // follows an eased curve of (1 − normal.y) × 4, reaching full at normal.y
                    // 0.75.
                    if (groundHit.normal.y < 1f)
                    {
                        var normalVec = Quaternion.LookRotation(groundHit.normal) * Quaternion.Euler(90, 0, 0) * Vector3.forward;
                        normalVec.x *= -normalVec.y;
                        normalVec.z *= -normalVec.y;
                        float strength = iTween.FloatInterp(0f, 1f, Mathf.Min(1f, (1f - groundHit.normal.y) * 4f), iTween.EaseType.easeOutCirc);
                        _puttingVelocity -= Physics.gravity.y * normalVec * Time.deltaTime * strength;
                    }

                    // The ball can rest only on ground whose normal y is above 0.5, slopes under
                    // 60 degrees. It rests after MinTimeToRest below RestSpeed, after 0.3 seconds
                    // nearly stopped, or after 0.1 seconds nearly stopped on a moving block with
                    // no Filter.
                    if (groundHit.normal.y > .5f)
                    {
                        if (_timeAtRestSpeed > MinTimeToRest)
                        {
                            gotBounce = true;
                            Rest(groundHit.transform, groundHit.collider);
                        }
                        else if (_timeAtStop > 0.3f)
                        {
                            gotBounce = true;
                            Rest(groundHit.transform, groundHit.collider);
                        }
                        else if (_timeAtStop > 0.1f && block != null && block.Filter == null && block.GetComponent<MovingBlock>() != null)
                        {
                            gotBounce = true;
                            Rest(groundHit.transform, groundHit.collider);
                        }
                    }
                }
            }

            CheckForDeath();
            // The roll loop plays only while the ball is in stuck-rolling mode and is stopped when
            // it leaves it.
            if (!string.IsNullOrEmpty(BallRollSound))
            {
                if (_wasStuckLastFrame)
                {
                    if (_ballRollSound == null || !_ballRollSound.IsPlaying)
                    {
                        var playResult = MasterAudio.PlaySound(BallRollSound);
                        _ballRollSound = playResult.ActingVariation;
                    }
                }
                else if (_ballRollSound != null && _ballRollSound.IsPlaying)
                    _ballRollSound.Stop();
            }

            // Leaving stuck mode without resting this frame: a ball that is resting is put to rest
            // on the last known ground; otherwise physics takes over with the putting velocity.
            if (!_wasStuckLastFrame && !gotBounce)
            {
                if (IsResting())
                {
                    Rest(_lastCollision, _lastCollider);
                }
                else
                {
                    _rigid.isKinematic = false;
                    _rigid.WakeUp();
                    _rigid.velocity = _puttingVelocity;
                    _puttingVelocity = Vector3.zero;
                }
            }
        }
        else
        {
            // The sphere cast starts 1 unit above the ball, so a hit distance under 1.15 means
            // ground within about 0.15 below the centre. Rest and extra friction are only checked
            // while the ball is level or falling.
            if (foundBlock && groundHit.distance < 1.15f)
            {
                _groundY = groundHit.point.y;
                if (_rigid.velocity.y <= 0f)
                {
                    var block = groundHit.transform.GetComponentInParent<TerrainBlock>();
                    if (block != null)
                    {
                        var terrain = block.GetComponentInParent<BlockyTerrain>();
                        if (terrain != null)
                        {
                            var surface = terrain.TerrainConfig.GetSurfaceDataFromIndex(block.TileIndex);
                            if (surface != null)
                            {
                                surface = SurfacePhysicsSwitcher.TryToMapSurface(surface);
                                float mag = _rigid.velocity.magnitude;
                                // Surfaces with RollExtraFriction snap the ball to the ground and
                                // scale speed by (1 − friction × dt), with Min keeping it from
                                // growing. For example, 2 at 0.02 seconds keeps 96 percent per
                                // frame.
                                if (surface.RollExtraFriction > 0f)
                                {
                                    Vector3 pos = Transform.position;
                                    pos.y = groundHit.point.y + Collider.radius * Transform.localScale.y;
                                    _rigid.MovePosition(pos);
                                    Transform.position = pos;
                                    
                                    float friction = surface.RollExtraFriction;
                                    if (RainObject.RainInstance != null)
                                    {
                                        friction = Mathf.Min(1f, friction * (surface.StickToSurface ?
                                                    RainObject.RainInstance.PuttingFrictionScalar :
                                                    RainObject.RainInstance.FrictionScalar));
                                    }
                                    mag = Mathf.Min(mag, mag*(1 - friction * Time.deltaTime));
                                    _rigid.velocity = _rigid.velocity.normalized * mag;
                                    var tile = terrain.TerrainConfig.TerrainTiles[block.TileIndex];
                                    _targetGraphicsOffset = tile != null ? tile.GetHeightOffset(transform.position) * HeightOffsetAdjustScalar : 0f;
                                }
                                
                                if (mag <= RestSpeed)
                                {
                                    Rest(groundHit.transform, groundHit.collider);
                                }
                            }
                        }
                    }
                    else if (_rigid.velocity.magnitude <= RestSpeed)
                    {
                        Rest(groundHit.transform, groundHit.collider);
                    }
                }
                
                CheckForDeath();
                
            }
            else if (_rigid.velocity.magnitudeXZ() > Mathf.Epsilon)
            {
                Vector3 move = _rigid.velocity;
                move.y = 0f;
                float mag = move.magnitude;
                move.Normalize();
                var rotCross = -Vector3.Cross(move, Vector3.up);
                Transform.RotateAround(Transform.position, rotCross, mag * 100f * Time.deltaTime);
                CheckForDeath();
            }
            else if (IsResting() && GameScene.CurrentHole.HasShaderBubbleCollisions &&
                     !ShaderBubble.IsPointInsideBubble(transform.position, 0f))
            {
                _rigid.WakeUp();
                _rigid.isKinematic = false;
                Rest(_lastCollision, _lastCollider);
            }

            _timeAtRestSpeed = 0f;
            _timeAtStop = 0f;
            _puttingVelocity = Vector3.zero;
            // _movingOnGround is set by the collision callbacks and cleared at the end of Update,
            // so wind acts only on frames without any contact. The time is recorded so bounces
            // within one second damp the horizontal speed the wind added.
            if (!_movingOnGround && !IsResting())
            {
                var windObject = WindObject.WindInstance;
                if (windObject != null)
                {
                    var windForce = windObject.GetWindStrength(true);
                    float heightDelta = Mathf.Max(0f, Transform.position.y - _launchHeightForWind);
                    windForce = windObject.GetResolvedWind(windForce, heightDelta, Time.deltaTime);
                    _rigid.velocity += windForce;
                    _lastTimeWindApplied = TimeHelper.GameTime.CurrentTime;
                }
            }
        }

        // The renderer eases toward the surface height offset at 0.5 units per second, so a 0.2
        // change takes 0.4 seconds.
        if (!_atRest)
        {
            Vector3 pos = Vector3.zero;
            pos.y = Mathf.MoveTowards(Renderer.transform.position.y - Transform.position.y,
                            _targetGraphicsOffset, Time.deltaTime * 0.5f);
            Renderer.transform.position = Transform.position + pos;
        }

        // The else-if chain handles at most one battle action per frame, with the bomb taking
        // priority when its cooldown has expired.
        if (_player.IsLocal && !Dead && !GotHole)
        {
            if (!IsExploding && BombCooldownTimer.Expired && _player.PlayerInput.GetButtonDown("Bomb"))
            {
                if (GameScene.GameMode == GameScene.EGameMode.Battle)
                {
                    StartExplodeFuse();
                }
            }
            else if (_player.PlayerInput.GetButtonDown("Grapple") && Camera.LockOnTarget != null &&
                     GameScene.GameMode == GameScene.EGameMode.Battle)
            {
                GrappleToTarget();
            }
            else if (!_doneDash && _player.PlayerInput.GetButtonDown("Dash") &&
                     GameScene.GameMode == GameScene.EGameMode.Battle && CanDash())
            {
                Dash();
            }
        }

        // The shadow is skipped only when the ball is resting and unparented; a ball carried by a
        // moving block still needs its shadow updated.
        if (!IsResting() || Transform.parent != null)
        {
            UpdateFakeShadow();
        }
        UpdateShotTimeData();

        if (!TimeHelper.Paused)
        {
            if (_attachedTransform != null)
            {
                Trail.DrawLines(GameScene.CurrentHoleTime);
            }
            else
            {
                Trail.UpdateTrail(GameScene.CurrentHoleTime);
            }
        }

        // End-of-frame snapshot. Clearing _movingOnGround means the next frame's collision
        // callbacks must report contact again. _velocity and _lastPos become the pre-contact
        // values for the next OnCollisionEnter.
        _movingOnGround = false;
        _velocity = _rigid.velocity;
        _lastPos = transform.position;
        if (_rigid.IsSleeping()) _numFramesNotSleeping = 0;
        else _numFramesNotSleeping++;
        
        // A parked wanted hole is entered once the ball drops below the hole plus 0.4 while inside
        // its radius in XZ.
        if (_wantedHole != null && transform.position.y < _wantedHole.transform.position.y + MaxHeightToEnterHole && transform.position.DistanceXZ(_wantedHole.transform.position) < _wantedHole.ActualRadius)
        {
            StartEnteringHole(_wantedHole);
        }
    }

    /// <summary>
    /// Same ground probe as in Update, but for any position, so a caller can test a point without
    /// moving the ball. It still overwrites _groundY, and hitGround reports whether any usable hit
    /// was found.
    /// </summary>
    public RaycastHit GetGroundHit(Vector3 ballPos, out bool hitGround)
    {
        _groundY = -999f;
        int floorLayerMask = MiscHelper.GetLayerMask("Floor");
        int firstHit = -1;
        int highestRestPrio = -999;
        hitGround = false;

        var allGroundHits = Physics.SphereCastAll(ballPos + Vector3.up, Collider.radius * Transform.localScale.x * 0.7f, Vector3.down, 2f, floorLayerMask);
        if (allGroundHits.Length == 1)
        {
            if (!GameScene.CurrentHole.HasShaderBubbleCollisions) firstHit = 0;
            else
            {
                if (allGroundHits[0].collider.GetComponentInParent<ShaderBubbleCollidable>() == null ||
                    ShaderBubble.IsPointInsideBubble(allGroundHits[0].point, Collider.radius))
                {
                    firstHit = 0;
                }
            }
        }
        else if (allGroundHits.Length > 1)
        {
            BlockyTerrain ignoredTerrain = null;
            for (int i = 0; i < allGroundHits.Length; i++)
            {
                var curGround = allGroundHits[i].collider.GetComponentInParent<TerrainBlock>();
                if (curGround == null) continue;
                if (ignoredTerrain == null && _currentBlock != null)
                    ignoredTerrain = _currentBlock.GetComponentInParent<BlockyTerrain>();
                if (ignoredTerrain == null) continue;
                if (GameScene.CurrentHole.HasShaderBubbleCollisions && ignoredTerrain.HasShaderBubbleCollisions &&
                    ShaderBubble.IsPointInsideBubble(allGroundHits[i].point, Collider.radius) == false)
                {
                    continue;
                }

                var curSurface = ignoredTerrain.TerrainConfig.GetSurfaceDataFromIndex(curGround.TileIndex);
                if (curSurface == null) continue;
                if (highestRestPrio <= curSurface.RestPriority)
                {
                    highestRestPrio = curSurface.RestPriority;
                }
            }
            //First one fallback
            if (firstHit == -1)
            {
                firstHit = 0;
            }
        }
        var groundHit = firstHit != -1 ? allGroundHits[firstHit] : new RaycastHit();
        //double check the normal to correct slight floating ball near edges
        if (firstHit != -1)
        {
            RaycastHit newGroundHit;
            Vector3 fixedPos = groundHit.point.SetY(ballPos.y);
            if (groundHit.collider.Raycast(new Ray(fixedPos + Vector3.up, Vector3.down), out newGroundHit, 2f))
            {
                groundHit = newGroundHit;
            }
            _groundY = groundHit.point.y;
            hitGround = true;
        }

        return groundHit;
    }

    //This is an update loop basically for the rolling simulation of the ball
    public Vector3 IterateRollingPhysics(Vector3 ballPos, ref Vector3 velocity, bool applyToPhysics, bool hasGroundHit,
        RaycastHit currentGroundHit, float deltaTime, bool stopAtBounce, out bool gotBounce)
    {
        if (applyToPhysics)
        {
            _wasStuckLastFrame = false;
        }

        gotBounce = false;
        if (!_rigid.IsSleeping() || velocity.sqrMagnitude > Mathf.Epsilon)
        {
            if (velocity.magnitudeXZ() < RestSpeed)
            {
                _timeAtRestSpeed += deltaTime;
                if (velocity.magnitudeXZ() < RestSpeed * 0.5f)
                {
                    _timeAtStop += deltaTime;
                }
                else
                {
                    _timeAtStop = 0f;
                }
            }
            else
            {
                _timeAtRestSpeed = 0f;
                _timeAtStop = 0f;
            }

            // Without a ground hit the position is returned unchanged and the velocity is left
            // alone.
            if (hasGroundHit)
            {
                Vector3 move = velocity * deltaTime;
                var newPosition = ballPos + move;

                int treeAndDefault = MiscHelper.GetLayerMask("Tree") | MiscHelper.GetLayerMask("Default");
                // The ray here covers only the move distance, not the radius.
                if (Physics.Raycast(ballPos, velocity.normalized, out RaycastHit treeHit,
                    move.magnitude, treeAndDefault))
                {
                    var hole = treeHit.transform.GetComponent<GolfHole>();
                    if (hole == null)
                    {
                        gotBounce = true;
                        // stopAtBounce zeroes velocity, and the step returns just after
                        // positioning, so a caller can stop a trajectory at its first obstacle.
                        if (stopAtBounce)
                        {
                            velocity = Vector3.zero;
                        }
                        else
                        {
                            velocity = MathHelper.Vector3Deflect(velocity, treeHit.normal);
                        }
                    }
                }

                newPosition.y = currentGroundHit.point.y + Collider.radius * Transform.localScale.y;

                if (applyToPhysics)
                {
                    Vector3 curPosition = ballPos;
                    _rigid.MovePosition(newPosition);

                    Transform.position = newPosition;

                    Vector3 delta = newPosition - curPosition;
                    float mag = delta.magnitude;
                    delta.Normalize();
                    var rotCross = -Vector3.Cross(delta, Vector3.up);
                    Transform.RotateAround(Transform.position, rotCross, mag * 200f);

                    _lastCollision = currentGroundHit.transform;
                    _lastCollider = currentGroundHit.collider;
                }
                ballPos = newPosition;
                
                if ((stopAtBounce && gotBounce)) return ballPos;
                
                var block = currentGroundHit.transform.GetComponentInParent<TerrainBlock>();
                if (block != null)
                {
                    var terrain = block.GetComponentInParent<BlockyTerrain>();
                    if (terrain != null)
                    {
                        var surface = terrain.TerrainConfig.GetSurfaceDataFromIndex(block.TileIndex);
                        if (surface != null)
                        {
                            surface = SurfacePhysicsSwitcher.TryToMapSurface(surface);
                            if (applyToPhysics)
                            {
                                _wasStuckLastFrame = true;
                                if (!RigidBody.isKinematic)
                                    velocity = RigidBody.velocity;
                            }
                            
                            if (surface.Material != null)
                            {
                                float friction = 0.5f * (surface.Material.dynamicFriction + Collider.material.dynamicFriction);
                                if (RainObject.RainInstance != null)
                                {
                                    friction = Mathf.Min(1f, friction * (surface.StickToSurface ?
                                                RainObject.RainInstance.PuttingFrictionScalar :
                                                RainObject.RainInstance.FrictionScalar));
                                }

                                float mag2 = velocity.magnitude;
                                mag2 -= friction * friction * friction * 25f * deltaTime * mag2;
                                mag2 = Mathf.Max(0f, mag2);
                                velocity = velocity.normalized * mag2;

                                if (applyToPhysics)
                                {
                                    if (mag2 == 0f)
                                    {
                                        _timeAtRestSpeed += deltaTime;
                                        _timeAtStop += deltaTime;
                                    }

                                    if (!_isSimulating)
                                    {
                                        var tile = terrain.TerrainConfig.TerrainTiles[block.TileIndex];
                                        _targetGraphicsOffset = tile != null ? tile.GetHeightOffset(ballPos) * HeightOffsetAdjustScalar : 0f;
                                    }
                                }

                            }

                            if (applyToPhysics)
                            {
                                RigidBody.isKinematic = true;
                                RigidBody.velocity = velocity;
                            }
                        }
                    }
                }

                if (currentGroundHit.normal.y < 1f)
                {
                    var normalVec = Quaternion.LookRotation(currentGroundHit.normal) * Quaternion.Euler(90, 0, 0) * Vector3.forward;
                    normalVec.x *= -normalVec.y;
                    normalVec.z *= -normalVec.y;
                    float strength = iTween.FloatInterp(0f, 1f, Mathf.Min(1f, (1f - currentGroundHit.normal.y) * 4f), iTween.EaseType.easeOutCirc);
                    velocity -= Physics.gravity.y * normalVec * deltaTime * strength;
                }

                if (currentGroundHit.normal.y > .5f)
                {
                    if (_timeAtRestSpeed > MinTimeToRest)
                    {
                        velocity = Vector3.zero;
                    }
                    else if (_timeAtStop > 0.3f)
                    {
                        velocity = Vector3.zero;
                    }
                    else if (_timeAtStop > 0.1f && block != null && block.Filter == null && block.GetComponent<MovingBlock>() != null)
                    {
                        velocity = Vector3.zero;
                    }
                }
            }
        }

        return ballPos;

    }

    /// <summary>
    /// Removes the blink tint and stops the fuse. The bomb cooldown restarts only if a fuse was
    /// actually running; IsExploding is cleared in every case.
    /// </summary>
    private void CancelExplodeFuse()
    {
        if (IsExploding &&_explodeFuseCoroutine != null)
        {
            var tintColor = Renderer.sharedMaterial.GetColor("_ExtraTintColor");
            tintColor.a = 0f;
            Renderer.sharedMaterial.SetColor("_ExtraTintColor", tintColor);
            StopCoroutine(_explodeFuseCoroutine);
            BombCooldownTimer = new GameTimer(GameData.Instance.BombCooldownTime);
        }
        IsExploding = false;
    }

    /// <summary>
    /// The tint toggles at intervals that shrink linearly from FuseStartDelay to FuseEndDelay as
    /// the fuse burns. With the defaults the first toggle comes at 0.3 seconds and the interval is
    /// 0.175 seconds halfway through. Every client blinks, but only the server, or an offline game,
    /// calls Explode.
    /// </summary>
    private IEnumerator DoExplodeFuse()
    {
        Color tintColor = Renderer.sharedMaterial.GetColor("_ExtraTintColor");
        IsExploding = true;
        GameTimer timer = new GameTimer(GameData.Instance.ShockwavePrefab.FuseTime);
        bool tintOn = true;
        float nextTintChangeTime = FuseStartDelay;
        while (!timer.Expired)
        {
            if (timer.Elapsed >= nextTintChangeTime)
            {
                tintOn = !tintOn;
                nextTintChangeTime = timer.Elapsed +
                                     Mathf.Lerp(FuseStartDelay, FuseEndDelay, timer.ElapsedFraction);
            }

            tintColor.a = tintOn ? 1 : 0;
            Renderer.sharedMaterial.SetColor("_ExtraTintColor", tintColor);
            yield return null;
        }
        tintColor.a = 0f;
        Renderer.sharedMaterial.SetColor("_ExtraTintColor", tintColor);
        if (Peltelix.Multiplayer.Multiplayer.IsServer || !GameScene.InOnlineGame) 
            Explode();
        IsExploding = false;
    }

    private void UpdateFakeShadow()
    {
        FakeShadow.position = Transform.position + new Vector3(0f, 1f, 0f);
    }

    bool DeflectOffTree(Transform tree)
    {
        return false;
    }

    /// <summary>
    /// During simulation, triggers are ignored. A tree keeps (1 − loss) of the speed, with the loss
    /// clamped to 0 to 1: for example PassThroughEnergyLoss 0.3 with a prop scalar of 0.5 keeps 85
    /// percent. Any other non-out-of-bounds trigger is passed to StartEnteringHole, even if it
    /// carries no GolfHole.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (IsSimulating) return;
        int layer = other.gameObject.layer;
        if (layer == LayerMask.NameToLayer("Tree") && _rigid.velocity.magnitudeXZ() > 0f)
        {
            if (DeflectOffTree(other.transform))
            {
                return;
            }
            
            var prop = other.gameObject.GetComponentInParent<TerrainProp>();
            float loss = PassThroughEnergyLoss;
            if (prop != null)
            {
                prop.PlayImpact(Transform.position, _rigid.velocity);
                loss *= prop.PassTroughEnergyLossScalar;
            }
            _rigid.velocity = _rigid.velocity * (1f - Mathf.Clamp01(loss));
            GA.ClippedTree();
            MasterAudio.PlaySoundAndForget(TreePassSound);
        }
        else if (layer == LayerMask.NameToLayer("OutOfBounds"))
        {
            if (!_isReplay)
            {
                GameScene.Instance.GameData.OOB();
                AddShotTimeData();
                StartCoroutine(DoOutOfBounds(other.gameObject, false));
            }
        }
        else
        {
            if (!_isReplay)
            {
                GolfHole hole = other.gameObject.GetComponent<GolfHole>();
                StartEnteringHole(hole);
            }
        }
    }

    /// <summary>
    /// Leaving the trigger of the hole the ball was waiting above cancels that pending entry.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        if (IsSimulating) return;
        if (!_isReplay)
        {
            if (_wantedHole != null)
            {
                GolfHole hole = other.gameObject.GetComponent<GolfHole>();
                if (hole != null)
                {
                    if (hole == _wantedHole)
                    {
                        _wantedHole = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// _wantedHole is cleared first, so every trigger entry replaces any pending hole. Entry is
    /// refused while the ball is out of bounds or in water, within 0.15 seconds of leaving the same
    /// warp point, for balls not owned locally, or within 0.5 seconds of the last entry.
    /// </summary>
    private void StartEnteringHole(GolfHole hole)
    {
        _wantedHole = null;
        if (IsOutOfBounds() || _inWater) return;
        if (GameTime.CurrentTime - _lastWarpPointTime < 0.15f && hole != null && hole.WarpPoint == _lastWarpPoint)
            return;
        if (hole != null && LocallyOwned && TimeHelper.GameTime.CurrentTime - _lastTimeEnteringHole > 0.5f)
        {
            if (hole.IsBlocked)
            {
                // A blocked hole that fires balls up either captures the ball for a stay-in warp,
                // unless it just left that warp point, or launches it straight out toward the warp
                // point's LaunchTarget at LaunchSpeed.
                if (hole.BlockedHoleFiresBallUp && !IsAttached)
                {
                    var wp = hole.GetComponentInChildren<PlayerStart>();
                    if (wp.StayInUntilShotTaken && wp == hole.WarpPoint)
                    {
                        if (GameTime.CurrentTime - _lastWarpPointTime > 0.1f || _lastWarpPoint != wp)
                        {
                            _hole = hole;
                            FinishEnteringHole(hole);
                            return;
                        }
                    }
                    transform.rotation = wp.transform.rotation;
                    Vector3 launchVelocity = Vector3.zero;
                    if (wp.LaunchTarget != null)
                    {
                        launchVelocity = (wp.LaunchTarget.position - wp.transform.position).normalized * wp.LaunchSpeed;
                    }

                    MasterAudio.PlaySoundAndForget(ShootFromWindHoleSound);
                    ReactivateBall(launchVelocity, 0f, false);
                }
            }
            else
            {
                // Above the hole's height plus 0.4 on a static hole, the ball only registers a
                // pending entry that Update completes once it drops low enough.
                if (transform.position.y > hole.transform.position.y + MaxHeightToEnterHole && !hole.IsMoving)
                {
                    _wantedHole = hole;
                    return;
                }

                if (OnBeginEnterHole != null && hole.WarpPoint == null)
                    OnBeginEnterHole();
                _hole = hole;
                _lastTimeEnteringHole = TimeHelper.GameTime.CurrentTime;
                NonHighlightedBall.gameObject.SetActive(true);
                Renderer.enabled = false;
                MasterAudio.PlaySound(_velocity.magnitude > EnterHoldFastSpeed ? EnterHoleFastSound : EnterHoleSound);
                AddShotEvent();
                _atRest = true;
                _lastVelocity = _rigid.velocity.magnitudeXZ();
                // Only entries with horizontal speed under 5 freeze the body and disable the
                // collider. Faster entries keep physics running while Update still drives the
                // sink.
                if (_lastVelocity < 5f)
                {
                    _dirToHole = hole.transform.position - Transform.position;
                    _yVel = Mathf.Abs(_rigid.velocity.y);
                    this._collider.enabled = false;
                    _rigid.Sleep();
                    _rigid.isKinematic = true;
                    _rigid.useGravity = false;
                }

                // Hole completion is requested only for normal holes, not secret or warp holes.
                if (_player != null &&
                    GameScene.CurrentHole != null &&
                    hole.SecretHole == null &&
                    hole.WarpPoint == null)
                {
                    GameScene.Instance.TryToCompleteHole(_player, hole);
                }
            }
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Tree") && _rigid.velocity.magnitudeXZ() > 0f)
        {
            DeflectOffTree(other.transform);
        }
    }

    /// <summary>
    /// For 0.1 seconds after an upward launch, contacts whose average normal points up are ignored,
    /// so the surface just hit from cannot stop the ball. A wall in front, with normal y of 0,
    /// still counts.
    /// </summary>
    private void OnCollisionEnter(Collision collisionInfo)
    {
        if (Time.time < _launchTime + 0.1f && _velocity.y > 0f)
        {
            Vector3 normal = Vector3.zero;
            foreach (var contact in collisionInfo.contacts)
            {
                normal += contact.normal;
            }

            normal /= collisionInfo.contactCount;
            if (normal.y > 0f) return;
        }

        // Outside the bubble, bubble-only colliders are moved to the TriggerOnly layer and
        // ignored, with their layer stored for later. If every contact was of that kind, the
        // pre-impact velocity is restored and the ball advanced one fixed step, as though the
        // contact never happened.
        if (GameScene.CurrentHole.HasShaderBubbleCollisions && !ShaderBubble.IsPointInsideBubble(transform.position, 0f))
        {
            bool gotNonBubble = false;
            for (int i = 0; i < collisionInfo.contacts.Length; i++)
            {
                var collider = collisionInfo.contacts[i].otherCollider;
                if (collider.GetComponentInParent<ShaderBubbleCollidable>() != null)
                {
                    if (!_ignoredColliders.ContainsKey(collider))
                    {
                        _ignoredColliders[collider] = collider.gameObject.layer;
                    }
                    collider.gameObject.layer = LayerMask.NameToLayer("TriggerOnly");
                    Physics.IgnoreCollision(Collider, collider);
                }
                else
                {
                    gotNonBubble = true;
                }
            }

            if (!gotNonBubble)
            {
                _rigid.velocity = _velocity;
                transform.position = _lastPos + (_velocity * Time.fixedDeltaTime);
                return;
            }
        }
        
        // The first real contact after a non-putt launch raises OnBallCollide once.
        if (_waitingForHit)
        {
            if (OnBallCollide != null)
                OnBallCollide();
            _waitingForHit = false;
        }

        _lastCollision = collisionInfo.transform;
        _movingOnGround = true;

        if (!_outOfBounds && !_inWater)
        {
            if (!_isSimulating)
            {
                PlayImpactFX(collisionInfo.transform, collisionInfo.collider.sharedMaterial);
                int layer = collisionInfo.collider.gameObject.layer;
                if (layer == LayerMask.NameToLayer("Water"))
                {
                    // During a replay, water ends the shot only if the recorded shot also hit
                    // water.
                    if (!_isReplay || LastShot.HitWater())
                    {
                        AddShotTimeData();
                        StartCoroutine(FallIntoWater());
                    }
                }
                else if (layer == LayerMask.NameToLayer("Death"))
                {
                    CheckForDeath();
                }
                else if (!_isReplay && GameScene.CurrentHole.InstantOOB)
                {
                    // On InstantOOB holes an out-of-bounds contact counts only if some contact
                    // normal has y above 0.3, meaning the ball landed on top of it rather than
                    // grazing its side.
                    if (layer == LayerMask.NameToLayer("OutOfBounds") ||
                        (collisionInfo.collider.gameObject.GetComponent<OutOfBoundsCollider>()))
                    {
                        bool isColliderAtLeastHalfInside = false;
                        for (int i = 0; i < collisionInfo.contacts.Length; i++)
                        {
                            var contact = collisionInfo.contacts[i];
                            if (contact.normal.y > 0.3f)
                            {
                                isColliderAtLeastHalfInside = true;
                            }
                        }

                        if (isColliderAtLeastHalfInside)
                        {
                            GameScene.Instance.GameData.OOB();
                            AddShotTimeData();
                            StartCoroutine(DoOutOfBounds(collisionInfo.collider.gameObject));
                        }
                    }
                }
            }

            // Bounce handling is skipped in stuck mode and for 0.1 seconds after launch. Bounce
            // volume is the falling speed over 10: a ball falling at 5 plays at half volume.
            if (!_wasStuckLastFrame && Time.time > _launchTime + 0.1f)
            {
                if (_velocity.y < 0f && !_isSimulating)
                {
                    MasterAudio.PlaySound(BounceSound, MathHelper.InverseLerp(0f, 10f, -_velocity.y));
                    _doneFirstBounce = true;
                }

                if (_isSimulating)
                {
                    HasCollidedOnceInSimulation = true;
                }

                Vector3 sumPoint = Vector3.zero;
                // In simulation the contact points are averaged, and that one point is used for
                // every contact's ground ray.
                if (_isSimulating)
                {
                    foreach (var contact in collisionInfo.contacts)
                    {
                        sumPoint += contact.point;
                    }

                    sumPoint /= collisionInfo.contactCount;
                }

                float yPosOffset = 0f;
                var data = GameData.Instance;

                // The first terrain-block contact with positive bounciness decides the bounce and
                // ends the loop. Walls with a BouncyWallCollider are only checked for contacts
                // that are not on a terrain block.
                for (int i = 0; i < collisionInfo.contacts.Length; i++)
                {
                    var contact = collisionInfo.contacts[i];
                    var block = contact.otherCollider.GetComponentInParent<TerrainBlock>();
                    if (block != null)
                    {
                        var terrain = block.GetComponentInParent<BlockyTerrain>();
                        if (terrain == null) continue;

                        var surface = terrain.TerrainConfig.GetSurfaceDataFromIndex(block.TileIndex);
                        if (surface == null || surface.Bounciness <= 0f) continue;
                        surface = SurfacePhysicsSwitcher.TryToMapSurface(surface);

                        Vector3 startPos = _isSimulating ? sumPoint : contact.point;
                        startPos.y += 0.3f;
                        Vector3 downDir = Vector3.down;
                        Ray normalRay = new Ray(startPos, downDir);
                        RaycastHit normalHit;
                        int groundMask = MiscHelper.GetLayerMask("Floor");
                        
                        float bounciness = surface.Bounciness;
                        if (RainObject.RainInstance != null)
                        {
                            bounciness *= RainObject.RainInstance.BounceScalar;
                        }

                        // The ground normal comes from a ray cast down from 0.3 above the contact,
                        // falling back to the contact normal. For example, a deflected (4, 6, 0)
                        // with bounciness 0.5 and BounceAngleLoss 0.2 becomes (2, 2.4, 0).
                        if (Physics.Raycast(normalRay, out normalHit, downDir.magnitude * 2f, groundMask))
                        {
                            Vector3 correctBounce = MathHelper.Vector3Deflect(_velocity, normalHit.normal) * bounciness;
                            correctBounce.y *= 1f - surface.BounceAngleLoss;
                            _rigid.velocity = correctBounce;
                        }
                        else
                        {
                            Vector3 baseBounce = MathHelper.Vector3Deflect(_velocity, contact.normal) * bounciness;
                            baseBounce.y *= 1f - surface.BounceAngleLoss;
                            _rigid.velocity = baseBounce;
                        }

                        var windScalar = WindObject.WindInstance;
                        
                        // Within a second of wind being applied, horizontal speed is damped (0.8
                        // with no wind object) and the wind base height moves toward the bounce
                        // height, so wind does not keep growing with altitude across bounces.
                        if (TimeHelper.GameTime.CurrentTime < _lastTimeWindApplied + 1f)
                        {
                            Vector3 sum = _rigid.velocity;
                            sum *= windScalar != null ? windScalar.BallCollisionHVelDamping : 0.8f;
                            sum.y = _rigid.velocity.y;
                            _rigid.velocity = sum;
                            _launchHeightForWind = Mathf.Lerp(_launchHeightForWind, transform.position.y,
                                windScalar != null ? windScalar.BallCollisionHeightBlendRate : 0.5f);
                        }

                        if (yPosOffset == 0f && !_isSimulating)
                        {
                            var tile = terrain.TerrainConfig.TerrainTiles[block.TileIndex];
                            yPosOffset = tile != null ? tile.GetHeightOffset(transform.position) * HeightOffsetAdjustScalar : 0f;
                        }

                        break;
                    }
                    // Contacts with normal y between −0.707 and 0.707 are walls steeper than 45
                    // degrees; a bouncy wall reflects the pre-impact velocity scaled by its
                    // bounciness, optionally forcing a pitch.
                    if (contact.normal.y > -0.707f && contact.normal.y < 0.707f)
                    {
                        var bouncyWall = contact.otherCollider.GetComponent<BouncyWallCollider>();
                        if (bouncyWall != null)
                        {
                            var bounce = bouncyWall.Bounciness;
                            Vector3 newBounce = MathHelper.Vector3Deflect(_velocity, contact.normal) * bounce;
                            if (bouncyWall.CanOverridePitch())
                            {
                                newBounce = MathHelper.ApplyPitchToVector(newBounce, bouncyWall.ApplyPitchOVerride(), newBounce.magnitude);
                            }
                            _rigid.velocity = newBounce;
                        }
                    }
                }

                if (!_wasStuckLastFrame)
                {
                    Renderer.transform.position = transform.position + new Vector3(0f, yPosOffset, 0f);
                }
            }
        }
    }

    /// <summary>
    /// For a terrain block it plays the terrain's impact particles at the ball and the surface's
    /// impact sound, looking up the terrain by search if the block has no parent terrain. For
    /// anything else it lets a TerrainProp on the collider or its parent play a bounce. It returns
    /// the surface found, or null.
    /// </summary>
    private SurfaceData PlayImpactFX(Transform collider, PhysicMaterial material = null)
    {
        SurfaceData surface = null;
        TerrainBlock blockParent = collider.GetComponentInParent<TerrainBlock>();
        if (blockParent != null)
        {
            var blockyTerrain = blockParent.GetComponentInParent<BlockyTerrain>();
            if (blockyTerrain == null) blockyTerrain = FindObjectOfType<BlockyTerrain>();
            var fx = blockyTerrain.GetImpactFxForSurface(blockParent.TileIndex);
            if (fx != null)
            {
                if (fx.CanRotate) 
                    fx.transform.forward = Vector3.up;
                fx.transform.position = Transform.position;
                fx.StartParticles();
            }

            if (blockyTerrain != null)
            {
                surface = blockyTerrain.TerrainConfig.GetSurfaceDataFromIndex(blockParent.TileIndex);
                if (surface != null) 
                {
                    if (!string.IsNullOrEmpty(surface.ImpactSound))
                    {
                        MasterAudio.PlaySoundAndForget(surface.ImpactSound);
                    }
                }
            }
            else if (material != null)
            {
                surface = GameData.Instance.GetSurfaceForPhysicsMaterial(material);
                if (surface != null && !string.IsNullOrEmpty(surface.ImpactSound))
                {
                    MasterAudio.PlaySoundAndForget(surface.ImpactSound);
                }
            }
        }
        else
        {
            var prop = collider.GetComponent<TerrainProp>();
            if (prop == null && collider.parent != null)
            {
                prop = collider.parent.GetComponent<TerrainProp>();
            }
            if (prop != null)
            {
                prop.PlayBounce(Transform.position, _rigid.velocity);
            }
        }

        return surface;
    }

    /// <summary>
    /// Freezes the ball and sinks it 1 unit at 1 unit per second, ending early if Reset returns it
    /// to the tee or MovePosition forces a rest. A water hit on the hole's first shot resets the
    /// shot count. A forced rest skips the respawn and consumes the flag.
    /// </summary>
    private IEnumerator FallIntoWater()
    {
        GameScene.Instance.GameData.OOB(true);
        _inWater = true;
        AddShotEvent();
        _rigid.Sleep();
        _rigid.isKinematic = true;
        _rigid.useGravity = false;
        _atRest = true;
        Vector3 startPos = transform.position;
        Vector3 pos = startPos;

        while (pos.y > startPos.y - 1f && !_atTee && !_forceRest)
        {
            pos.y -= Time.deltaTime;
            Transform.position = pos;
            UpdateFakeShadow();
            yield return null;
        }

        if (_player.NumShotsThisHole == 1) GameScene.ResetShots(this);

        if (!_forceRest)
            ResetBallToLaunchPos();
        else _forceRest = false;
        _isReplay = false;

        if (OnAnyBallRest != null)
            OnAnyBallRest(this);
    }

    /// <summary>
    /// Falls back to the scene-wide DeadGround when the collider has none. In a multiplayer battle
    /// the death is credited to the last attacker. The ball is then frozen and respawned at its
    /// launch position after one frame.
    /// </summary>
    private IEnumerator DoDeath(GameObject colliderObj)
    {
        DeadGround death = colliderObj != null ? colliderObj.GetComponentInParent<DeadGround>() : null;
        if (death == null) death = DeadGround.Instance;

        death.PlayDeathFX(transform.position);
        var inGame = GameScene.InMultiplayerGame && GameScene.GetGameMode() == GameScene.EGameMode.Battle;
        _outOfBounds = true;
        _atRest = true;
        AddShotEvent();
        if (inGame) Die(_lastAttackerId);
        _rigid.Sleep();
        _rigid.isKinematic = true;
        _rigid.useGravity = false;
        _collider.enabled = false;
        _atRest = true;

        if (inGame && OnDeath != null) OnDeath();
        if (OnOutOfBounds != null) OnOutOfBounds(this);
        yield return null; //ball needs to be at a new position for the ball to push away from it's old pos
        if (_player.NumShotsThisHole == 1) GameScene.ResetShots(this);

        ResetBallToLaunchPos();
        death.PlayRespawnFX(transform.position);

        if (OnAnyBallRest != null)
            OnAnyBallRest(this);
    }

    /// <summary>
    /// Does nothing except clear the replay flag while a hole is being entered. Otherwise it
    /// freezes the ball on InstantOOB holes, or waits for it to sleep when checkSleeping is set. It
    /// keeps the renderer far away for 0.5 seconds and through any respawn effect, then resets to
    /// the launch position.
    /// </summary>
    private IEnumerator DoOutOfBounds(GameObject colliderObj, bool checkSleeping = true)
    {
        if (_hole == null)
        {
            _outOfBounds = true;
            _atRest = true;
            AddShotEvent();

            if (GameScene.CurrentHole != null)
            {
                if (GameScene.CurrentHole.InstantOOB)
                {
                    _rigid.isKinematic = true;
                    _rigid.useGravity = false;
                    _rigid.velocity = Vector3.zero;
                    _rigid.Sleep();
                }
                if (GameScene.CurrentHole.OutOfBoundsFX != null)
                {
                    ParticleGroupPool.PlayFX(GameScene.CurrentHole.OutOfBoundsFX, transform.position);
                }
            }
            if (checkSleeping && !GameScene.CurrentHole.InstantOOB)
            {
                while (!_rigid.IsSleeping())
                {
                    yield return null;
                }
            }

            if (OnOutOfBounds != null)
            {
                OnOutOfBounds(this);
            }

            float t = Time.time;
            while (Time.time < t + .5f)
            {
                if (GameScene.CurrentHole.RespawnFX != null)
                {
                    Renderer.transform.position = new Vector3(-999f, -999f, -999f);
                }
                yield return null;
            }

            if (_player.NumShotsThisHole == 1) GameScene.ResetShots(this);

            ResetBallToLaunchPos();
            if (GameScene.CurrentHole.RespawnFX != null)
            {
                ParticleGroupPool.PlayFX(GameScene.CurrentHole.RespawnFX, transform.position);
                Renderer.transform.position = new Vector3(-999f, -999f, -999f);
                GameTimer timer = new GameTimer(GameScene.CurrentHole.RespawnFX.Duration);
                while (!timer.Expired)
                {
                    Renderer.transform.position = new Vector3(-999f, -999f, -999f);
                    yield return null;
                }
                Renderer.transform.position = transform.position;
            }

            if (OnAnyBallRest != null)
            {
                OnAnyBallRest(this);
            }
        }

        _isReplay = false;
    }

    /// <summary>
    /// The ray is only Radius plus 0.01 long, so only a surface touching the ball counts: for
    /// example 0.11 for a 0.1 radius. The nearest hit inside the bubble (or the nearest of all when
    /// there are no bubbles) is tested. A Death hit outside the bubble never kills, because the
    /// bubble test is repeated.
    /// </summary>
    private bool CheckForDeath()
    {
        if (!_outOfBounds && !_inWater)
        {

            Vector3 dir = Vector3.down;
            Ray ray = new Ray(transform.position, dir);
            int mask = MiscHelper.GetLayerMask("Death") |
                       MiscHelper.GetLayerMask("Floor") |
                       MiscHelper.GetLayerMask("OutOfBounds");
            var allGroundHits = Physics.RaycastAll(ray, Radius + 0.01f, mask);
            if (allGroundHits.Length != 0)
            {
                int firstHit = 0;
                float shortestDist = 999f;
                for (int i = 0; i < allGroundHits.Length; i++)
                {
                    if (allGroundHits[i].distance >= shortestDist) continue;
                    if (ShaderBubble.NumBubbles == 0 || ShaderBubble.IsPointInsideBubble(allGroundHits[i].point, 0f))
                    {
                        firstHit = i;
                        shortestDist = allGroundHits[i].distance;
                    }
                }

                if (allGroundHits[firstHit].collider.gameObject.layer == LayerMask.NameToLayer("Death"))
                {
                    if (ShaderBubble.NumBubbles == 0 ||
                        ShaderBubble.IsPointInsideBubble(allGroundHits[firstHit].point, 0f))
                    {
                        AddShotTimeData();
                        StartCoroutine(DoDeath(allGroundHits[firstHit].collider.gameObject));
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public bool HasCollidedOnceInSimulation { get; private set; }

    /// <summary>
    /// Static, so the flag is shared by every GolfBall. While it is set, collision callbacks skip
    /// effects, sounds, graphics offsets and resting.
    /// </summary>
    public static bool IsSimulating => _isSimulating;
    private static bool _isSimulating = false;

    /// <summary>
    /// Besides setting the shared flag, clears this ball's stuck-rolling state so a simulation
    /// starts from plain physics.
    /// </summary>
    public void SetIsSimulation(bool simulating)
    {
        _isSimulating = simulating;
        
        HasCollidedOnceInSimulation = false;
        _movingOnGround = false;
        _wasStuckLastFrame = false;
        _puttingVelocity = Vector3.zero;
    }

    /// <summary>
    /// Seeds the pre-impact velocity that OnCollisionEnter reflects during a simulated flight.
    /// </summary>
    public void SetSimulationVelocity(Vector3 velocity)
    {
        _velocity = velocity;
    }

    /// <summary>
    /// Ignored for 0.1 seconds after launch. Only the first terrain-block contact that passes the
    /// bubble test decides stuck mode, and friction is averaged over all contacts, with contacts
    /// lacking a material counting as 0.
    /// </summary>
    private void OnCollisionStay(Collision collisionInfo)
    {
        if (Time.time < _launchTime + 0.1f) return;

        _movingOnGround = true;

        float yPosOffset = 0f;
        float friction = 0f;
        BlockyTerrain terrain = null;
        _wasStuckLastFrame = false;

        Vector3 sumNormal = Vector3.zero;
        foreach (var contact in collisionInfo.contacts)
        {
            sumNormal += contact.normal;
            if (!_wasStuckLastFrame)
            {
                var block = contact.otherCollider.GetComponentInParent<TerrainBlock>();
                if (block != null)
                {
                    if (terrain == null)
                    {
                        terrain = block.GetComponentInParent<BlockyTerrain>();
                    }

                    if (terrain != null)
                    {
                        if (!terrain.HasShaderBubbleCollisions || !GameScene.CurrentHole.HasShaderBubbleCollisions || 
                            ShaderBubble.IsPointInsideBubble(transform.position, 0f))
                        {
                            if (_rigid.velocity.magnitude < MinBounceSpeed)
                            {
                                _wasStuckLastFrame = true;
                            }
                            else if (Mathf.Abs(_rigid.velocity.y) < MinBounceSpeed)
                            {
                                var surface =
                                    terrain.TerrainConfig.GetSurfaceDataFromIndex(block
                                        .TileIndex);
                                if (surface != null)
                                {
                                    surface = SurfacePhysicsSwitcher.TryToMapSurface(surface);
                                    if (surface.StickToSurface)
                                    {
                                        _wasStuckLastFrame = true;
                                    }
                                }
                            }
                        }

                        if (!_wasStuckLastFrame && !_isSimulating)
                        {
                            var tile = terrain.TerrainConfig.TerrainTiles[block.TileIndex];
                            yPosOffset = tile != null ? tile.GetHeightOffset(transform.position) * HeightOffsetAdjustScalar : 0f;
                        }
                    }
                }
            }

            if (contact.otherCollider.sharedMaterial != null)
            {
                friction += contact.otherCollider.sharedMaterial.dynamicFriction;
            }
        }

        if (!_wasStuckLastFrame)
        {
            sumNormal /= collisionInfo.contacts.Length;
            friction /= collisionInfo.contacts.Length;
            // Friction above 0.5 is passed through GetFraction with bounds 0.5 and 1. After 0.2
            // seconds of flight the speed is scaled by (1 − dt × 1.4 × friction): friction 1 at
            // 0.02 seconds keeps 97.2 percent. The ball rests below RestSpeed on ground with
            // average normal y above 0.3.
            if (friction > 0.5f)
            {
                friction = MathHelper.GetFraction(friction, 0.5f, 1f);
                Vector3 newVelocity = _rigid.velocity;
                if (Time.time - _launchTime > .2f)
                    newVelocity *= (1f - TimeHelper.GameTime.DeltaTime * 1.4f * friction);
                _rigid.velocity = newVelocity;
                if (newVelocity.magnitude < RestSpeed && sumNormal.y > 0.3f && !_isSimulating)
                {
                    Rest(collisionInfo.transform, collisionInfo.collider);
                }
            }
            else
            {
                if (_rigid.velocity.magnitudeXZ() < RestSpeed && sumNormal.y > 0.3f && !_isSimulating)
                {
                    Rest(collisionInfo.transform, collisionInfo.collider);
                }
            }

            Renderer.transform.position = transform.position + new Vector3(0f, yPosOffset, 0f);
            return;
        }

        // In stuck mode the body's velocity is carried over so Update's stuck-rolling step
        // continues with it.
        if (_rigid.velocity.magnitude > 0f)
            _puttingVelocity = _rigid.velocity;
    }

    /// <summary>
    /// Rests without a known collider; Rest then finds the ground through its own sphere cast.
    /// </summary>
    public void ForceRest()
    {
        Rest(null, null);
    }
    
    /// <summary>
    /// Outside the bubble, resting against a bubble-only collider makes that collider non-colliding
    /// and returns without resting, so the ball falls through.
    /// </summary>
    private void Rest(Transform colliderTransform, Collider collider)
    {
        _doneDash = false;
        if (GameScene.CurrentHole.HasShaderBubbleCollisions &&
            !ShaderBubble.IsPointInsideBubble(transform.position, 0f) && collider != null)
        {
            bool gotNonBubble = false;
            if (collider.GetComponentInParent<ShaderBubbleCollidable>() != null)
            {
                if (!_ignoredColliders.ContainsKey(collider))
                {
                    _ignoredColliders[collider] = collider.gameObject.layer;
                }
                collider.gameObject.layer = LayerMask.NameToLayer("TriggerOnly");
                Physics.IgnoreCollision(Collider, collider);
            }
            else
            {
                gotNonBubble = true;
            }

            if (!gotNonBubble)
            {
                return;
            }
        }
        // The ball may not rest on a prop with BallCanRestOn false. Repeated Rest calls near the
        // same spot (distance value under 0.2) add up time, and after 0.5 seconds Ball/Tree
        // collisions are switched off globally so the ball drops through.
        if (colliderTransform != null)
        {
            var prop = colliderTransform.GetComponentInParent<TerrainProp>();
            if (prop != null && prop.BallCanRestOn == false)
            {
                float distMove = 0f;
                if (_timeRestingOnTree > 0f)
                {
                    distMove = (base.transform.position).SquareDistance((_lastPosRestingOnTree));
                }
                if (distMove < 0.2f)
                {
                    _timeRestingOnTree += Time.deltaTime;
                    if (_timeRestingOnTree > 0.5f)
                    {
                        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Ball"),
                            LayerMask.NameToLayer("Tree"));
                        _ignoringTreeHits = true;
                    }
                }
                else
                {
                    _timeRestingOnTree = 0f;
                }
                _lastPosRestingOnTree = base.transform.position;
                return;
            }
        }

        // The next real rest turns tree collisions back on. If a tree still overlaps a sphere 1.2
        // times the radius, the ball is sent out of bounds instead of resting inside it.
        if (_ignoringTreeHits)
        {
            _ignoringTreeHits = false;
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Ball"),
                LayerMask.NameToLayer("Tree"), false);
            if (Physics.CheckSphere(Collider.transform.position, Radius * 1.2f,
                MiscHelper.GetLayerMask("Tree")))
            {
                StartCoroutine(DoOutOfBounds(null, true));
                return;
            }
        }

        _timeRestingOnTree = 0f;
        
        _currentBlock = colliderTransform != null ? colliderTransform.GetComponentInParent<TerrainBlock>() : null;

        if (!_outOfBounds && !_isReplay)
        {
            if (colliderTransform != null && (colliderTransform.gameObject.layer == LayerMask.NameToLayer("OutOfBounds") ||
                                              colliderTransform.gameObject.GetComponent<OutOfBoundsCollider>()))
            {
                GameScene.Instance.GameData.OOB();
                AddShotTimeData();
                StartCoroutine(DoOutOfBounds(colliderTransform.gameObject, true));
            }
        }

        int floorLayerMask = MiscHelper.GetLayerMask("Floor");

        // Sphere-casts from 0.5 above over 1 unit to choose the resting block. Hits farther than
        // 0.5 − Radius are at or below the ball's bottom and compete by RestPriority, with later
        // ties winning. Closer hits are blocks above it, used only when there is nothing else.
        // With Radius 0.1 flat ground hits at about 0.53, past the 0.4 threshold.
        Ray normalRay = new Ray(Transform.position + new Vector3(0f, .5f, 0f), Vector3.down);
        float size = Radius * 0.7f;
        var allGroundHits = Physics.SphereCastAll(normalRay, size, 1f, floorLayerMask);
        Vector3 fTairetPos = Vector3.zero;

        BlockyTerrain ignoredTerrain = null;
        int highestRestPrio = -1;
        bool hasNonRestNearby = false;

        TerrainBlock highestBlockBelow = null;

        float minTairetDist = 0.5f - Radius;
        for (int i = 0; i < allGroundHits.Length; i++)
        {
            if (colliderTransform == null)
            {
                colliderTransform = allGroundHits[i].transform;
            }
            if (!_outOfBounds && !_isReplay && allGroundHits[i].normal.y > 0.3f &&
                (colliderTransform != null && (colliderTransform.gameObject.layer == LayerMask.NameToLayer("OutOfBounds") || (
                     colliderTransform.gameObject.GetComponent<OutOfBoundsCollider>()))))
            {
                GameScene.Instance.GameData.OOB();
                AddShotTimeData();
                StartCoroutine(DoOutOfBounds(colliderTransform.gameObject, true));
            }

            var curGround = allGroundHits[i].collider.GetComponentInParent<TerrainBlock>();
            if (curGround == null) continue;
            if (ignoredTerrain == null && _currentBlock != null)
                ignoredTerrain = _currentBlock.GetComponentInParent<BlockyTerrain>();
            // Terrain is taken from the already chosen _currentBlock, so with no block from the
            // collider, no block from these hits is chosen.
            if (ignoredTerrain == null) continue;


            var curSurface = ignoredTerrain.TerrainConfig.GetSurfaceDataFromIndex(curGround.TileIndex);
            if (curSurface == null) continue;
            curSurface = SurfacePhysicsSwitcher.TryToMapSurface(curSurface);
            if (allGroundHits[i].distance > minTairetDist)
            {
                if (highestRestPrio <= curSurface.RestPriority)
                {
                    hasNonRestNearby = true;
                    highestRestPrio = curSurface.RestPriority;
                    _currentBlock = curGround;
                }
            }
            else
            {
                highestBlockBelow = curGround;
            }
        }

        if (!hasNonRestNearby && highestBlockBelow != null)
        {
            _currentBlock = highestBlockBelow;
        }

        if (_currentBlock != null && !_isSimulating && ignoredTerrain != null) 
        {
            var tile = ignoredTerrain.TerrainConfig.TerrainTiles[_currentBlock.TileIndex];
            if (tile != null && tile.GraphicsHeightOffset != 0f)
            {
                fTairetPos.y = tile.GetHeightOffset(transform.position) * HeightOffsetAdjustScalar;
            }
        }

        // The physics-material surface is read only when no terrain surface applies.
        _currentSurfaceOnly = null;
        if (CurrentSurface == null && colliderTransform != null)
        {
            var comp = colliderTransform.GetComponent<Collider>();
            if (comp != null)
            {
                _currentSurfaceOnly = GameData.Instance.GetSurfaceForPhysicsMaterial(comp.sharedMaterial);
            }
        }

        if (_waitingForHit)
        {
            if (OnBallCollide != null)
                OnBallCollide();
            _waitingForHit = false;
        }

        Renderer.transform.position = NonHighlightedBall.transform.position = transform.position + fTairetPos;
        if (!_rigid.IsSleeping())
        {
            AddShotTimeData();
        }
        bool oldAtRest = _atRest;
        _atRest = true;
        // The body is put to sleep but left with gravity on, ready for the next launch or wake-up.
        _rigid.Sleep();
        _rigid.useGravity = true;
        _wasStuckLastFrame = false;
        _puttingVelocity = Vector3.zero;
        
        // A physics-material surface of type OOB overrides the block's type when deciding out of
        // bounds.
        bool onOutOfBounds = _currentBlock != null && _currentBlock.SurfaceType == TerrainTile.ETileType.OutOfBounds;
        if (_currentSurfaceOnly != null)
        {
            onOutOfBounds = _currentSurfaceOnly.SurfaceType == SurfaceData.ESurfaceType.OOB;
        }

        // Resting on a moving block parents the ball to it. The local position is stored so resets
        // can put the ball back on the block wherever it has moved.
        if (_currentBlock != null)
        {
            var block = _currentBlock.gameObject.GetComponent<MovingBlock>();
            if (block != null)
            {
                transform.SetParent(block.transform);
                _movingBlockLocalPos = transform.localPosition;
            }
        }

        if (onOutOfBounds && !_inWater && !_outOfBounds)
        {
            GameScene.Instance.GameData.OOB(false, true);
            if (!_isReplay)
            {
                AddShotTimeData();
                StartCoroutine(DoOutOfBounds(_currentBlock != null ? _currentBlock.gameObject : null));
            }
        }
        else
        {
            bool cutGrass = _currentBlock != null && _currentBlock.SurfaceType == TerrainTile.ETileType.CutGrass;
            if (_currentSurfaceOnly != null)
            {
                cutGrass = _currentSurfaceOnly.SurfaceType == SurfaceData.ESurfaceType.PuttingGreen;
            }
            // Rest events and the landing stat fire only on the transition from moving to rest,
            // not on repeated Rest calls.
            if (oldAtRest != _atRest)
            {
                if (_currentBlock != null)
                {
                    GameScene.Instance.GameData.LandOnSurface(_currentBlock.SurfaceType);
                }
                if (OnBallRest != null)
                    OnBallRest(this);
                if (OnAnyBallRest != null)
                    OnAnyBallRest(this);
            }
        }
    }
    
    /// <summary>
    /// The first TerrainBlock whose tile index matches the recorded one becomes the current block,
    /// so launch effects and stickiness match the recorded surface. The ball is placed 0.015 above
    /// the recorded position. The replay flag is set just before the launch, not when the shot is
    /// scheduled.
    /// </summary>
    public void RetakeLastShot(bool setReplay, float delay = 0f)
    {
        ResetBallToLaunchPos();

        var list = GameObject.FindObjectsOfType<TerrainBlock>();
        var terrain = list.Length > 0 ? list[0].GetComponentInParent<BlockyTerrain>() : null;
        if (terrain != null)
        {
            int index = LastShot.TileIndex;
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i].TileIndex == index) 
                {
                    OverrideCurrentBlock(list[i]);
                    break;
                }
            }
        }

        MovePosition(LastShot.BallPos.ToVector3() + new Vector3(0f, 0.015f, 0f));
        if (delay <= Mathf.Epsilon)
        {
            _isReplay = setReplay;
            Launch(LastShot.Velocity.ToVector3(), LastShot.ActualStrength(), LastShot.IsPutting(), LastShot.IsRisky(),
                _isReplay);
        }
        else
        {
            StartCoroutine(LaunchDelayedReplayShot(delay, setReplay));
        }
    }

    /// <summary>
    /// Waits while the debug console is open, then for the delay, before replaying LastShot.
    /// </summary>
    IEnumerator LaunchDelayedReplayShot(float delay, bool isReplay)
    {
        while (SmartConsole.DebugMenuActive)
        {
            yield return null;
        }
        GameTimer timer = new GameTimer(delay);
        while (!timer.Expired)
        {
            yield return null;
        }
        _isReplay = isReplay;
        Launch(LastShot.Velocity.ToVector3(), LastShot.ActualStrength(), LastShot.IsPutting(), LastShot.IsRisky(),
            _isReplay);
    }

    /// <summary>
    /// While recording, sample n is due at launch time plus 0.4 × n; for example, with 3 samples
    /// stored the next is due 1.2 seconds after launch. During a replay the recorded samples are
    /// applied instead.
    /// </summary>
    public void UpdateShotTimeData()
    {
        if (_isReplay)
        {
            SyncShotTimeData();
        }
        else
        {
            if (!IsResting())
            {
                float sampleTime = _launchTime + (LastShot.TimeData.Count * TIME_PER_UPDATE);
                if (Time.time >= sampleTime)
                {
                    AddShotTimeData();
                }
            }
        }
    }

    public void AddShotEvent()
    {
        if (!_isReplay)
        {
            LastShot.AddShotEvent(_hole != null, _inWater, _outOfBounds);
        }
    }

    /// <summary>
    /// Samples are recorded only while the ball is moving in a live shot.
    /// </summary>
    private void AddShotTimeData()
    {
        if (!_atRest && !_isReplay)
        {
            LastShot.AddShotTimeData(transform.position, _rigid.velocity);
        }
    }

    /// <summary>
    /// Applies at most one sample per frame, once its time has come, setting position and velocity.
    /// After the last sample the recorded outcome is reproduced: hole entry on each non-secret
    /// hole, water with an impact effect on the first water block, out of bounds, or a plain rest.
    /// </summary>
    private void SyncShotTimeData()
    {
        int nextData = _lastSyncedShotDataIndex + 1;
        float sampleTime = _launchTime + (nextData * TIME_PER_UPDATE);
        if (nextData < LastShot.TimeData.Count && Time.time >= sampleTime)
        {
            _lastSyncedShotDataIndex = nextData;
            _rigid.MovePosition(LastShot.TimeData[nextData].Pos.ToVector3());
            _rigid.velocity = LastShot.TimeData[nextData].Dir.ToVector3();
            if (nextData + 1 < LastShot.TimeData.Count)
            {
                _rigid.WakeUp();
            }
            else
            {
                if (LastShot.InHole())
                {
                    _isReplay = false;
                    var holes = GameObject.FindObjectsOfType<GolfHole>();
                    for (int i = 0; i < holes.Length; i++)
                    {
                        if (holes[i].SecretHole == null)
                        {
                            StartEnteringHole(holes[i]);
                        }
                    }
                }
                else if (LastShot.HitWater())
                {
                    if (!_inWater)
                    {
                        var list = GameObject.FindObjectsOfType<TerrainBlock>();
                        for (int i = 0; i < list.Length; i++)
                        {
                            if (list[i].SurfaceType == TerrainTile.ETileType.Water)
                            {
                                PlayImpactFX(list[i].transform);
                                break;
                            }
                        }

                        StartCoroutine(FallIntoWater());
                    }
                }
                else if (LastShot.OutOfBounds())
                {
                    StartCoroutine(DoOutOfBounds(null, false));
                }
                else
                {
                    _isReplay = false;
                    Rest(null, null);
                }
            }
        }
    }

    /// <summary>
    /// Speed is capped at the larger of the new impulse and the previous velocity. For example, a
    /// previous (10, 0, 0) plus an added (5, 0, 0) gives 15, scaled back to 10, so added forces can
    /// redirect the ball but not exceed that maximum. The launch point is cached only when the ball
    /// was at rest and cacheLaunchPos is set.
    /// </summary>
    private void ApplyVelocity(Vector3 velocity, bool add = false, bool cacheLaunchPos = true)
    {
        _numFramesNotSleeping = 10;
        if (_atRest && cacheLaunchPos)
        {
            _launchPos = Transform.position;
            _launchHeightForWind = _launchPos.y;
        }
        if (velocity.y > 0f) _launchTime = Time.time;
        Transform.parent = null;
        _doneFirstBounce = false;
        _atTee = false;
        _atRest = false;
        _forceRest = false;
        _timeAtRestSpeed = 0f;
        _timeAtStop = 0f;
        _rigid.WakeUp();
        _rigid.isKinematic = false;
        _rigid.useGravity = true;

        float maxLaunch = Mathf.Max(velocity.magnitude, _velocity.magnitude);
        velocity = add ? _velocity + velocity : velocity;
        if (velocity.magnitude > maxLaunch)
        {
            velocity.Normalize();
            velocity *= maxLaunch;
        }

        _rigid.velocity = velocity;
        _lastBlock = _currentBlock;
        _lastSurfaceOnly = _currentSurfaceOnly;

        _puttingVelocity = Vector3.zero;
        _velocity = velocity;
    }

    /// <summary>
    /// True from a delayed risky shot's start until its launch, or a reset; CanAim refuses while it
    /// is set.
    /// </summary>
    public bool WaitingForDelayedShot { get; private set; }

    IEnumerator LaunchDelayed(float delay, Vector3 velocity, float strengthRatio, bool isPutting, bool isRiskyShot, bool fromReplay)
    {
        WaitingForDelayedShot = true;
        while (SmartConsole.DebugMenuActive)
        {
            yield return null;
        }
        GameTimer timer = new GameTimer(delay);
        while (!timer.Expired)
        {
            yield return null;
        }
        Launch(velocity, strengthRatio, isPutting, isRiskyShot, fromReplay);
    }
    
    /// <summary>
    /// A surface ShootSound plays in addition to whichever hit sound follows. Surface overrides are
    /// tried first: strong for risky shots, weak below half strength, then normal. The ball's own
    /// sounds play only when no override played.
    /// </summary>
    private void PlayHitBallSound(Vector3 velocity, float strengthRatio, bool isPutting, bool isRiskyShot)
    {
        bool playedNormalSound = true;
        if (_currentBlock != null)
        {
           
            var terrain = _currentBlock.GetComponentInParent<BlockyTerrain>();
            if (terrain != null)
            {
                var surface = terrain.TerrainConfig.GetSurfaceDataFromIndex(_currentBlock.TileIndex);
                if (surface != null)
                {
                    if (!string.IsNullOrEmpty(surface.ShootSound))
                    {
                        MasterAudio.PlaySoundAndForget(surface.ShootSound);
                    }
                    if (isRiskyShot)
                    {
                        if (!string.IsNullOrEmpty(surface.HitBallStrongSoundOverride))
                        {
                            MasterAudio.PlaySoundAndForget(surface.HitBallStrongSoundOverride);
                            playedNormalSound = false;
                        }
                    }
                    else 
                    {
                        if (strengthRatio < 0.5f && !string.IsNullOrEmpty(surface.HitBallWeakSoundOverride))
                        {
                            MasterAudio.PlaySoundAndForget(surface.HitBallWeakSoundOverride);
                            playedNormalSound = false;
                        }
                        else if (!string.IsNullOrEmpty(surface.HitBallSoundOverride))
                        {
                            MasterAudio.PlaySoundAndForget(surface.HitBallSoundOverride);
                            playedNormalSound = false;
                        }
                    }
                }
            }
        }

        if (playedNormalSound)
        {
            if (isPutting)
            {
                if (strengthRatio < 0.5f && !string.IsNullOrEmpty(PuttWeakSound))
                {
                    MasterAudio.PlaySoundAndForget(PuttWeakSound);
                }
                else
                {
                    MasterAudio.PlaySoundAndForget(PuttSound);
                }
            }
            else
            {
                if (strengthRatio < 0.5f && !string.IsNullOrEmpty(HitBallWeakSound))
                {
                    MasterAudio.PlaySoundAndForget(HitBallWeakSound);
                }
                else
                {
                    MasterAudio.PlaySoundAndForget(isRiskyShot ? HitBallStrongSound : HitBallSound);
                }
            }
        }
    }

    /// <summary>
    /// Risky full shots with canDelay play the hit sound now and launch 0.15 seconds later through
    /// LaunchDelayed, which calls back with canDelay false, so the delay happens once. Risky shots
    /// play their hit sound only in that branch.
    /// </summary>
    public void Launch(Vector3 velocity, float strengthRatio, bool isPutting, bool isRiskyShot, bool fromReplay,
        bool canDelay = false)
    {
        if (!isPutting && isRiskyShot && canDelay)
        {
            PlayHitBallSound(velocity, strengthRatio, isPutting, isRiskyShot);
            StartCoroutine(LaunchDelayed(0.15f, velocity, strengthRatio, isPutting, isRiskyShot, fromReplay));
            return;
        }
        if (OnBallLaunched != null)
            OnBallLaunched(isPutting);
        
        if (!isPutting)
        {
            _waitingForHit = true;
        }

        WaitingForDelayedShot = false;
        canDelay = false;
        Renderer.transform.position = NonHighlightedBall.transform.position = transform.position;
        _numFramesNotSleeping = 10;

        if (!isPutting)
        {
            if (isRiskyShot)
            {
                if (Camera.LastShotWasPerfect)
                {
                    PerfectPowerShotFX.StartParticles();
                    if (!IsReplay)
                    Camera.DoCameraShake(Camera.PerfectRiskyShotCameraShake);
                }
                else
                {
                    if (!IsReplay)
                    Camera.DoCameraShake(Camera.RiskyShotCameraShake);
                }
                PowerShotFX.StartParticles();
                if (GameScene.CurrentHole.IsTronLevel)
                {
                    TronPowerShotFX.StartParticles();
                }
                else if ((GameScene.CurrentHole.HasShaderBubbleCollisions || ShaderBubble.NumBubbles > 0) &&
                         ShaderBubble.IsPointInsideBubble(transform.position, 0f))
                {
                    TronPowerShotFX.StartParticles();
                }
            }
            else if (Camera.LastShotWasPerfect && Camera.LastInputStrengthRatio > 0.5f && CurrentSurface != null)
            {
                if (CurrentSurface.AllowsRiskyShot)
                {
                    if (!IsReplay)
                        Camera.DoCameraShake(Camera.PerfectNormalShotCameraShake);
                    PerfectNormalShotFX.StartParticles();
                }
                else
                {
                    PerfectWideShotFX.StartParticles();
                    if (!IsReplay)
                        Camera.DoCameraShake(Camera.PerfectWideShotCameraShake);
                }
            }
            else
            {
                if (!IsReplay)
                    Camera.DoCameraShake(Camera.HitBallCameraShake);
            }
        }

        _lastSyncedShotDataIndex = -1;

        _isRiskyShot = isRiskyShot;
        // Only live shots are written into LastShot; replays reuse the recorded data. In an online
        // game the replay flag follows fromReplay directly.
        if (!fromReplay)
        {
            LastShot.MakeShot(transform.position, velocity, strengthRatio, isRiskyShot, isPutting,
                _currentBlock != null ? _currentBlock.TileIndex : -1);
            _isReplay = false;
        }

        if (GameScene.InOnlineGame)
        {
            _isReplay = fromReplay;
        }
        _launchTime = Time.time;
        // With a fixed launch velocity (a warp launch) the launch point and history are left
        // alone, and ApplyVelocity is told not to cache the position, so a later reset returns to
        // the earlier launch point. A history entry is added only when the position differs from
        // the newest one.
        if (!PlayerCamera.Instance.HasFixedLaunchVelocity)
        {
            _launchPos = Transform.position;
            if (_launchPosHistory.Count == 0 || _launchPosHistory[_launchPosHistory.Count - 1].Pos != _launchPos)
            {
                _launchPosHistory.Add(new LaunchHistoryItem(_launchPos, _currentBlock, _currentSurfaceOnly, Player.NumShotsThisHole));
            }
        }
        _launchHeightForWind = _launchPos.y;
        _lastAttackerId = -1;
        _lastAttacker = null;
        _doneDash = false;
        ApplyVelocity(velocity,
            false, !PlayerCamera.Instance.HasFixedLaunchVelocity);
        if (_currentBlock != null)
        {
            var terrain = _currentBlock.GetComponentInParent<BlockyTerrain>();
            if (terrain != null)
            {
                var surface = terrain.TerrainConfig.GetSurfaceDataFromIndex(_currentBlock.TileIndex);
                if (surface != null)
                {
                    surface = SurfacePhysicsSwitcher.TryToMapSurface(surface);
                    // Sticky surfaces start the shot in kinematic stuck rolling with the launch
                    // velocity as the putting velocity.
                    if (surface.StickToSurface)
                    {
                        _wasStuckLastFrame = true;
                        _rigid.isKinematic = true;
                        _puttingVelocity = velocity;
                    }
                }
            }
            
            ParticleSystem shootFX = terrain.GetShootFxForSurface(_currentBlock.TileIndex);
            if (shootFX != null)
            {
                shootFX.transform.forward = velocity.normalized;
                shootFX.transform.position = Transform.position;
                shootFX.Play();
            }

            if (!isPutting && RainObject.RainInstance != null)
            {
                // The rain shoot effect is created once per ball and reused for later shots.
                if (_waterShootFX == null)
                {
                    _waterShootFX = Instantiate(WaterShootFX);
                }
                if (_waterShootFX != null)
                {
                    _waterShootFX.transform.forward = velocity.normalized;
                    _waterShootFX.transform.position = Transform.position;
                    _waterShootFX.Play();
                }
            }
        }

        if (!isRiskyShot)
        {
            PlayHitBallSound(velocity, strengthRatio, isPutting, isRiskyShot);
        }

        if (OnLaunched != null)
        {
            OnLaunched(this);
        }
    }

    /// <summary>
    /// Steps a drag-and-wind ballistic path without collisions and returns where it first descends
    /// through target.y, or the last point. The step is 1.5 / speed scaled by lerp(0.15, 1,
    /// strength): for example, speed 15 at full strength gives 0.1 seconds, and half strength gives
    /// 0.0575. Strength below 0.25 is scaled down further. Gravity weaker than −9.8 doubles the
    /// step count.
    /// </summary>
    public Vector3 SimulateLaunchNoCollisionsAndGetImpactPos(Vector3 initialPosition, Vector3 launchVelocity, Vector3 target,
        float gravityY, float strengthRatio, WindObject wind, bool drawGizmos, int overrideNumSteps = 0,
        float timeDeltaOverride = 0f, TrajectoryUpdateDelegate onUpdate = null)
    {
        Vector3 velocity = launchVelocity;
        Vector3 gravity = Physics.gravity;
        gravity.y = gravityY;
        int numSteps = overrideNumSteps > 0 ? overrideNumSteps : 60;
        int numGizmoSteps = 50;
        if (gravityY > -9.8f)
        {
            numGizmoSteps *= 2;
            numSteps *= 2;
        }

        float drag = GetComponent<Rigidbody>().drag;
        drag *= Camera.ArcDragScalar;
        float lowStrengthScalar = 1f;
        if (strengthRatio < 0.25f)
        {
            lowStrengthScalar = MathHelper.MapValueOntoRange(strengthRatio, 0.05f, 0.25f, 0.1f, 1f);
        }

        Vector3 pos = initialPosition;
        float speed = velocity.magnitude;
        float timeStep = speed != 0f ? 1.5f / speed : 0f;
        timeStep *= Mathf.Lerp(0.15f, 1f, strengthRatio) * lowStrengthScalar;
        if (timeDeltaOverride > 0f)
        {
            timeStep = timeDeltaOverride;
        }

        // The gravity term 0.5·g·t² is precomputed because the step is fixed, and velocity is
        // updated after each position step.
        Vector3 gravityOffset = new Vector3(0f, 0.5f * gravity.y * timeStep * timeStep, 0f);
        float dragFactor = Mathf.Clamp01(1f - drag * timeStep);
        Vector3 gravityStep = gravity * timeStep;
        Vector3 windStrength = wind != null ? wind.GetWindStrengthInEditor() : Vector3.zero;
        for (int i = 0; i < numSteps; i++)
        {
            if (wind != null)
            {
                float heightDelta = Mathf.Max(0f, pos.y - initialPosition.y);
                velocity += wind.GetResolvedWind(windStrength, heightDelta, timeStep);
            }

            Vector3 newPos = pos + velocity * timeStep + gravityOffset;
            if (drawGizmos && i < numGizmoSteps)
            {
                Gizmos.DrawLine(pos, newPos);
            }

            if (onUpdate != null)
            {
                onUpdate(pos, newPos, velocity);
            }

            // When a step crosses the target height while descending, the crossing is
            // interpolated: from y 2 to y 0 with target 0.5, t is 0.75.
            if (newPos.y < target.y && velocity.y < 0f)
            {
                float t = Mathf.InverseLerp(pos.y, newPos.y, target.y);
                return Vector3.Lerp(pos, newPos, t);
            }

            pos = newPos;
            velocity += gravityStep;
            velocity *= dragFactor;
        }

        return pos;
    }

    /// <summary>
    /// Aiming is allowed while the ball sleeps outside water, out-of-bounds, hole entry and a
    /// pending delayed shot, or whenever it is attached to a warp hole.
    /// </summary>
    public bool CanAim()
    {
        return (_rigid.IsSleeping() && !_inWater && !_outOfBounds && _hole == null && !WaitingForDelayedShot) || IsAttached;
    }

    /// <summary>
    /// Does nothing while the ball sits at the tee. On bubble holes, or with allowFullHistory,
    /// history is searched from newest for an entry whose block is inside the bubble or is not
    /// bubble-only. allowFullHistory also removes that entry and restores its shot count, so
    /// repeated calls step further back.
    /// </summary>
    public void ResetBallToLaunchPos(bool allowFullHistory = false)
    {
        if (_atTee) return;

        _isRiskyShot = false;
        _atRest = true;
        _collider.enabled = true;
        _rigid.WakeUp();
        if (GameScene.CurrentHole.HasShaderBubbleCollisions || allowFullHistory)
        {
            for (int i = _launchPosHistory.Count - 1; i >= 0; i--)
            {
                var item = _launchPosHistory[i];
                if (item.Block != null)
                {
                    bool validPos = ShaderBubble.IsPointInsideBubble(item.Pos, 0f);
                    if (!validPos && item.Block.GetComponentInParent<ShaderBubbleCollidable>() == null)
                    {
                        validPos = true;
                    }
                    if (!validPos) continue;
                }

                _launchPos = item.Pos;
                _lastBlock = item.Block;
                _lastSurfaceOnly = item.Surface;
                if (allowFullHistory)
                {
                    _launchPosHistory.RemoveAt(i);
                    StopAllCoroutines();
                    GameScene.CurrentPlayer.NumShotsThisHole = item.NumShots;
                }
                break;
            }

            // Colliders made non-colliding while outside the bubble get their original layers and
            // collisions back before the ball is placed.
            foreach (var collider in _ignoredColliders)
            {
                var col = collider.Key;
                if (col != null)
                {
                    col.gameObject.layer = collider.Value;
                    Physics.IgnoreCollision(Collider, col, false);
                }
            }
            _ignoredColliders.Clear();
        }

        transform.parent = null;
        // The ball is frozen kinematic and asleep at the launch point with the last launch
        // surface. A moving block reparents it at its stored local position.
        Transform.position = _launchPos;
        UpdateFakeShadow();
        _rigid.velocity = Vector3.zero;
        _rigid.isKinematic = true;
        _rigid.useGravity = false;
        _inWater = false;
        _outOfBounds = false;
        _currentBlock = _lastBlock;
        _currentSurfaceOnly = _lastSurfaceOnly;
        _wasStuckLastFrame = false;
        _velocity = _puttingVelocity = Vector3.zero;
        _rigid.Sleep();
        WaitingForDelayedShot = false;
        PlayerCamera.Instance.AllowMovingCamera = true;
        _attachedTransform = null;
        PlayerCamera.Instance.HasFixedLaunchVelocity = false;

        Vector3 graphicsOffset = Vector3.zero;
        if (_currentBlock != null)
        {
            var movingBlock = _currentBlock.gameObject.GetComponent<MovingBlock>();
            if (movingBlock != null)
            {
                Transform.SetParent(movingBlock.transform);
                Transform.localPosition = _movingBlockLocalPos;
            }

            var terrain = _currentBlock.GetComponentInParent<BlockyTerrain>();
            if (terrain != null && !_isSimulating)
            {
                var tile = terrain.TerrainConfig.TerrainTiles[_currentBlock.TileIndex];
                if (tile != null && tile.GraphicsHeightOffset != 0f)
                {
                    graphicsOffset.y = tile.GetHeightOffset(transform.position) * HeightOffsetAdjustScalar;
                }
            }
        }

        Renderer.transform.position = NonHighlightedBall.transform.position = transform.position + graphicsOffset;
        CancelExplodeFuse();
        UpdateFlagVisibility();
    }

    /// <summary>
    /// Stopping coroutines only for water or out-of-bounds keeps a sinking or respawn coroutine
    /// from later pulling the ball back to its launch point.
    /// </summary>
    public void ResetBallToPos(Vector3 pos, TerrainBlock block, SurfaceData surface)
    {
        if (_inWater || _outOfBounds)
        {
            StopAllCoroutines();
        }

        _isRiskyShot = false;
        _atRest = true;
        _collider.enabled = true;
        _rigid.WakeUp();
        Transform.position = pos;
        UpdateFakeShadow();
        // NonHighlightedBall is matched to the renderer's current position; the renderer itself is
        // not moved here.
        NonHighlightedBall.transform.position = Renderer.transform.position;
        _rigid.velocity = Vector3.zero;
        _rigid.isKinematic = true;
        _rigid.useGravity = false;
        _inWater = false;
        _outOfBounds = false;
        _currentBlock = block;
        _currentSurfaceOnly = surface;
        _wasStuckLastFrame = false;
        _velocity = _puttingVelocity = Vector3.zero;
        _rigid.Sleep();
        WaitingForDelayedShot = false;
        if (_currentBlock != null)
        {
            var movingBlock = _currentBlock.gameObject.GetComponent<MovingBlock>();
            if (movingBlock != null)
            {
                Transform.SetParent(movingBlock.transform);
                Transform.localPosition = _movingBlockLocalPos;
            }
        }
        CancelExplodeFuse();
        UpdateFlagVisibility();
    }

    private void UpdateFlagVisibility()
    {
    }

    /// <summary>
    /// Teleports and freezes the ball and clears any hole state. _forceRest makes a running water
    /// sink end without its usual reset to the launch point.
    /// </summary>
    public void MovePosition(Vector3 newPos)
    {
        Transform.position = newPos;
        UpdateFakeShadow();
        _collider.enabled = true;
        _rigid.velocity = Vector3.zero;
        _rigid.isKinematic = true;
        _rigid.useGravity = false;
        _inWater = false;
        _outOfBounds = false;
        _currentBlock = _lastBlock;
        _isRiskyShot = false;
        _currentSurfaceOnly = _lastSurfaceOnly;
        _wasStuckLastFrame = false;
        _velocity = _puttingVelocity = Vector3.zero;
        _rigid.Sleep();
        _forceRest = true;
        _gotHole = false;
        _hole = null;
        _atRest = true;
    }

    /// <summary>
    /// Clears hole state so Update stops sinking the ball, moves the camera and clears the trail
    /// before the coroutine launches.
    /// </summary>
    public void ReactivateBall(Vector3 velocity, float launchDelay, bool blendCamera)
    {
        _gotHole = false;
        _hole = null;
        _atRest = false;
        if (Camera != null)
        {
            Camera.ForceMoveToBall(blendCamera);
        }
        Trail.ResetTrail();
        StartCoroutine(ReactivateBallWithDelay(velocity, launchDelay));
    }

    /// <summary>
    /// Holds the ball still and kinematic every frame of the delay, then applies the velocity.
    /// cacheLaunchPos is false, so warp launches never replace the player's launch point.
    /// </summary>
    private IEnumerator ReactivateBallWithDelay(Vector3 velocity, float launchDelay)
    {
        ApplyVelocity(Vector3.zero, false, false);
        if (launchDelay > 0f)
        {
            GameTimer timer = new GameTimer(launchDelay);
            while (!timer.Expired)
            {
                ApplyVelocity(Vector3.zero, false, false);
                _rigid.isKinematic = true;
                _rigid.useGravity = false;
                yield return null;
            }
        }
        ApplyVelocity(velocity, false, false);
    }

    public void OverrideCurrentBlock(TerrainBlock block)
    {
        _currentBlock = block;
        _currentSurfaceOnly = null;
    }

    public void SetReplayShotData(MatchData.ShotData shotData)
    {
        LastShot = shotData;
    }

    /// <summary>
    /// Undoes a running intro fall animation, as OnBeginAiming does, and detaches the ball from any
    /// moving block.
    /// </summary>
    private void OnResetMap()
    {
        if (_playingFallAnim)
        {
            Animator.Rebind();
            Animator.enabled = false;
            Camera.OnInitialCameraFinished -= OnInitialCameraFinished;
            Camera.OnBeginAiming -= OnBeginAiming;
            Renderer.enabled = ReflectedBall.enabled = true;
            _playingFallAnim = false;
            Renderer.transform.localPosition = Vector3.zero;
        }

        if (transform.parent != null)
        {
            transform.parent = null;
        }
    }

    /// <summary>
    /// Full reset for a new hole or terrain. It stops coroutines, restores tree collisions, clears
    /// hole, replay, battle and history state, and snaps the ball to the Floor found by a ray from
    /// 10 above over 100 units. Without a floor the ball is left dynamic to fall.
    /// </summary>
    public void Reset()
    {
        StopAllCoroutines();
        if (_ignoringTreeHits)
        {
            _ignoringTreeHits = false;
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Ball"),
                LayerMask.NameToLayer("Tree"), false);
        }

        WaitingForDelayedShot = false;
        _attachedTransform = null;
        _launchFromHole = false;
        PlayerCamera.Instance.AllowMovingCamera = true;
        PlayerCamera.Instance.HasFixedLaunchVelocity = false;
        _isRiskyShot = false;
        _lastAttackerId = -1;
        _lastAttacker = null;
        BombCooldownTimer = new GameTimer(GameData.Instance.BombCooldownTime);
        _atRest = true;
        _atTee = true;
        _hole = null;
        _wantedHole = null;
        _gotHole = false;
        _isReplay = false;
        Dead = false;
        NumKills = 0;
        _launchPosHistory.Clear();

        int floorLayerMask = MiscHelper.GetLayerMask("Floor");
        RaycastHit groundHit;
        if (Physics.Raycast(new Ray(Transform.position + new Vector3(0f, 10f, 0f), Vector3.down), out groundHit, 100f, floorLayerMask))
        {
            _rigid.Sleep();
            _rigid.isKinematic = true;
            _rigid.useGravity = false;
            Transform.position = groundHit.point + new Vector3(0f, _collider.radius * Transform.localScale.y, 0f);
            UpdateFakeShadow();
            _lastBlock = _currentBlock = groundHit.collider.GetComponentInParent<TerrainBlock>();
            _lastSurfaceOnly = _currentSurfaceOnly = null;
        }
        else
        {
            _rigid.isKinematic = false;
            _rigid.useGravity = true;
            _currentBlock = null;
            _currentSurfaceOnly = null;
        }

        _rigid.velocity = Vector3.zero;
        _collider.enabled = true;
        _wasStuckLastFrame = false;
        _puttingVelocity = Vector3.zero;
        _inWater = false;
        _outOfBounds = false;
        _lastBlock = null;
        _lastSurfaceOnly = null;
        NonHighlightedBall.gameObject.SetActive(false);
        if (!_playingFallAnim)
        {
            Renderer.enabled = true;
        }
        UpdateFlagVisibility();
    }

    public bool IsOutOfBounds()
    {
        return _outOfBounds || _inWater;
    }

    /// <summary>
    /// True only for holes with a WarpPoint.
    /// </summary>
    public bool InHole()
    {
        return _hole != null && _hole.WarpPoint != null;
    }

    /// <summary>
    /// Flies straight at the lock-on target at GrappleSpeed.
    /// </summary>
    private void GrappleToTarget()
    {
        Vector3 targetPos = Camera.LockOnTarget.transform.position;
        ApplyVelocity((targetPos - transform.position).normalized * GrappleSpeed);
    }

    /// <summary>
    /// Dashes along the camera's flat forward direction at DashSpeed. Online the effect RPC reaches
    /// every client, including this one; offline it is called directly.
    /// </summary>
    private void Dash()
    {
        Vector3 dashDir = Camera.CameraObj.transform.forward;
        dashDir.y = 0f;
        dashDir.Normalize();
        ApplyVelocity(dashDir * DashSpeed);
        _doneDash = true;
        if (GameScene.InOnlineGame)
        {
            _photonView.RPC("NetDash", RpcTarget.All, transform.position, dashDir);
        }
        else
        {
            NetDash(transform.position, dashDir);
        }
    }

    [PunRPC]
    private void NetDash(Vector3 forward, Vector3 dir)
    {
        DashFX.transform.forward = forward;
        DashFX.transform.position = transform.position;
        DashFX.StartParticles();
        StartCoroutine(UpdateDashFX());
    }

    /// <summary>
    /// Keeps the effect on the ball until it deactivates, facing the direction of travel only while
    /// speed exceeds half DashSpeed (7.5 with the defaults).
    /// </summary>
    private IEnumerator UpdateDashFX()
    {
        while (DashFX.gameObject.activeSelf)
        {
            DashFX.transform.position = transform.position;
            if (_velocity.magnitude > DashSpeed * 0.5f)
            {
                DashFX.transform.forward = _velocity.normalized;
            }
            yield return null;
        }
    }

    /// <summary>
    /// The arrow is shown only on other players' balls. Its length is the aim magnitude times
    /// AimArrowScalar: magnitude 2 gives a z scale of 6 with the default 3.
    /// </summary>
    public void UpdateAimDir(Vector3 aimDir, bool isAiming)
    {
        AimDir = aimDir;
        if (isAiming != _isAiming)
        {
            _isAiming = isAiming;
            AimArrow.SetActive(_isAiming && !_player.IsLocal);
        }

        if (_isAiming && aimDir.sqrMagnitude > 0f)
        {
            AimArrow.transform.forward = AimDir.normalized;
            AimArrow.transform.localScale = new Vector3(1f, 1f, AimDir.magnitude * AimArrowScalar);
        }
    }

    /// <summary>
    /// Reads must mirror the write order: aim direction, then the aiming flag.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            stream.SendNext(AimDir);
            stream.SendNext(_isAiming);
        }
        else
        {
            Vector3 aimDir = (Vector3)stream.ReceiveNext();
            bool isAiming = (bool)stream.ReceiveNext();
            UpdateAimDir(aimDir, isAiming);
        }
    }

    /// <summary>
    /// Credits the kill only for an index inside the player range, then marks this ball dead. Sent
    /// AllBuffered, so clients joining later also receive it.
    /// </summary>
    [PunRPC]
    private void NetDie(int killerId)
    {
        if (killerId >= 0 && killerId < GameScene.NumPlayers)
        {
            PlayerInfo killer = GameScene.Players[killerId];
            if (killer != null)
            {
                killer.Ball.NumKills++;
            }
        }

        Dead = true;
        if (GameScene.OnPlayerDead != null)
        {
            GameScene.OnPlayerDead(_player);
        }
    }

    private void Die(int killerId)
    {
        if (GameScene.InOnlineGame)
        {
            _photonView.RPC("NetDie", RpcTarget.AllBuffered, killerId);
        }
        else
        {
            NetDie(killerId);
        }
    }

    [PunRPC]
    private void NetEnterHole(bool skipAnims)
    {
        EnterHoleInternal(null, skipAnims);
    }

    /// <summary>
    /// The RPC path passes no hole, so each client takes the first non-secret hole it finds.
    /// skipAnims sets _gotHole, so Update does not run the sink animation.
    /// </summary>
    private void EnterHoleInternal(GolfHole hole, bool skipAnims)
    {
        _hole = hole;
        if (hole == null)
        {
            var holes = FindObjectsOfType<GolfHole>();
            foreach (var curHole in holes)
            {
                if (curHole.SecretHole == null)
                {
                    if (skipAnims)
                    {
                        _gotHole = true;
                    }
                    _hole = curHole;
                    break;
                }
            }
        }

        if (_hole != null)
        {
            FinishEnteringHole(_hole);
        }
    }

    /// <summary>
    /// Warp holes hand over to StayInHoleForWarp. Other holes play their entry and raise the win
    /// events unless the hole bypasses completion.
    /// </summary>
    private void FinishEnteringHole(GolfHole hole)
    {
        _atRest = true;
        if (hole != null && hole.WarpPoint != null)
        {
            StartCoroutine(StayInHoleForWarp(hole));
            return;
        }

        if (hole != null)
        {
            hole.PlayEnterAnim();
            hole.EnterEvent.Invoke();
        }

        if (hole == null || !hole.BypassHoleCompletion)
        {
            if (GameScene.OnHoleWon != null)
            {
                GameScene.OnHoleWon(this, _hole, null, null, true);
            }
            if (GameScene.OnHolePostWon != null)
            {
                GameScene.OnHolePostWon(_hole);
            }
        }
    }

    /// <summary>
    /// Cuts the warp hole's initial delay short on the next frame.
    /// </summary>
    public void LaunchFromHole()
    {
        _launchFromHole = true;
    }

    /// <summary>
    /// Waits for InitialDelay or LaunchFromHole. In stay-in mode the ball hovers at the warp point
    /// until a shot clears _atRest, with an offset of (sin 2t + cos 5t) × 0.1 that stays within
    /// ±0.2. The camera turns toward the launch direction at up to 360 degrees per second, plus 180
    /// when flipped.
    /// </summary>
    private IEnumerator StayInHoleForWarp(GolfHole hole)
    {
        if (hole.WarpHole != null)
        {
            hole.WarpHole.gameObject.SendMessage("BallEnterHole", this, SendMessageOptions.DontRequireReceiver);
        }

        GameTimer timer = new GameTimer(hole.WarpPoint.InitialDelay);
        while (!timer.Expired && !_launchFromHole)
        {
            yield return null;
        }
        _launchFromHole = false;

        Vector3 restOffset = new Vector3(0f, hole.WarpPoint.RestOffsetY, 0f);
        if (!hole.WarpPoint.StayInUntilShotTaken)
        {
            MasterAudio.PlaySoundAndForget(ShootFromWindHoleSound);
        }

        Vector3 launchVel = Vector3.zero;
        if (hole.WarpPoint.LaunchTarget != null)
        {
            _lastWarpPoint = hole.WarpPoint;
            launchVel = (hole.WarpPoint.LaunchTarget.position - hole.WarpPoint.transform.position).normalized * hole.WarpPoint.LaunchSpeed;
            if (hole.WarpPoint.StayInUntilShotTaken)
            {
                MovePosition(hole.WarpPoint.transform.position - restOffset);
                PlayerCamera.Instance.LookAtTarget(transform, true);
                PlayerCamera.Instance.AllowMovingCamera = !hole.IsMoving;
                _attachedTransform = hole.WarpHole.transform;
                PlayerCamera.Instance.HasFixedLaunchVelocity = true;
                PlayerCamera.Instance.FixedLaunchVelocity = launchVel;
                while (_atRest)
                {
                    MovePosition(hole.WarpPoint.transform.position - restOffset);
                    Vector3 hoverPos = Renderer.transform.position;
                    hoverPos.y = transform.position.y + (Mathf.Sin(GameTime.CurrentTime * 2f) + Mathf.Cos(GameTime.CurrentTime * 5f)) * 0.1f;
                    Renderer.transform.position = NonHighlightedBall.transform.position = hoverPos;

                    launchVel = (hole.WarpPoint.LaunchTarget.position - hole.WarpPoint.transform.position).normalized * hole.WarpPoint.LaunchSpeed;
                    PlayerCamera.Instance.FixedLaunchVelocity = launchVel;

                    Vector3 flatLaunchDir = launchVel;
                    flatLaunchDir.y = 0f;
                    flatLaunchDir.Normalize();
                    Quaternion launchRot = Quaternion.LookRotation(flatLaunchDir);
                    Vector3 camAngles = PlayerCamera.Instance.transform.eulerAngles;
                    if (PlayerCamera.Instance.CameraFlipped)
                    {
                        launchRot *= Quaternion.Euler(0f, 180f, 0f);
                    }
                    camAngles.y = Mathf.MoveTowardsAngle(camAngles.y, launchRot.eulerAngles.y, 360f * TimeHelper.GameTime.DeltaTime);
                    PlayerCamera.Instance.transform.eulerAngles = camAngles;
                    _lastWarpPointTime = GameTime.CurrentTime;
                    yield return null;
                }

                _lastWarpPointTime = GameTime.CurrentTime;
                _attachedTransform = null;
                PlayerCamera.Instance.AllowMovingCamera = true;
            }
        }

        // The fade callback moves the ball to the warp point and launches it; the loop below waits
        // until that callback has run.
        Color fadeColour = hole.WarpWithFade ? Color.black : new Color(0f, 0f, 0f, 0f);
        float fadeTime = hole.WarpWithFade ? 0.5f : 0f;
        bool startedWarp = false;
        if (fadeTime > 0f || !hole.WarpPoint.StayInUntilShotTaken)
        {
            GameUI.Instance.FadeUpAndDownWithColour(() =>
            {
                MovePosition(hole.WarpPoint.transform.position + new Vector3(0f, hole.WarpPoint.LaunchOffsetY, 0f) - restOffset);
                transform.rotation = hole.WarpPoint.transform.rotation;
                startedWarp = true;
                ReactivateBall(launchVel, hole.WarpPoint.LaunchDelay, !hole.WarpWithFade);
            }, fadeTime, 0f, 0.3f, fadeColour);
        }

        while (!startedWarp)
        {
            yield return null;
        }

        if (hole.WarpPoint.StayInUntilShotTaken)
        {
            MasterAudio.PlaySoundAndForget(ShootFromWindHoleSound);
        }

        // After the launch, the ball is held at the warp point for LaunchDelay, reusing the
        // earlier timer.
        if (hole.WarpPoint.LaunchDelay > 0f)
        {
            timer.Start(hole.WarpPoint.LaunchDelay);
            while (!timer.Expired)
            {
                MovePosition(hole.WarpPoint.transform.position - restOffset);
                yield return null;
            }
        }
    }

    /// <summary>
    /// Online, only skipAnims is sent and every client resolves the hole itself; offline the given
    /// hole is used.
    /// </summary>
    public void EnterHole(GolfHole hole, bool skipAnims)
    {
        if (GameScene.InOnlineGame)
        {
            _photonView.RPC("NetEnterHole", RpcTarget.AllBuffered, skipAnims);
        }
        else
        {
            EnterHoleInternal(hole, skipAnims);
        }
    }

    [PunRPC]
    private void NetStartExplodeFuse()
    {
        _explodeFuseCoroutine = StartCoroutine(DoExplodeFuse());
    }

    private void StartExplodeFuse()
    {
        if (GameScene.InOnlineGame)
            _photonView.RPC("NetStartExplodeFuse", RpcTarget.All);
        else
            NetStartExplodeFuse();
    }

    [PunRPC]
    private void NetExplode(Vector3 pos)
    {
        Instantiate(GameData.Instance.ShockwavePrefab, pos, Quaternion.identity).Explode(_player);
    }

    private void Explode()
    {
        if (GameScene.InOnlineGame)
            _photonView.RPC("NetExplode", RpcTarget.All, transform.position);
        else
            NetExplode(transform.position);
    }

    /// <summary>
    /// Only the owner's ball applies the force, added to its current velocity under ApplyVelocity's
    /// speed cap. The attacker is kept for death credit, with an out-of-range id stored as -1.
    /// </summary>
    [PunRPC]
    private void NetApplyForce(Vector3 speed, int attackerId)
    {
        if (_player.IsLocal)
        {
            bool knownAttacker = attackerId >= 0 && attackerId < GameScene.NumPlayers;
            _lastAttackerId = knownAttacker ? attackerId : -1;
            _lastAttacker = knownAttacker ? GameScene.Players[attackerId] : null;
            ApplyVelocity(speed, true);
        }
    }

    public void ApplyForce(Vector3 speed, int attackerId)
    {
        if (GameScene.InOnlineGame)
        {
            _photonView.RPC("NetApplyForce", RpcTarget.AllBuffered, speed, attackerId);
        }
        else
        {
            NetApplyForce(speed, attackerId);
        }
    }

    /// <summary>
    /// The first intro bounce plays at full volume, later ones at 0.3.
    /// </summary>
    public void PlayIntroBounceSound(int bounceNum)
    {
        MasterAudio.PlaySound3DAtTransformAndForget(BounceSound, transform, bounceNum == 0 ? 1f : 0.3f);
    }

    public delegate void TrajectoryUpdateDelegate (Vector3 oldPos, Vector3 newPos, Vector3 vel);
    public static OnLaunchedDelegate OnLaunched;
    public delegate void OnLaunchedDelegate(GolfBall ball);
    public static OnOutOfBoundsDelegate OnOutOfBounds;
    public delegate void OnOutOfBoundsDelegate(GolfBall ball);

    public static Action OnDeath;
    public Renderer Renderer;
    public Renderer ReflectedBall;
    public Renderer NonHighlightedBall;
    public Transform FakeShadow;
    public SphereCollider Collider;
    public Animator Animator;

    /// <summary>
    /// Key mode flag: true while the ball is moved by hand in kinematic stuck rolling instead of by
    /// Rigidbody physics.
    /// </summary>
    private bool _wasStuckLastFrame;
    private bool _movingOnGround;
    private float _normalDrag;
    private float _timeAtRestSpeed;
    private float _timeAtStop;
    private Vector3 _dirToHole;
    private bool _gotHole;
    private float _lastTimeEnteringHole;
    private bool _forceRest;
    
    /// <summary>
    /// Cached in Awake and used in place of the transform property by most of the physics code.
    /// </summary>
    [NonSerialized] public Transform Transform;
    /// <summary>
    /// True after Reset until the first ApplyVelocity. ResetBallToLaunchPos does nothing while it
    /// is set, and it ends the water sink loop early.
    /// </summary>
    private bool _atTee = true;
    private bool _atRest = true;
    private SoundGroupVariation _ballRollSound;
    private bool _waitingForHit = false;

    /// <summary>
    /// Shot record for the current shot: written by Launch and the sampling methods, and read back
    /// by replays and RetakeLastShot.
    /// </summary>
    public MatchData.ShotData LastShot = new MatchData.ShotData();
    private bool _isReplay = false;
    private Vector3 _movingBlockLocalPos;
    public float AimArrowScalar = 3f;
    public TextMeshPro NameTag;
    public ManualTrail Trail;
    public GameObject FakeFallingTrail;
    private bool _isAiming;
    public GameObject AimArrow;
    private bool _isRiskyShot = false;
    private bool _doneDash;

    public ParticleGroup DashFX;
    public float GrappleSpeed = 20f;
    public float DashSpeed = 15f;

    public ParticleGroup PowerShotFX;
    public ParticleGroup PerfectPowerShotFX;
    public ParticleGroup PerfectNormalShotFX;
    public ParticleGroup PerfectWideShotFX;
    public ParticleGroup TronPowerShotFX;
    public ParticleGroup TronEnterFX;
    [SoundGroup] 
    public string InTronSound;
    private SoundGroupVariation _tronLoopSound;
    [SoundGroup] 
    public string EnterTronSound;
    [SoundGroup] 
    public string ExitTronSound;

    public GameTimer BombCooldownTimer;

    public float FuseStartDelay = 0.3f;
    public float FuseEndDelay = 0.05f;

    private float _lastTimeWindApplied;
    /// <summary>
    /// Frames the body has been awake; IsResting treats at most 1 as resting, and launches set it
    /// to 10.
    /// </summary>
    private int _numFramesNotSleeping;

    public ParticleSystem ExplodeFX;

    private Transform _attachedTransform;
    /// <summary>
    /// Height offset the renderer eases toward in Update, taken from the tile under the rolling
    /// ball.
    /// </summary>
    private float _targetGraphicsOffset;
    private bool _insideBubble;

    public ParticleSystem WaterShootFX;
    private ParticleSystem _waterShootFX;

    private int _lastAttackerId;
    private PlayerInfo _lastAttacker;
    
    private bool _playingFallAnim;

    private Coroutine _explodeFuseCoroutine;

    [Range(0f, 1f)]
    public float PassThroughEnergyLoss;

    /// <summary>
    /// Seconds between recorded shot samples, for both recording and replay.
    /// </summary>
    private const float TIME_PER_UPDATE = 0.4f;

    /// <summary>
    /// Snapshot of one launch: position, block, physics-material surface and the shot count to
    /// restore when stepping back to it.
    /// </summary>
    private class LaunchHistoryItem
    {
        public Vector3 Pos;
        public TerrainBlock Block;
        public SurfaceData Surface;
        public int NumShots;

        public LaunchHistoryItem(Vector3 pos, TerrainBlock block, SurfaceData surface, int numShots)
        {
            Pos = pos;
            Block = block;
            Surface = surface;
            NumShots = numShots;
        }
    }
}

/*
 * Runs a per-player golf camera and all of its shot aiming. The rig works as an orbit: this
 * transform pivots at a look target, and CameraHolder sits at a local offset whose length is the
 * camera distance. Awake and Start set up post-processing, detach helper objects from the rig, and
 * then either play an intro spline or cut camera or end the intro at once. OnUpdate runs every
 * frame. It reads mouse, touch and stick input, flies the view back to the ball after a delay,
 * turns a pull-back ratio into shot strength, direction and sway, predicts the flight with
 * UpdateTrajectory or PredictPutt, and launches the ball on release. The look-behind flip is kept
 * by taking 180 degrees of yaw off at the start of OnUpdate and adding it back at the end, so all
 * the work in between sees the unflipped facing. The intro-spline and cut-camera coroutines set
 * _inCameraSpline so OnUpdate returns early while they run, and OnResetMap returns every piece of
 * aiming state to idle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityStandardAssets.ImageEffects;
using System;
using Rewired;
using LlockhamIndustries.Decals;
using System.Globalization;
using Kino;
using DarkTonic.MasterAudio;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.PostProcessing;
using UnityEngine.EventSystems;
using Peltelix.Core;

public class PlayerCamera : GameObjectExt
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only if it still refers to this object, so with
    /// several cameras it holds whichever one woke last.
    /// </summary>
    public static PlayerCamera Instance { get; private set; }

    /// <summary>
    /// Raised with true when an aim begins, and with false when the aim ends or the map resets.
    /// </summary>
    public static PlayerCamera.OnCameraFlipStatusChangedDelegate OnCameraFlipStatusChanged;

    /// <summary>
    /// Invoked through EndCameraIntro, and directly by OnResetMap when a running intro spline is
    /// cut short.
    /// </summary>
    public System.Action OnInitialCameraFinished;
    public System.Action OnBeginAiming;

    /// <summary>
    /// Stick input moves a virtual cursor by this share of screen size per frame, in percent. At
    /// full deflection, strength 1, sensitivity 100 and a 1920-pixel-wide screen, that is 19.2
    /// pixels per frame.
    /// </summary>
    public float PadLookStrengthX = 1;
    public float PadLookStrengthY = 1;
    public float PadAimStrengthX = 1;

    /// <summary>
    /// Base speed for stick panning of the look target in UpdatePan, before distance and direction
    /// scaling.
    /// </summary>
    public float PanSpeed = 5;
    public float UpDownSpeed = 2.5f;
    /// <summary>
    /// Caps how far UpDown movement can lift the look target above the ball.
    /// </summary>
    public float MaxMoveHeightAboveBall = 40;
    public float ZoomSpeed = 20;
    /// <summary>
    /// Rate per second at which the integrated pad pull-back moves, shaped by PadAimBlendCurve.
    /// </summary>
    [Tooltip("For vertical aim")]
    public float PadAimBlendRate = 1f;
    public float KeyboardAimBlendRate = 5;
    /// <summary>
    /// Rates, in axis units per second, at which the joystick horizontal axis eases toward its new
    /// value. The Flip rates apply when the stick changes sign, so a reversal can be quicker than a
    /// steady push.
    /// </summary>
    public float ControllerHorizAimBlendRate = 1;
    public float ControllerSwitchHorizAimBlendRate = 1.2f;
    public float ControllerFlipHorizAimBlendRate = 2;
    public float ControllerHorizLookBlendRate = 3;
    public float ControllerSwitchHorizLookBlendRate = 1.5f;
    public float ControllerFlipHorizLookBlendRate = 6;

    /// <summary>
    /// Lowest non-zero shot strength: a pull-back ratio in (0, 1] maps onto [0.15, 1].
    /// UpdateTrajectory also uses it to scale its time step.
    /// </summary>
    public const float MIN_SHOOT_STRENGTH = 0.15f;

    public GolfBall Ball;

    /// <summary>
    /// Child of this transform. Its local position is the orbit offset: x is a lateral shift, and
    /// the length of the y/z part is the camera distance.
    /// </summary>
    public Transform CameraHolder;
    public Camera CameraObj;

    public AnimationCurve PadAimBlendCurve;

    /// <summary>
    /// Response curves for the absolute horizontal stick value. The sign is put back and negated
    /// afterwards, and the static flag picks the sharper curve.
    /// </summary>
    public AnimationCurve ControllerAxisCurve;
    public AnimationCurve ControllerAxisCurveSharper;
    public static bool UseSharperControllerAxisCurve = false;

    public bool UseFullAreaForRiskyShots;

    /// <summary>
    /// Line renderers for the flight prediction and the simulated bounce path. Start detaches both
    /// from the rig.
    /// </summary>
    public LineRenderer PredictionArc;
    public LineRenderer BounceArc;

    public Projector ImpactProjector;

    public GameObject ImpactTreesProjector;

    public ProjectionRenderer ImpactCircle;
    public FakeAimingCircle WaterImpactCircle;

    public Light DarkWorldImpactLight;

    public ProjectionRenderer PerfectRiskyProjector;

    /// <summary>
    /// Set to ImpactCircle's object in Start. Whether it is active decides when the FAKE_DECALS
    /// shader keyword is turned on or off.
    /// </summary>
    private GameObject _impactProjectorObj;

    public bool MatchCameraToFogColour = true;

    public GlobalFog Fog;
    public SkyboxFog SkyboxFog;

    [Tooltip("x=time, y = alpha")]
    public AnimationCurve PowerShotFadeCurve;

    public Projector ArcLineShadowProjector;

    public ProjectionRenderer NewArcLineShadowProjector;

    public AnimationCurve ArcLineShadowScalePerSourceScale;

    public Projector TouchProjector;

    public Light DarkWorldLight;

    public AimingColourSettings AimingColours;

    /// <summary>
    /// Camera distances. Near/Far pairs are interpolated by the pull-back ratio: swinging and
    /// putting while aiming, Near/Far for plain views.
    /// </summary>
    public float NearHeight = 15;
    public float FarHeight = 25;

    public float NearHeightSwinging = 10;
    public float FarHeightSwinging = 50;
    public float FarHeightSwingingDarkMode = 45;

    public float NearHeightPutting = 7;
    public float FarHeightPutting = 25;

    /// <summary>
    /// Default resting distance from the look target. Zoom keeps the current value between
    /// NearHeight and MaxIdleHeight, allowing a short stretch beyond those.
    /// </summary>
    public float IdleHeight = 45;
    public float MaxIdleHeight = 60;

    /// <summary>
    /// Pitch targets while aiming, interpolated by pull-back. Manual pitch is clamped between
    /// MinPitch and MaxPitch.
    /// </summary>
    public float NearPitch = 45;
    public float FarPitch = 45;
    public float FarPitchDarkMode = 50;
    public float MinPitch = 15;
    public float MaxPitch = 80;

    /// <summary>
    /// UpdateDOF maps focus distance from [FocalLengthMinDist, FocalLengthMaxDist] onto one
    /// focal-length range at MinPitch and another at MaxPitch, then blends between them by the
    /// current pitch.
    /// </summary>
    public float DofFocalLengthAtMinPitchMinDist = 30;
    public float DofFocalLengthAtMaxPitchMinDist = 70;
    public float DofFocalLengthAtMinPitchMaxDist = 50;
    public float DofFocalLengthAtMaxPitchMaxDist = 150;
    public float DofFocalLengthScalarWhenAiming = 0.5f;
    public float DofFocalDistanceScalar = 0.8f;
    public float FocalLengthMinDist = 1;
    public float FocalLengthMaxDist = 25;
    public float DofAperture = 1.8f;


    /// <summary>
    /// Full lateral shift of the camera while aiming, reached at full pull-back. It is not applied
    /// while the view is flipped.
    /// </summary>
    public float AimArcOffset = -5;
    public float AimOffsetScalar = -1000;

    /// <summary>
    /// Centred share of screen width the pointer may use while aiming. At 0.9 the aim cancels once
    /// the pointer is more than 0.45 of the width from the centre.
    /// </summary>
    public float EdgeAimScreenRatio = 0.9f;

    /// <summary>
    /// Scales the pull-back inaccuracy into the size of the impact circle.
    /// </summary>
    public float BallEndInaccuracy = 3;
    public float PredictionFXScaleMin = 2;
    public float ImpactFXScaleMin = 2;

    /// <summary>
    /// The dark-world impact light's range follows the impact circle's scale (never below the min
    /// scalar). Its intensity maps from that range onto the two intensity values.
    /// </summary>
    public float DarkWorldImpactLightIntensityAtMinRange = 6;
    public float DarkWorldImpactLightIntensityAtMaxRange = 3;
    public float DarkWorldImpactLightIntensityMinRange = 3;
    public float DarkWorldImpactLightIntensityMaxRange = 6;
    public float DarkWorldImpactLightScalar = 1.1f;
    public float DarkWorldImpactLightMinScalar = 2.5f;

    /// <summary>
    /// Horizontal launch-to-impact distance is multiplied by this to size the arc shadow.
    /// </summary>
    public float ArcLineShadowRatio = 0.5f;

    /// <summary>
    /// Local scale of the new shadow projector as authored, captured in Start so per-shot scaling
    /// always starts from it.
    /// </summary>
    Vector3 _arcLineShadowProjectorBaseScale = Vector3.one;

    /// <summary>
    /// Bottom share of the pull-back range that counts as the power-shot zone. Screens under 3
    /// inches tall use the phone value.
    /// </summary>
    public float BottomScreenEdgeMargin = 0.45f;
    public float BottomScreenEdgeMarginPhones = 0.55f;
    /// <summary>
    /// Pull-back ratio above which an aim cancels. The ratio form is used when the screen reports
    /// no DPI; otherwise a physical distance in inches is used.
    /// </summary>
    public float BottomScreenCancelRatio = 0.92f;
    public float BottomScreenCancelInches = 0.4f;
    public float BottomScreenCancelInchesPowerShot = 0.2f;

    /// <summary>
    /// Stick panning uses full speed within the min distance of the ball. Past the max distance,
    /// movement away from the ball is slowed.
    /// </summary>
    public float MinCameraMoveOffset = 20;
    public float MaxCameraMoveOffset = 25;
    /// <summary>
    /// Degrees of yaw reached when the pointer is at full sideways deflection in mouse aiming.
    /// </summary>
    public float AimAmountAtEdges = 179;

    [Tooltip("0-1: strength of rotation based on diff to center of screen")]
    public AnimationCurve AimAmountCurve;
    [Tooltip("0-1: strength of rotation based on diff to center of screen")]
    public AnimationCurve AimAmountCurvePortrait;

    [Tooltip("0-1: strength of pull back based on source ratio")]
    public AnimationCurve PullBackCurve;
    /// <summary>
    /// When set, moving the pointer upward also counts as pull-back, because the absolute vertical
    /// offset is used.
    /// </summary>
    public bool CanPullUpToAim;

    public float AimTimeBeforeCurveReset = 1; //How long aiming has to be stationary before curve is reset

    /// <summary>
    /// Starting at 999 keeps the post-shot fade, which only runs while this is under 5, idle until
    /// the first shot resets it to 0.
    /// </summary>
    float _timeSinceShot = 999; //The time since a shot was taken

    /// <summary>
    /// Last pointer or virtual-cursor position. Drag deltas and stick cursor movement are measured
    /// from it.
    /// </summary>
    Vector3 _lastTouch;

    /// <summary>
    /// Rotation speed in degrees per second: x for pitch, y for yaw. It decays each frame after
    /// input stops.
    /// </summary>
    Vector2 _rotateSpeed = Vector2.zero;

    /// <summary>
    /// Rig angles when the current aim began. Mouse aiming sets yaw as this base plus an offset.
    /// </summary>
    Vector3 _startAimAngle = Vector3.zero;

    Vector3 _lastAimTouch;

    /// <summary>
    /// Horizontal pointer position as a 0–1 screen ratio. _startTouch feeds the lateral camera
    /// shift. _startTouchForAim is the reference for mouse yaw and moves when the pointer rests.
    /// </summary>
    float _startTouch = 0.5f;
    float _startTouchForAim = 0.5f;
    float _timeAimIsStuck;
    float _lastAimAmount;

    bool _draggingCamera;
    bool _aimingBall;
    bool _wasAiming;
    bool _hasAimedEnough;

    /// <summary>
    /// _usingSticks tracks this frame's stick input and _hasUsedSticks the current aim.
    /// _inToggleAimMode is set when the aim was started by the Shoot button instead of a press on
    /// the ball.
    /// </summary>
    bool _usingSticks;
    bool _hasUsedSticks;
    bool _inToggleAimMode = false;

    bool _blendingFromTouch = false;

    /// <summary>
    /// Start and every FOV change event overwrite MaxFOV from the player's setting.
    /// </summary>
    public float MaxFOV = 70;
    public float MinFOV = 40;
    public float FocusFOVRatio = 0.6f;
    public float HoldBreathFOVRatio = 0.8f;
    /// <summary>
    /// Set to a value other than -1 to replace the computed FOV.
    /// </summary>
    [System.NonSerialized]
    public float OverrideFOV = -1;
    /// <summary>
    /// 0 while the ball rests, moving to 1 at one unit per second while it is in play. It eases the
    /// FOV from MaxFOV to FocusFOV.
    /// </summary>
    float _focusInterp = 0;

    /// <summary>
    /// How far the pivot moves from the ball toward the predicted landing spot while aiming, as a
    /// share of that distance times the strength ratio.
    /// </summary>
    public float MaxCameraFocusRatio = 0.55f;
    public float MaxCameraFocusRatioDarkMode = 0.65f;
    public float MinCameraFocusRatio = 0.55f;
    public float PowerShotCameraFocusRatio = 0.45f;
    public float PowerShotCameraFocusRatioDarkMode = 0.6f;
    public float PuttingCameraFocusRatio = 0.4f;

    /// <summary>
    /// While holding breath, the focus ratio is pulled this share of the way toward 1.
    /// </summary>
    public float HoldBreathFocusRatio = 0.7f; 
  
    /// <summary>
    /// Multiplier on the focus ratio when the view is flipped behind. Putting uses its own fixed
    /// ratio instead.
    /// </summary>
    public float FlipCameraFocusRatio = 1.7f;
    public float FlipPuttingFocusRatio = 1.0f;

    /// <summary>
    /// Camera distance when a height blend started. The blend eases from it to the new target
    /// distance.
    /// </summary>
    private float _initCameraDist = 0;

    /// <summary>
    /// When true, the next frame jumps straight to the target distance instead of blending. Each
    /// frame clears it after use.
    /// </summary>
    bool _blendCameraHeightInstantly = true;
    float _cameraDistLerp = 1;
    /// <summary>
    /// Zooming may go this far past the near and max idle limits. UpdateZoom then eases it back
    /// over a second.
    /// </summary>
    public float IdleHeightStretchBuffer = 5;

    /// <summary>
    /// True while the ball rested in bounds last frame. A false-to-true change triggers a one-time
    /// zoom blend after landing.
    /// </summary>
    bool _ballWasSleeping = true;

    public float CameraDistBlendRate = 1.25f;
    float _currentIdleHeight;

    /// <summary>
    /// Seconds of no manual camera movement before the view flies back to the ball.
    /// </summary>
    public float TimeAfterMoveForRestore = 2;
    float _timeSinceMove = 0;

    bool _isPinching;
    /// <summary>
    /// Progress of the fly-back from _oldMoveTarget to the ball, 0–1, advancing one unit per
    /// second.
    /// </summary>
    float _moveRestoreRatio = 0;
    float _pinchRestoreRatio = 0;

    /// <summary>
    /// Look-target position where the fly-back starts.
    /// </summary>
    Vector3 _oldMoveTarget;

    float _idleHeightAtPinchStart;
    float _idleHeightAtPinchEnd;

    /// <summary>
    /// Progress of the eased move of the rig from _oldBlendTargetPos to the focus target. It resets
    /// when that move starts over.
    /// </summary>
    float _targetBlendRatio;
    Vector3 _oldBlendTargetPos;

    public float InitialCameraDuration = 2;

    /// <summary>
    /// Detached transform the rig follows when not aiming. Fly-back, panning and spectating move
    /// it.
    /// </summary>
    public Transform LookTarget;

    /// <summary>
    /// What the fly-back and aiming centre on: the ball unless LookAtTarget changed it.
    /// </summary>
    Transform _targetObject;

    private Vector3 _oldDofTarget = Vector3.zero;

    /// <summary>
    /// Holder offset as authored, captured in Start so resets can rebuild the orbit from it.
    /// </summary>
    private Vector3 _startCameraOffset;

    private Vector3 _preCameraPathLocalPos = Vector3.zero;

    /// <summary>
    /// Seconds per full sway cycle of the aim, before the surface and AimingDurationScalar
    /// multipliers.
    /// </summary>
    public float AimCycleDuration = 9;
    public float RiskyShotCycleDuration = 4;
    public float RiskyShotMinTimeAtMaxRisk = 3;
    public float RiskyShotMaxTimeAtMaxRisk = 5;

    /// <summary>
    /// Frequency multiplier for the strength sway compared with the yaw sway: at 4, strength swings
    /// four times per yaw cycle.
    /// </summary>
    public float InnacuracyCurveRateY = 4;
    /// <summary>
    /// Centre of the strength sway. Shot velocity is scaled around it each frame.
    /// </summary>
    public float DefaultShotStrengthMultiplier = 1.05f;
    public float MinStrengthMultiplier = 1;
    public float MaxStrengthMultiplier = 1.1f;

    /// <summary>
    /// Half-range of the strength sway, from weak to full pull-back, with a separate value for
    /// power shots.
    /// </summary>
    public float MinStrengthDeviation = 0.05f;
    public float MaxStrengthDeviation = 0.05f;
    public float RiskyShotStrengthDeviation = 0.08f;

    /// <summary>
    /// Half-range of the yaw sway in degrees, from weak to full pull-back, with a separate value
    /// for power shots.
    /// </summary>
    public float MinStrengthArcYawMovement = 5f;
    public float MaxStrengthArcYawMovement = 3f;
    public float MaxRiskyArcYawMovement = 7.5f;

    public float DefaultYawDeviation = 1.45f;

    /// <summary>
    /// Whether last frame's aim was a power shot. The first power-shot frame picks a random sway
    /// phase.
    /// </summary>
    bool _hadRiskyShot;

    public AnimationCurve RiskyShotCurve;
    public AnimationCurve RiskyShotCircleCurve;

    /// <summary>
    /// Time origin for the sway sines and impact animations. Power shots may push it half a cycle
    /// into the future.
    /// </summary>
    float _riskyShotCycleStartTime;

    /// <summary>
    /// Breath hold ramps in over the intro time, lasts up to BreathHoldDuration, then recovers
    /// along the exit curve over the exit time. A new hold needs the exit time to pass first.
    /// </summary>
    public float BreathHoldIntroDuration = 0.35f;
    public float BreathHoldDuration = 3;
    public AnimationCurve BreathHoldExitCurve;
    public float BreathHoldExitDuration = 6;

    public OnShowCancelShotPromptChangedDelegate OnShowCancelShotPromptChanged;

    /// <summary>
    /// Whether the view looks behind the ball. While set, the rig's facing includes an extra 180
    /// degrees outside OnUpdate.
    /// </summary>
    bool _cameraFlipped = false;
    public bool CameraFlipped
    {
        get
        {
            return _cameraFlipped;
        }
    }

    /// <summary>
    /// _inCameraSpline makes OnUpdate return early. _inCameraCut marks that a cut-camera animation
    /// detached the holder.
    /// </summary>
    bool _inCameraSpline;
    bool _inCameraCut;
    SplineController _cameraSpline;
    BlockyTerrain _mainTerrain;
    /// <summary>
    /// Rig angles after the intro. OnResetMap restores them when no spline was running.
    /// </summary>
    Vector3 OriginalLookAngles;
    /// <summary>
    /// Remembers pause so the first frame after unpausing is also skipped, stopping that frame's
    /// input from acting.
    /// </summary>
    bool _wasPaused;
    /// <summary>
    /// Pull-back ratio from the last frame, so the next one can move toward a new value at a
    /// limited rate.
    /// </summary>
    float _lastStickAimRatio;
    /// <summary>
    /// Set once a touch is seen at least 0.3 s into an aim. From then on, strength samples are
    /// recorded for release smoothing.
    /// </summary>
    bool _aimedWithTouch;
    float _aimTime;

    public BlurOptimized Blur;

    /// <summary>
    /// MasterAudio sound group played when the ball becomes ready to hit.
    /// </summary>
    [SoundGroup]
    public string BallReadySound;

    [System.NonSerialized]
    public bool SkipReplay;
    [System.NonSerialized]
    public bool ReplayActive;

    public SplineController SplineControllerPrefab;

    /// <summary>
    /// Last pull-back ratio that was not past the cancel edge, and when it was seen. Used to
    /// forgive a release that slides past the edge.
    /// </summary>
    float _lastTimeOfSafeRatio;
    float _lastSafeRatio;

    public Transform DofFocus;
    public PostProcessingBehaviour PostProcessing;

    /// <summary>
    /// Ambient occlusion is kept off in split screen.
    /// </summary>
    public AmplifyOcclusionEffect AmbientOcclusion;

    /// <summary>
    /// Joystick axis values from the previous frame, used for easing. _lastFinalVertAxis is the
    /// integrated pad pull-back, kept between -1 and -0.001.
    /// </summary>
    float _lastHorizAxis;
    float _lastFinalVertAxis;
    float _lastVertAxis;
    float _dofTargetDist;

    public GLDebug GLDebugDraw;

    /// <summary>
    /// Set when PlayCameraPath replays a spline, so the spline's end restores the holder's earlier
    /// offset.
    /// </summary>
    bool _inEditedCameraPath;
    float _prevCameraPitch;

    bool _panningCamera;
    float _lastHoldBreathExitTime;

    bool _canShowArcShadow = true;

    /// <summary>
    /// GrappleLockOnAngle and MaxGrappleDist are tuning fields.
    /// </summary>
    public float GrappleLockOnAngle = 5;
    public float MaxGrappleDist = 15;

    /// <summary>
    /// Up to 20 recent (shot velocity, time) samples from a touch aim. On release, the value from
    /// about 0.3 s earlier is used.
    /// </summary>
    Queue<AimRatio> _aimRatios = new Queue<AimRatio>();

    /// <summary>
    /// Feature switches checked throughout OnUpdate, UpdatePan and UpdateZoom.
    /// </summary>
    public bool AutoAdjustDOFPosition = true;
    public bool AllowAimingBall = true;
    public bool AllowRiskyShot = true;
    public bool AllowMovingCamera = true;
    public bool AllowZoomingCamera = true;
    public bool AllowRestoringBallTimer = true;

    /// <summary>
    /// -1 means use IdleHeight as the starting distance.
    /// </summary>
    [System.NonSerialized]
    public float StartHeightOverride = -1;

    /// <summary>
    /// Index into GameScene.Players of the player being watched after holing out, or -1 for none.
    /// </summary>
    int _spectatingPlayerIndex = -1;
    /// <summary>
    /// Time the last aim ended. Stick panning ramps in from 0.5 to 1 second after it, so the stick
    /// used for aiming doesn't pan straight away.
    /// </summary>
    float _cancelTime = -1;
    /// <summary>
    /// 1 when breathing normally, down to 0 while fully held. It scales sway, FOV narrowing and
    /// focus.
    /// </summary>
    float _holdBreathStrength = 1;
    float _lastHoldBreathTime = -10;
    /// <summary>
    /// Sway speed and strength from the player's assist settings.
    /// </summary>
    float _aimingSwaySpeedScalar = 1;
    float _aimingSwayStrengthScalar = 1;
    [System.NonSerialized]
    float _aimingDurationScalar = 1;

    /// <summary>
    /// Correction factors so the prediction matches real flight: wind effect, drag, and launch
    /// speed.
    /// </summary>
    public float WindPredictionScalar = 0.95f;
    public float ArcDragScalar = 1.05f;
    public float PredictionArcStrengthScalar = 1.05f;

    /// <summary>
    /// One recorded touch-aim sample: the shot velocity scalar and the time it was taken.
    /// </summary>
    private struct AimRatio
    {
        public float Ratio;
        public float Time;
    }

    public delegate void OnCameraFlipStatusChangedDelegate(bool canFlip);
    public delegate void OnShowCancelShotPromptChangedDelegate(bool show);

    public float CurrentHeight
    {
        get
        {
            return _currentIdleHeight;
        }
        set
        {
            _currentIdleHeight = value;
        }
    }

    public float TimeSinceMove
    {
        get
        {
            return _timeSinceMove;
        }
    }

    public bool HasRiskyShot
    {
        get
        {
            return _hadRiskyShot;
        }
    }

    public static bool IntroCameraFinished
    {
        get
        {
            return _doneInitialCamera;
        }
    }

    public bool HoldingBreath
    {
        get
        {
            // True only while aiming and the HoldBreath button is held. Whether a hold takes
            // effect also depends on CanHoldBreath and the hold duration.
            return IsAimingBall && Player.PlayerInput.GetButton("HoldBreath");
        }
    }

    /// <summary>
    /// When set, aiming ignores pull-back and yaw, and the launch uses FixedLaunchVelocity. Any
    /// launch clears it.
    /// </summary>
    public bool HasFixedLaunchVelocity
    {
        get;
        set;
    }

    public Vector3 FixedLaunchVelocity
    {
        get;
        set;
    }

    public PlayerInfo Player
    {
        get;
        set;
    }

    public float AimingDurationScalar
    {
        get
        {
            return _aimingDurationScalar;
        }
        set
        {
            _aimingDurationScalar = value;
        }
    }

    /// <summary>
    /// Shot strength from the latest aiming frame, after mapping onto [MIN_SHOOT_STRENGTH, 1] and
    /// before surface multipliers.
    /// </summary>
    public float LastInputStrengthRatio
    {
        get;
        private set;
    }

    public PlayerInfo SpectatingPlayer
    {
        get
        {
            // Returns null both for no selection and for an index past the current player count.
            if (_spectatingPlayerIndex != -1 && _spectatingPlayerIndex < GameScene.NumPlayers)
            {
                return GameScene.Players[_spectatingPlayerIndex];
            }
            return null;
        }
    }

    /// <summary>
    /// Debug console command. It stores a line like "pos={json};yaw=12;pitch=45;ht=30" in
    /// PlayerPrefs so the view can be restored later.
    /// </summary>
    void OnSaveCameraPos(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        if (Instance != null)
        {
            string output = string.Format("pos={0};yaw={1};pitch={2};ht={3}", JsonUtility.ToJson(Instance.transform.position),
                    Instance.transform.localEulerAngles.y, Instance.transform.localEulerAngles.x, Instance._currentIdleHeight);

            Debug.Log("output = " + output);

            PlayerPrefs.SetString("DebugCameraTransforms", output);
        }
    }

    /// <summary>
    /// Reads the saved line back. It splits on ';' into key=value groups and applies each known
    /// key; unknown keys are ignored. Position goes to the rig, the look target and the fly-back
    /// start together, so nothing pulls the view elsewhere.
    /// </summary>
    void OnLoadCameraPos(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        if (Instance != null)
        {
            string output = PlayerPrefs.GetString("DebugCameraTransforms", "");
            if (!string.IsNullOrEmpty(output))
            {
                string[] groups = output.Split(';');
                foreach (var group in groups)
                {
                    var vals = group.Split('=');
                    if (vals[0] == "pos")
                    {
                        Instance.transform.position = Instance.LookTarget.position = Instance._oldMoveTarget = JsonUtility.FromJson<Vector3>(vals[1]);
                    }
                    else if (vals[0] == "yaw")
                    {
                        Vector3 angs = Instance.transform.localEulerAngles;
                        // Parsed with the invariant culture, so a '.' decimal separator is
                        // expected.
                        angs.y = (float)Convert.ToDouble(vals[1], CultureInfo.InvariantCulture);
                        Instance.transform.localEulerAngles = angs;
                    }
                    else if (vals[0] == "pitch")
                    {
                        Vector3 angs = Instance.transform.localEulerAngles;
                        angs.x = (float)Convert.ToDouble(vals[1], CultureInfo.InvariantCulture);
                        Instance.transform.localEulerAngles = angs;
                    }
                    else if (vals[0] == "ht")
                    {
                        Instance._currentIdleHeight = (float)Convert.ToDouble(vals[1], CultureInfo.InvariantCulture);
                    }
                }
                // Restarts the idle timer and the fly-back, so the loaded view stays until the
                // restore delay passes.
                Instance._timeSinceMove = 0;
                Instance._moveRestoreRatio = 0;
            }
        }
    }
    SmartConsole.SmartMenuItem _dataMenu = null;
    /// <summary>
    /// Static, so IntroCameraFinished is shared by all camera instances. Start clears it for each
    /// new scene.
    /// </summary>
    static bool _doneInitialCamera = false;
    static bool _playerHasSeenBall = false;
    public bool BlendWithZoomToAim = false;
    public bool BlendIntoZoomToAim = false;

    public static bool EditingSplineCamera = false;
    /// <summary>
    /// When false, the idle fly-back to the ball only runs before the player has first seen it, or
    /// while the ball is moving.
    /// </summary>
    public static bool CameraRestoreTimerEnabled = true;

    public static bool CanLookBehind = true;

    /// <summary>
    /// Duration given to replayed editor splines in PlayCameraPath.
    /// </summary>
    public static float SplineDuration = 6;

    /// <summary>
    /// Hole profiles are swapped in before the settings are fetched, so the depth-of-field and
    /// bloom handles belong to the hole's profile. The old post-processing profile's focus distance
    /// is cached so OnDestroy can put it back.
    /// </summary>
    void Awake()
    {
        Instance = this;

        _postProcessLayer = CameraObj.GetComponent<PostProcessLayer>();
        _postProcessVolume = CameraObj.GetComponent<PostProcessVolume>();

        _cachedDofDistance = PostProcessing.profile.depthOfField.settings.focusDistance;

        if (GameScene.CurrentHole != null)
        {
            if (GameScene.CurrentHole.PostProcessingProfile != null)
            {
                PostProcessing.profile = GameScene.CurrentHole.PostProcessingProfile;
            }
            if (GameScene.CurrentHole.PostProcessProfile != null)
            {
                _postProcessVolume.sharedProfile = GameScene.CurrentHole.PostProcessProfile;
            }
            if (GameScene.CurrentHole.AimingColours != null)
            {
                AimingColours = GameScene.CurrentHole.AimingColours;
            }
        }
        _postProcessVolume.sharedProfile.TryGetSettings(out _depthOfField);
        _postProcessVolume.sharedProfile.TryGetSettings(out _bloom);

        _depthOfField.aperture.value = DofAperture;
    }

    /// <summary>
    /// Start wires events, detaches helper objects, picks the intro style, then applies every
    /// graphics setting once so the camera matches current options without waiting for a change
    /// event.
    /// </summary>
    void Start()
    {
        GameUI.OnBeginSceneLoad += OnBeginSceneLoad;

        _arcLineShadowProjectorBaseScale = NewArcLineShadowProjector.transform.localScale;

        // Registers the save/load debug menu for this instance. OnDestroy removes it.
        if (_dataMenu == null)
        {
            _dataMenu = SmartConsole.RegisterMenuItemsForObject("PlayerCamera", this);

            SmartConsole.RegisterMenuItem("Save Camera Positions", OnSaveCameraPos, "", null, _dataMenu);
            SmartConsole.RegisterMenuItem("Load Camera Positions", OnLoadCameraPos, "", null, _dataMenu);
        }
        _targetObject = Ball.transform;

        _doneInitialCamera = false;
        _playerHasSeenBall = false;
        _aimingDurationScalar = 1;

        // Only the first player's camera keeps an AudioListener, so split screen has a single
        // listener.
        if (Player.Index > 0)
        {
            AudioListener l = CameraObj.GetComponent<AudioListener>();
            if (l != null)
            {
                l.enabled = false;
            }
        }

        GameScene.OnResetMap += OnResetMap;
        // The terrain under the first hole with no SecretHole bounds right-mouse panning.
        var allHoles = FindObjectsOfType<GolfHole>();
        foreach (var hole in allHoles)
        {
            if (hole.SecretHole == null)
            {
                Transform parent = hole.transform.parent;
                if (parent != null)
                {
                    _mainTerrain = parent.GetComponent<BlockyTerrain>();
                }
                break;
            }
        }

        // These helpers are detached so they stay put in world space instead of moving with the
        // rig.
        PredictionArc.transform.parent = null;
        PredictionArc.gameObject.SetActive(false);

        // Reading Renderer.material creates a per-renderer copy; assigning it back makes that copy
        // the sharedMaterial. The later sharedMaterial.SetColor calls then affect only this arc.
        PredictionArc.material = PredictionArc.material;

        BounceArc.gameObject.SetActive(false);

        Ball.Transform.parent = null;

        LookTarget.transform.parent = null;

        transform.parent = null;

        ImpactProjector.transform.parent = null;
        ImpactProjector.gameObject.SetActive(false);

        DarkWorldImpactLight.gameObject.SetActive(GameScene.CurrentLevelIsDark);

        ImpactCircle.transform.parent = null;
        _impactAnimator = ImpactCircle.GetComponent<SheetAnimator>();
        ImpactCircle.gameObject.SetActive(false);

        WaterImpactCircle.transform.parent = null;
        WaterImpactCircle.transform.localScale = Vector3.one;
        WaterImpactCircle.transform.localRotation = Quaternion.identity;
        WaterImpactCircle.gameObject.SetActive(false);
        WaterImpactCircle.SetColor(Color.clear);

        ImpactTreesProjector.SetActive(false);
        ImpactTreesProjector.transform.parent = null;

        _impactProjectorObj = ImpactCircle.gameObject;

        TouchProjector.gameObject.SetActive(true);
        TouchProjector.transform.parent = null;

        DarkWorldLight.gameObject.SetActive(GameScene.CurrentLevelIsDark);
        DarkWorldLight.transform.parent = null;

        // StartHeightOverride of -1 means no override.
        _currentIdleHeight = (StartHeightOverride != -1 ? StartHeightOverride : IdleHeight);
        _startCameraOffset = CameraHolder.localPosition;

        _spectatingPlayerIndex = -1;

        OriginalLookAngles = transform.eulerAngles;

        OnDefaultFovChanged();

        // With a CameraTarget in the scene, the intro is a spline, a cut camera, or a simple look
        // at the target. Without one the intro ends at once and the view sits on the ball.
        var camTarget = FindObjectOfType<CameraTarget>();
        if (camTarget != null)
        {
            // Starts the idle timer InitialCameraDuration short of its limit, so the fly-back to
            // the ball begins that many seconds later. With the defaults (2 and 2) it starts after
            // 2 seconds.
            _timeSinceMove = TimeAfterMoveForRestore - InitialCameraDuration;

            var spline = camTarget.GetComponent<SplineController>();
            if (spline != null)
            {
                _inCameraSpline = true;

                var finalNode = spline.GetFinalNode();
                if (finalNode != null)
                {
                    // The spline's last node is moved and turned so it matches the orbit pose the
                    // rig will take at idle distance facing the target. The spline then ends
                    // exactly where normal control begins.
                    if (spline.AllowFinalNodeLookAt)
                    {
                        Vector3 pos = CameraHolder.localPosition;
                        float x = pos.x;
                        pos.x = 0;
                        pos.Normalize();
                        pos *= _currentIdleHeight;
                        pos.x = x;

                        Vector3 camOffsetInWorldSpace = pos;
                        camOffsetInWorldSpace.y = 0;
                        camOffsetInWorldSpace.x = 0;

                        CameraHolder.position = spline.GetFinalNodePos();
                        CameraHolder.LookAt(_targetObject);
                        finalNode.transform.eulerAngles = CameraHolder.eulerAngles;

                        transform.eulerAngles = CameraHolder.eulerAngles;
                        CameraHolder.localPosition = pos;
                        finalNode.transform.position = CameraHolder.position;
                    }
                    // Later split-screen players follow a spline another player's camera is
                    // already driving, instead of starting it again.
                    if (GameScene.IsSplitScreen && Player.Index > 0 && spline.TargetTransform != null)
                    {
                        spline.PiggybackOnSpline(CameraHolder, OnEndCameraSpline);
                    }
                    else
                    {
                        spline.TargetTransform = CameraHolder;
                        StartGameCoroutine(DoIntroCameraSpline(spline));
                    }
                }
            }
            else if (camTarget.Camera != null && camTarget.UseCutCamera)
            {
                // Cut-camera intro: the holder is placed at idle distance first, then the cut
                // camera is shown.
                Vector3 localPos = CameraHolder.localPosition;
                ApplyLookOffset(ref localPos, _currentIdleHeight);
                
                camTarget.Camera.ShowCameraExt(true);
                camTarget.Camera.gameObject.SetActive(false);
            }
            else
            {
                LookTarget.position = camTarget.transform.position;
            }
        }
        else
        {
            // Fly-back is marked complete and the timer expired, so the view starts on the ball.
            _moveRestoreRatio = 1;
            _timeSinceMove = TimeAfterMoveForRestore;
            EndCameraIntro();
        }

        // The rig, look target and blend start are put in one place so the first frame has no
        // jump.
        _oldMoveTarget = LookTarget.position;
        transform.position = LookTarget.position;
        _oldBlendTargetPos = transform.position;

        _canShowArcShadow = QualitySettingData.CurrentQuality.EnableArcShadow;

        AmbientOcclusion.enabled = GameData.UseSSAO && !GameScene.IsSplitScreen;

        QualitySettingData.OnSettingChanged += OnQualitySettingChanged;
        OnQualitySettingChanged(QualitySettingData.CurrentQuality.QualityName, QualitySettingData.CurrentQuality);

        Player.OnFOVChanged += OnDefaultFovChanged;

        GameData.OnUseHDRChanged += OnUseHDRChanged;
        GameData.OnUseDOFChanged += OnUseDOFChanged;
        GameData.OnUseFXAAChanged += OnUseFXAAChanged;
        GameData.OnUseSSAOChanged += OnUseSSAOChanged;
        GameData.OnBloomChanged += OnBloomChanged;
        GameData.OnAimingSwaySpeedChanged += OnAimingSwaySpeedChanged;
        GameData.OnAimingSwayStrengthChanged += OnAimingSwayStrengthChanged;
        GameData.OnShowBouncesChanged += OnShowBouncesChanged;
        GameData.OnShowFullPuttChanged += OnShowFullPuttChanged;
        GameData.OnAssistModeChanged += OnAssistModeChanged;
        GameData.OnFakeDecalsChanged += OnFakeDecalsChanged;
        GameData.OnVignetteChanged += UpdateVignetteVisibility;
        GameData.OnUseScreenFXChanged += OnScreenFXChanged;

        UpdateVignetteVisibility();
        OnAssistModeChanged();
        OnFakeDecalsChanged();
        OnUseFXAAChanged();
        OnUseDOFChanged();

        if (MatchCameraToFogColour)
        {
            CameraObj.backgroundColor = RenderSettings.fogColor;
        }

        // Skybox fog and the profile's fog are kept mutually exclusive.
        SkyboxFog.enabled = GameScene.CurrentHole.Lighting.FadeToSkybox;
        PostProcessing.profile.fog.enabled = !SkyboxFog.enabled;

        OnUseHDRChanged();

        OnBloomChanged(GameData.BloomAmount);
    }

    /// <summary>
    /// Replays the scene's camera spline, for the spline editor. The holder offset is saved, and
    /// OnEndCameraSpline restores it through _inEditedCameraPath.
    /// </summary>
    public void PlayCameraPath()
    {
        var camTarget = FindObjectOfType<CameraTarget>();
        if (camTarget != null)
        {
            _timeSinceMove = TimeAfterMoveForRestore - InitialCameraDuration;
            var spline = camTarget.GetComponent<SplineController>();
            if (spline != null)
            {
                _inCameraSpline = true;
                if (spline.GetFinalNode() != null)
                {
                    spline.TargetTransform = CameraHolder;
                    _preCameraPathLocalPos = CameraHolder.localPosition;
                    spline.Duration = SplineDuration;
                    _selectedSplineNode = null;
                    _inEditedCameraPath = true;
                    StartGameCoroutine(DoIntroCameraSpline(spline));
                }
            }
            else
            {
                LookTarget.position = camTarget.transform.position;
            }
        }
        else
        {
            _moveRestoreRatio = 1;
            _timeSinceMove = TimeAfterMoveForRestore;
            EndCameraIntro();
        }
    }

    /// <summary>
    /// Eases from MaxFOV to FocusFOV by _focusInterp, then narrows toward holdBreathFOVRatio of
    /// that as breath strength drops. With MaxFOV 70 and FocusFOVRatio 0.6: at rest 70, in play 42,
    /// and at rest with breath fully held and ratio 0.8, 56.
    /// </summary>
    float GetDefaultFOV(float holdBreathFOVRatio)
    {
        float result = iTween.FloatInterp(MaxFOV, FocusFOV, _focusInterp, iTween.EaseType.easeInOutCubic);

        result = Mathf.Lerp(result * holdBreathFOVRatio, result, _holdBreathStrength);
        
        return result;
    }

    void OnDefaultFovChanged()
    {
        MaxFOV = Player.DefaultFov;
        CameraObj.fieldOfView = GetDefaultFOV(HoldBreathFOVRatio);
    }

    void OnUseHDRChanged()
    {
        CameraObj.allowHDR = GameData.UseHDR;
    }

    /// <summary>
    /// Depth of field is kept off in split screen regardless of the option.
    /// </summary>
    void OnUseDOFChanged()
    {
        _depthOfField.active = GameData.UseDOF && !GameScene.IsSplitScreen;
    }

    void OnUseSSAOChanged()
    {
        AmbientOcclusion.enabled = GameData.UseSSAO && !GameScene.IsSplitScreen;
    }

    void OnUseFXAAChanged()
    {
        _postProcessLayer.antialiasingMode = GameData.UseFXAA ? PostProcessLayer.Antialiasing.FastApproximateAntialiasing : PostProcessLayer.Antialiasing.None;
    }

    /// <summary>
    /// Bloom intensity rises steeply over the first half of the slider and gently over the second.
    /// At 0.25 it is 11.15, and at 0.75 it is 23.5 with threshold 1.075. A hole can replace the
    /// intensity outright.
    /// </summary>
    void OnBloomChanged(float bloomAmount)
    {
        _bloom.active = (bloomAmount > 0);

        _bloom.fastMode.value = false;


        if (GameScene.CurrentHole.OverrideBloomIntensity)
        {
            _bloom.intensity.value = GameScene.CurrentHole.BloomIntensityOverride;
        }
        else
        {
            _bloom.intensity.value = (bloomAmount < 0.5f) ? MathHelper.MapValueOntoRange(bloomAmount, 0, 0.5f, 0.3f, 22f) :
                                                                MathHelper.MapValueOntoRange(bloomAmount, 0.5f, 1, 22f, 25f);
        }

        _bloom.threshold.value = MathHelper.MapValueOntoRange(bloomAmount, 0.5f, 1, 1.2f, 0.95f);
    }

    /// <summary>
    /// The keyword is only touched while the impact circle is shown, because elsewhere it follows
    /// that object turning on and off.
    /// </summary>
    void OnFakeDecalsChanged()
    {
        ImpactCircle.enabled = !GameData.UsingFakeDecals;
        PerfectRiskyProjector.enabled = !GameData.UsingFakeDecals;
        if (_impactProjectorObj.activeSelf)
        {
            if (GameData.UsingFakeDecals)
            {
                Shader.EnableKeyword("FAKE_DECALS");
            }
            else
            {
                Shader.DisableKeyword("FAKE_DECALS");
            }
        }
    }

    public void UpdateVignetteVisibility()
    {
        PostProcessing.profile.vignette.enabled = GameData.VignetteOn;
    }

    /// <summary>
    /// Only one arc shadow projector is on at a time: the Unity projector with fake decals, the
    /// decal renderer otherwise. Both stay off when the quality level has no arc shadow.
    /// </summary>
    void OnQualitySettingChanged(string newSetting, QualitySettingData.QualityInfo info)
    {
        _canShowArcShadow = info.EnableArcShadow;

        NewArcLineShadowProjector.gameObject.SetActive(_canShowArcShadow && !GameData.UsingFakeDecals);
        ArcLineShadowProjector.gameObject.SetActive(_canShowArcShadow && GameData.UsingFakeDecals);

        AmbientOcclusion.enabled = GameData.UseSSAO;

        Fog.enabled = GameScene.CurrentHole.UseGlobalFog;
        Fog.heightDensity = GameScene.CurrentHole.FogDensity;
        Fog.height = GameScene.CurrentHole.FogHeight;

        // Heat haze is detached and laid flat. LateUpdate then keeps it on the camera position.
        HeatHazeObject.SetActive(GameScene.CurrentHole.HasHeatHaze);
        HeatHazeObject.transform.SetParent(null);
        HeatHazeObject.transform.eulerAngles = new Vector3(90,0,0);

        _arcadeFXOn = GameScene.CurrentHole.HasArcadeFX;
        ArcadeFX.enabled = GameScene.CurrentHole.HasArcadeFX && GameData.UseScreenFX;
    }

    void OnBeginSceneLoad()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Puts back the shared settings this camera changed: aperture, physics auto-simulation (which
    /// bounce prediction switches off), event handlers, and the cached focus distance.
    /// </summary>
    void OnDestroy()
    {
        _depthOfField.aperture.value = DofAperture;

        GameUI.OnBeginSceneLoad -= OnBeginSceneLoad;

        GameScene.Instance.StopHoldBreathSounds();

        Physics.autoSimulation = true;

        if (_dataMenu != null)
        {
            SmartConsole.UnregisterMenuItem(_dataMenu);
        }
        QualitySettingData.OnSettingChanged -= OnQualitySettingChanged;
        GameScene.OnResetMap -= OnResetMap;

        GameData.OnUseHDRChanged -= OnUseHDRChanged;
        GameData.OnUseDOFChanged -= OnUseDOFChanged;
        GameData.OnUseSSAOChanged -= OnUseSSAOChanged;
        GameData.OnUseFXAAChanged -= OnUseFXAAChanged;
        GameData.OnBloomChanged -= OnBloomChanged;
        GameData.OnAimingSwaySpeedChanged -= OnAimingSwaySpeedChanged;
        GameData.OnAimingSwayStrengthChanged -= OnAimingSwayStrengthChanged;
        GameData.OnShowBouncesChanged -= OnShowBouncesChanged;
        GameData.OnShowFullPuttChanged -= OnShowFullPuttChanged;
        GameData.OnAssistModeChanged -= OnAssistModeChanged;
        GameData.OnFakeDecalsChanged -= OnFakeDecalsChanged;
        GameData.OnVignetteChanged -= UpdateVignetteVisibility;
        GameData.OnUseScreenFXChanged -= OnScreenFXChanged;

        Player.OnFOVChanged -= OnDefaultFovChanged;

        if (Instance == this)
        {
            Instance = null;
        }

        // The settings value is read, changed and written back as a whole.
        var setting = PostProcessing.profile.depthOfField.settings;
        setting.focusDistance = _cachedDofDistance;
        PostProcessing.profile.depthOfField.settings = setting;
        PostProcessing.profile.depthOfField.enabled = false;
    }

    void OnAimingSwaySpeedChanged()
    {
        _aimingSwaySpeedScalar = GameData.AimingSwaySpeed;
    }

    void OnAimingSwayStrengthChanged()
    {
        _aimingSwayStrengthScalar = GameData.AimingSwayStrength;
    }

    void OnShowBouncesChanged()
    {
        _showBounces = GameData.ShowBounces;
    }

    void OnShowFullPuttChanged()
    {
        _showFullPutt = GameData.ShowFullPutt;
    }

    /// <summary>
    /// Re-reads all four assist-related cached values, since an assist mode change can alter any of
    /// them.
    /// </summary>
    void OnAssistModeChanged()
    {
        OnAimingSwaySpeedChanged();
        OnAimingSwayStrengthChanged();

        OnShowBouncesChanged();
        OnShowFullPuttChanged();
    }

    /// <summary>
    /// Picks a focus point for depth of field while a scripted camera moves. Candidates count only
    /// within 10 units (squared distance under 100) and within an angle that starts at 4 degrees.
    /// The angle is what MathHelper.AngleDegreesBetweenVectors gives for the candidate, the camera,
    /// and a point one unit ahead. The smallest angle wins. If nothing qualifies it falls back to a
    /// ray, then a sphere cast. It returns the current DofFocus position with foundTarget false if
    /// all of these miss.
    /// </summary>
    private Vector3 UpdateDOFInCameraSpline(GolfHole mainHole, out bool foundTarget)
    {
        int layerMask = MiscHelper.GetLayerMask("LookTest") | MiscHelper.GetLayerMask("Floor");
        RaycastHit hit;
        Vector3 camPos = CameraHolder.position;
        Vector3 camDir = CameraHolder.forward;

        float mainHoleMinAngle = 4;

        float result = 0;

        Vector3 targetResult = DofFocus.position;

        foundTarget = false;

        if (mainHole != null && mainHole.transform.position.SquareDistance(camPos) < 100)
        {
            result = MathHelper.AngleDegreesBetweenVectors(mainHole.transform.position, camPos, camPos + camDir);
            if (result < mainHoleMinAngle)
            {
                mainHoleMinAngle = result;
                targetResult = mainHole.transform.position;

                foundTarget = true;
            }

            // A second test one unit above the hole catches a view aimed over it, but the focus
            // still goes to the hole itself.
            result = MathHelper.AngleDegreesBetweenVectors(mainHole.transform.position + new Vector3(0,1, 0), camPos, camPos + camDir);
            if (result < mainHoleMinAngle)
            {
                mainHoleMinAngle = result;
                targetResult = mainHole.transform.position;

                foundTarget = true;
            }
        }

        if (_targetObject.position.SquareDistance(camPos) < 100)
        {
            result = MathHelper.AngleDegreesBetweenVectors(_targetObject.position, camPos, camPos + camDir);
            if (result < mainHoleMinAngle)
            {
                mainHoleMinAngle = result;
                targetResult = _targetObject.position;

                foundTarget = true;
            }
        }

        // Ball position is too far away to focus on. Instead using what the camera spline is looking at.
        if (!foundTarget && Physics.Raycast(camPos, camDir, out hit, 20, layerMask))
        {
            foundTarget = true;

            // Hits beyond 10 units are pulled back to 10 units along the ray, at the hit's height.
            // A hit 16 units away gives ratio 10/16 = 0.625.
            float dist = Vector3.Distance(camPos, hit.point);
            if (dist > 10)
            {
                float ratio = Mathf.InverseLerp(0, dist, 10);

                targetResult = Vector3.Lerp(camPos, hit.point, ratio);
                targetResult.y = hit.point.y;
            }
            else
            {
                targetResult = hit.point;
            }
        }
        else if (!foundTarget)
        {
            // Retries with a 0.3-radius sphere and the Default layer added, so thin or off-axis
            // geometry can still be found.
            layerMask |= MiscHelper.GetLayerMask("Default");
            if (Physics.SphereCast(camPos, 0.3f, camDir, out hit, 20, layerMask))
            {
                foundTarget = true;

                float dist = Vector3.Distance(camPos, hit.point);
                if (dist > 10)
                {
                    float ratio = Mathf.InverseLerp(0, dist, 10);

                    targetResult = Vector3.Lerp(camPos, hit.point, ratio);
                    targetResult.y = hit.point.y;
                }
                else
                {
                    targetResult = hit.point;
                }
            }
        }

        return targetResult;
    }

    /// <summary>
    /// Waits until the debug console is closed plus one second, then starts the spline, which calls
    /// OnEndCameraSpline when done. Each frame it updates the focus point until that callback
    /// clears _inCameraSpline.
    /// </summary>
    IEnumerator DoIntroCameraSpline(SplineController controller)
    {
        if (SmartConsole.ConsoleActive)
        {
            while (SmartConsole.ConsoleActive)
            {
                yield return null;
            }
            GameTimer waitTimer = new GameTimer(1);
            while (!waitTimer.Expired)
            {
                yield return null;
            }
        }

        _cameraSpline = controller;
        controller.StartFollow(OnEndCameraSpline);

        GolfHole[] holes = FindObjectsOfType<GolfHole>();
        GolfHole mainHole = null;
        // The loop keeps the last hole without a SecretHole, not the first.
        foreach (var h in holes)
        {
            if (h.SecretHole == null)
            {
                mainHole = h;
            }
        }
        
        // For the first 0.2 seconds the focus snaps to each found point. After that it moves at 40
        // units per second, so switching targets doesn't jump.
        GameTimer startTimer = new GameTimer(0.2f);

        while (_inCameraSpline)
        {
            bool foundTarget;
            Vector3 pos = UpdateDOFInCameraSpline(mainHole, out foundTarget);
            if (foundTarget)
            {
                if (!startTimer.Expired)
                {
                    DofFocus.position = pos;
                }
                else
                {
                    DofFocus.position = Vector3.MoveTowards(DofFocus.position, pos, 40 * TimeHelper.GameTime.DeltaTime);
                }
            }
            UpdateDOF();

            yield return null;
        }
    }

    /// <summary>
    /// Moves the holder's final world rotation into the rig's angles and zeroes the holder's local
    /// rotation. Orbit control then continues from the spline's last view without a jump.
    /// </summary>
    void OnEndCameraSpline()
    {
        _inCameraSpline = false;
        LookTarget.position = transform.position;

        transform.eulerAngles = CameraHolder.eulerAngles;
        CameraHolder.localEulerAngles = Vector3.zero;
        OriginalLookAngles = transform.eulerAngles;
        if (_inEditedCameraPath)
        {
            CameraHolder.localPosition = _preCameraPathLocalPos;
            _inEditedCameraPath = false;
        }
        _oldDofTarget = DofFocus.localPosition;

        EndCameraIntro();
    }

    /// <summary>
    /// Marks the intro done for all cameras and notifies listeners. Later calls notify again.
    /// </summary>
    void EndCameraIntro()
    {
        _doneInitialCamera = true;
        if (OnInitialCameraFinished != null)
        {
            OnInitialCameraFinished();
        }
    }

    public bool CanHoldBreath
    {
        get
        {
            // A new hold can start only when BreathHoldExitDuration seconds have passed since the
            // last hold began. With the default that is 6 seconds.
            return (Time.time - _lastHoldBreathTime > BreathHoldExitDuration);
        }
    }

    /// <summary>
    /// In online games it places each ball's name tag 0.4 above the ball, facing the same way as
    /// this rig. Other players' tags fade as their ball nears this camera's ball. A ball 0.45 away
    /// gives squared distance 0.2025, whose root maps from [0.2, 0.7] to alpha 0.5.
    /// </summary>
    void LateUpdate()
    {
        if (GameScene.InOnlineGame)
        {
            Quaternion rot = transform.rotation;
            for (int i = 0; i < GameScene.NumPlayers; ++i)
            {
                var player = GameScene.Players[i];
                if (player.Ball != null)
                {
                    Vector3 ballPos = player.Ball.transform.position;
                    if (player.Ball.Camera != this)
                    {
                        float q = ballPos.SquareDistance(Ball.transform.position);
                        player.Ball.NameTag.alpha = (q > (0.7f)) ? 1 : MathHelper.MapValueOntoRange(Mathf.Sqrt(q), 0.2f, 0.7f, 0, 1);
                    }
                    Transform nTrans = player.Ball.NameTag.transform;
                    nTrans.position = ballPos + new Vector3(0, 0.4f, 0);
                    nTrans.rotation = rot;
                }
            }
        }

        if (GameScene.CurrentHole.HasHeatHaze)
        {
            HeatHazeObject.transform.position = CameraObj.transform.position;
        }
    }

    /// <summary>
    /// Counts a press only inside this camera's viewport and not over UI. In split screen the
    /// player must own a mouse.
    /// </summary>
    bool IsMouseDown(int buttonIndex = 0)
    {
        if (GameScene.IsSplitScreen && !Player.PlayerInput.controllers.hasMouse)
        {
            return false;
        }

        if (Input.GetMouseButtonDown(buttonIndex) && !EventSystem.current.IsPointerOverGameObject())
        {
            return CameraObj.pixelRect.Contains(Input.mousePosition);
        }
        return false;
    }

    /// <summary>
    /// Unlike IsMouseDown, it does not check the viewport or UI, so a drag that began validly keeps
    /// working anywhere.
    /// </summary>
    bool IsMouseHeld(int buttonIndex = 0)
    {
        if (GameScene.IsSplitScreen && !Player.PlayerInput.controllers.hasMouse)
        {
            return false;
        }
        return Input.GetMouseButton(buttonIndex);
    }

    /// <summary>
    /// Keeps the lateral x, then rescales the y/z direction to the requested distance. For (2, 3,
    /// -4) and distance 10, the y/z part normalises to (0.6, -0.8), giving (2, 6, -8). If y and z
    /// are both zero, Normalize gives zero and only x remains.
    /// </summary>
    void ApplyLookOffset(ref Vector3 cameraPos, float cameraDist)
    {
        float prevX = cameraPos.x;
        cameraPos.x = 0;
        cameraPos.Normalize();
        cameraPos = cameraPos * cameraDist;
        cameraPos.x = prevX;

        CameraHolder.localPosition = cameraPos;
    }

    /// <summary>
    /// Launch and post-impact state of the last bounce simulation. A frame with the same launch
    /// reuses the result, so the bounce path stays steady.
    /// </summary>
    private Vector3 _lastSimulationLaunchPos;
    private Vector3 _lastSimulationLaunchVelocity;
    private Vector3 _lastSimulationImpactPos;
    private Vector3 _lastSimulationImpactVelocity;

    public override void OnUpdate()
    {
        if (SmartConsole.ConsoleActive)
        {
            return;
        }

        // Far-away marker reset each frame. Only the swinging branch of aiming sets the real
        // impact point again.
        AimImpactPos = new Vector3(-9999, -9999, -9999);
        Shader.SetGlobalVector("_IntersectPos", AimImpactPos);

        UpdateSplineEditor();
        if (Ball == null)
        {
            return;
        }

        // Also returns on the first frame after a pause ends, so input pressed during the pause
        // isn't acted on.
        if (_inCameraSpline || TimeHelper.Paused || _wasPaused)
        {
            _wasPaused = TimeHelper.Paused;
            
            return;
        }
        _prevCameraPitch = transform.eulerAngles.x;
        _wasPaused = TimeHelper.Paused;

        // Sensitivities are stored as percentages, so 100 gives a factor of 1.
        float sensX = (_aimingBall ? Player.AimSensitivityX : Player.LookSensitivityX) * 0.01f;
        float sensY = (_aimingBall ? Player.AimSensitivityY : Player.LookSensitivityY) * 0.01f;

        float invertedY = 1;

        // Aim inversion applies only while aiming, and horizontal aim inversion only with a mouse.
        // The look inversions apply on top of them.
        if (_aimingBall)
        {
            if (!GameData.UsingController)
            {
                if (Player.InvertMouseAimX)
                {
                    sensX = -sensX;
                }
            }

            if (Player.InvertAimY)
            {
                invertedY = -1;
            }
        }

        if (Player.InvertLookX)
        {
            sensX = -sensX;
        }

        if (Player.InvertLookY)
        {
            invertedY = -invertedY;
        }

        // Mouse input takes inversion through sensY. The axis value itself is also multiplied by
        // invertedY below.
        if (!GameData.UsingController)
        {
            sensY *= invertedY;
        }

        Rewired.Player input = Player.PlayerInput;
        bool didPinch = false;

        GameScene.Instance.GameData.Stats.TimePlayed += Time.deltaTime;

        // Takes the flip's 180 degrees off for the rest of the update. The end of the update adds
        // it back if the flag is still set.
        if (_cameraFlipped)
        {
            transform.eulerAngles -= new Vector3(0,180,0);
        }

        // Makes the idle timer expire at once, so the fly-back starts this frame.
        if (input.GetButtonDown("ReturnToBall"))
        {
            _timeSinceMove = TimeAfterMoveForRestore;
        }

        // After holing out in multiplayer, SpectateNext/Prev steps through players, wrapping
        // around, and skips this player, empty slots, and balls that are holed or dead. Landing
        // back on the starting index keeps it. Example: with 3 players, self at 0, watching 1, and
        // 2 holed, "next" tries 2, skips 0, and stays on 1.
        if (Ball.GotHole && GameScene.NumPlayers > 1)
        {
            int change = 0;
            if (input.GetButtonDown("SpectateNext"))
            {
                change = 1;
            }
            else if (input.GetButtonDown("SpectatePrev"))
            {
                change = -1;
            }
            // With no button press but a current selection, the step is zero, so this only
            // re-checks the watched player.
            if (change != 0 || _spectatingPlayerIndex != -1)
            {
                int firstIndex = _spectatingPlayerIndex;
                for (int i = GameScene.NumPlayers; i >= 0; --i)
                {
                    _spectatingPlayerIndex += change;
                    if (_spectatingPlayerIndex >= GameScene.NumPlayers)
                    {
                        _spectatingPlayerIndex = 0;
                    }
                    else if (_spectatingPlayerIndex < 0)
                    {
                        _spectatingPlayerIndex = GameScene.NumPlayers - 1;
                    }
                    var p = GameScene.Players[_spectatingPlayerIndex];
                    if (p != null && p != Player && p.Ball != null && !p.Ball.GotHole && !p.Ball.Dead)
                    {
                        if (firstIndex == _spectatingPlayerIndex)
                        {
                            break;
                        }

                        LookTarget.position = SpectatingPlayer.Ball.transform.position;
                        _timeSinceMove = TimeAfterMoveForRestore;
                        _moveRestoreRatio = 1;
                        break;
                    }
                }
            }
        }

        // Move to ball after delay
        if (!_isPinching)
        {
            // C# precedence groups this as (restore allowed and (timer enabled or ball not yet
            // seen)) or ball moving or waiting for a delayed shot.
            if ((CameraRestoreTimerEnabled || !_playerHasSeenBall) && AllowRestoringBallTimer || (!Ball.IsResting() || Ball.WaitingForDelayedShot))
            {
                _timeSinceMove += Time.deltaTime;
            }

            // The fly-back eases from _oldMoveTarget to the watched ball or the target over one
            // second. It also runs during aiming and delayed shots.
            if (_timeSinceMove >= TimeAfterMoveForRestore || _aimingBall || Ball.WaitingForDelayedShot)
            {
                _moveRestoreRatio = Mathf.MoveTowards(_moveRestoreRatio, 1, Time.deltaTime); //1 second to fly to ball
                float ratio = iTween.FloatInterp(0, 1, _moveRestoreRatio, iTween.EaseType.easeInOutCubic);

                Transform t = ((SpectatingPlayer != null && SpectatingPlayer.Ball != null) ? SpectatingPlayer.Ball.transform : _targetObject);

                Vector3 pos = Vector3.Lerp(_oldMoveTarget, t.position, ratio);
                // Below ground level the height is drawn toward -3. At y = -2 the ratio is 0.5,
                // giving -2.5. At y = -8 the ratio is 1, giving -3.
                if (pos.y < 0)
                {
                    ratio = Mathf.Min(1, -pos.y / 4);
                    pos.y = iTween.FloatInterp(pos.y, -3, ratio, iTween.EaseType.linear);
                }
                LookTarget.position = pos;

                // The intro counts as finished halfway through the first fly-back.
                if (!_doneInitialCamera && _moveRestoreRatio >= 0.5f)
                {
                    EndCameraIntro();
                }

                if (!_playerHasSeenBall && _moveRestoreRatio >= 0.99f)
                {
                    _playerHasSeenBall = true;
                }
            }
        }

        Vector3 focusTarget = LookTarget.position;

        // Toward 0 while the ball is still in bounds (or in replay), toward 1 otherwise.
        _focusInterp = Mathf.MoveTowards(_focusInterp, (Ball.IsResting() || Ball.InHole() || Ball.IsReplay || Ball.IsAttached) && (!Ball.IsOutOfBounds() || Ball.IsReplay) ? 0 : 1, TimeHelper.GameTime.DeltaTime);

        Vector3 camLocalPos = CameraHolder.localPosition;
        // The current distance is the default camera distance for this frame unless a branch below
        // sets another.
        float z = camLocalPos.magnitude;
        float focusHeight = z;

        bool outOfBounds = false;

        Vector3 mpos = GetMousePos();

		UpdatePan(input);

        float xAxis = input.GetAxis("LookHoriz");
        float yAxis = input.GetAxis("LookVert");
        // While aiming, the aim axes replace the look axes vertically and add to them
        // horizontally. A held mouse button ignores sticks so they can't fight the pointer.
        if (_aimingBall)
        {
            yAxis = input.GetAxis("AimVert");
            xAxis += input.GetAxis("AimHoriz");
            if (Input.GetMouseButton(0))
            {
                xAxis = yAxis = 0;
            }
        }

        yAxis *= invertedY;

        // Shapes the absolute axis through the response curve and flips the sign, so the curve
        // sets feel and the flip matches how the cursor is used.
        xAxis = -(UseSharperControllerAxisCurve ? ControllerAxisCurveSharper : ControllerAxisCurve).Evaluate(Mathf.Abs(xAxis)) * Mathf.Sign(xAxis);

        if (_cameraFlipped)
        {
            xAxis = -xAxis;
        }

        // Joystick only: the horizontal value eases toward the new input. A sign change uses the
        // Flip rate.
        if (GameData.CurrentControllerType == ControllerType.Joystick)
        {
            float mul = 1;
            float sameFlipBlend = ControllerHorizAimBlendRate;
            float switchFlipBlend = ControllerHorizLookBlendRate;
            if (_aimingBall)
            {
                mul = (Mathf.Sign(xAxis) != Mathf.Sign(_lastHorizAxis)) ? ControllerFlipHorizAimBlendRate : sameFlipBlend;
            }
            else
            {
                mul = (Mathf.Sign(xAxis) != Mathf.Sign(_lastHorizAxis)) ? ControllerFlipHorizLookBlendRate : switchFlipBlend;
            }
            xAxis = Mathf.MoveTowards(_lastHorizAxis, xAxis, GameTime.DeltaTime * mul);
        }
        _lastHorizAxis = xAxis;

        // Shapes the vertical axis with a smooth curve on its absolute value, keeping the sign.
        yAxis = MathHelper.SmoothLerp(0, 1, Mathf.Abs(yAxis)) * Mathf.Sign(yAxis);

        // Pull-back can move at 2 units per second with pointer input. The pad path below already
        // smooths, so it uses 1000, which is effectively instant.
        float finalPullBackSpeedScalar = 2;
        // Pad aiming treats the vertical stick as a rate, not a position. The value is integrated
        // into _lastFinalVertAxis between -1 and -0.001; positive input moves it toward -1, a
        // stronger shot. Near the end, from -0.7 to -0.95, pushing with input over 0.5 slows to
        // 0.3 of the rate. The upper limit of -0.001 means a pad aim never reaches zero strength.
        if (_aimingBall && GameData.UsingController)
        {
            float padAimBlend = PadAimBlendCurve.Evaluate(Mathf.Abs(yAxis)) * PadAimBlendRate;
            if (Mathf.Abs(yAxis) > 0.01f)
            {
                yAxis = Mathf.MoveTowards(_lastVertAxis, yAxis, padAimBlend * 0.5f * TimeHelper.GameTime.DeltaTime);
            }
            _lastVertAxis = yAxis;

            float diff = (yAxis > 0.5f) ? MathHelper.MapValueOntoRange(_lastFinalVertAxis, -0.95f, -0.7f, 0.3f, 1) : 1;
            yAxis = Mathf.Clamp(_lastFinalVertAxis - yAxis * padAimBlend * 0.1f * diff * TimeHelper.GameTime.DeltaTime, -1, -0.001f);

            finalPullBackSpeedScalar = 1000f;
        }
        _lastFinalVertAxis = yAxis;

        // Sticks and toggle aiming move a virtual cursor from the last position. Dragging uses
        // both look strengths; aiming moves only horizontally.
        if (_usingSticks || _inToggleAimMode)
        {
            if (_draggingCamera)
            {
                mpos.x = _lastTouch.x + xAxis * Screen.width * PadLookStrengthX * 0.01f * -sensX;
                mpos.y = _lastTouch.y + yAxis * Screen.height * PadLookStrengthY * 0.01f * sensY;
            }
            else
            {
                mpos.x = _lastTouch.x + xAxis * Screen.width * PadAimStrengthX * 0.01f * -sensX;
            }
        }

        // The toggle state before this frame's changes. Release checks use it so the Shoot press
        // that starts a toggle aim can't also fire it.
        bool oldToggle = _inToggleAimMode;

        // For up to 5 seconds after a shot, the impact markers fade along PowerShotFadeCurve. When
        // the curve reaches zero they are hidden and the fake-decal keyword is cleared.
        if (_timeSinceShot < 5 && !_aimingBall &&  _impactProjectorObj.activeSelf)
        {
            _timeSinceShot += Time.deltaTime;

            float intensity = PowerShotFadeCurve.Evaluate(_timeSinceShot);
            
            Color c = Color.white;
            ImpactCircle.GetColor(0, ref c);
            c.a = intensity;
            ImpactCircle.SetColor(0, c);
            ImpactCircle.UpdateProperties();

            WaterImpactCircle.SetColor(c);

            DarkWorldImpactLight.intensity = Mathf.MoveTowards(DarkWorldImpactLight.intensity, 0, Time.deltaTime * 2);

            if (intensity <= Mathf.Epsilon)
            {
                WaterImpactCircle.gameObject.SetActive(false);
                WaterImpactCircle.SetColor(Color.clear);
                _impactProjectorObj.SetActive(false);
                ImpactTreesProjector.SetActive(false);
                PerfectRiskyProjector.gameObject.SetActive(false);
                if (GameData.UsingFakeDecals)
                {
                    Shader.DisableKeyword("FAKE_DECALS");
                    Shader.SetGlobalFloat("_IntersectAlpha", 0.0f);
                }
            }
        }

        // Recomputed after aiming and movement, for the landing zoom check near the end of the
        // update.
        bool ballReady = Ball.IsResting() || Ball.InHole() || Ball.IsReplay;

        if (_aimingBall)
        {
            if (CanLookBehind)
            {
                // Look-behind is either held or toggled, depending on the player's setting.
                if (GameData.HoldToReverseCamera)
                {
                    _cameraFlipped = input.GetButton("LookBehind");
                }
                else if (input.GetButtonDown("LookBehind"))
                {
                    _cameraFlipped = !_cameraFlipped;
                }
            }

            // Releasing the mouse, or pressing A to leave pad toggle aiming, stops any leftover
            // rotation.
            if (Input.GetMouseButtonUp(0) || (oldToggle && _usingSticks && Input.GetButtonDown("PadA")))
            {
                _rotateSpeed = Vector3.zero;
            }
            else
            {
                if (xAxis != 0 || yAxis != 0)
                {
                    _hasUsedSticks = _usingSticks = true;
                }
                else
                {
                    _usingSticks = false;
                }

                // Mouse aiming maps the pointer's sideways offset from a reference point to an
                // absolute yaw. The offset is clamped to ±0.5, doubled, sign-flipped unless aim
                // inversion is on, shaped by the landscape or portrait curve, and scaled by
                // sensitivity and AimAmountAtEdges. Example: reference 0.5, pointer 0.75, curve
                // output 0.5, sensitivity 1 gives 0.5 × 179 = 89.5 degrees from the start yaw,
                // negated by default.
                if (!_hasUsedSticks)
                {
                    float xAxisPos = mpos.x / Screen.width;
                    // If the pointer has stayed within 1% of the width for longer than
                    // AimTimeBeforeCurveReset and sits more than 5% from the reference, the
                    // reference and base yaw move to here. Further movement then uses the full
                    // curve range again.
                    if (Mathf.Abs(xAxisPos - _lastAimAmount) < 0.01f)
                    {
                        _timeAimIsStuck += Time.deltaTime;
                        if (_timeAimIsStuck > AimTimeBeforeCurveReset && Mathf.Abs(xAxisPos - _startTouchForAim) > 0.05f)
                        {
                            _startTouchForAim = xAxisPos;
                            _startAimAngle.y = transform.eulerAngles.y;
                            _timeAimIsStuck = 0;
                        }
                    }
                    else
                    {
                        _timeAimIsStuck = 0;
                    }
                    _lastAimAmount = xAxisPos;

                    float dir = xAxisPos - _startTouchForAim;
                    dir = Mathf.Clamp(dir, -0.5f, 0.5f) * 2;

                    if (HasFixedLaunchVelocity)
                    {
                        dir = 0;
                    }
                    if (!GameData.InvertAimDir)
                    {
                        dir *= -1;
                    }
                    float sign = Mathf.Sign(dir);
                    dir = sign * ((Screen.width > Screen.height) ? AimAmountCurve : AimAmountCurvePortrait).Evaluate(Mathf.Abs(dir));

                    dir *= sensX;

                    Vector3 la = transform.eulerAngles;
                    if (!HasFixedLaunchVelocity)
                    {
                        la.y = _startAimAngle.y + dir * AimAmountAtEdges;
                    }
                    transform.eulerAngles = la;

                    _rotateSpeed.y = 0;
                }
                else
                {
                    // Stick and toggle aiming turn by rotation speed instead: 10000 degrees per
                    // second per screen width of cursor movement.
                    float diffX = mpos.x - _lastTouch.x;
                    if (diffX != 0)
                    {
                        _rotateSpeed.y = 10000 * diffX / Screen.width;
                    }
                    _lastTouch = mpos;
                }

            }

            _lastTouch = mpos;
        }
        else
        {
            // Zoom and out-of-bounds handling only while the ball rests or replays outside the
            // hole. Out of bounds, the camera uses FarHeight and snaps to position.
            if (Ball.IsResting() || Ball.IsReplay)
            {
                if (!Ball.InHole())
                {
                    UpdateZoom(false);
                    outOfBounds = Ball.IsOutOfBounds() && !Ball.IsReplay;
                    focusHeight = ((!Ball.IsOutOfBounds() || Ball.IsReplay) ? _currentIdleHeight : FarHeight);
                }
            }

            //Touch started 
            if (!_draggingCamera)
            {
                bool doAim = IsMouseDown();
                // An aim starts from a click, a forced aim after a cut camera, or Shoot, unless
                // just unpaused, editing a spline, or loading a scene.
                bool startAim = (doAim ||
                         _forceAim ||
                         (input.GetButtonDown("Shoot") && !_wasPaused)
                        ) && !EditingSplineCamera &&
                        !GameUI.IsLoadingScene;
                if (startAim || yAxis != 0 || xAxis != 0)
                {
                    Vector3 aimPos = CameraObj.GetComponent<Camera>().WorldToScreenPoint(_targetObject.position);
                    aimPos.z = 0;
                    Vector3 diff = mpos - aimPos;

                    float realDist = diff.magnitude;

                    bool near = false;
                    if (startAim)
                    {
                        // A click counts as on the ball within 100 pixels, or within 0.25 inch
                        // when the screen reports its DPI. At 160 DPI that is 40 pixels.
                        near = realDist < 100f;

                        if (Screen.dpi > 0)
                        {
                            near = (realDist / Screen.dpi) < 0.25f;
                        }
                    }

                    bool toggledAim = false;
                    // Shoot or a forced aim starts toggle aiming with the cursor placed on the
                    // ball. This is allowed only when the ball can be aimed and is ready or
                    // attached.
                    if (input.GetButtonDown("Shoot") || _forceAim)
                    {
                        if (!EditingSplineCamera && Ball.CanAim())
                        {
                            if (ballReady || Ball.IsAttached)
                            {
                                mpos = aimPos;
                                _inToggleAimMode = true;
                                near = true;
                                _hasUsedSticks = true;
                                toggledAim = true;
                            }
                        }
                    }
                    if (!toggledAim)
                    {
                        _inToggleAimMode = false;
                    }

                    if ((yAxis != 0f) || (xAxis != 0f))
                    {
                        _usingSticks = _hasUsedSticks = true;
                    }
                    else if (doAim)
                    {
                        _hasUsedSticks = false;
                    }

                    // Starting an aim resets all per-aim state: distance blend start, sway phase,
                    // impact animations, touch samples, pointer references, the cancel prompt, and
                    // base angles.
                    if (near && !_isPinching && Ball.CanAim() && !didPinch && AllowAimingBall && GameScene.CurrentHole.IsPlayableLevel)
                    {
                        focusHeight = NearHeight;
                        _initCameraDist = z;
                        _cameraDistLerp = 0;
                        _blendingFromTouch = true;
                        _aimingBall = true;

                        if (OnBeginAiming != null)
                        {
                            OnBeginAiming();
                        }

                        if (BlendWithZoomToAim || BlendIntoZoomToAim)
                        {
                            _oldBlendTargetPos = transform.position;
                            _targetBlendRatio = 0;
                        }

                        if (OnCameraFlipStatusChanged != null)
                        {
                            OnCameraFlipStatusChanged(true);
                        }

                        _hadRiskyShot = false;

                        _riskyShotCycleStartTime = Time.time;
                        _impactAnimator.ResetTime(0);
                        WaterImpactCircle.ResetTime(0);

                        _aimedWithTouch = false;
                        _aimTime = 0;
                        _timeHeldInPowerShotLocation = 0;
                        _aimRatios.Clear();

                        _lastAimTouch = mpos;
                        _startTouch = mpos.x / Screen.width;
                        _startTouchForAim = _startTouch;
                        _lastAimAmount = _startTouch;
                        _timeAimIsStuck = 0;
                        _hasAimedEnough = false;
                        _wasAiming = false;
                        _startAimAngle = transform.eulerAngles;
                        _lastStickAimRatio = 0;
                    }
                    else if (!_draggingCamera)
                    {
                        if (!input.GetButtonDown("Shoot") || EditingSplineCamera)
                        {
                            if (!_doneInitialCamera)
                            {
                                EndCameraIntro();
                            }

                            _draggingCamera = true;
                        }
                    }


                    _lastTouch = mpos;

                    _forceAim = false;
                }
            }
        }

        if (Input.GetMouseButton(0) || _inToggleAimMode || xAxis != 0 || yAxis != 0)
        {
            //Dragging
            if (_draggingCamera)
            {
                // Sideways movement of 19.2 pixels on a 1920-wide screen gives 100 degrees per
                // second of yaw. Vertical movement sets pitch at 3000 per screen height.
                float xDiff = mpos.x - _lastTouch.x;
                if (!_usingSticks || _inToggleAimMode || xDiff != 0)
                {
                    _rotateSpeed.y = 10000 * (xDiff) / Screen.width;
                }

                _rotateSpeed.x = 3000 * (_lastTouch.y - mpos.y) / Screen.height;

                if (!GameData.UsingController)
                {
                    _rotateSpeed.y *= sensX;
                    _rotateSpeed.x *= sensY;
                }

                _lastTouch = mpos;

                // Manual dragging restarts the idle timer only when no fly-back is under way and
                // the ball has been seen.
                if (_moveRestoreRatio == 0 && _playerHasSeenBall)
                {
                    _timeSinceMove = 0;
                }
            }
        }
        else
        {
            if (_draggingCamera)
            {
                _draggingCamera = false;
                _usingSticks = false;

                if (Input.GetMouseButtonUp(0) || xAxis == 0 || yAxis == 0)
                {
                    // After a release, yaw speed is limited to ±1000, so a fast flick coasts but
                    // can't spin wildly.
                    _rotateSpeed.y = Mathf.Clamp(_rotateSpeed.y, -1000, 1000);
                }
            }
            else
            {
                _usingSticks = false;

                // With no input, pitch speed dies out at 1500 per second.
                _rotateSpeed.x = Mathf.MoveTowards(_rotateSpeed.x, 0, 1500 * Time.deltaTime);
            }
        }

        if (HasFixedLaunchVelocity)
        {
            _rotateSpeed = Vector2.zero;
        }

        // Applies and decays the rotation. Sticks integrate over real frame time. Mouse speeds
        // were set from per-frame deltas, so they use a fixed 1/60, which means 100 degrees per
        // second turns 1.67 degrees per frame. Speed decays at 3000 per second, or 1500 after
        // stick use.
        if (_rotateSpeed.sqrMagnitude != 0 && !_isPinching)
        {
            Vector3 ang = transform.eulerAngles;

            float modifier = _usingSticks ? TimeHelper.GameTime.DeltaTime : 1f / 60f;

            ang.x += _rotateSpeed.x * modifier;
            ang.x = Mathf.Clamp(ang.x, MinPitch, MaxPitch);

            ang.y += _rotateSpeed.y * modifier;

            transform.eulerAngles = ang;

            float magnitude = _rotateSpeed.magnitude;
            magnitude = Mathf.MoveTowards(magnitude, 0, TimeHelper.GameTime.DeltaTime * ((_hasUsedSticks) ? 1500 : 3000));
            _rotateSpeed = _rotateSpeed.normalized * magnitude;
        }

        float holdBreathFOVRatio = HoldBreathFOVRatio;

        if (_aimingBall)
        {
            // Aiming: pull-back is measured from _lastAimTouch, which drifts to the screen centre
            // at 200 pixels per second. _startTouch is a 0–1 ratio, so its rate of 200 per second
            // reaches 0.5 within one frame at normal frame rates.
            Vector3 origPos = new Vector3(0.5f * Screen.width, 0.5f * Screen.height, 0);
            _lastAimTouch = Vector3.MoveTowards(_lastAimTouch, origPos, Time.deltaTime * 200);
            _startTouch = Mathf.MoveTowards(_startTouch, origPos.x / Screen.width, Time.deltaTime * 200);

            // Downward pointer travel as a share of screen height, doubled and capped at 1. A
            // 270-pixel pull on a 1080-tall screen gives 0.5.
            float y2 = (_lastAimTouch.y - mpos.y) / Screen.height;
            if (CanPullUpToAim)
            {
                y2 = Mathf.Abs(y2);
            }

            y2 = 2 * Mathf.Min(0.5f, y2);

            bool cancelled = false;

            if (_hasUsedSticks)
            {
                // Pad aiming uses the integrated stick value, which lies between 0.001 and 1 after
                // negation.
                y2 = -yAxis;
            }
            else
            {
                float cancelRatio = BottomScreenCancelInches;

                // With a known DPI, the cancel line sits BottomScreenCancelInches above the
                // maximum. At 96 DPI and 1080 pixels tall that is 1 − 38.4/1080 ≈ 0.964.
                float offCancelRatio = (Screen.dpi == 0) ? BottomScreenCancelRatio : (1 - ((cancelRatio * Screen.dpi) / Screen.height));
                bool cancelledAtSide = false;
                if (y2 > offCancelRatio)
                {
                    cancelled = true;
                }
                else
                {
                    float xScreenRatio = mpos.x / Screen.width - 0.5f;
                    float maxCancelRatio = EdgeAimScreenRatio * 0.5f;
                    if (Mathf.Abs(xScreenRatio) > maxCancelRatio)
                    {
                        cancelled = true;
                        cancelledAtSide = true;
                    }
                }

                if (!cancelled)
                {
                    _lastTimeOfSafeRatio = Time.time;
                    _lastSafeRatio = y2;
                }
                else if (!cancelledAtSide && !Input.GetMouseButton(0) && Time.time - _lastTimeOfSafeRatio < 0.25f)
                {
                    cancelled = false;
                    y2 = _lastSafeRatio;
                }
                _lastStickAimRatio = y2;
            }

            y2 = Mathf.Clamp01(y2);

            if (!HasFixedLaunchVelocity)
            {
                // Pull-back moves toward its new value at a limited rate. At 2 per second, going
                // from 0 to 1 takes half a second.
                y2 = Mathf.MoveTowards(_lastStickAimRatio, y2, Time.deltaTime * finalPullBackSpeedScalar);
            }

            _lastStickAimRatio = y2;

            float riskyRatio = 0;
            bool pressRiskyShot = false;

            SurfaceData surface = Ball.CurrentSurface;

            float bottomEdgePadding = BottomScreenEdgeMargin;

            // Screen height in inches, taken as 9 when DPI is unknown. Under 3 inches counts as a
            // phone.
            float sreenHeight = (Screen.dpi == 0) ? 9 : Screen.height / Screen.dpi;
            if (sreenHeight < 3)
            {
                bottomEdgePadding = BottomScreenEdgeMarginPhones;
            }

            // With a mouse, sensitivity below 1 shrinks the power zone to as little as half (0.45
            // → 0.3375 at sensitivity 0.5). Sensitivity from 1 to 2 widens it toward 0.9.
            if (!GameData.UsingController)
            {
                if (Mathf.Abs(sensY) < 1)
                {
                    bottomEdgePadding = MathHelper.MapValueOntoRange(sensY, 0, 1, bottomEdgePadding * 0.5f, bottomEdgePadding);
                }
                else
                {
                    bottomEdgePadding = MathHelper.MapValueOntoRange(sensY, 1, 2, bottomEdgePadding, 0.9f);
                }
            }

            y2 = PullBackCurve.Evaluate(y2);

            // Pointer aiming: below the power zone, the ratio is stretched to reach full strength
            // at the zone's edge. With margin 0.45, 0.275 becomes 0.5. Inside the zone on a
            // surface that allows it, strength is 1, and the power shot turns on past 1 − margin ×
            // 0.6 (0.73) in landscape or × 0.75 in portrait.
            if (!_hasUsedSticks)
            {
                if (y2 <= 1 - bottomEdgePadding || !AllowRiskyShot || surface == null || !surface.AllowsRiskyShot)
                {
                    y2 = Mathf.Min(1, MathHelper.InverseLerp(0, 1 - bottomEdgePadding, y2));
                }
                else
                {
                    float rawMul = (Screen.width > Screen.height) ? 0.6f : 0.75f;
                    riskyRatio = Mathf.InverseLerp(1 - bottomEdgePadding * rawMul, 1 - bottomEdgePadding * 0.4f, y2);
                    if (riskyRatio > 0)
                    {
                        riskyRatio = 1;
                        pressRiskyShot = true;
                    }
                    y2 = 1;
                }
            }
            else
            {
                // Pad aiming: power shots come from a button and force full strength.
                pressRiskyShot = input.GetButton("PowerShot");
                pressRiskyShot &= (surface != null && surface.AllowsRiskyShot && AllowRiskyShot);
                if (pressRiskyShot)
                {
                    riskyRatio = y2 = 1;
                }
                else
                {
                    riskyRatio = 0;
                }
            }

            // Fixed launches take any pull-back as full strength and never count as power shots.
            if (HasFixedLaunchVelocity && y2 > 0)
            {
                y2 = 1;
                _lastStickAimRatio = 1;
                pressRiskyShot = false;
            }

            float strengthRatio = y2;

            // A pull-back of 0.5 gives 0.15 + 0.85 × 0.49995/0.9999 ≈ 0.575. Zero stays zero.
            float shotStrength = y2 > 0 ? MathHelper.MapValueOntoRange(y2, 0.0001f, 1, MIN_SHOOT_STRENGTH, 1) : y2;
            LastInputStrengthRatio = shotStrength;

            // Shoot back to ball
            Vector3 shootDir = HasFixedLaunchVelocity ? FixedLaunchVelocity : CameraHolder.forward;
            shootDir.y = 0;
            shootDir.Normalize();

            shootDir.y = Mathf.Tan((Mathf.Deg2Rad) * Mathf.Lerp(Ball.MinShootPitch, Ball.MaxShootPitch, shotStrength));
            shootDir.Normalize();

            float inaccuracy = y2;

            float arcScale = 1;
            bool tracksToSurface = false;
            float puttScale = 0.5f;
            float riskyShotMaxInaccuracy = 6;
            float riskyShotMultipliedReleased = 1;
            float maxCameraDistRatio = 1;
            float maxCameraPitchRatio = 1;

            float minStrengthArcYawMove = MinStrengthArcYawMovement;
            float maxStrengthArcYawMove = MaxStrengthArcYawMovement;
            float maxRiskyShotArcYawMove = MaxRiskyArcYawMovement;

            float minStrengthDeviation = MinStrengthDeviation;
            float maxStrengthDeviation = MaxStrengthDeviation;
            float riskyShotStrengthDeviation = RiskyShotStrengthDeviation;

            float arcMovmentDurationScalar = 1;

            if (GameScene.CurrentHole != null)
            {
                shootDir.y *= GameScene.CurrentHole.PitchScalar;
            }

            // A surface scales strength, inaccuracy, camera limits and climb, and replaces the
            // sway tunings with its own values.
            if (surface != null)
            {
                shotStrength *= surface.StrengthMultiplier;
                strengthRatio *= surface.StrengthMultiplier;
                inaccuracy *= surface.InaccuracyMultiplier;

                maxCameraDistRatio *= surface.CameraMaxAimDistRatio;
                maxCameraPitchRatio *= surface.CameraMaxAimPitchRatio;

                minStrengthArcYawMove = surface.MinStrengthArcYawMovement;
                maxStrengthArcYawMove = surface.MaxStrengthArcYawMovement;
                maxRiskyShotArcYawMove = surface.MaxRiskyArcYawMovement;

                minStrengthDeviation = surface.MinStrengthDeviation;
                maxStrengthDeviation = surface.MaxStrengthDeviation;
                riskyShotStrengthDeviation = surface.RiskyShotStrengthDeviation;

                arcMovmentDurationScalar = surface.ArcMovementDurationScalar;

                riskyShotMaxInaccuracy = surface.RiskyShotInaccuracyMultiplier;

                riskyShotMultipliedReleased = surface.RiskyShotStrengthMultiplier;

                arcScale *= surface.PredictionArcRatio;
                shootDir.y *= surface.PitchMultiplier;

                // Surfaces that stick the ball down are putting. When the climb is exactly zero,
                // roll friction becomes the average of the surface's and the ball's dynamic
                // friction.
                if (surface.StickToSurface)
                {
                    tracksToSurface = true;
                    if (shootDir.y == 0)
                    {
                        puttScale = 0.5f * (surface.Material.dynamicFriction + Ball.Collider.material.dynamicFriction);
                    }
                    shootDir.Normalize();
                }
            }

            // Launch speed is interpolated from the ball's minimum to its maximum by strength.
            // Putts use the putt maximum.
            float velScalar = Mathf.Lerp(Ball.MinStrength, (tracksToSurface ? Ball.MaxPuttStrength : Ball.MaxStrength), shotStrength);

            pressRiskyShot &= !tracksToSurface;

            float animationRate = 1;

            // The first power-shot frame picks a random sway phase, either now or half a cycle
            // later, and shifts the impact animations to match.
            if (pressRiskyShot)
            {
                if (!_hadRiskyShot)
                {
                    //Use random cycle start
                    float delay = UnityEngine.Random.value > 0.5f ? RiskyShotCycleDuration * 0.5f : 0;
                    _riskyShotCycleStartTime = Time.time + delay;
                    _impactAnimator.ResetTime(-delay);
                    WaterImpactCircle.ResetTime(-delay);
                }
                else if (Time.time > _riskyShotCycleStartTime)
                {
                    float cyclePos = ((Time.time - _riskyShotCycleStartTime) % arcMovmentDurationScalar) / arcMovmentDurationScalar;

                    animationRate = RiskyShotCurve.Evaluate(cyclePos);
                }

                // Power shots scale launch speed by the surface's power-shot multiplier, which has
                // full effect while riskyRatio is 1.
                velScalar = Mathf.Lerp(velScalar, velScalar * riskyShotMultipliedReleased, riskyRatio);
            }

            _hadRiskyShot = pressRiskyShot;

            // The sway cycle is the surface's scalar times the power-shot or normal duration,
            // times AimingDurationScalar. With defaults and no surface that is 9 seconds.
            arcMovmentDurationScalar *= pressRiskyShot ? RiskyShotCycleDuration : AimCycleDuration;

            arcMovmentDurationScalar *= AimingDurationScalar;

            Vector3 hitPos = Vector3.zero;
            Vector3 impactNormal = Vector3.up;

            bool didHit = false;

            Vector3 trackedSurfacePos = Vector3.zero;

            bool impactAimed = strengthRatio > 0 && !cancelled;
            if (impactAimed)
            {
                _hasAimedEnough = true;
            }

            // The cancel prompt changes only on an edge, and only after this aim was valid once,
            // so it is not shown at the very start of an aim.
            if (_wasAiming != impactAimed)
            {
                if (OnShowCancelShotPromptChanged != null && _hasAimedEnough)
                {
                    OnShowCancelShotPromptChanged(!impactAimed);
                }
                _wasAiming = impactAimed;
            }

            Vector3 pitch = transform.eulerAngles;
            // Pitch moves toward a target set by pull-back at 50 degrees per second, never above
            // MaxPitch. Dark levels use their own far pitch, without the surface's pitch ratio.
            float camDesiredPitch = Mathf.Lerp(NearPitch, (GameScene.CurrentLevelIsDark ? FarPitchDarkMode : FarPitch * maxCameraPitchRatio), y2);
            pitch.x = Mathf.Min(Mathf.MoveTowardsAngle(pitch.x, camDesiredPitch, 50 * Time.deltaTime), MaxPitch);
            transform.eulerAngles = pitch;

            _blendCameraHeightInstantly = _blendingFromTouch ? false : true;

            // Sideways pointer offset from _startTouch is mapped to a lateral camera shift between
            // a quarter and all of the offset value. It is applied with an ease-in on pull-back,
            // so half pull-back gives a quarter of the shift. Sticks, fixed launches and putts get
            // no shift.
            float xDiff = (mpos.x / Screen.width) - _startTouch;
            if (!GameData.UsingController)
            {
                xDiff *= sensX;
            }
            if (HasFixedLaunchVelocity || _usingSticks)
            {
                xDiff = 0;
            }

            float arcOffsetRatio = _cameraFlipped ? 0 : AimArcOffset;
            // A CameraAimOffsetFlipper trigger within 7 units to the right, facing the ray,
            // reverses the lateral shift. At 2.2 units or closer and face-on the shift fully
            // flips; the effect fades out toward 7 units or at 45 degrees.
            if (!_cameraFlipped && !tracksToSurface)
            {
                Vector3 right = transform.right;
                right.y = 0;
                right.Normalize();

                Ray rightSide = new Ray(Ball.transform.position + new Vector3(0, 1, 0), right);
                RaycastHit hit;
                int layerMask = MiscHelper.GetLayerMask("TriggerOnly");
                if (Physics.Raycast(rightSide, out hit, 7, layerMask))
                {
                    if (hit.collider.GetComponent<CameraAimOffsetFlipper>() != null)
                    {
                        float mul = MathHelper.MapValueOntoRangeSmooth(Vector3.Dot(right, hit.normal), -1, -0.707f, -1, 1);
                        mul = MathHelper.MapValueOntoRangeSmooth(hit.distance, 2.2f, 7, mul, 1);
                        arcOffsetRatio *= mul;
                    }
                }
            }

            xDiff = tracksToSurface ? 0 : MathHelper.MapValueOntoRangeSmooth(xDiff, -0.5f, 0.5f, arcOffsetRatio * 0.25f, arcOffsetRatio);

            camLocalPos.x = iTween.FloatInterp(0, xDiff, y2, iTween.EaseType.easeInQuad);

            // Without a zoom-to-aim blend mode, aiming snaps the rig onto the focus target each
            // frame.
            if (!BlendIntoZoomToAim && !BlendWithZoomToAim)
            {
                outOfBounds = true;
            }

            float ballEndInaccuracy = BallEndInaccuracy * inaccuracy;

            // Power shots use the power arc colours and time how long yaw has stayed within 2
            // degrees of one heading.
            if (pressRiskyShot)
            {
                PredictionArc.sharedMaterial.SetColor("_Color_1", AimingColours.PredictionArcPowerShotColor);
                PredictionArc.sharedMaterial.SetColor("_Color_2", AimingColours.PredictionArcPowerShotColorEmission);

                if (Mathf.Abs(Mathf.DeltaAngle(_lastPowerShotYaw, transform.eulerAngles.y)) > 2)
                {
                    _lastPowerShotYaw = transform.eulerAngles.y;
                    _timeHeldInPowerShotLocation = 0;
                }
                else
                {
                    _timeHeldInPowerShotLocation += Time.deltaTime;
                }
            }
            else
            {
                // Rain raises inaccuracy, up to its cap.
                if (RainObject.RainInstance != null)
                {
                    ballEndInaccuracy = Mathf.Min(RainObject.RainInstance.MaxInaccuracy, ballEndInaccuracy * RainObject.RainInstance.InaccuracyScalar);
                }

                if (tracksToSurface)
                {
                    Color puttCol = Color.Lerp(AimingColours.PredictionArcPuttingShortRangeColor, AimingColours.PredictionArcPuttingColor, y2);
                    Color puttColEmiss = Color.Lerp(AimingColours.PredictionArcPuttingShortRangeColorEmission, AimingColours.PredictionArcPuttingColorEmission, y2);
                    PredictionArc.sharedMaterial.SetColor("_Color_1", puttCol);
                    PredictionArc.sharedMaterial.SetColor("_Color_2", puttColEmiss);
                }
                else
                {
                    Color normalCol = Color.Lerp(AimingColours.PredictionArcNormalShortRangeColor, AimingColours.PredictionArcNormalColor, y2);
                    Color normalColEmiss = Color.Lerp(AimingColours.PredictionArcNormalShortRangeColorEmission, AimingColours.PredictionArcNormalColorEmission, y2);
                    PredictionArc.sharedMaterial.SetColor("_Color_1", normalCol);
                    PredictionArc.sharedMaterial.SetColor("_Color_2", normalColEmiss);
                }

                _timeHeldInPowerShotLocation = 0;
            }

            if (GameScene.CurrentHole != null)
            {
                ballEndInaccuracy *= GameScene.CurrentHole.InacurracyScalar;
            }

            if (HasFixedLaunchVelocity)
            {
                velScalar = FixedLaunchVelocity.magnitude;
            }

            // Update trajectory and check for collisions

            if (tracksToSurface)
            {
                PredictPutt(Ball.Transform.position, shootDir * velScalar, shotStrength, puttScale, arcScale, out hitPos, out trackedSurfacePos);

                if (!impactAimed)
                {
                    PredictionArc.gameObject.SetActive(false);
                }
            }
            else
            {
                float arcMultiplier = DefaultShotStrengthMultiplier;

                UpdateTrajectory(Ball.Transform.position, shootDir * velScalar * arcScale * PredictionArcStrengthScalar * arcMultiplier, shotStrength, y2, out hitPos, out impactNormal, out trackedSurfacePos, false, ref didHit, out _);
            }

            Vector3 cameraFocalPos = trackedSurfacePos;

            // The fake-decal keyword follows the impact projector turning on or off.
            bool impactProjWasActive = _impactProjectorObj.activeSelf;

            _impactProjectorObj.SetActive(impactAimed && !tracksToSurface);

            if (GameData.UsingFakeDecals)
            {
                if (!impactProjWasActive && _impactProjectorObj.activeSelf)
                {
                    Shader.EnableKeyword("FAKE_DECALS");
                }
                else if (impactProjWasActive && !_impactProjectorObj.activeSelf)
                {
                    Shader.DisableKeyword("FAKE_DECALS");
                }
            }

            bool waterCircleActive = impactAimed && !tracksToSurface;
            WaterImpactCircle.gameObject.SetActive(waterCircleActive && GameScene.CurrentHole.CanShowWaterImpactCircle);
            PerfectRiskyProjector.gameObject.SetActive(waterCircleActive);
            if (!waterCircleActive)
            {
                WaterImpactCircle.SetColor(Color.clear);
            }

            float scale = 1;
            // Circle scale comes from inaccuracy. Pull-back inaccuracy 0.2 × 3 = 0.6 gives scale 2
            // × 1.1 × 1.5 = 3.3. The light range is then max(2.5, 3.63) = 3.63, with intensity ≈
            // 5.37 from the [3, 6] → [6, 3] map. Power shots multiply inaccuracy by the surface
            // factor first.
            if (impactAimed && !HasFixedLaunchVelocity)
            {
                ImpactCircle.transform.position = hitPos + new Vector3(0, 10, 0);
                WaterImpactCircle.SetPosition(hitPos);

                float xx = ballEndInaccuracy;
                if (pressRiskyShot)
                {
                    xx *= riskyShotMaxInaccuracy;
                }
                scale = ImpactCircle.transform.localScale.x;
                scale = (ImpactFXScaleMin * (xx + 0.5f)) * 1.5f;

                ImpactCircle.transform.localScale = new Vector3(scale, scale, ImpactCircle.transform.localScale.z);
                WaterImpactCircle.SetScale(scale);

                DarkWorldImpactLight.range = Mathf.Max(DarkWorldImpactLightMinScalar, scale * DarkWorldImpactLightScalar);
                DarkWorldImpactLight.intensity = MathHelper.MapValueOntoRange(DarkWorldImpactLight.range, DarkWorldImpactLightIntensityMinRange, DarkWorldImpactLightIntensityMaxRange, DarkWorldImpactLightIntensityAtMinRange, DarkWorldImpactLightIntensityAtMaxRange);
            }

            bool wasTreesProjectorActive = false;
            GameObject impactObject = null;
            // Swinging: two sine waves drive the sway. One moves yaw across the cycle; the other
            // moves strength InnacuracyCurveRateY times faster. With a 9-second cycle, yaw repeats
            // every 9 s and strength every 2.25 s.
            if (!tracksToSurface)
            {
                wasTreesProjectorActive = true;

                float maxSwing = 6.2831855f / arcMovmentDurationScalar;

                maxSwing *= _aimingSwaySpeedScalar;

                float swingY = Mathf.Sin(((Time.time - _riskyShotCycleStartTime) * (maxSwing * InnacuracyCurveRateY))) * _aimingSwayStrengthScalar;
                float swing = Mathf.Sin((Time.time - _riskyShotCycleStartTime) * maxSwing) * _aimingSwayStrengthScalar;

                float maxStrength = (pressRiskyShot ? riskyShotStrengthDeviation : Mathf.Lerp(minStrengthDeviation, maxStrengthDeviation, y2)) * _aimingSwayStrengthScalar;

                // Impact sheet animations run at twice the frame count per sway cycle, so they
                // loop twice per cycle.
                WaterImpactCircle.speed = _impactAnimator.speed = _impactAnimator.TotalFrames * _aimingSwaySpeedScalar * 2 / arcMovmentDurationScalar;

                float minBreath;
                float maxBreath;
                float newDif;
                float newDifY;
                float roundness;
                float perfectAlpha;
                Color projC;

                if (HasFixedLaunchVelocity)
                {
                    swing = swingY = 0;
                    maxStrength = 0;
                    _holdBreathStrength = 1;
                }
                else
                {
                    // Pressing HoldBreath starts a hold when the cooldown allows. Keeping it held
                    // continues for BreathHoldDuration, or without limit in unlimited focus mode.
                    // Strength eases from 1 to 0 over the intro, then recovers along the exit
                    // curve once released.
                    bool holdingBreath = input.GetButtonDown("HoldBreath");
                    bool holdingBreath2 = HoldingBreath;
                    bool holdBreath = false;
                    if (holdingBreath && CanHoldBreath)
                    {
                        holdBreath = true;
                        _lastHoldBreathTime = Time.time;
                        GameScene.Instance.DoHoldBreathSounds();
                    }
                    else if (holdingBreath2)
                    {
                        if (Time.time - _lastHoldBreathTime < BreathHoldDuration || GameData.UnlimitedFocusMode)
                        {
                            holdBreath = true;
                        }
                    }
                    if (holdBreath)
                    {
                        float breathStrength = Mathf.Clamp01((Time.time - _lastHoldBreathTime) / BreathHoldIntroDuration);
                        _holdBreathStrength = iTween.FloatInterp(1, 0, breathStrength, iTween.EaseType.easeInOutCubic);

                        _lastHoldBreathExitTime = Time.time;

                        maxStrength *= _holdBreathStrength;
                    }
                    else if (Time.time - _lastHoldBreathExitTime < BreathHoldExitDuration)
                    {
                        GameScene.Instance.StopHoldBreathSounds();
                        float blend = (Time.time - _lastHoldBreathExitTime) / BreathHoldExitDuration;
                        _holdBreathStrength = BreathHoldExitCurve.Evaluate(blend);
                        maxStrength *= _holdBreathStrength;
                    }
                    else
                    {
                        _holdBreathStrength = 1;
                    }
                }

                // The strength multiplier swings around the default. With 1.05 ± 0.05 and swingY
                // −0.5, it is 1.025.
                minBreath = DefaultShotStrengthMultiplier - maxStrength;
                maxBreath = DefaultShotStrengthMultiplier + maxStrength;

                newDif = (swingY < 0) ? Mathf.Lerp(DefaultShotStrengthMultiplier, minBreath, -swingY) : Mathf.Lerp(DefaultShotStrengthMultiplier, maxBreath, swingY);

                // Yaw sway in degrees. At the peak of the sine with the weakest pull-back, the
                // default is 5 degrees; held breath scales it down.
                newDifY = swing * (pressRiskyShot ? maxRiskyShotArcYawMove : Mathf.Lerp(minStrengthArcYawMove, maxStrengthArcYawMove, y2));

                newDifY *= _holdBreathStrength;

                // Roundness is 1 when the two sways together are at most 0.2 and 0 at 0.7. Held
                // breath pushes it toward 1. Over 0.5 marks the shot as perfect.
                roundness = Mathf.InverseLerp(0.7f, 0.2f, (Mathf.Abs(swing) + Mathf.Abs(swingY)));
                roundness = Mathf.Lerp(1, roundness, Mathf.Clamp01(_holdBreathStrength));

                // The perfect marker fades out for small circles: invisible at scale 0.6, full at
                // 5.
                perfectAlpha = roundness * Mathf.InverseLerp(0.6f, 5, scale);
                _lastShotWasPerfect = (roundness > 0.5f);

                if (GameData.ShowFullAimIntersection)
                {
                    perfectAlpha = Mathf.Min(1, perfectAlpha + 0.25f);
                }

                projC = new Color(1, 1, 1, perfectAlpha);
                
                PerfectRiskyProjector.SetColor(0, projC);
                PerfectRiskyProjector.UpdateProperties();

                if (GameData.UsingFakeDecals)
                {
                    Shader.SetGlobalFloat("_IntersectAlpha", perfectAlpha);
                }

                if (waterCircleActive)
                {
                    if (pressRiskyShot)
                    {
                        Color c = Color.Lerp(AimingColours.ImpactCirclePowerShotColor, AimingColours.ImpactCirclePowerShotPerfectColor, roundness);

                        ImpactCircle.SetColor(0, c);
                        ImpactCircle.UpdateProperties();
                        WaterImpactCircle.SetColor(c);
                    }
                    else
                    {
                        Color c = Color.Lerp(AimingColours.ImpactCircleNormalColor, AimingColours.ImpactCircleNormalPerfectColor, roundness);
                        ImpactCircle.SetColor(0, c);
                        ImpactCircle.UpdateProperties();
                        WaterImpactCircle.SetColor(c);
                    }
                }

                shootDir = Quaternion.Euler(0, newDifY, 0) * shootDir;

                if (HasFixedLaunchVelocity)
                {
                    shootDir = FixedLaunchVelocity.normalized;
                }

                // Second pass: the swayed velocity, drawing the arc and the bounce path when
                // aimed, and reporting tree or Default-layer hits.
                velScalar *= newDif;

                UpdateTrajectory(Ball.Transform.position, shootDir * velScalar * arcScale * PredictionArcStrengthScalar, shotStrength, y2, out hitPos, out impactNormal, out trackedSurfacePos, impactAimed, ref wasTreesProjectorActive, out impactObject);

                Shader.SetGlobalVector("_IntersectPos", hitPos);
                AimImpactPos = hitPos;

                PerfectRiskyProjector.transform.position = hitPos;

                if (!impactAimed)
                {
                    if (PredictionArc.gameObject.activeSelf)
                    {
                        PredictionArc.gameObject.SetActive(false);
                    }
                    if (BounceArc.gameObject.activeSelf)
                    {
                        BounceArc.gameObject.SetActive(false);
                    }

                    if (NewArcLineShadowProjector.gameObject.activeSelf)
                    {
                        NewArcLineShadowProjector.gameObject.SetActive(false);
                    }
                    if (ArcLineShadowProjector.gameObject.activeSelf)
                    {
                        ArcLineShadowProjector.gameObject.SetActive(false);
                    }
                }

                // Tells the ball the live aim, or zero while strength is zero.
                Ball.UpdateAimDir(shootDir * velScalar * ((shotStrength == 0) ? 0 : 1), true);
            }
            else
            {
                _lastShotWasPerfect = false;
                _holdBreathStrength = 1;
            }

            ImpactTreesProjector.SetActive(!tracksToSurface && wasTreesProjectorActive);
            // A tree or Default hit shows the tree marker along the hit normal. A hole hit is
            // treated as flat at the hole's height.
            if (wasTreesProjectorActive)
            {
                if (impactObject != null && impactObject.GetComponent<GolfHole>())
                {
                    impactNormal = Vector3.up;
                    hitPos.y = impactObject.transform.position.y;
                }

                ImpactTreesProjector.transform.up = impactNormal;
                ImpactTreesProjector.transform.position = hitPos + impactNormal * 0.3f;

                PerfectRiskyProjector.gameObject.SetActive(false);

                Shader.SetGlobalFloat("_IntersectAlpha", 0);
            }

            float cameraMaxOutAnglePowerSwing = FarHeightSwinging;
            float cameraPowerShotFocusRatio = PowerShotCameraFocusRatio;
            float cameraMaxFocusRatio = MaxCameraFocusRatio;

            if (GameScene.CurrentHole.OverrideCameraSettings)
            {
                if (GameScene.CurrentHole.PowerShotCameraFocusRatioOverride > 0)
                {
                    cameraPowerShotFocusRatio = GameScene.CurrentHole.PowerShotCameraFocusRatioOverride;
                }
                if (GameScene.CurrentHole.FarHeightSwingingOverride > 0)
                {
                    cameraMaxOutAnglePowerSwing = GameScene.CurrentHole.FarHeightSwingingOverride;
                }
            }

            // The first CameraAimModifier trigger under the predicted spot blends its overrides
            // in, at full effect at MinDistFromCenter and none at MaxDistFromCenter.
            if (!tracksToSurface)
            {
                int layerMask = MiscHelper.GetLayerMask("TriggerOnly");
                Collider[] cols = Physics.OverlapSphere(trackedSurfacePos, 0.1f, layerMask);
                foreach (var col in cols)
                {
                    var mod = col.GetComponent<CameraAimModifier>();
                    if (mod != null)
                    {
                        float dist = Peltelix.Core.MyExtensions.DistanceXZ(trackedSurfacePos, mod.transform.position);
                        float ratio = Mathf.InverseLerp(mod.MaxDistFromCenter, mod.MinDistFromCenter, dist);

                        if (mod.ModifyFarHeightSwinging)
                        {
                            cameraMaxOutAnglePowerSwing = Mathf.Lerp(cameraMaxOutAnglePowerSwing, mod.FarHeightSwinging, ratio);
                        }
                        if (mod.ModifyPowerShotFocusRatio)
                        {
                            cameraPowerShotFocusRatio = Mathf.Lerp(cameraPowerShotFocusRatio, mod.PowerShotFocusRatio, ratio);
                        }
                        if (mod.ModifyHoldBreathFOVRatio)
                        {
                            holdBreathFOVRatio = Mathf.Lerp(holdBreathFOVRatio, mod.HoldBreathFOVRatio, ratio);
                        }
                        if (mod.ModifyMaxFocusRatio)
                        {
                            cameraMaxFocusRatio = Mathf.Lerp(cameraMaxFocusRatio, mod.MaxFocusRatio, ratio);
                        }
                        break;
                    }
                }
            }

            if (tracksToSurface)
            {
                focusHeight = Mathf.Lerp(NearHeightPutting, FarHeightPutting, y2 * maxCameraDistRatio);
            }
            else
            {
                focusHeight = Mathf.Lerp(NearHeightSwinging, GameScene.CurrentLevelIsDark ? FarHeightSwingingDarkMode : cameraMaxOutAnglePowerSwing, y2 * maxCameraDistRatio);
            }

            focusTarget.y = _targetObject.position.y;

            // Share of the way from the ball to the crossing point where the pivot sits. Held
            // breath pulls it toward 1: ratio 0.55 with HoldBreathFocusRatio 0.7 and breath fully
            // held gives 0.865.
            float camFocusRatio = 0.5f;
            float diagMul = _cameraFlipped ? FlipCameraFocusRatio : 1;
            if (pressRiskyShot)
            {
                camFocusRatio = (GameScene.CurrentLevelIsDark ? PowerShotCameraFocusRatioDarkMode : cameraPowerShotFocusRatio) * diagMul;
            }
            else if (tracksToSurface)
            {
                camFocusRatio = _cameraFlipped ? FlipPuttingFocusRatio : PuttingCameraFocusRatio;
            }
            else
            {
                camFocusRatio = Mathf.Lerp(MinCameraFocusRatio, GameScene.CurrentLevelIsDark ? MaxCameraFocusRatioDarkMode : cameraMaxFocusRatio, strengthRatio) * diagMul;
            }

            camFocusRatio = Mathf.Lerp(Mathf.Lerp(camFocusRatio, 1, HoldBreathFocusRatio), camFocusRatio, _holdBreathStrength);

            // With ratio 0.55 and full strength, the pivot sits 55% of the way to the crossing
            // point, at ball height.
            focusTarget = Vector3.Lerp(_targetObject.position, cameraFocalPos, camFocusRatio * strengthRatio);
            focusTarget.y = _targetObject.position.y;

            _aimTime += Time.deltaTime;
            if ((_aimTime > 0.3f))
            {
                _aimedWithTouch |= Input.touchCount > 0;
            }
            // Touch aims sample launch speed every frame and keep the last 20, so release can
            // ignore the finger's last movement as it lifts.
            if (_aimedWithTouch)
            {
                AimRatio s;
                s.Ratio = velScalar;
                s.Time = Time.time;
                _aimRatios.Enqueue(s);

                if (_aimRatios.Count > 20)
                {
                    _aimRatios.Dequeue();
                }
            }

            // Release: mouse up, or Shoot while toggle aiming, with the ball ready or attached.
            // Cancel: the Cancel button, Shoot while not validly aimed, or the ball no longer
            // resting and not attached.
            bool justShot = Input.GetMouseButtonUp(0) || input.GetButtonDown("Shoot") & oldToggle && (ballReady || Ball.IsAttached);
            bool cancelled2 = input.GetButtonDown("Cancel") || (input.GetButtonDown("Shoot") && oldToggle && !impactAimed);

            if (!Ball.IsResting() && !Ball.IsAttached)
            {
                cancelled2 = true;
            }

            if (cancelled2)
            {
                impactAimed = false;
            }

            if (justShot || cancelled2)
            {
                GameScene.Instance.StopHoldBreathSounds();

                if (!cancelled)
                {
                    // Uses the oldest sample from the last 0.3 s. With samples 0.5, 0.35, 0.25 and
                    // 0.1 s old, the first two are dropped and the 0.25 s one is used.
                    if (_aimedWithTouch)
                    {
                        float time = 0;
                        while (_aimRatios.Count > 0 && time < 0.3f)
                        {
                            AimRatio a = _aimRatios.Dequeue();
                            time = Time.time - a.Time;
                            if (time < 0.3f)
                            {
                                velScalar = a.Ratio;
                            }
                        }
                    }

                    if (!_blendCameraHeightInstantly)
                    {
                        _initCameraDist = z;
                        _cameraDistLerp = 0;
                    }

                    if (OnShowCancelShotPromptChanged != null)
                    {
                        OnShowCancelShotPromptChanged(false);
                    }

                    //Take shot
                    if (impactAimed)
                    {
                        _wasPutt = tracksToSurface;
                        if (tracksToSurface)
                        {
                            if (RainObject.RainInstance != null)
                            {
                                velScalar *= RainObject.RainInstance.PuttingStrengthScalar;
                            }
                        }
                        ImpactTreesProjector.SetActive(false);
                        CameraWasFlipped = true;
                        Ball.Launch(shootDir * velScalar, shotStrength, tracksToSurface, pressRiskyShot, false, true);
                        HasFixedLaunchVelocity = false;
                        GameScene.Instance.GameData.DoShot(shotStrength, pressRiskyShot, tracksToSurface, LastShotWasPerfect);
                        _timeSinceShot = 0;
                        _timeSinceMove = TimeAfterMoveForRestore;
                        if (_cameraFlipped)
                        {
                            _cameraFlipped = false;
                            transform.eulerAngles += new Vector3(0, 180, 0);
                        }
                        if (tracksToSurface)
                        {
                            _impactProjectorObj.SetActive(false);
                            ImpactTreesProjector.SetActive(false);
                            WaterImpactCircle.gameObject.SetActive(false);
                            WaterImpactCircle.SetColor(Color.clear);
                            if (GameData.UsingFakeDecals)
                            {
                                Shader.DisableKeyword("FAKE_DECALS");
                            }
                        }
                    }
                    else
                    {
                        _impactProjectorObj.SetActive(false);
                        ImpactTreesProjector.SetActive(false);
                        WaterImpactCircle.gameObject.SetActive(false);
                        WaterImpactCircle.SetColor(Color.clear);
                        if (GameData.UsingFakeDecals)
                        {
                            Shader.DisableKeyword("FAKE_DECALS");
                        }
                    }
                }
                else
                {
                    if (OnShowCancelShotPromptChanged != null)
                    {
                        OnShowCancelShotPromptChanged(false);
                    }
                    _impactProjectorObj.SetActive(false);
                    ImpactTreesProjector.SetActive(false);
                    WaterImpactCircle.gameObject.SetActive(false);
                    WaterImpactCircle.SetColor(Color.clear);
                    if (GameData.UsingFakeDecals)
                    {
                        Shader.DisableKeyword("FAKE_DECALS");
                    }
                }

                // Any release or cancel clears all aiming state and hides the arcs. Clearing the
                // flip without adding 180 degrees back leaves the rig facing the unflipped
                // direction.
                outOfBounds = false;
                _hasAimedEnough = false;
                _aimingBall = false;
                _cancelTime = Time.time;
                Ball.UpdateAimDir(Vector3.zero, false);

                if (OnCameraFlipStatusChanged != null)
                {
                    OnCameraFlipStatusChanged(false);
                }

                if (_cameraFlipped)
                {
                    _cameraFlipped = false;
                }

                _draggingCamera = false;
                _blendingFromTouch = false;
                _inToggleAimMode = false;

                // No movement when release the touch
                _rotateSpeed = Vector3.zero;

                PredictionArc.gameObject.SetActive(false);
                BounceArc.gameObject.SetActive(false);
            }
        }
        else
        {
            // Not aiming: the lateral shift returns to centre at 2 units per second.
            camLocalPos.x = Mathf.MoveTowards(camLocalPos.x, 0, Time.deltaTime * 2);

            focusTarget = Vector3.MoveTowards(focusTarget, LookTarget.position, Time.deltaTime * 5);

            _holdBreathStrength = 1;

        }

        // Uses the hold-breath FOV ratio, which an aim modifier may have changed this frame,
        // unless OverrideFOV is set.
        CameraObj.fieldOfView = (OverrideFOV == -1) ? GetDefaultFOV(holdBreathFOVRatio) : OverrideFOV;

        if (outOfBounds)
        {
            _targetBlendRatio = 0;
            transform.position = focusTarget;
        }
        else
        {
            // Otherwise the rig eases from _oldBlendTargetPos toward the focus target over one
            // second.
            _targetBlendRatio = Mathf.MoveTowards(_targetBlendRatio, 1, Time.deltaTime);
            Vector3 p = transform.position;
            p.x = iTween.FloatInterp(_oldBlendTargetPos.x, focusTarget.x, _targetBlendRatio, iTween.EaseType.easeInOutCubic);
            p.y = iTween.FloatInterp(_oldBlendTargetPos.y, focusTarget.y, _targetBlendRatio, iTween.EaseType.easeInOutCubic);
            p.z = iTween.FloatInterp(_oldBlendTargetPos.z, focusTarget.z, _targetBlendRatio, iTween.EaseType.easeInOutCubic);
            transform.position = p;
        }

        ballReady = Ball.IsResting() || Ball.InHole() || Ball.IsReplay;
        // The first rested frame in bounds after flight starts a fresh distance blend from the
        // current distance.
        if (ballReady && !_ballWasSleeping && !Ball.IsOutOfBounds())
        {
            // Camera zoom once after ball lands
            _cameraDistLerp = 0;
            _initCameraDist = z;
        }

        // With BlendIntoZoomToAim, the distance blend waits until the positional blend finishes.
        if (!_aimingBall || !BlendIntoZoomToAim || _targetBlendRatio >= 1)
        {
            _cameraDistLerp = Mathf.MoveTowards(_cameraDistLerp, 1, Time.deltaTime * CameraDistBlendRate);
        }
        z = _blendCameraHeightInstantly ? focusHeight : MathHelper.SmoothLerp(_initCameraDist, focusHeight, _cameraDistLerp);
        _blendCameraHeightInstantly = false;

        ApplyLookOffset(ref camLocalPos, z);

        // The touch ring shows under a ready, in-bounds ball when not aiming. It plays the ready
        // sound as it appears and grows from size 1 at NearHeight to 1.5 at MaxIdleHeight.
        if ((ballReady && !Ball.InHole()) || Ball.IsAttached)
        {
            if (!TouchProjector.gameObject.activeSelf && !_aimingBall && !Ball.IsOutOfBounds())
            {
                MasterAudio.PlaySoundAndForget(BallReadySound);
            }
            TouchProjector.gameObject.SetActive(!_aimingBall && !Ball.IsOutOfBounds());
            TouchProjector.transform.position = Ball.Transform.position + new Vector3(0, 1, 0);
            TouchProjector.orthographicSize = MathHelper.MapValueOntoRange(z, NearHeight, MaxIdleHeight, 1, 1.5f);
        }
        else
        {
            TouchProjector.gameObject.SetActive(false);
        }

        if (GameScene.CurrentLevelIsDark)
        {
            DarkWorldLight.transform.position = Ball.Transform.position + new Vector3(0, 1, 0);
        }

        _ballWasSleeping = ballReady && !Ball.IsOutOfBounds();

        if (outOfBounds)
        {
            _oldBlendTargetPos = transform.position;
        }

        // Puts back the flip removed at the start of the update.
        if (_cameraFlipped)
        {
            transform.eulerAngles += new Vector3(0, 180, 0);
        }

        UpdateCollisions();

        // Auto focus: a 60-unit ray along the view sets a target depth in DofFocus's parent space.
        // If it hits nothing, a LookTest ray is tried. The focus eases toward it at 4 per second.
        if (_doneInitialCamera && AutoAdjustDOFPosition)
        {
            Vector3 targetDist = new Vector3(0, 0, _dofTargetDist);

            int layerMask = MiscHelper.GetLayerMask("Floor") | MiscHelper.GetLayerMask("Water") | MiscHelper.GetLayerMask("Wall") | MiscHelper.GetLayerMask("Default") | MiscHelper.GetLayerMask("OutOfBounds");
            if (Physics.Raycast(CameraHolder.position, CameraHolder.forward, out RaycastHit hit, 60, layerMask, QueryTriggerInteraction.Ignore))
            {
                Vector3 hitPoint = (DofFocus.parent == null) ? hit.point : DofFocus.parent.InverseTransformPoint(hit.point);
                _dofTargetDist = targetDist.z = hitPoint.z;
            }
            else
            {
                layerMask = MiscHelper.GetLayerMask("LookTest");
                if (Physics.Raycast(CameraHolder.position, CameraHolder.forward, out RaycastHit hit2, 60, layerMask))
                {
                    Vector3 hitPoint = (DofFocus.parent == null) ? hit2.point : DofFocus.parent.InverseTransformPoint(hit2.point);
                    _dofTargetDist = targetDist.z = hitPoint.z;
                }
            }

            DofFocus.localPosition = Vector3.Lerp(DofFocus.localPosition, targetDist, TimeHelper.GameTime.DeltaTime * 4);
        }

        UpdateDOF();
    }

    /// <summary>
    /// Focus distance is the holder-to-focus distance × 0.8. A distance of 16.25 gives 13, which is
    /// halfway along [1, 25], so 40 at MinPitch and 110 at MaxPitch. At pitch 47.5, halfway along
    /// [15, 80], that blends to 75, halved to 37.5 while aiming. The hole's scalar applies last.
    /// </summary>
    void UpdateDOF()
    {
        if (_depthOfField.active)
        {
            _depthOfField.focusDistance.value = Vector3.Distance(CameraHolder.position, DofFocus.position) * DofFocalDistanceScalar;
            float min = MathHelper.MapValueOntoRange(_depthOfField.focusDistance.value, FocalLengthMinDist, FocalLengthMaxDist, DofFocalLengthAtMinPitchMinDist, DofFocalLengthAtMinPitchMaxDist);
            float max = MathHelper.MapValueOntoRange(_depthOfField.focusDistance.value, FocalLengthMinDist, FocalLengthMaxDist, DofFocalLengthAtMaxPitchMinDist, DofFocalLengthAtMaxPitchMaxDist);
            float p = Mathf.InverseLerp(MinPitch, MaxPitch, transform.eulerAngles.x);
            float val = Mathf.Lerp(min, max, p);
            if (_aimingBall)
            {
                val *= DofFocalLengthScalarWhenAiming;
            }
            val *= GameScene.CurrentHole.DepthOfFieldFocalLengthScalar;
            _depthOfField.focalLength.value = val;
        }
    }

    Vector3 GetMousePos()
    {
        // With several touches the first touch is used; otherwise the mouse position.
        if (Input.touchCount > 1)
        {
            return Input.GetTouch(0).position;
        }
        return Input.mousePosition;
    }

    void PinchCompleted(TKPinchRecognizer pinch)
    {
        _isPinching = false;
    }

    /// <summary>
    /// Moves the look target while not aiming, either by right-mouse drag or by stick. Stick
    /// panning ramps in over 0.5 to 1 second after an aim ends, so 0.75 s after a cancel it runs at
    /// half. Any movement restarts the idle timer, cancels spectating and resets the fly-back.
    /// </summary>
    void UpdatePan(Rewired.Player playerInput)
    {
        bool isPanning = _panningCamera;
        _panningCamera = false;

        if (!AllowMovingCamera)
        {
            return;
        }

        var ratio = Mathf.InverseLerp(0.5f, 1, Time.time - _cancelTime);

        float xAxis = _aimingBall ? 0 : playerInput.GetAxis("AimHoriz") * ratio;
        float yAxis = _aimingBall ? 0 : playerInput.GetAxis("AimVert") * ratio;

        if ((IsMouseHeld(1) && (isPanning || IsMouseDown(1))) || (xAxis != 0 || yAxis != 0))
        {
            if (!_aimingBall)
            {
                if (Ball.IsResting() || Ball.IsReplay || GolfBall.DebugMoveBall)
                {
                    if (!Ball.IsOutOfBounds())
                    {
                        _spectatingPlayerIndex = -1;
                        float disToBall = Ball.transform.position.DistanceXZ(LookTarget.position);
                        if (IsMouseHeld(1))
                        {
                            Vector2 currentPos = Input.mousePosition;
                            if (IsMouseDown(1))
                            {
                                _lastTouchPos = currentPos;
                            }
                            // Right-drag casts both the old and new pointer positions onto the
                            // LookTest layer and moves the target by the difference, so the ground
                            // under the pointer stays under it. The result is clamped to 5 units
                            // outside the terrain bounds.
                            if (currentPos.SquareDistance(_lastTouchPos) > 0)
                            {
                                int layerMask = MiscHelper.GetLayerMask("LookTest");
                                Ray r = CameraObj.ScreenPointToRay(currentPos);
                                Ray r2 = CameraObj.ScreenPointToRay(_lastTouchPos);
                                if (Physics.Raycast(r, out RaycastHit hit, 200, layerMask))
                                {
                                    if (Physics.Raycast(r2, out RaycastHit hit2, 200, layerMask))
                                    {
                                        Vector3 newPos = LookTarget.position + hit2.point - hit.point;
                                        if (_mainTerrain != null)
                                        {
                                            Rect r3 = _mainTerrain.GetBounds();
                                            newPos.x = Mathf.Clamp(newPos.x, r3.xMin - 5, r3.xMax + 5);
                                            newPos.z = Mathf.Clamp(newPos.z, r3.yMin - 5, r3.yMax + 5);
                                        }
                                        LookTarget.position = newPos;
                                    }
                                }
                            }
                            _lastTouchPos = currentPos;
                        }
                        else
                        {
                            Vector3 fwd = transform.forward;
                            Vector3 right = transform.right;
                            fwd.y = right.y = 0;
                            fwd.Normalize();
                            right.Normalize();

                            // Stick panning runs at full speed within MinCameraMoveOffset of the
                            // ball. Past MaxCameraMoveOffset, movement away from the ball slows: a
                            // dot of 0.375 with the outward direction halves the speed, and 0.75
                            // or more stops it.
                            float sens = Mathf.Abs(GameData.MoveSensitivity) * 0.01f;

                            Vector3 inputDir = xAxis * right + yAxis * fwd;
                            float dot = Vector3.Dot((LookTarget.position - Ball.transform.position).normalized, inputDir.normalized);

                            dot = Mathf.Max(0, dot);

                            float finalSpeed = MathHelper.MapValueOntoRange(dot, 0, 0.75f, PanSpeed, 0);
                            finalSpeed = MathHelper.MapValueOntoRange(disToBall, MinCameraMoveOffset, MaxCameraMoveOffset, PanSpeed, finalSpeed);

                            Vector3 move = inputDir * finalSpeed * sens * TimeHelper.GameTime.DeltaTime;
                            LookTarget.position += move;
                        }

                        _panningCamera = true;
                        _timeSinceMove = 0;
                        _moveRestoreRatio = 0;
                        _pinchRestoreRatio = 0;
                        _oldMoveTarget = LookTarget.position;
                        _idleHeightAtPinchEnd = _currentIdleHeight;
                    }
                }
            }
        }

        // Vertical movement of the look target, capped at MaxMoveHeightAboveBall above the ball.
        float updownAxis = _aimingBall ? 0 : playerInput.GetAxis("MoveUpDown");
        if (updownAxis != 0 && !_aimingBall)
        {
            if (Ball.IsResting() || Ball.IsReplay || GolfBall.DebugMoveBall)
            {
                if (!Ball.IsOutOfBounds())
                {
                    _panningCamera = true;
                    _timeSinceMove = 0;
                    _moveRestoreRatio = 0;
                    _pinchRestoreRatio = 0;
                    _oldMoveTarget = LookTarget.position;
                    _idleHeightAtPinchEnd = _currentIdleHeight;

                    float sens = Mathf.Abs(GameData.MoveSensitivity) * 0.01f;

                    Vector3 newPos = LookTarget.position + new Vector3(0, updownAxis * UpDownSpeed * sens * TimeHelper.GameTime.DeltaTime, 0);
                    newPos.y = Mathf.Min(Ball.Transform.position.y + MaxMoveHeightAboveBall, newPos.y);

                    LookTarget.position = newPos;
                }
            }
        }

        // After holing out, the view stays wherever the player moved it, unless spectating, which
        // keeps the view locked on the watched ball.
        if (Ball.GotHole)
        {
            _timeSinceMove = (SpectatingPlayer != null) ? TimeAfterMoveForRestore : 0;
            _moveRestoreRatio = (SpectatingPlayer != null) ? 1 : 0;
            _pinchRestoreRatio = 0;
        }
    }


    bool IsMouseOverGameWindow
    {
        get
        {
            // True when the mouse lies within the screen rectangle, edges included.
            return !(0f > Input.mousePosition.x)
                   && !(0f > Input.mousePosition.y)
                   && !(Screen.width < Input.mousePosition.x)
                   && !(Screen.height < Input.mousePosition.y);
        }

    }

    /// <summary>
    /// Changes the idle distance. The wheel moves it 3 units per notch, the Zoom axis ZoomSpeed
    /// units per second, within [NearHeight − buffer, MaxIdleHeight + buffer] (10 to 65 with
    /// defaults). With no input and no pinch, a distance outside [NearHeight, MaxIdleHeight] eases
    /// back over one second from where zooming stopped.
    /// </summary>
    void UpdateZoom(bool forceUpdate)
    {
        if (GolfBall.DebugMoveBall)
        {
            return;
        }

        if (!AllowZoomingCamera)
        {
            return;
        }

        if (forceUpdate || (Ball.IsResting() || Ball.IsReplay) && !Ball.IsOutOfBounds() && !Ball.WaitingForDelayedShot)
        {
            float mouseScroll = Player.PlayerInput.GetAxis("Zoom");
            // C# groups this as (split screen and player not on controller) or no controller in
            // use.
            if (GameScene.IsSplitScreen && !Player.UsingController || !GameData.UsingController)
            {
                if (Input.mouseScrollDelta.y != 0 && IsMouseOverGameWindow)
                {
                    _currentIdleHeight = Mathf.Clamp(_currentIdleHeight + Input.mouseScrollDelta.y * -3, NearHeight - IdleHeightStretchBuffer, MaxIdleHeight + IdleHeightStretchBuffer);
                    _pinchRestoreRatio = 0;
                    _idleHeightAtPinchEnd = _currentIdleHeight;
                    return;
                }
            }

            if (mouseScroll != 0)
            {
                if (_playerHasSeenBall)
                {
                    _timeSinceMove = 0;
                }
                _currentIdleHeight = Mathf.Clamp(_currentIdleHeight + mouseScroll * TimeHelper.GameTime.DeltaTime * ZoomSpeed, NearHeight - IdleHeightStretchBuffer, MaxIdleHeight + IdleHeightStretchBuffer);
                _pinchRestoreRatio = 0;
                _idleHeightAtPinchEnd = _currentIdleHeight;
                return;
            }

            if (!_isPinching)
            {
                _pinchRestoreRatio = Mathf.MoveTowards(_pinchRestoreRatio, 1, Time.deltaTime);
                if (_currentIdleHeight < NearHeight)
                {
                    _currentIdleHeight = iTween.FloatInterp(_idleHeightAtPinchEnd, NearHeight, _pinchRestoreRatio, iTween.EaseType.easeInOutCubic);
                }
                else if (_currentIdleHeight > MaxIdleHeight)
                {
                    _currentIdleHeight = iTween.FloatInterp(_idleHeightAtPinchEnd, MaxIdleHeight, _pinchRestoreRatio, iTween.EaseType.easeInOutCubic);
                }
            }
        }
    }

    /// <summary>
    /// Keeps the camera above ground. A downward cast from 10 units above the holder looks for
    /// ground within 0.5 below it. If found, pitch rises in 5-degree steps up to half of MaxPitch
    /// until clear, then 7 halvings narrow the clear angle to about 0.04 degrees. If none of the
    /// steps clears, pitch stays at the last angle tried, and nothing happens when pitch already
    /// exceeds that limit.
    /// </summary>
    void UpdateCollisions()
    {
        int layerMask = MiscHelper.GetLayerMask("Floor") | MiscHelper.GetLayerMask("OutOfBounds") | MiscHelper.GetLayerMask("Water") | MiscHelper.GetLayerMask("Default");

        var centerPos = CameraHolder.position;

        float hitDist = 0.5f;

        if (Physics.Raycast(centerPos + new Vector3(0, 10, 0), -Vector3.up, out RaycastHit floorHit, 10 + hitDist, layerMask, QueryTriggerInteraction.Ignore))
        {
            if (floorHit.collider.gameObject.layer == LayerMask.NameToLayer("Default"))
            {
                // For a Default-layer hit, anything of that layer above the holder within the
                // remaining range means the camera is under or inside it, and no adjustment is
                // made.
                if (Physics.Raycast(centerPos, Vector3.up, out floorHit, 10 - floorHit.distance, MiscHelper.GetLayerMask(LayerMask.LayerToName(floorHit.collider.gameObject.layer)), QueryTriggerInteraction.Ignore))
                {
                    return;
                }
            }

            Vector3 lookAng = transform.eulerAngles;

            Vector3 finalLookAngles = lookAng;

            float max = MaxPitch * 0.5f;

            float step = 5;
            float ang = lookAng.x + step;
            while (ang <= max)
            {
                finalLookAngles.x = ang;
                transform.eulerAngles = finalLookAngles;

                if (!Physics.Raycast(CameraHolder.position + new Vector3(0, 10, 0), -Vector3.up, out floorHit, 10 + hitDist, layerMask, QueryTriggerInteraction.Ignore))
                {
                    max = ang;
                    float minAng = ang - step;

                    int numLayers = 7;

                    step *= 0.5f;

                    ang = Mathf.Lerp(minAng, max, 0.5f);
                    for (int i = 0; i < numLayers; ++i)
                    {

                        finalLookAngles.x = ang;
                        transform.eulerAngles = finalLookAngles;

                        if (Physics.Raycast(CameraHolder.position + new Vector3(0, 10, 0), -Vector3.up, out floorHit, 10 + hitDist, layerMask, QueryTriggerInteraction.Ignore))
                        {
                            minAng = ang;
                            ang = Mathf.Lerp(minAng, max, 0.5f);
                        }
                        else
                        {
                            max = ang;
                            ang = Mathf.Lerp(minAng, max, 0.5f);
                        }
                        step *= 0.5f;
                    }

                    transform.eulerAngles = finalLookAngles;
                    return;
                }
                else
                {
                    ang += step;
                }
            }
        }
    }

    /// <summary>
    /// Predicts a putt and draws its path. The landing estimate is start + velocity × (1 −
    /// friction)² × strength × 0.9 × scalar, dropped onto the ground below; friction 0.5 gives a
    /// factor of 0.25 times strength. Strength under 0.01 returns false with nothing drawn.
    /// </summary>
    bool PredictPutt(Vector3 initialPosition, Vector3 velocity, float strengthRatio, float friction, float impactStrengthScalar, out Vector3 impactPosition, out Vector3 focusPosition)
    {
        Vector3 pos = initialPosition;

        impactPosition = pos;
        focusPosition = impactPosition;
        if (strengthRatio < 0.01f)
        {
            return false;
        }

        PredictionArc.gameObject.SetActive(true);

        impactPosition = initialPosition;

        // The path has 40 points, or 100 with the full-putt option, each advanced by the ball's
        // rolling physics.
        int desiredNumPoints = _showFullPutt ? 100 : 40;

        PredictionArc.positionCount = desiredNumPoints;
        PredictionArc.widthMultiplier = 1;
        PredictionArc.startColor = Color.white;

        Color arcTransparent = Color.white;
        arcTransparent.a = 0;

        PredictionArc.endColor = arcTransparent;

        int layerMask = MiscHelper.GetLayerMask("Floor") | MiscHelper.GetLayerMask("OutOfBounds") | MiscHelper.GetLayerMask("Water") | MiscHelper.GetLayerMask("Death");

        impactPosition += velocity * MathHelper.Square(Mathf.Clamp01(1 - friction)) * strengthRatio * 0.9f * impactStrengthScalar;
        if (Physics.Raycast(impactPosition + new Vector3(0, 10, 0), -Vector3.up, out RaycastHit hit, 20, layerMask))
        {
            impactPosition = hit.point;
        }

        Vector3 prevPos = initialPosition;

        float step = 0.1f;

        bool isSleeping = false;

        for (int i = 0; i < desiredNumPoints; ++i)
        {
            if (_showBounces || !isSleeping)
            {
                bool grounded;
                hit = Ball.GetGroundHit(prevPos, out grounded);

                float velocityScalar = (velocity * step).magnitude;

                // Steps of 0.1 s are shortened to as little as 0.06 as the per-step displacement
                // rises from 0.25 to 0.55. Once the ball reports sleeping, the remaining points
                // repeat its last position unless bounces are shown.
                float scalar = (step * MathHelper.MapValueOntoRange(velocityScalar, 0.25f, 0.55f, 1, 0.6f));
                pos = Ball.IterateRollingPhysics(prevPos, ref velocity, false, grounded, hit, scalar, !_showBounces, out isSleeping);
            }
            PredictionArc.SetPosition(i, pos);

            prevPos = pos;
        }

        this.NewArcLineShadowProjector.gameObject.SetActive(false);
        ArcLineShadowProjector.gameObject.SetActive(false);

        focusPosition = impactPosition;

        return true;
    }

    /// <summary>
    /// Predicts a shot by stepping a ballistic path, with drag and wind, for a fixed number of
    /// steps. It reports the first impact, the point where the path comes back down to launch
    /// height, and optionally draws the arc, the bounce path and the arc shadow. It returns whether
    /// an impact was found.
    /// </summary>
    bool UpdateTrajectory(Vector3 initialPosition, Vector3 velocity, float strengthRatio, float screenRatio, out Vector3 impactPosition, out Vector3 impactNormal, out Vector3 focusPosition, bool showArc, ref bool hitTrees, out GameObject impactObject)
    {
        impactPosition = focusPosition = initialPosition;

        Vector3 gravity = Physics.gravity;

        int numIters = 40;

        int numPredictionArcPoints = (showArc && GameData.ShowBounces) ? 40 : 24;

        float endFade = 1;

        // Weak shots shorten the arc's reach and thin its line. Strength 0.15 gives a fade of 0.55
        // and a width of 0.625.
        if (strengthRatio < 0.25f)
        {
            endFade = MathHelper.MapValueOntoRange(strengthRatio, 0.05f, 0.25f, 0.1f, 1);
            if (showArc)
            {
                PredictionArc.widthMultiplier = MathHelper.MapValueOntoRange(strengthRatio, 0.05f, 0.25f, 0.25f, 1);
            }
        }
        else
        {
            if (showArc)
            {
                PredictionArc.widthMultiplier = 1;
            }
        }

        int maxBounces = 10;

        // In low gravity, weaker than −4 upward pull, points, steps, bounce points and step size
        // are all doubled (bounces 1.5×) so the longer flight is still covered.
        if (gravity.y > -4)
        {
            numPredictionArcPoints = Mathf.RoundToInt(numPredictionArcPoints * 2);
            maxBounces = Mathf.RoundToInt((maxBounces * 1.5f));
            numIters *= 2;
        }

        if (showArc)
        {

            if (PredictionArc.gameObject.activeSelf != showArc)
            {
                PredictionArc.gameObject.SetActive(showArc);
            }

            if (BounceArc.gameObject.activeSelf)
            {
                BounceArc.gameObject.SetActive(false);
            }
        }

        bool nextCollisionShowPrediction = showArc;

        if (showArc)
        {
            PredictionArc.positionCount = numPredictionArcPoints;
        }


        float drag = Ball.RigidBody.drag;

        Vector3 position = initialPosition;
        float vel = velocity.magnitude;

        // The step is sized so each step covers about 1.5 units at full strength. Speed 30 at
        // strength 1 gives 0.05 s per step, so 40 steps cover 2 seconds of flight.
        float step = (vel != 0 ? (1.5f / vel) : 0);
        step *= Mathf.Lerp(MIN_SHOOT_STRENGTH, 1, strengthRatio) * endFade;
        if (gravity.y > -4)
        {
            step *= 2;
        }

        int layerMask = MiscHelper.GetLayerMask("Floor") | MiscHelper.GetLayerMask("OutOfBounds") | MiscHelper.GetLayerMask("Water") | MiscHelper.GetLayerMask("ReflectOnly") | MiscHelper.GetLayerMask("Death");
        // When asked, trees, Default and Wisp layers also block. hitTrees is then reused as the
        // output saying a tree or Default hit happened.
        if (hitTrees)
        {
            layerMask |= MiscHelper.GetLayerMask("Tree") | MiscHelper.GetLayerMask("Default") | MiscHelper.GetLayerMask("Wisp");
        }

        int triggerLayer = MiscHelper.GetLayerMask("TriggerOnly");

        bool foundImpact = false;
        // Per-step gravity displacement, ½·g·step², added to the position on every step.
        Vector3 yuff = new Vector3(0, 0.5f * gravity.y * step * step, 0);

        bool endPointreached = false;

        float finalDrag = drag * ArcDragScalar;

        // Drag is applied each step as a multiplier of 1 − drag × step, never below zero.
        float velReduction = Mathf.Clamp01(1 - finalDrag * step);

        Vector3 gravityStep = gravity * step;

        WindObject wind = WindObject.WindInstance;
        impactNormal = Vector3.up;

        bool checkTrees = hitTrees;
        hitTrees = false;

        bool firstHit = true;
        int treesLayer = LayerMask.NameToLayer("Tree");
        int defaultLayer = LayerMask.NameToLayer("Default");

        float checkSphere = Ball.Radius;

        impactObject = null;

        Vector3 totalWindStrength = (wind == null) ? Vector3.zero : wind.GetWindStrength(showArc);

        Vector3 startPosition = initialPosition;
        Vector3 startVelocity = velocity;

        bool hasDistanceWindTrigger = GameScene.CurrentHole.HasWindTriggers;

        for (int i = 0; i < numIters; ++i)
        {
            if (showArc && i < numPredictionArcPoints)
            {
                PredictionArc.SetPosition(i, position);
            }

            if (wind != null)
            {
                float heightAboveGround = Mathf.Max(0, position.y - initialPosition.y);
                velocity += wind.GetResolvedWind(totalWindStrength, heightAboveGround, step) * WindPredictionScalar;
            }

            Vector3 nextPos = position + velocity * step + yuff;
            Vector3 dir = nextPos - position;
            RaycastHit scale;
            // Crossing a wind trigger turns wind on if none was active, or off if one was.
            if (hasDistanceWindTrigger && Physics.Raycast(position, dir.normalized, out scale, dir.magnitude, triggerLayer))
            {
                if (wind == null)
                {
                    wind = scale.collider.GetComponent<WindObject>();
                    if (wind != null)
                    {
                        totalWindStrength = wind.GetWindStrength(showArc);
                    }
                }
                else
                {
                    var extraWind = scale.collider.GetComponent<WindObject>();
                    if (extraWind != null)
                    {
                        wind = null;
                    }
                }
            }

            if (!foundImpact)
            {
                // The first segment uses a ray extended by three ball radii, which avoids a sphere
                // cast starting inside the ground. Later segments sphere-cast with the ball's
                // radius.
                bool didHit = firstHit ? Physics.Raycast(position, dir.normalized, out scale, dir.magnitude + checkSphere * 3, layerMask) : Physics.SphereCast(position, checkSphere, dir.normalized, out scale, dir.magnitude, layerMask);
                firstHit = false;

                if (didHit)
                {
                    // IAimable objects are told they are aimed at and don't stop the path.
                    var ic = scale.collider.GetComponentInParent<IAimable>();
                    if (ic != null)
                    {
                        didHit = false;
                        ic.RegisterAimingAt();
                    }
                }

                if (GameScene.CurrentHole.HasShaderBubbleCollisions && didHit)
                {
                    // Colliders inside a shader bubble only count when the hit point lies within a
                    // bubble.
                    if (scale.collider.gameObject.GetComponentInParent<ShaderBubbleCollidable>() != null && !ShaderBubble.IsPointInsideBubble(scale.point, 0))
                    {
                        didHit = false;
                    }
                }

                if (didHit)
                {
                    foundImpact = true;

                    impactPosition = scale.point + new Vector3(0, 0.1f, 0);
                    
                    // Bounce Arc Stuff
                    if (showArc && _showBounces)
                    {
                        Vector3 orgPos = Ball.transform.position;
                        Ball.transform.position = startPosition;

                        Physics.autoSimulation = false;

                        bool useGrav = Ball.RigidBody.useGravity;
                        bool iskine = Ball.RigidBody.isKinematic;
                        bool wasSleeping = Ball.RigidBody.IsSleeping();

                        Vector3 ovel = Ball.RigidBody.velocity;

                        Ball.RigidBody.useGravity = true;
                        Ball.RigidBody.isKinematic = false;
                        Ball.RigidBody.velocity = startVelocity;

                        Vector3 origRot = Ball.transform.eulerAngles;

                        Ball.SetIsSimulation(true);

                        float maxResets = 0.1f;
                        float finalStepSize = 0.4f;

                        Vector3 impactPos = startPosition;

                        float basePredictionSimulationStep = step * maxResets;

                        bool invalidated = false;
                        int nextBouncePointIndex = 1;

                        Vector3 simPos = startPosition;

                        Vector3 tempFinalPos = Vector3.zero;

                        Vector3 finalRealVelocity = Vector3.zero;

                        if (!BounceArc.gameObject.activeSelf)
                        {
                            BounceArc.gameObject.SetActive(true);
                        }

                        BounceArc.positionCount = maxBounces;
                        BounceArc.SetPosition(0, scale.point);

                        // Fine steps of step × 0.1 run until the ball reports a collision or the
                        // points run out. The simulation then re-arms, seeds its state (reusing
                        // the cached result when the launch matches the last one), and switches to
                        // coarse steps of step × 0.4. Points are added whenever the ball moves
                        // more than √0.1 ≈ 0.32 units. The next time the condition holds, the loop
                        // stops, with at most 80 steps.
                        for (int bn = 0; bn < 80 && nextBouncePointIndex < maxBounces; ++bn)
                        {
                            Ball.SetSimulationVelocity(Ball.RigidBody.velocity);

                            Physics.Simulate(basePredictionSimulationStep);

                            simPos = Ball.transform.position;
                            if (invalidated && impactPos.SquareDistance(simPos) > 0.1f)
                            {
                                impactPos = simPos;
                                BounceArc.SetPosition(nextBouncePointIndex, impactPos);
                                nextBouncePointIndex++;
                            }

                            if (Ball.HasCollidedOnceInSimulation || nextBouncePointIndex >= maxBounces)
                            {
                                impactPos = startPosition;

                                Ball.SetIsSimulation(true);

                                if (invalidated)
                                {
                                    break;
                                }

                                if (_lastSimulationLaunchPos == startPosition && _lastSimulationLaunchVelocity == startVelocity)
                                {
                                    tempFinalPos = Ball.RigidBody.position = Ball.transform.position = _lastSimulationImpactPos;
                                    finalRealVelocity = Ball.RigidBody.velocity = _lastSimulationImpactVelocity;
                                }
                                else
                                {
                                    tempFinalPos = simPos;
                                    finalRealVelocity = Ball.RigidBody.velocity;
                                }

                                invalidated = true;

                                basePredictionSimulationStep = step * finalStepSize;
                            }
                        }

                        _lastSimulationLaunchPos = startPosition;
                        _lastSimulationLaunchVelocity = startVelocity;

                        _lastSimulationImpactPos = tempFinalPos;
                        _lastSimulationImpactVelocity = finalRealVelocity;

                        // Unused points repeat the final position so the line ends cleanly.
                        for (int h = nextBouncePointIndex; h < maxBounces; ++h)
                        {
                            BounceArc.SetPosition(h, simPos);
                        }

                        Ball.SetSimulationVelocity(ovel);

                        Ball.RigidBody.velocity = ovel;
                        Ball.RigidBody.angularVelocity = Vector3.zero;

                        Ball.RigidBody.isKinematic = iskine;
                        Ball.transform.position = orgPos;
                        Ball.RigidBody.position = orgPos;

                        Ball.transform.eulerAngles = origRot;

                        Ball.SetIsSimulation(false);

                        Ball.RigidBody.useGravity = useGrav;
                        
                        if (wasSleeping)
                        {
                            Ball.RigidBody.Sleep();
                        }

                        Physics.autoSimulation = true;
                    }

                    position = scale.point;

                    if (checkTrees && (scale.collider.gameObject.layer == treesLayer || scale.collider.gameObject.layer == defaultLayer))
                    {
                        hitTrees = true;
                        DebugExtension.DebugWireSphere(position, Color.yellow, 0.1f, 0.0f, true);
                        impactNormal = scale.normal;
                        impactObject = scale.collider.gameObject;
                    }
                    else if (impactObject == null)
                    {
                        impactObject = scale.collider.gameObject;
                    }

                    if (showArc)
                    {
                        // After impact the rest of the arc collapses onto the impact point.
                        for (int ii = i + 1; ii < numPredictionArcPoints; ++ii)
                        {
                            PredictionArc.SetPosition(ii, position);
                        }
                    }
                    showArc = false;
                }
            }

            // Interpolates where the path crosses launch height. Going from y = 2 to y = −1 with
            // launch at 0 gives a fraction of 2/3 along that segment.
            if (!endPointreached && nextPos.y <= initialPosition.y)
            {
                endPointreached = true;
                float ration = Mathf.InverseLerp(position.y, nextPos.y, initialPosition.y);
                focusPosition = Vector3.Lerp(position, nextPos, ration);
            }

            startPosition = position;
            startVelocity = velocity;

            position = nextPos;

            velocity += gravityStep;
            velocity *= velReduction;
        }

        if (!foundImpact)
        {
            impactPosition = position;
        }
        if (!endPointreached)
        {
            focusPosition = position;
        }

        bool useUnityShadows = GameData.UsingFakeDecals;

        // The shadow is laid from launch toward impact and scaled by horizontal distance × 0.5, so
        // a 40-unit shot gives 20. The Unity projector uses that as its size; the decal version
        // runs it through a curve against its base scale.
        if (nextCollisionShowPrediction)
        {
            float settingsRatio = ArcLineShadowRatio;
            float arcLineRatio = (Peltelix.Core.MyExtensions.DistanceXZ(impactPosition, initialPosition) * settingsRatio);

            Vector3 newDir = impactPosition - initialPosition;
            newDir.y = 0;

            Vector3 newPos = initialPosition;
            newPos.y = NewArcLineShadowProjector.transform.parent.position.y;

            NewArcLineShadowProjector.transform.parent.position = newPos;
            NewArcLineShadowProjector.transform.parent.forward = newDir.normalized;
            NewArcLineShadowProjector.transform.parent.localScale = new Vector3(arcLineRatio, arcLineRatio, arcLineRatio);
    
            if (useUnityShadows)
            {
                ArcLineShadowProjector.orthographicSize = arcLineRatio;
            }
            else
            {
                arcLineRatio = ArcLineShadowScalePerSourceScale.Evaluate(arcLineRatio);
                NewArcLineShadowProjector.transform.localScale = new Vector3(arcLineRatio * _arcLineShadowProjectorBaseScale.x, arcLineRatio * _arcLineShadowProjectorBaseScale.y, _arcLineShadowProjectorBaseScale.z);
            }
        }

        if (showArc)
        {
            nextCollisionShowPrediction &= _canShowArcShadow;

            if (NewArcLineShadowProjector.gameObject.activeSelf != nextCollisionShowPrediction && !useUnityShadows)
            {
                NewArcLineShadowProjector.gameObject.SetActive(nextCollisionShowPrediction && !useUnityShadows);
            }

            if (ArcLineShadowProjector.gameObject.activeSelf != nextCollisionShowPrediction && useUnityShadows)
            {
                ArcLineShadowProjector.gameObject.SetActive(nextCollisionShowPrediction && useUnityShadows);
            }
        }

        return foundImpact;
    }

    /// <summary>
    /// Returns everything to idle on a map reset. The holder goes back under the rig, both are
    /// placed on the ball, coroutines stop, any running spline jumps to its end, and all aiming
    /// visuals and state are cleared.
    /// </summary>
    void OnResetMap()
    {
        CameraHolder.parent = transform;
        transform.position = LookTarget.position = Ball.transform.position;

        // A pending fade-out is stopped with the other coroutines, so the effect is switched off
        // here.
        if (_fadeOutCoroutine != null) 
        {
            ArcadeFX.enabled = false;
            _arcadeFXOn = false;
            _fadeOutCoroutine = null;
        }

        StopAllCoroutines();
        _inCameraCut = false;
        if (_inCameraSpline)
        {
            _inCameraSpline = false;
            if (_cameraSpline != null)
            {
                CameraHolder.position = _cameraSpline.GetFinalNodePos();
            }
            CameraHolder.localEulerAngles = Vector3.zero;
            if (_cameraSpline != null)
            {
                _cameraSpline.Reset();
            }
            if (OnInitialCameraFinished != null)
            {
                OnInitialCameraFinished();
            }
        }	
        else
        {
            transform.eulerAngles = OriginalLookAngles;
        }

        _doneInitialCamera = true;



        CameraHolder.localPosition = _startCameraOffset;
        CameraHolder.localEulerAngles = Vector3.zero;
        Vector3 pos = CameraHolder.localPosition;
        ApplyLookOffset(ref pos, _currentIdleHeight);
        _depthOfField.aperture.value = DofAperture;

        _targetObject = Ball.transform;

        if (OnShowCancelShotPromptChanged != null)
        {
            OnShowCancelShotPromptChanged(false);
        }
        _hasAimedEnough = false;

        if (OnCameraFlipStatusChanged != null)
        {
            OnCameraFlipStatusChanged(false);
        }

        _aimingBall = false;
        Ball.UpdateAimDir(Vector3.zero, false);

        if (_cameraFlipped)
        {
            _cameraFlipped = false;
        }

        _draggingCamera = false;
        _blendingFromTouch = false;
        _inToggleAimMode = false;

        // No movement when release the touch
        _rotateSpeed = Vector3.zero;

        PredictionArc.gameObject.SetActive(false);
        BounceArc.gameObject.SetActive(false);


        _impactProjectorObj.SetActive(false);
        ImpactTreesProjector.SetActive(false);
        WaterImpactCircle.gameObject.SetActive(false);
        WaterImpactCircle.SetColor(Color.clear);

        _timeSinceMove = TimeAfterMoveForRestore;
        _moveRestoreRatio = 1;
        _aimingDurationScalar = 1;

        if (GameData.UsingFakeDecals)
        {
            Shader.DisableKeyword("FAKE_DECALS");
        }
    }

    /// <summary>
    /// Cancels scripted camera motion. A cut camera's detached holder goes back under the rig at
    /// idle distance.
    /// </summary>
    public void ResetCamera()
    {
        CameraHolder.localEulerAngles = Vector3.zero;
        _inCameraSpline = false;
        if (_inCameraCut)
        {
            CameraHolder.parent = transform;
            CameraHolder.localPosition = _startCameraOffset;
            CameraHolder.localEulerAngles = Vector3.zero;
            Vector3 pos = CameraHolder.localPosition;
            ApplyLookOffset(ref pos, _currentIdleHeight);
            _depthOfField.aperture.value = DofAperture;
        }
        StopAllCoroutines();
    }

    /// <summary>
    /// Changes what the fly-back centres on. With blending, it flies from the current rig position;
    /// without, it jumps at once.
    /// </summary>
    public void LookAtTarget(Transform target, bool doBlend)
    {
        _targetObject = target;
        _oldMoveTarget = transform.position;
        LookTarget.position = target.position;
        _timeSinceMove = TimeAfterMoveForRestore;
        _moveRestoreRatio = doBlend ? 0 : 1;
    }

    public void DoLookAtAnimation(CutCamera camera, float blendTimeIn, float duration, float blendTimeOut, bool blendToNewFacingDir = false, bool isStartCamera = false)
    {
        StartCoroutine(UpdateLookAtAnim(camera, blendTimeIn, duration, blendTimeOut, blendToNewFacingDir, isStartCamera));
    }

    /// <summary>
    /// Plays a cut camera in three phases. First the detached holder blends to the cut camera's
    /// pose in world space. Then it holds for the duration (after any tutorial closes). Last, the
    /// holder goes back under the rig, now at the ball, and blends its local pose back. FOV, focus,
    /// aperture and focal length follow the same blends when enabled.
    /// </summary>
    IEnumerator UpdateLookAtAnim(CutCamera camera, float blendTimeIn, float duration, float blendTimeOut, bool blendToNewFacingDir, bool isStartCamera)
    {
        bool canInterrupt = isStartCamera;
        _inCameraSpline = true;
        _inCameraCut = true;

        if (!camera.ChangeLookAngle)
        {
            camera.transform.forward = CameraHolder.forward;
            camera.transform.position = CameraHolder.position;
        }

        float targetCameraYaw = camera.transform.eulerAngles.y;

        Vector3 startLocalPos = CameraHolder.localPosition;
        Quaternion startLocalRot = CameraHolder.localRotation;

        float startFOV = CameraObj.fieldOfView;

        Vector3 startPos = CameraHolder.position;
        Vector3 targetPos = camera.transform.position;
        Quaternion startRot = CameraHolder.rotation;
        Quaternion endRot = camera.transform.rotation;
        CameraHolder.parent = null;

        var playerInput = Player.PlayerInput;

        bool interrupted = false;
        bool interruptedToShoot = false;

        float startFocalLength = _depthOfField.focalLength.value;
        // The focal length used at close range when aiming.
        float targetFocalLength = (DofFocalLengthAtMinPitchMinDist * DofFocalLengthScalarWhenAiming);

        float targetFOV = camera.RevealCamera.fieldOfView;
        bool useFOV = camera.ChangeFOV;

        bool updateDOF = camera.UpdateDOF;
        Vector3 dofStart = DofFocus.position;

        var mainHole = GameScene.FindMainHole();
        Vector3 dofTarget = dofStart;

        float startAperture = _depthOfField.aperture;
        float targetAperture = camera.DofAperture;
        bool updateAperture = (updateDOF && camera.OverrideDofAperture);

        Transform lookTarget = camera.LookTarget;

        AnimationCurve blendOutPosCurve = (camera.UseCurveForBlendOutPos) ? camera.BlendOutPosCurve : null;

        if (updateDOF)
        {
            if (camera.DofFocusTarget != null)
            {
                dofTarget = camera.DofFocusTarget.position;
            }
            else
            {
                CameraHolder.position = targetPos;
                CameraHolder.rotation = endRot;
                dofTarget = UpdateDOFInCameraSpline(mainHole, out updateDOF);
            }
        }

        GameTimer timer = new GameTimer(blendTimeIn);

        while (!timer.Expired)
        {
            yield return null;

            float blend = iTween.FloatInterp(0, 1, timer.ElapsedFraction, iTween.EaseType.easeInOutQuad);
            CameraHolder.position = Vector3.Lerp(startPos, targetPos, blend);
            CameraHolder.rotation = Quaternion.Lerp(startRot, endRot, blend);

            if (useFOV)
            {
                CameraObj.fieldOfView = Mathf.Lerp(startFOV, targetFOV, blend);
            }

            if (updateDOF)
            {
                DofFocus.position = Vector3.Lerp(dofStart, dofTarget, blend);
                UpdateDOF();
            }

            if (updateAperture)
            {
                _depthOfField.aperture.value = Mathf.Lerp(startAperture, targetAperture, blend);
            }
            _depthOfField.focalLength.value = Mathf.Lerp(startFocalLength, targetFocalLength, blend);
        }

        if (isStartCamera)
        {
            while (TutorialUI.IsTutorialActive)
            {
                yield return null;
            }
        }

        timer.Start(duration);

        // Do camera cut
        while (!timer.Expired && !interrupted)
        {
            // Only start-of-hole cameras can be skipped. Shoot or ReturnToBall ends the hold and
            // limits the blend back to 0.7 seconds.
            if (canInterrupt)
            {
                if (playerInput.GetButtonDown("Shoot"))
                {
                    interruptedToShoot = true;
                    interrupted = true;
                }
                else if (playerInput.GetButtonDown("ReturnToBall"))
                {
                    interrupted = true;
                }

                if (interrupted)
                {
                    blendTimeOut = Mathf.Min(blendTimeOut, 0.7f);
                }
            }
            yield return null;
        }

        // For the blend back, the rig moves to the ball, optionally adopting the cut camera's yaw.
        // It may pivot from the camera's look target, easing toward the ball.
        transform.position = LookTarget.position = Ball.transform.position;
        if (blendToNewFacingDir)
        {
            transform.eulerAngles = transform.eulerAngles.SetY(targetCameraYaw);
        }
        Vector3 targetCameraPos = transform.position;

        if (lookTarget != null)
        {
            transform.position = lookTarget.position;
        }

        CameraHolder.parent = transform;

        Vector3 currentLocalPos = CameraHolder.localPosition;
        Quaternion currentLocalRot = CameraHolder.localRotation;

        timer.Start(blendTimeOut);

        while (!timer.Expired)
        {
            if (canInterrupt)
            {
                // A skip during a blend back longer than 0.7 s restarts the timer at 0.7 s and
                // keeps the fraction done. Halfway through a 2-second blend, 0.35 s remains.
                if ((!interrupted) && blendTimeOut > 0.7f)
                {
                    if (playerInput.GetButtonDown("Shoot"))
                    {
                        interruptedToShoot = true;
                        interrupted = true;
                    }
                    else if (playerInput.GetButtonDown("ReturnToBall"))
                    {
                        interrupted = true;
                    }

                    if (interrupted)
                    {
                        float prev = timer.ElapsedFraction;
                        timer.Start(0.7f);
                        timer.Elapsed = 0.7f * prev;
                    }
                }
            }
            yield return null;

            float blend = iTween.FloatInterp(0, 1, timer.ElapsedFraction, iTween.EaseType.easeInOutQuad);
            CameraHolder.localPosition = Vector3.Lerp(currentLocalPos, startLocalPos, (blendOutPosCurve != null) ? blendOutPosCurve.Evaluate(timer.ElapsedFraction) : blend);
            CameraHolder.localRotation = Quaternion.Lerp(currentLocalRot, startLocalRot, blend);

            if (useFOV)
            {
                CameraObj.fieldOfView = Mathf.Lerp(targetFOV, startFOV, blend);
            }

            if (lookTarget != null)
            {
                transform.position = Vector3.Lerp(lookTarget.position, targetCameraPos, blend);
            }

            if (updateDOF)
            {
                DofFocus.position = Vector3.Lerp(dofTarget, dofStart, blend);
                UpdateDOF();
            }

            if (updateAperture)
            {
                _depthOfField.aperture.value = Mathf.Lerp(targetAperture, DofAperture, blend);
            }
            _depthOfField.focalLength.value = Mathf.Lerp(targetFocalLength, startFocalLength, blend);

        }

        // A skip by Shoot makes the next update start a toggle aim straight away.
        if (interruptedToShoot)
        {
            _forceAim = true;
        }

        CameraHolder.localPosition = startLocalPos;
        CameraHolder.localScale = Vector3.one;
        _oldMoveTarget = transform.position;
        _timeSinceMove = TimeAfterMoveForRestore;
        _moveRestoreRatio = 1;
        _inCameraSpline = false;
        _inCameraCut = false;
    }

    /// <summary>
    /// Expires the idle timer. With blending, the fly-back starts from the rig's current position;
    /// otherwise the fly-back is marked complete.
    /// </summary>
    public void ForceMoveToBall(bool blendCamera)
    {
        _timeSinceMove = TimeAfterMoveForRestore;
        if (blendCamera)
        {
            _oldMoveTarget = transform.position;
        }
        else
        {
            _moveRestoreRatio = 1;
        }
    }

    public bool CameraWasFlipped
    {
        get;
        private set;
    }

    IEnumerator ShowReplay()
    {
        // The replay flags are set for a single frame only.
        ReplayActive = true;

        yield return null;
        SkipReplay = false;
        ReplayActive = false;
    }

    /// <summary>
    /// Does nothing when the flag already matches, so repeated calls with the same value don't turn
    /// the camera.
    /// </summary>
    public void SetCameraFlipped(bool flipped)
    {
        if (flipped != _cameraFlipped)
        {
            _cameraFlipped = flipped;
            // Outside the update the facing holds the flip's 180 (removed and added back there), so
            // the facing turns with the flag.
            transform.eulerAngles += new Vector3(0, 180, 0);
        }
    }

    public void ForceReturnToBall()
    {
        _timeSinceMove = TimeAfterMoveForRestore;
    }

    private SplineController _splineController;
    private Transform _selectedSplineNode = null;
    /// <summary>
    /// Focus distance of the old post-processing profile, read in Awake and restored in OnDestroy.
    /// </summary>
    private float _cachedDofDistance;

    /// <summary>
    /// In-game spline editor, active when EditingSplineCamera is set and no spline is playing. It
    /// draws the nodes and a 100-sample preview of the path, with the nearest node within 5 units
    /// in yellow. Shoot inserts a node at the camera's pose, SelectNode toggles selection and moves
    /// the view onto a node, and Cancel deletes the selected node. While editing, the idle timer
    /// stays at zero and depth of field is off.
    /// </summary>
    void UpdateSplineEditor()
    {
        if (GLDebugDraw == null)
        {
            return;
        }
        GLDebugDraw.enabled = EditingSplineCamera && !_inCameraSpline;

        _depthOfField.active = GameData.UseDOF && !GameScene.IsSplitScreen && (!EditingSplineCamera || _inCameraSpline);

        if (!EditingSplineCamera || _inCameraSpline)
        {
            return;
        }

        _timeSinceMove = 0;

        if (_splineController == null)
        {
            _splineController = FindObjectOfType<SplineController>();
            if (_splineController == null)
            {
                _splineController = Instantiate<SplineController>(SplineControllerPrefab);
            }
        }

        Vector3 camPos = CameraHolder.position;
        // A selected node follows the camera, so flying the camera edits it.
        if (_selectedSplineNode != null && camPos.SquareDistance(_selectedSplineNode.position) > (0.001f))
        {
            _selectedSplineNode.position = camPos;
            _selectedSplineNode.forward = CameraHolder.forward;
        }

        Transform[] nodes = _splineController.GetNodes();

        Transform closestNode = null;

        float closestDist = 5 * 5f;
        for (int i = 0; i < nodes.Length; ++i)
        {
            var node = nodes[i];
            float dist = node.position.SquareDistance(camPos);
            if (dist < closestDist)
            {
                closestDist = dist;
                closestNode = node;
            }
        }

        for (int i = 0; i < nodes.Length; ++i)
        {
            var node = nodes[i];

            Vector3 pos = node.position;
            GLDebug.DrawSphere(pos, (closestNode == node) ? Color.yellow : Color.red, 0.3f);

            GLDebug.DrawArrow(pos, node.forward, 0.25f, 5, Color.yellow);
        }
        if (nodes.Length >= 2)
        {
            var interpolator = (_splineController.GetComponent(typeof(SplineInterpolator))) as SplineInterpolator;
            _splineController.SetupSplineInterpolator(interpolator, nodes);

            interpolator.StartInterpolation(_splineController.TargetTransform, null, false, eWrapMode.LOOP, 0);

            Vector3 lastPos = nodes[0].position;

            for (int i = 1; i <= 100; ++i)
            {
                float time = (float)i * _splineController.Duration / 100f;
                Vector3 nextPos = interpolator.GetHermiteAtTime(time);

                Vector3 diff = nextPos - lastPos;

                Gizmos.color = new Color(diff.magnitude * 2, 0, 0, 1);
                GLDebug.DrawLine(lastPos, nextPos, Color.black);
                lastPos = nextPos;
            }
            interpolator.Reset();
        }

        if (Player.PlayerInput.GetButtonDown("Shoot"))
        {
            GameObject n = new GameObject("node");
            n.transform.parent = _splineController.transform;


            n.transform.position = CameraHolder.position;
            n.transform.forward = CameraHolder.forward;
            // Inserting before the selected node renames the nodes with two-digit indices. With
            // four nodes and node 2 selected, the names become 00, 01, 03, 04 and the new node is
            // 02; the new node also becomes the selection.
            if (_selectedSplineNode != null)
            {
                int index = _selectedSplineNode.GetSiblingIndex();
                n.transform.SetSiblingIndex(index);
                _selectedSplineNode = n.transform;

                for (int i = 0; i < nodes.Length; ++i)
                {
                    int newIndex = i;
                    if (i >= index)
                    {
                        newIndex += 1;
                    }
                    nodes[i].name = string.Format("{0:00}", newIndex);
                }
                _selectedSplineNode.name = string.Format("{0:00}", index);

            }
            else
            {
                n.transform.SetAsLastSibling();

                for (int i = 0; i < nodes.Length; ++i)
                {
                    nodes[i].name = string.Format("{0:00}", i);
                }

                n.name = string.Format("{0:00}", nodes.Length);
            }
            _splineController.UpdateTransforms();
        }

        if (closestNode != null && Rewired.ReInput.players.SystemPlayer.GetButtonDown("SelectNode"))
        {
            if (_selectedSplineNode == closestNode)
            {
                _selectedSplineNode = null;
            }
            else
            {
                _selectedSplineNode = closestNode;

                transform.forward = _selectedSplineNode.forward;
                Vector3 offset = CameraHolder.position - transform.position;

                // Places the rig so the holder, at its current offset, sits on the node.
                Vector3 finalPos = _selectedSplineNode.position - offset;
                LookTarget.position = transform.position = finalPos;
            }
        }

        if (_selectedSplineNode != null && Player.PlayerInput.GetButtonDown("Cancel"))
        {
            DestroyImmediate(_selectedSplineNode.gameObject);
            _splineController.UpdateTransforms();
            _selectedSplineNode = null;
        }
    }

    public void DoCameraShake(CameraShakeData shakeData, float strength = 1f)
    {
        CameraShake.AddShake(shakeData, strength);
    }

    public CameraShakeEffect CameraShake;

    public CameraShakeData HitBallCameraShake;
    public CameraShakeData RiskyShotCameraShake;
    public CameraShakeData PerfectRiskyShotCameraShake;
    public CameraShakeData PerfectWideShotCameraShake;
    public CameraShakeData PerfectNormalShotCameraShake;

    public GameObject HeatHazeObject;
    public CameraFilterPack_3D_Distortion HeatHazeFX;

    public CameraFilterPack_TV_ARCADE ArcadeFX;
    private bool _arcadeFXOn = false;

    Coroutine _fadeOutCoroutine = null;

    /// <summary>
    /// Stops a pending fade-out first, so it can't switch the effect off after this fade-in.
    /// </summary>
    public void FadeInArcadeFX(float duration = 0.5f)
    {
        if (_fadeOutCoroutine != null)
        {
            StopCoroutine(_fadeOutCoroutine);
            _fadeOutCoroutine = null;
        }
        StartCoroutine(DoArcadeFXFadeIn(duration));
    }

    /// <summary>
    /// Fade rises to 2 while alpha rises to 1 over the duration. The effect is only enabled if
    /// screen effects are on.
    /// </summary>
    private IEnumerator DoArcadeFXFadeIn(float duration)
    {
        GameTimer timer = new GameTimer(duration);

        ArcadeFX.enabled = GameData.UseScreenFX;

        ArcadeFX.Fade = 0;
        ArcadeFX.Alpha = 0;
        _arcadeFXOn = true;

        while (!timer.Expired)
        {
            yield return null;
            ArcadeFX.Fade = timer.ElapsedFraction * 2;
            ArcadeFX.Alpha = timer.ElapsedFraction;
        }
    }

    public void FadeOutArcadeFX(float duration = 0.5f)
    {
        _fadeOutCoroutine = StartCoroutine(DoArcadeFXFadeOut(duration));
    }

    private IEnumerator DoArcadeFXFadeOut(float duration)
    {
        GameTimer timer = new GameTimer(duration);
        while (!timer.Expired)
        {
            yield return null;
            ArcadeFX.Fade = (1 - timer.ElapsedFraction) * 2;
            ArcadeFX.Alpha = 1 - timer.ElapsedFraction;
        }
        ArcadeFX.enabled = false;
        _arcadeFXOn = false;
        _fadeOutCoroutine = null;
    }

    /// <summary>
    /// Only applies the option while the arcade effect is meant to be on.
    /// </summary>
    private void OnScreenFXChanged()
    {
        if (_arcadeFXOn)
        {
            ArcadeFX.enabled = GameData.UseScreenFX;
        }
    }

    /// <summary>
    /// Set when a cut camera is skipped with Shoot. The next aim check treats it like a Shoot press
    /// and clears it.
    /// </summary>
    bool _forceAim = false;

    public Boolean PanningCamera
    {
        get
        {
            return _panningCamera;
        }
    }

    private Vector2 _lastTouchPos;

    public bool IsAimingBall
    {
        get
        {
            return _aimingBall;
        }
    }

    bool _showBounces = false;
    bool _showFullPutt = false;

    private SheetAnimator _impactAnimator;

    /// <summary>
    /// Far-away marker meaning no aim impact this frame. It is replaced with the swayed impact
    /// point only while aiming a swinging shot.
    /// </summary>
    public Vector3 AimImpactPos = new Vector3(-9999, -9999, -9999);

    public float FocusFOV
    {
        get
        {
            return MaxFOV * FocusFOVRatio;
        }
    }

    public PostProcessLayer PostProcessLayer
    {
        get
        {
            return _postProcessLayer;
        }
    }

    float _timeHeldInPowerShotLocation;

    private float _lastPowerShotYaw;

    private PostProcessLayer _postProcessLayer;
    private PostProcessVolume _postProcessVolume;

    private UnityEngine.Rendering.PostProcessing.DepthOfField _depthOfField;
    private UnityEngine.Rendering.PostProcessing.Bloom _bloom;

    /// <summary>
    /// Whether the latest swinging aim frame had roundness over 0.5. It is read when the shot is
    /// recorded.
    /// </summary>
    private bool _lastShotWasPerfect = false;

    public bool LastShotWasPerfect
    {
        get
        {
            return _lastShotWasPerfect;
        }
    }

    public GolfBall LockOnTarget
    {
        get;
        private set;
    }

    bool _wasPutt = false;
}

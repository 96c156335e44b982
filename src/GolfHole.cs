using System;
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Events;
using Peltelix.Core;

[ExecuteInEditMode]
public class GolfHole : BaseHole
{
	public static bool KeepFlagPoleInPlaceOnGreen;
	public bool UseDefaultFlagYOffset = true;
	public float DefaultFlagYOffset = 4.15f;
	public float FlagYPos
	{
		get
		{
			return this._flagYPos;
		}
	}
	public GameObject FlagPole;
	public GolfHole.ResourceRefGolfHole OriginalPrefab;
	private static int _numFlagsInScene;
	public bool IsMoving
	{
		get
		{
			return this._tweener != null || this.IsMovingHole;
		}
	}
	public MeshRenderer FlagRenderer;
	public Material FlagMaterialWithStar;
	[HideInInspector]
	public Material FlagMaterialWithStarSwitch;
	public HoleData SecretHole;
	public GolfHole WarpHole;
	public PlayerStart WarpPoint;
	public bool WarpWithFade;
	public bool UnlocksAllHolesCheat;
	[SoundGroup]
	public string WindyFlagSound;
	[SoundGroup]
	public string HoleSuccessSound;
	private SoundGroupVariation _loopSound;
	public Transform Indicator;
	public bool IsHubFlag;
	public GameObject DarkWorldObjects;
	public bool UseHoleDataSecretFlag;
	public StateFlagRef StateFlag;
	[NonSerialized]
	private bool _flagHidden;
	private float _flagYPos;
	public ParticleSystem WaitingInHoleFX;
	[SoundGroup]
	public string BlockedHoleSound = "AMB_WindHoleLoop";
	private SoundGroupVariation _blockedHoleSound;
	private float _blockedHoleSoundVolume;
	public int BlockedHoleSoundRadius = 50;
	public Transform BlockedHoleTransform;
	public MeshRenderer BlockedHoleRenderer;
	public ParticleSystem BlockedHoleFX;
	private bool _hasBlockedHoleMaterial;
	public bool BlockedHoleFiresBallUp;
	public bool IsBlocked;
	public bool IsMovingHole;
	private UITweener _tweener;
	public SphereCollider SphereCollider
	{
		get
		{
			return this._sphereCollider;
		}
	}
	private SphereCollider _sphereCollider;
	public Animator HoleSuccessAnimator;
	public GameObject HoleSuccessGraphics;
	public UnityEvent EnterEvent;
	public bool BypassHoleCompletion;
	private float _defaultColliderRadius = 1f;
	private bool _ballIsInAir;
	public float MaxActualRadius = 0.9f;
	private Coroutine _blockedHoleCoroutine;
	private UnityEngine.Vector3 _lastScenePos;
	private bool _listensForFlagEvents;
	protected override void Awake()
	{
		bool flag = this.UseHoleDataSecretFlag && Application.isPlaying;
		if (flag)
		{
			// Falls back to the current hole's secret flag only when no valid flag was set in the
			// inspector. This runs before base.Awake, which may read StateFlag.
			bool flag2 = !this.StateFlag.IsValid && GameScene.CurrentHole != null;
			if (flag2)
			{
				this.StateFlag = GameScene.CurrentHole.SecretHoleFlag;
			}
		}
		base.Awake();
	}
	protected override void OnStart()
	{
		base.OnStart();
		bool canShowWaitingParticles = false;
		bool isPlaying = Application.isPlaying;
		if (isPlaying)
		{
			bool isBlocked = this.IsBlocked;
			if (isBlocked)
			{
				this.BlockHole();
			}
			this._tweener = base.GetComponent<UITweener>();
			bool useDefaultFlagYOffset = this.UseDefaultFlagYOffset;
			if (useDefaultFlagYOffset)
			{
				this._flagYPos = this.DefaultFlagYOffset;
			}
			else
			{
				bool flag = this.FlagPole != null;
				if (flag)
				{
					this._flagYPos = this.FlagPole.transform.localPosition.y;
				}
			}
			bool flag2 = this.WarpHole != null;
			if (flag2)
			{
				this.WarpPoint = this.WarpHole.GetComponentInChildren<PlayerStart>();
				bool flag3 = this.BlockedHoleFX != null;
				if (flag3)
				{
					PlayerStart warpPoint = base.GetComponentInChildren<PlayerStart>();
					bool flag4 = warpPoint != null;
					if (flag4)
					{
						Vector3 dirToWarpPoint = warpPoint.LaunchTarget.position - base.transform.position;
						// Aims the blocked-hole effect along the line toward the launch target of
						// this hole's own warp point.
						this.BlockedHoleTransform.up = dirToWarpPoint;
						// The warp-point null check repeats the enclosing one. The waiting
						// particles fit the cup radius in world scale, using the x scale only.
						bool flag5 = warpPoint != null && warpPoint.StayInUntilShotTaken && this.WaitingInHoleFX;
						if (flag5)
						{
							ParticleSystem.ShapeModule waitShape = this.WaitingInHoleFX.shape;
							waitShape.radius = this.Radius * base.transform.localScale.x;
							canShowWaitingParticles = true;
						}
					}
				}
			}
		}
		bool flag6 = this.WaitingInHoleFX != null;
		if (flag6)
		{
			this.WaitingInHoleFX.gameObject.SetActive(canShowWaitingParticles);
		}
		bool isHubFlag = this.IsHubFlag;
		if (isHubFlag)
		{
			base.enabled = false;
		}
		// This counter is incremented on every start, including in edit mode. OnStop floors it at
		// zero so it cannot go negative.
		GolfHole._numFlagsInScene++;
		bool isPlaying2 = Application.isPlaying;
		if (isPlaying2)
		{
			bool flag7 = this.SecretHole != null;
			if (flag7)
			{
				// Secret holes are hidden in championship, timed and multiplayer modes.
				bool flag8 = GameScene.InChampionshipMode || GameScene.InTimedMode || GameScene.InMultiplayerGame;
				if (flag8)
				{
					base.gameObject.SetActive(false);
				}
			}
		}
		bool flag9 = this.DarkWorldObjects != null && Application.isPlaying;
		if (flag9)
		{
			this.DarkWorldObjects.SetActive(GameScene.CurrentLevelIsDark);
			GameScene.OnDarkWorldChanged += this.OnDarkWorldChanged;
		}
	}
	protected override void OnStop()
	{
		base.OnStop();
		bool flag = this.DarkWorldObjects != null;
		if (flag)
		{
			GameScene.OnDarkWorldChanged -= this.OnDarkWorldChanged;
		}
		GolfHole._numFlagsInScene = Mathf.Max(0, GolfHole._numFlagsInScene - 1);
	}
	protected override void OnEnable()
	{
		// The radius must be captured before OnHoleSizeChanged, because UpdateHoleSize scales from
		// it.
		this._sphereCollider = base.GetComponent<SphereCollider>();
		bool flag = this._sphereCollider != null;
		if (flag)
		{
			this._defaultColliderRadius = this._sphereCollider.radius;
		}
		this.OnHoleSizeChanged();
		// Holes enabled more than 4 seconds into the scene animate open. Earlier ones appear at
		// full size at once, since scene start shows them already in place.
		bool flag2 = GameScene.CurrentSceneTime > 4f;
		if (flag2)
		{
			this.Grow(0f);
		}
		else
		{
			this.CylinderFilter.transform.localScale = new UnityEngine.Vector3(1f, 1f, 1f);
		}
		base.OnEnable();
		this.StartLoopSound();
		// Only a plain flagged hole listens for map reset and ball rest, which drive the adventure
		// flag hiding. OnDisable removes these handlers whenever they were joined here.
		bool flag3 = this.SecretHole == null && this.WarpPoint == null && this.FlagPole != null;
		this._listensForFlagEvents = flag3;
		if (flag3)
		{
			GameScene.OnResetMap += this.OnResetMap;
			GolfBall.OnAnyBallRest += this.OnBallRest;
		}
		GameData.OnHoleSizeChanged += this.OnHoleSizeChanged;
		GameData.OnAssistModeChanged += this.OnHoleSizeChanged;
		GolfBall.OnBallLaunched += this.OnBallLaunched;
		GolfBall.OnBallCollide += this.OnBallCollide;
	}
	protected override void OnDisable()
	{
		base.OnDisable();
		this.StopLoopSound();
		bool flag = this._listensForFlagEvents;
		if (flag)
		{
			this._listensForFlagEvents = false;
			GameScene.OnResetMap -= this.OnResetMap;
			GolfBall.OnAnyBallRest -= this.OnBallRest;
		}
		this._blockedHoleCoroutine = null;
		GameData.OnHoleSizeChanged -= this.OnHoleSizeChanged;
		GameData.OnAssistModeChanged -= this.OnHoleSizeChanged;
		GolfBall.OnBallLaunched -= this.OnBallLaunched;
		GolfBall.OnBallCollide -= this.OnBallCollide;
	}
	private void OnBallCollide()
	{
		bool ballIsInAir = this._ballIsInAir;
		if (ballIsInAir)
		{
			this._ballIsInAir = false;
			this.UpdateHoleSize(GameData.HoleSize);
		}
	}
	private void OnBallLaunched(bool isPutting)
	{
		bool flag = !isPutting;
		if (flag)
		{
			this._ballIsInAir = true;
			this.UpdateHoleSize(GameData.HoleSize);
		}
	}
	private void OnHoleSizeChanged()
	{
		float holeSize = Application.isPlaying ? GameData.HoleSize : 1f;
		// Only a changed size is applied, and never in the overworld. In edit mode the size is
		// always 1.
		bool flag = holeSize != this._assistRadiusScalar && !GameScene.InOverworld;
		if (flag)
		{
			this.UpdateHoleSize(holeSize);
		}
	}
	private void UpdateHoleSize(float newSize)
	{
		this._assistRadiusScalar = newSize;
		// If DesiredRadius is zero, the ratio on the clamp line becomes 0/0 and the scalar turns
		// NaN.
		float desiredRadius = this.DesiredRadius * this._assistRadiusScalar;
		float clampedRadius = Mathf.Min(desiredRadius, this.MaxActualRadius);
		// Rescales the assist factor so the drawn radius never exceeds MaxActualRadius. Example:
		// DesiredRadius 0.6 and HoleSize 2 give 1.2, clamped to 0.9, so the scalar becomes 2 * 0.9
		// / 1.2 = 1.5.
		this._assistRadiusScalar *= clampedRadius / desiredRadius;
		bool flag2 = this._sphereCollider != null;
		if (flag2)
		{
			// While a non-putt shot is in the air and the assist size is about 1, the trigger
			// sphere is 30% larger than the drawn cup. Sizes above 1.01 already enlarge the hole,
			// so they get no extra.
			float num = (this._ballIsInAir && newSize <= 1.01f) ? 1.3f : 1f;
			this._sphereCollider.radius = this._defaultColliderRadius * this._assistRadiusScalar * num;
		}
		this.UpdateMesh();
		GameScene.UpdateHole(this);
	}
	private void OnDarkWorldChanged()
	{
		this.DarkWorldObjects.SetActive(GameScene.CurrentLevelIsDark);
	}
	protected override bool CanAdjustPosition()
	{
		return true;
	}
	private void StartLoopSound()
	{
		bool flag = Application.isPlaying && GameScene.CurrentHole != null && !GameScene.CurrentHole.IsMapLevel && !string.IsNullOrEmpty(this.WindyFlagSound) && this.WindyFlagSound != "[None]" && this.FlagPole != null && this.FlagPole.gameObject.activeSelf;
		if (flag)
		{
			// The wind loop needs a WindObject somewhere in the scene. It never plays in the
			// overworld, the dummy overworld, or objects moved to DontDestroyOnLoad.
			bool overworldScene = base.gameObject.scene.name == GameData.Instance.OverworldScene || base.gameObject.scene.name == GameData.Instance.DummyOverworldScene;
			if (!overworldScene)
			{
				bool flag2 = base.gameObject.scene.name != "DontDestroyOnLoad";
				if (flag2)
				{
					bool flag3 = UnityEngine.Object.FindObjectOfType<WindObject>() != null;
					if (flag3)
					{
						PlaySoundResult windResult = MasterAudio.PlaySound3DAtTransform(this.WindyFlagSound, base.transform, 1f, null, 0f, null, default(double?), false, false);
						bool flag4 = windResult != null;
						if (flag4)
						{
							this._loopSound = windResult.ActingVariation;
						}
					}
				}
			}
		}
	}
	private void StopLoopSound()
	{
		bool flag = this._loopSound != null && this._loopSound.IsPlaying;
		if (flag)
		{
			this._loopSound.Stop(false, false);
			this._loopSound = null;
		}
		bool flag2 = this._blockedHoleSound != null && this._blockedHoleSound.IsPlaying;
		if (flag2)
		{
			this._blockedHoleSound.Stop(false, false);
			this._blockedHoleSound = null;
		}
	}
	public void SetFlagActive(bool active)
	{
		bool flag2 = !this.IsHubFlag;
		if (flag2)
		{
			bool flag = GolfHole.KeepFlagPoleInPlaceOnGreen;
			if (flag)
			{
				// The static override keeps the pole shown whatever the caller asks for. Hub flags
				// are never touched.
				active = true;
			}
			this.FlagPole.SetActive(active);
			bool flag3 = !active;
			if (flag3)
			{
				this.StopLoopSound();
			}
			else
			{
				this.StartLoopSound();
			}
		}
	}
	public void SetHasStar()
	{
		bool flag = this.FlagMaterialWithStar != null;
		if (flag)
		{
			this.FlagRenderer.sharedMaterial = this.FlagMaterialWithStar;
		}
	}
	public bool FlagHasStarMaterial()
	{
		return this.FlagRenderer.sharedMaterial == this.FlagMaterialWithStar;
	}
	public void PlayEnterAnim()
	{
		bool flag = this.HoleSuccessGraphics != null;
		if (flag)
		{
			this.HoleSuccessGraphics.SetActive(true);
			this.HoleSuccessGraphics.transform.localScale = new UnityEngine.Vector3(this.ActualRadius, this.ActualRadius, this.ActualRadius);
			MasterAudio.PlaySound(this.HoleSuccessSound, 1f, null, 0f, null, default(double?), false, false);
			this.HoleSuccessAnimator.gameObject.SetActive(true);
			this.HoleSuccessAnimator.Play("HoleSuccess");
			base.StartCoroutine(this.WaitForEnterAnim());
		}
	}
	private IEnumerator WaitForEnterAnim()
	{
		while (this.HoleSuccessGraphics.activeSelf)
		{
			yield return null;
		}
		this.HoleSuccessAnimator.gameObject.SetActive(false);
		yield break;
	}
	public void ShrinkAfterBallEnter()
	{
		// StopAllCoroutines also ends flag, grow and blocked-hole coroutines.
		// _blockedHoleCoroutine is then left non-null, so later Block or Open calls will not start
		// a new fade until OnDisable clears the field.
		base.StopAllCoroutines();
		base.StartCoroutine(this.UpdateShrink(true, true));
	}
	public void Shrink(bool turnOffAtEnd = true)
	{
		base.StopAllCoroutines();
		base.StartCoroutine(this.UpdateShrink(false, turnOffAtEnd));
	}
	private IEnumerator UpdateShrink(bool ballEntered, bool turnOffatEnd = true)
	{
		// The trigger stays off during the shrink so the ball can't re-enter. The scale is
		// restored to 1 afterwards so that the next Grow, or an unhidden hole, starts from a known
		// size.
		this._sphereCollider.enabled = false;
		// After a ball enters, the warp point's launch delay is waited out before the 0.5 s shrink
		// starts.
		bool flag = ballEntered && this.WarpPoint != null && this.WarpPoint.LaunchDelay > 0f;
		if (flag)
		{
			GameTimer gameTimer = new GameTimer(this.WarpPoint.LaunchDelay);
			while (!gameTimer.Expired)
			{
				yield return null;
			}
		}
		GameTimer gameTimer2 = new GameTimer(0.5f);
		while (!gameTimer2.Expired)
		{
			yield return null;
			this._radiusScalar = 1f - gameTimer2.ElapsedFraction;
			this.CylinderFilter.transform.localScale = new UnityEngine.Vector3(this._radiusScalar, 1f, this._radiusScalar);
			GameScene.UpdateHole(this);
		}
		this._sphereCollider.enabled = true;
		this._radiusScalar = 1f;
		this.CylinderFilter.transform.localScale = new UnityEngine.Vector3(this._radiusScalar, 1f, this._radiusScalar);
		GameScene.UpdateHole(this);
		bool flag2 = turnOffatEnd;
		if (flag2)
		{
			base.gameObject.SetActive(false);
		}
		yield break;
	}
	public void Grow(float growDelay = 0f)
	{
		// The object is activated first because coroutines can't start on an inactive object. In
		// edit mode the scale is left untouched.
		base.gameObject.SetActive(true);
		base.GetComponent<SphereCollider>().enabled = true;
		base.StopAllCoroutines();
		bool isPlaying = Application.isPlaying;
		if (isPlaying)
		{
			base.StartCoroutine(this.DoGrow(growDelay));
		}
	}
	private IEnumerator DoGrow(float growDelay)
	{
		// The grow starts from zero scale and reaches 1 over 0.5 s after the delay. The final
		// frame may stop slightly below 1.
		this._radiusScalar = 0f;
		this.CylinderFilter.transform.localScale = new UnityEngine.Vector3(this._radiusScalar, 1f, this._radiusScalar);
		GameTimer gameTimer = new GameTimer(growDelay);
		while (!gameTimer.Expired)
		{
			yield return null;
		}
		gameTimer.Start(0.5f);
		while (!gameTimer.Expired)
		{
			yield return null;
			this._radiusScalar = gameTimer.ElapsedFraction;
			this.CylinderFilter.transform.localScale = new UnityEngine.Vector3(this._radiusScalar, 1f, this._radiusScalar);
			GameScene.UpdateHole(this);
		}
		yield break;
	}
	private void OnResetMap()
	{
		bool flag = this._flagHidden;
		if (flag)
		{
			this._flagHidden = false;
			base.StopAllCoroutines();
			this.FlagPole.SetActive(true);
			this.FlagPole.transform.localPosition = this.FlagPole.transform.localPosition.SetY(this._flagYPos);
		}
	}
	private void OnBallRest(GolfBall ball)
	{
		// In adventure mode, once the shot count reaches the stroke requirement, the flag sinks. A
		// requirement of 0 turns this off. If shots drop back below the requirement, for example
		// after an undo, the flag reappears at once.
		bool flag = !this._flagHidden && GameScene.InAdventureGame && GameScene.CurrentHole.StrokeRequirementForAdventure > 0 && GameScene.CurrentPlayer.NumShotsThisHole >= GameScene.CurrentHole.StrokeRequirementForAdventure;
		if (flag)
		{
			base.StartCoroutine(this.HideFlag());
		}
		else
		{
			bool flag2 = this._flagHidden && GameScene.CurrentPlayer.NumShotsThisHole < GameScene.CurrentHole.StrokeRequirementForAdventure;
			if (flag2)
			{
				this._flagHidden = false;
				base.StopAllCoroutines();
				this.FlagPole.SetActive(true);
				this.FlagPole.transform.localPosition = this.FlagPole.transform.localPosition.SetY(this._flagYPos);
			}
		}
	}
	private IEnumerator HideFlag()
	{
		this._flagHidden = true;
		GameTimer flagTimer = new GameTimer(0.7f);
		while (!flagTimer.Expired)
		{
			yield return null;
			// The pole moves from +_flagYPos to -_flagYPos over 0.7 s. With the 4.15 default that
			// is 4.15 down to -4.15, which is below the green.
			float newPos = iTween.FloatInterp(this._flagYPos, -this._flagYPos, flagTimer.ElapsedFraction, iTween.EaseType.easeInOutQuad);
			this.FlagPole.transform.localPosition = this.FlagPole.transform.localPosition.SetY(newPos);
		}
		this.FlagPole.SetActive(false);
		yield break;
	}
	public void HideFlagInstantly()
	{
		this._flagHidden = true;
		this.FlagPole.SetActive(false);
	}
	public void DoRevealFlagAnim()
	{
		base.StartCoroutine(this.RevealFlagAnim());
	}
	private IEnumerator RevealFlagAnim()
	{
		this._flagHidden = false;
		GameTimer flagTimer = new GameTimer(0.7f);
		bool useDefaultFlagYOffset = this.UseDefaultFlagYOffset;
		if (useDefaultFlagYOffset)
		{
			this._flagYPos = this.DefaultFlagYOffset;
		}
		this.FlagPole.transform.localPosition = this.FlagPole.transform.localPosition.SetY(-this._flagYPos);
		this.FlagPole.SetActive(true);
		while (!flagTimer.Expired)
		{
			yield return null;
			float newPos = iTween.FloatInterp(-this._flagYPos, this._flagYPos, flagTimer.ElapsedFraction, iTween.EaseType.easeInOutQuad);
			this.FlagPole.transform.localPosition = this.FlagPole.transform.localPosition.SetY(newPos);
		}
		yield break;
	}
	public void OpenBlockedHole()
	{
		this.IsBlocked = false;
		this.BlockedHoleFX.Stop();
		this.CircleFilter.gameObject.SetActive(true);
		bool flag = this._blockedHoleCoroutine == null;
		if (flag)
		{
			this._blockedHoleCoroutine = base.StartCoroutine(this.UpdateBlockedHole());
		}
	}
	public void BlockHole()
	{
		this.IsBlocked = true;
		this.BlockedHoleFX.Play();
		this.CircleFilter.gameObject.SetActive(false);
		bool flag = this._blockedHoleCoroutine == null;
		if (flag)
		{
			this._blockedHoleCoroutine = base.StartCoroutine(this.UpdateBlockedHole());
		}
	}
	private IEnumerator UpdateBlockedHole()
	{
		bool flag = !this._hasBlockedHoleMaterial;
		if (flag)
		{
			// Reading .material makes a per-renderer instance. Assigning it back, then using
			// sharedMaterial, fades only this hole without editing the shared asset.
			this.BlockedHoleRenderer.material = this.BlockedHoleRenderer.material;
			this._hasBlockedHoleMaterial = true;
		}
		float currentFade = this.BlockedHoleRenderer.sharedMaterial.GetFloat("_Mainfadeintensity");
		this.BlockedHoleTransform.gameObject.SetActive(true);
		float target;
		do
		{
			yield return null;
			// The target is re-read every frame, so one running loop follows Block and Open calls
			// made while it runs. A fade intensity of 0.2 means blocked and 5 means open, at 5
			// units per second.
			target = (this.IsBlocked ? 0.2f : 5f);
			currentFade = Mathf.MoveTowards(currentFade, target, TimeHelper.GameTime.DeltaTime * 5f);
			this.BlockedHoleRenderer.sharedMaterial.SetFloat("_Mainfadeintensity", currentFade);
		}
		while (currentFade != target);
		// The blocker object is hidden only after the open fade ends.
		this.BlockedHoleTransform.gameObject.SetActive(this.IsBlocked);
		this._blockedHoleCoroutine = null;
		yield break;
	}
	public override void OnUpdate()
	{
		base.OnUpdate();
		// The mesh is rebuilt only when the camera is within 40 units on the XZ plane, since 40
		// squared is 1600. The scene registration is updated wherever the camera is.
		bool flag = this.IsMoving && this._lastPos != base.transform.position;
		if (flag)
		{
			PlayerCamera pc = PlayerCamera.Instance;
			bool flag2 = pc != null && pc.CameraObj.transform.position.SquareDistanceXZ(base.transform.position) < 1600f;
			if (flag2)
			{
				this._lastPos = base.transform.position;
				this.UpdateMesh();
			}
			bool flag3 = this._lastScenePos != base.transform.position;
			if (flag3)
			{
				GameScene.UpdateHole(this);
				this._lastScenePos = base.transform.position;
			}
		}
		float targetSoundVol = 0f;
		bool flag5 = this.IsBlocked;
		if (flag5)
		{
			PlayerCamera pc2 = PlayerCamera.Instance;
			bool flag6 = pc2 != null;
			if (flag6)
			{
				Vector3 camPos = pc2.CameraObj.transform.position;
				bool playSound = camPos.SquareDistance(base.transform.position) < this.BlockedHoleSoundRadius * this.BlockedHoleSoundRadius;
				// The sound is restarted when the pooled variation has stopped or was taken over
				// by another transform. It starts almost silent and then fades.
				bool flag7 = (this._blockedHoleSound == null || !this._blockedHoleSound.IsPlaying || this._blockedHoleSound.ObjectToTriggerFrom != base.transform) && playSound;
				if (flag7)
				{
					PlaySoundResult windResult = MasterAudio.PlaySound3DAtTransform(this.BlockedHoleSound, base.transform, 1f, null, 0f, null, default(double?), false, false);
					bool flag8 = windResult != null;
					if (flag8)
					{
						this._blockedHoleSound = windResult.ActingVariation;
						this._blockedHoleSoundVolume = 0.001f;
						this._blockedHoleSound.AdjustVolume(this._blockedHoleSoundVolume);
					}
				}
				targetSoundVol = (playSound ? 1f : 0f);
			}
			else
			{
				bool flag10 = this._blockedHoleSound != null && this._blockedHoleSound.IsPlaying;
				if (flag10)
				{
					this._blockedHoleSound.Stop(false, false);
					this._blockedHoleSound = null;
				}
			}
		}
		else
		{
			targetSoundVol = 0f;
		}
		bool flag11 = this._blockedHoleSound != null && this._blockedHoleSound.IsPlaying;
		if (flag11)
		{
			// The volume moves at 1 per second toward its target. The loop stops once it reaches
			// zero, for example when the camera leaves the radius or the hole opens.
			this._blockedHoleSoundVolume = Mathf.MoveTowards(this._blockedHoleSoundVolume, targetSoundVol, Time.deltaTime);
			this._blockedHoleSound.AdjustVolume(this._blockedHoleSoundVolume);
			bool flag12 = this._blockedHoleSoundVolume == 0f;
			if (flag12)
			{
				this._blockedHoleSound.Stop(false, false);
				this._blockedHoleSound = null;
			}
		}
	}
	[Serializable]
	public class ResourceRefGolfHole : ResourceRef<GolfHole>
	{
	}
}

/*
 * Drives a golf hole with a flag pole. On start it sets the flag height, links a warp destination,
 * shows blocked-hole visuals and toggles dark-world objects. It sizes its sphere collider from the
 * assist hole-size setting and the ball's flight state, and scales the hole in and out with timed
 * coroutines. It also sinks or raises the flag for adventure stroke limits and fades looping 3D
 * sounds. OnEnable joins global events that OnDisable leaves. StopAllCoroutines in Shrink, Grow
 * and the flag-reset paths cancels every other running animation on this component, including a
 * flag that is still sinking.
 */
using System;
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Events;
using Peltelix.Core;

[ExecuteInEditMode]
public class GolfHole : BaseHole
{
	/// <summary>
	/// Shared by every hole: while true, SetFlagActive shows the pole whatever value it is asked
	/// for.
	/// </summary>
	public static bool KeepFlagPoleInPlaceOnGreen;
	public bool UseDefaultFlagYOffset = true;
	public float DefaultFlagYOffset = 4.15f;
	/// <summary>
	/// Resting local height of the flag pole; the hide and reveal animations move it between this
	/// value and its negative.
	/// </summary>
	public float FlagYPos
	{
		get
		{
			return this._flagYPos;
		}
	}
	public GameObject FlagPole;
	public GolfHole.ResourceRefGolfHole OriginalPrefab;
	/// <summary>
	/// Raised in OnStart and lowered in OnStop, with a floor of zero.
	/// </summary>
	private static int _numFlagsInScene;
	/// <summary>
	/// True when a UITweener was found on this object at start or IsMovingHole is set; OnUpdate
	/// only refreshes position-driven state while this holds.
	/// </summary>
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
	/// <summary>
	/// Current fade level of the blocked-hole loop, moved toward its target by OnUpdate at 1 per
	/// second.
	/// </summary>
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
	/// <summary>
	/// Read from the SphereCollider in OnEnable; every resize multiplies this base value rather
	/// than the collider's current radius.
	/// </summary>
	private float _defaultColliderRadius = 1f;
	private bool _ballIsInAir;
	public float MaxActualRadius = 0.9f;
	/// <summary>
	/// Keeps one UpdateBlockedHole running at a time; cleared when the fade finishes and in
	/// OnDisable.
	/// </summary>
	private Coroutine _blockedHoleCoroutine;
	/// <summary>
	/// Tracked apart from the base position so GameScene hears about every move, even when the mesh
	/// refresh is skipped for distance.
	/// </summary>
	private UnityEngine.Vector3 _lastScenePos;
	private bool _listensForFlagEvents;
	protected override void Awake()
	{
		if (this.UseHoleDataSecretFlag && Application.isPlaying)
		{
			if (!this.StateFlag.IsValid && GameScene.CurrentHole != null)
			{
				this.StateFlag = GameScene.CurrentHole.SecretHoleFlag;
			}
		}
		base.Awake();
	}
	protected override void OnStart()
	{
		base.OnStart();
		// Stays false unless this hole warps, has BlockedHoleFX, owns a child PlayerStart with
		// StayInUntilShotTaken, and has WaitingInHoleFX; otherwise the waiting particles are
		// switched off, in edit mode too.
		bool canShowWaitingParticles = false;
		if (Application.isPlaying)
		{
			if (this.IsBlocked)
			{
				this.BlockHole();
			}
			this._tweener = base.GetComponent<UITweener>();
			if (this.UseDefaultFlagYOffset)
			{
				this._flagYPos = this.DefaultFlagYOffset;
			}
			else
			{
				if (this.FlagPole != null)
				{
					this._flagYPos = this.FlagPole.transform.localPosition.y;
				}
			}
			if (this.WarpHole != null)
			{
				// A non-null WarpPoint keeps OnEnable from joining the flag events, and adds its
				// LaunchDelay to the shrink after a ball enters.
				this.WarpPoint = this.WarpHole.GetComponentInChildren<PlayerStart>();
				if (this.BlockedHoleFX != null)
				{
					PlayerStart warpPoint = base.GetComponentInChildren<PlayerStart>();
					if (warpPoint != null)
					{
						Vector3 dirToWarpPoint = warpPoint.LaunchTarget.position - base.transform.position;
						// Aims the blocked-hole visual from this hole toward the launch target of
						// its own child PlayerStart.
						this.BlockedHoleTransform.up = dirToWarpPoint;
						if (warpPoint != null && warpPoint.StayInUntilShotTaken && this.WaitingInHoleFX)
						{
							ParticleSystem.ShapeModule waitShape = this.WaitingInHoleFX.shape;
							// Matches the particle ring to the scaled hole: Radius 0.5 on an
							// object scaled by 2 gives a radius of 1.
							waitShape.radius = this.Radius * base.transform.localScale.x;
							canShowWaitingParticles = true;
						}
					}
				}
			}
		}
		if (this.WaitingInHoleFX != null)
		{
			this.WaitingInHoleFX.gameObject.SetActive(canShowWaitingParticles);
		}
		if (this.IsHubFlag)
		{
			// Disabling the component runs OnDisable, so a hub flag drops its event handlers and
			// loop sounds.
			base.enabled = false;
		}
		GolfHole._numFlagsInScene++;
		if (Application.isPlaying)
		{
			if (this.SecretHole != null)
			{
				// Secret holes are removed from championship, timed and multiplayer games.
				if (GameScene.InChampionshipMode || GameScene.InTimedMode || GameScene.InMultiplayerGame)
				{
					base.gameObject.SetActive(false);
				}
			}
		}
		if (this.DarkWorldObjects != null && Application.isPlaying)
		{
			this.DarkWorldObjects.SetActive(GameScene.CurrentLevelIsDark);
			// OnStop removes this handler under the same DarkWorldObjects check.
			GameScene.OnDarkWorldChanged += this.OnDarkWorldChanged;
		}
	}
	protected override void OnStop()
	{
		base.OnStop();
		if (this.DarkWorldObjects != null)
		{
			GameScene.OnDarkWorldChanged -= this.OnDarkWorldChanged;
		}
		// The floor keeps the count from going negative when stops outnumber starts.
		GolfHole._numFlagsInScene = Mathf.Max(0, GolfHole._numFlagsInScene - 1);
	}
	protected override void OnEnable()
	{
		this._sphereCollider = base.GetComponent<SphereCollider>();
		if (this._sphereCollider != null)
		{
			this._defaultColliderRadius = this._sphereCollider.radius;
		}
		this.OnHoleSizeChanged();
		// After the scene's first 4 seconds, an enabled hole grows in from zero; before that it
		// appears at full size at once.
		if (GameScene.CurrentSceneTime > 4f)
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
		this._listensForFlagEvents = this.SecretHole == null && this.WarpPoint == null && this.FlagPole != null;
		if (this._listensForFlagEvents)
		{
			GameScene.OnResetMap += this.OnResetMap;
			GolfBall.OnAnyBallRest += this.OnBallRest;
		}
		// These four handlers are added on every enable and removed on every disable.
		GameData.OnHoleSizeChanged += this.OnHoleSizeChanged;
		GameData.OnAssistModeChanged += this.OnHoleSizeChanged;
		GolfBall.OnBallLaunched += this.OnBallLaunched;
		GolfBall.OnBallCollide += this.OnBallCollide;
	}
	protected override void OnDisable()
	{
		base.OnDisable();
		this.StopLoopSound();
		if (this._listensForFlagEvents)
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
		// Landing ends the in-air state, so the resize drops the 1.3 flight boost.
		if (this._ballIsInAir)
		{
			this._ballIsInAir = false;
			this.UpdateHoleSize(GameData.HoleSize);
		}
	}
	private void OnBallLaunched(bool isPutting)
	{
		// Putts never count as airborne, so only full shots widen the collider.
		if (!isPutting)
		{
			this._ballIsInAir = true;
			this.UpdateHoleSize(GameData.HoleSize);
		}
	}
	private void OnHoleSizeChanged()
	{
		// Edit mode uses size 1. The resize is skipped in the overworld or when the stored scalar
		// already equals the size; a clamped scalar can differ from the size, so the resize may
		// run again.
		float holeSize = Application.isPlaying ? GameData.HoleSize : 1f;
		if (holeSize != this._assistRadiusScalar && !GameScene.InOverworld)
		{
			this.UpdateHoleSize(holeSize);
		}
	}
	/// <summary>
	/// Caps the hole at MaxActualRadius by reducing the scalar. With DesiredRadius 0.6 and newSize
	/// 2, the desired 1.2 is clamped to 0.9, so the scalar becomes 2 × 0.9 / 1.2 = 1.5 and 0.6 ×
	/// 1.5 = 0.9.
	/// </summary>
	private void UpdateHoleSize(float newSize)
	{
		this._assistRadiusScalar = newSize;
		float desiredRadius = this.DesiredRadius * this._assistRadiusScalar;
		float clampedRadius = Mathf.Min(desiredRadius, this.MaxActualRadius);
		this._assistRadiusScalar *= clampedRadius / desiredRadius;
		if (this._sphereCollider != null)
		{
			// Only airborne shots with a hole size of about 1 or less get the boost: a default
			// radius of 1 at size 1 becomes 1.3.
			float inAirScale = (this._ballIsInAir && newSize <= 1.01f) ? 1.3f : 1f;
			this._sphereCollider.radius = this._defaultColliderRadius * this._assistRadiusScalar * inAirScale;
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
		// The windy loop needs play mode, a current hole that is not a map level, a real sound
		// group name, and an active flag pole.
		if (Application.isPlaying && GameScene.CurrentHole != null && !GameScene.CurrentHole.IsMapLevel && !string.IsNullOrEmpty(this.WindyFlagSound) && this.WindyFlagSound != "[None]" && this.FlagPole != null && this.FlagPole.gameObject.activeSelf)
		{
			bool overworldScene = base.gameObject.scene.name == GameData.Instance.OverworldScene || base.gameObject.scene.name == GameData.Instance.DummyOverworldScene;
			if (!overworldScene)
			{
				// "DontDestroyOnLoad" is the name Unity gives the scene holding persistent
				// objects.
				if (base.gameObject.scene.name != "DontDestroyOnLoad")
				{
					// The loop plays only when some WindObject exists in the loaded scenes.
					if (UnityEngine.Object.FindObjectOfType<WindObject>() != null)
					{
						PlaySoundResult windResult = MasterAudio.PlaySound3DAtTransform(this.WindyFlagSound, base.transform, 1f, null, 0f, null, default(double?), false, false);
						if (windResult != null)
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
		// Only a playing variation is stopped and forgotten; one that has already finished is kept
		// until the next check.
		if (this._loopSound != null && this._loopSound.IsPlaying)
		{
			this._loopSound.Stop(false, false);
			this._loopSound = null;
		}
		if (this._blockedHoleSound != null && this._blockedHoleSound.IsPlaying)
		{
			this._blockedHoleSound.Stop(false, false);
			this._blockedHoleSound = null;
		}
	}
	public void SetFlagActive(bool active)
	{
		if (!this.IsHubFlag)
		{
			// With the shared override set, hide requests still show the pole and restart its
			// sound.
			if (GolfHole.KeepFlagPoleInPlaceOnGreen)
			{
				active = true;
			}
			this.FlagPole.SetActive(active);
			if (!active)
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
		if (this.FlagMaterialWithStar != null)
		{
			this.FlagRenderer.sharedMaterial = this.FlagMaterialWithStar;
		}
	}
	public bool FlagHasStarMaterial()
	{
		// Compares material references, so an instanced copy of the star material does not match.
		return this.FlagRenderer.sharedMaterial == this.FlagMaterialWithStar;
	}
	public void PlayEnterAnim()
	{
		if (this.HoleSuccessGraphics != null)
		{
			this.HoleSuccessGraphics.SetActive(true);
			// Scales the success effect uniformly to the hole's actual radius.
			this.HoleSuccessGraphics.transform.localScale = new UnityEngine.Vector3(this.ActualRadius, this.ActualRadius, this.ActualRadius);
			MasterAudio.PlaySound(this.HoleSuccessSound, 1f, null, 0f, null, default(double?), false, false);
			this.HoleSuccessAnimator.gameObject.SetActive(true);
			this.HoleSuccessAnimator.Play("HoleSuccess");
			base.StartCoroutine(this.WaitForEnterAnim());
		}
	}
	private IEnumerator WaitForEnterAnim()
	{
		// Polls every frame until HoleSuccessGraphics is deactivated elsewhere, then hides the
		// animator object.
		while (this.HoleSuccessGraphics.activeSelf)
		{
			yield return null;
		}
		this.HoleSuccessAnimator.gameObject.SetActive(false);
		yield break;
	}
	public void ShrinkAfterBallEnter()
	{
		// Stopping all coroutines first cancels any grow, flag, enter or blocked-hole animation
		// still running on this component.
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
		// The sphere collider stays off during the delay and the shrink and comes back on at the
		// end.
		this._sphereCollider.enabled = false;
		// The warp launch delay is waited out first only when a ball entered a warping hole.
		if (ballEntered && this.WarpPoint != null && this.WarpPoint.LaunchDelay > 0f)
		{
			GameTimer delayTimer = new GameTimer(this.WarpPoint.LaunchDelay);
			while (!delayTimer.Expired)
			{
				yield return null;
			}
		}
		GameTimer shrinkTimer = new GameTimer(0.5f);
		while (!shrinkTimer.Expired)
		{
			yield return null;
			// Shrinks over 0.5 s: 0.25 s in, the fraction is 0.5, so the hole is half width.
			this._radiusScalar = 1f - shrinkTimer.ElapsedFraction;
			this.CylinderFilter.transform.localScale = new UnityEngine.Vector3(this._radiusScalar, 1f, this._radiusScalar);
			GameScene.UpdateHole(this);
		}
		this._sphereCollider.enabled = true;
		// Restores full scale even when the object is then turned off, so the next enable starts
		// from normal size.
		this._radiusScalar = 1f;
		this.CylinderFilter.transform.localScale = new UnityEngine.Vector3(this._radiusScalar, 1f, this._radiusScalar);
		GameScene.UpdateHole(this);
		if (turnOffatEnd)
		{
			base.gameObject.SetActive(false);
		}
		yield break;
	}
	public void Grow(float growDelay = 0f)
	{
		base.gameObject.SetActive(true);
		base.GetComponent<SphereCollider>().enabled = true;
		base.StopAllCoroutines();
		// In edit mode no coroutine starts, so the scale is left as it is.
		if (Application.isPlaying)
		{
			base.StartCoroutine(this.DoGrow(growDelay));
		}
	}
	private IEnumerator DoGrow(float growDelay)
	{
		// The hole sits at zero width through the delay, so it stays invisible until growth
		// begins.
		this._radiusScalar = 0f;
		this.CylinderFilter.transform.localScale = new UnityEngine.Vector3(this._radiusScalar, 1f, this._radiusScalar);
		GameTimer timer = new GameTimer(growDelay);
		while (!timer.Expired)
		{
			yield return null;
		}
		// Reuses the same timer for the 0.5 s growth phase.
		timer.Start(0.5f);
		while (!timer.Expired)
		{
			yield return null;
			this._radiusScalar = timer.ElapsedFraction;
			this.CylinderFilter.transform.localScale = new UnityEngine.Vector3(this._radiusScalar, 1f, this._radiusScalar);
			GameScene.UpdateHole(this);
		}
		yield break;
	}
	private void OnResetMap()
	{
		// Stopping all coroutines cancels a HideFlag still in progress before the pole is put back
		// at its resting height.
		if (this._flagHidden)
		{
			this._flagHidden = false;
			base.StopAllCoroutines();
			this.FlagPole.SetActive(true);
			this.FlagPole.transform.localPosition = this.FlagPole.transform.localPosition.SetY(this._flagYPos);
		}
	}
	private void OnBallRest(GolfBall ball)
	{
		// In adventure play, once the shot count reaches a positive stroke requirement the flag
		// sinks. With a requirement of 3, it sinks when the ball rests after the third shot. A
		// hidden flag comes back if the count drops below the requirement.
		if (!this._flagHidden && GameScene.InAdventureGame && GameScene.CurrentHole.StrokeRequirementForAdventure > 0 && GameScene.CurrentPlayer.NumShotsThisHole >= GameScene.CurrentHole.StrokeRequirementForAdventure)
		{
			base.StartCoroutine(this.HideFlag());
		}
		else
		{
			if (this._flagHidden && GameScene.CurrentPlayer.NumShotsThisHole < GameScene.CurrentHole.StrokeRequirementForAdventure)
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
			// Eases from +FlagYPos to −FlagYPos over 0.7 s: with the default offset, from 4.15
			// down to −4.15.
			float newPos = iTween.FloatInterp(this._flagYPos, -this._flagYPos, flagTimer.ElapsedFraction, iTween.EaseType.easeInOutQuad);
			this.FlagPole.transform.localPosition = this.FlagPole.transform.localPosition.SetY(newPos);
		}
		this.FlagPole.SetActive(false);
		yield break;
	}
	public void HideFlagInstantly()
	{
		// Hides with no animation; OnResetMap, a qualifying ball rest or a reveal shows it again.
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
		// Reapplies the default offset so the rise always ends at the configured height.
		if (this.UseDefaultFlagYOffset)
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
		if (this._blockedHoleCoroutine == null)
		{
			this._blockedHoleCoroutine = base.StartCoroutine(this.UpdateBlockedHole());
		}
	}
	public void BlockHole()
	{
		this.IsBlocked = true;
		this.BlockedHoleFX.Play();
		this.CircleFilter.gameObject.SetActive(false);
		if (this._blockedHoleCoroutine == null)
		{
			this._blockedHoleCoroutine = base.StartCoroutine(this.UpdateBlockedHole());
		}
	}
	private IEnumerator UpdateBlockedHole()
	{
		if (!this._hasBlockedHoleMaterial)
		{
			// Reading Renderer.material creates a per-renderer copy, so the later sharedMaterial
			// writes change only this hole.
			this.BlockedHoleRenderer.material = this.BlockedHoleRenderer.material;
			this._hasBlockedHoleMaterial = true;
		}
		float currentFade = this.BlockedHoleRenderer.sharedMaterial.GetFloat("_Mainfadeintensity");
		this.BlockedHoleTransform.gameObject.SetActive(true);
		float target;
		do
		{
			yield return null;
			// IsBlocked is read again each frame, so toggling it mid-fade reverses direction. At 5
			// units per second, fading from 0.2 up to 5 takes 0.96 s.
			target = (this.IsBlocked ? 0.2f : 5f);
			currentFade = Mathf.MoveTowards(currentFade, target, TimeHelper.GameTime.DeltaTime * 5f);
			this.BlockedHoleRenderer.sharedMaterial.SetFloat("_Mainfadeintensity", currentFade);
		}
		while (currentFade != target);
		// The blocked visual is hidden only after the hole has fully faded open.
		this.BlockedHoleTransform.gameObject.SetActive(this.IsBlocked);
		this._blockedHoleCoroutine = null;
		yield break;
	}
	public override void OnUpdate()
	{
		base.OnUpdate();
		// Mesh refresh is limited to a camera within 40 units on the XZ plane (1600 = 40²);
		// GameScene is told about every move whatever the distance.
		if (this.IsMoving && this._lastPos != base.transform.position)
		{
			PlayerCamera pc = PlayerCamera.Instance;
			if (pc != null && pc.CameraObj.transform.position.SquareDistanceXZ(base.transform.position) < 1600f)
			{
				this._lastPos = base.transform.position;
				this.UpdateMesh();
			}
			if (this._lastScenePos != base.transform.position)
			{
				GameScene.UpdateHole(this);
				this._lastScenePos = base.transform.position;
			}
		}
		float targetSoundVol = 0f;
		if (this.IsBlocked)
		{
			PlayerCamera pc = PlayerCamera.Instance;
			if (pc != null)
			{
				Vector3 camPos = pc.CameraObj.transform.position;
				// Compares squared distances: a radius of 50 means within 2500 squared units.
				bool playSound = camPos.SquareDistance(base.transform.position) < this.BlockedHoleSoundRadius * this.BlockedHoleSoundRadius;
				// Restarts the loop when there is none, it has stopped, or its variation is now
				// attached to another transform.
				if ((this._blockedHoleSound == null || !this._blockedHoleSound.IsPlaying || this._blockedHoleSound.ObjectToTriggerFrom != base.transform) && playSound)
				{
					PlaySoundResult windResult = MasterAudio.PlaySound3DAtTransform(this.BlockedHoleSound, base.transform, 1f, null, 0f, null, default(double?), false, false);
					if (windResult != null)
					{
						this._blockedHoleSound = windResult.ActingVariation;
						// Starts almost silent so the loop fades in.
						this._blockedHoleSoundVolume = 0.001f;
						this._blockedHoleSound.AdjustVolume(this._blockedHoleSoundVolume);
					}
				}
				targetSoundVol = (playSound ? 1f : 0f);
			}
			else
			{
				if (this._blockedHoleSound != null && this._blockedHoleSound.IsPlaying)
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
		if (this._blockedHoleSound != null && this._blockedHoleSound.IsPlaying)
		{
			// Fades at 1 per second of unscaled frame time; the sound is stopped and released once
			// it reaches exactly zero, about 1 s after leaving the radius at full volume.
			this._blockedHoleSoundVolume = Mathf.MoveTowards(this._blockedHoleSoundVolume, targetSoundVol, Time.deltaTime);
			this._blockedHoleSound.AdjustVolume(this._blockedHoleSoundVolume);
			if (this._blockedHoleSoundVolume == 0f)
			{
				this._blockedHoleSound.Stop(false, false);
				this._blockedHoleSound = null;
			}
		}
	}
	/// <summary>
	/// Serializable resource reference typed to GolfHole, used by OriginalPrefab.
	/// </summary>
	[Serializable]
	public class ResourceRefGolfHole : ResourceRef<GolfHole>
	{
	}
}

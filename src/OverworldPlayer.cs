/*
 * Moves a ball across an overworld map of connected nodes, driven by the stick. It rolls the ball
 * mesh, keeps the ball on the terrain and pans the camera. It also blends scene lighting toward
 * the lighting data of the node being travelled to, and runs the reveal and flag cutscenes as
 * coroutines. Four node fields (_startNode, _currentNode, _targetNode, _finalTargetNode) describe
 * the current leg, and movement, input, U-turns, teleports and the secret-hole height offset all
 * read or rewrite them. While _doingCutscene is set, input and panning are ignored. Init must run
 * once the map and players exist, and LateUpdate then advances movement, input, pan, lighting and
 * hole visibility, in that order, every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.PostProcessing;
using Rewired;
using Peltelix.Core;
using DarkTonic.MasterAudio;
using LlockhamIndustries.Decals;

public class OverworldPlayer : MonoBehaviour
{
	/// <summary>
	/// Static access to the most recent instance. Awake sets it and OnDestroy clears it.
	/// </summary>
	public static OverworldPlayer Instance { get { return _instance; } }
	private static OverworldPlayer _instance;

	/// <summary>
	/// Speeds are in world units per second. With the defaults, a normal move ramps from 5 to 20 in
	/// 0.5 s at Acceleration 30.
	/// </summary>
	public float MinMoveSpeed = 5f;
	public float MaxMoveSpeed = 20f;
	public float QuickMoveSpeed = 40f;
	public float Acceleration = 30f;
	public float Deceleration = 30f;
	/// <summary>
	/// Deceleration toward MinMoveSpeed applies only inside this XZ distance of the next node, and
	/// only when a turn or the end of the leg follows.
	/// </summary>
	public float DecelerationDist = 5f;

	public System.Action OnPlayerStartMoving;
	public System.Action<MapNode> OnPlayerStopMoving;

	public MapNode CurrentNode { get { return _currentNode; } }
	/// <summary>
	/// The node last arrived at. During a U-turn it is swapped with _targetNode, so it can also be
	/// the node just left.
	/// </summary>
	private MapNode _currentNode;
	private PlayerInfo _player;
	private bool _isMovingToNode;
	/// <summary>
	/// The node where the current leg began. It is swapped with _finalTargetNode on a U-turn, so
	/// the leg's end points trade places.
	/// </summary>
	private MapNode _startNode;
	/// <summary>
	/// The connection's EndNode where automatic travel stops. Nodes in between are passed through
	/// without input.
	/// </summary>
	private MapNode _finalTargetNode;
	/// <summary>
	/// The next node the ball is rolling toward. It is null when the ball is idle.
	/// </summary>
	private MapNode _targetNode;
	private float _moveSpeed;
	/// <summary>
	/// _lastMoveTime and _lastMoveCameraPos mark the start of the one-second ease of the camera
	/// back to the ball.
	/// </summary>
	private float _lastMoveTime;
	private Vector3 _lastMoveCameraPos;
	private bool _returningToBall;
	private bool _panningRightMouse;
	private Vector3 _lastTouchPos;

	/// <summary>
	/// Falls back to the current node, so callers get a node even while the ball is idle.
	/// </summary>
	public MapNode TargetNode { get { return _targetNode ?? _currentNode; } }

	public Transform CameraHolder;
	public Camera CameraObj;
	public float PanSpeed = 5f;
	public float BallRotateSpeedScalar = 30f;
	/// <summary>
	/// Camera offsets past which the return-to-ball button is accepted (see CanReturnToBall).
	/// </summary>
	public float CameraOffsetBeforeReturnToBallX = 40f;
	public float CameraOffsetBeforeReturnToBallZ = 25f;
	/// <summary>
	/// The Max values clamp the camera pan. Between the Min and Max values, stick panning away from
	/// the ball slows toward zero.
	/// </summary>
	public float MaxCameraMoveOffsetX = 80f;
	public float MaxCameraMoveOffsetZ = 50f;
	public float MinCameraMoveOffsetX = 70f;
	public float MinCameraMoveOffsetZ = 40f;
	public bool EnteringHole { get { return _enteringHole; } }
	public bool DoingCutscene { get { return _doingCutscene; } }
	public bool ReadyToLoadLevel { get; private set; }
	/// <summary>
	/// Set while DoRevealEffect runs a flag reveal. It is cleared at the end of the coroutine or in
	/// OnDisable.
	/// </summary>
	public static bool DoingFlagAnim { get; private set; }
	/// <summary>
	/// When set, LateUpdate returns at once, so movement, panning, lighting blends and visibility
	/// updates all stop.
	/// </summary>
	public static bool DisableMovement { get; set; }
	/// <summary>
	/// Lets the player use connections whose CanCross is false, except teleports.
	/// </summary>
	public static bool AllowFreeMovement = false;

	public GameObject Ball;
	public GameObject BallMesh;

	public float RevealEffectDuration = 2f;
	public float RevealEffectMaxSize = 30f;
	public float RevealShaderMaxRadius = 15f;
	public ProjectionRenderer RevealProjector;
	public AnimationCurve RevealEffectSizeCurve;
	public AnimationCurve RevealEffectAlphaCurve;
	public AnimationCurve RevealShaderSizeCurve;
	[SoundGroup]
	public string RevealNodeSound = "SFX_ColourMapNode";
	[SoundGroup]
	public string EnterHoleSound = "SFX_BallEnterHoleOverworld";

	public float RevealEffectSpinSpeed = 180f;

	public float BossCompletionCutsceneMoveDuration = 1f;
	public float TimeBetweenCollectibleHoleReveals = 0.8f;

	private bool _cameraPosChanged;
	private bool _enteringHole;
	private bool _doingCutscene;
	private bool _doingRevealEffect;
	/// <summary>
	/// Frames left in which visible holes are recomputed after GameScene.UpdateHoleVisibility was
	/// raised. It only counts down while no scene is loading.
	/// </summary>
	private int _waitForVisibilityUpdateCount;
	public Animator Animator;

	private bool _accelerateSlowly;
	private bool _movingQuickly;
	/// <summary>
	/// How long the stick has been held during a move. Past one second it switches to quick
	/// movement with a gradual ramp.
	/// </summary>
	private float _timeHoldingStickDown;

	public Camera FastTravelCamera;

	public PostProcessingBehaviour PostProcessing;
	public AmplifyOcclusionEffect AmbientOcclusion;

	/// <summary>
	/// _currentLighting is the snapshot blended from, _desiredLighting is the target, and
	/// _lightingRatio (0 to 1) is the progress between them.
	/// </summary>
	private CourseData.LightingData _desiredLighting;
	private CourseData.LightingData _currentLighting = new CourseData.LightingData();
	private float _lightingRatio = 1f;
	public float LightBlendRate = 1f;

	public float SecretHoleAnimDistance = 3f;
	public AnimationCurve SecretHolePositionCurve;
	public float SlopeOffset = 0.2f;
	/// <summary>
	/// Rest heights of the ball, captured before anything moves it. _baseOffset is in local space
	/// (secret-hole offset). _baseOffsetWorld is the world height above the player root and is used
	/// when following the ground.
	/// </summary>
	private float _baseOffset;
	private float _baseOffsetWorld;
	/// <summary>
	/// Whether each move axis was active on the previous frame. A press counts as fresh only when
	/// its axis was idle last frame.
	/// </summary>
	private bool _horizWasActive;
	private bool _vertWasActive;

	/// <summary>
	/// Ball heights are read here, before LateUpdate or the secret-hole offset can change them, so
	/// they hold the resting values.
	/// </summary>
	private void Awake()
	{
		_instance = this;
		_baseOffsetWorld = Ball.transform.position.y - transform.position.y;
		_baseOffset = Ball.transform.localPosition.y;
	}

	/// <summary>
	/// Subscribes to the settings events, then applies each current setting once, because the
	/// events only fire on later changes.
	/// </summary>
	void Start()
	{
		GameData.OnVignetteChanged += UpdateVignetteVisibility;
		GameData.OnUseFXAAChanged += OnUseFXAAChanged;
		GameData.OnUseDOFChanged += OnUseDOFChanged;
		GameData.OnUseSSAOChanged += OnUseSSAOChanged;
		GameData.OnBloomChanged += OnBloomChanged;
		UpdateVignetteVisibility();
		OnUseDOFChanged();
		OnUseFXAAChanged();
		OnUseSSAOChanged();
		OnBloomChanged(GameData.BloomAmount);
	}

	/// <summary>
	/// Returns the Animator to its default pose by rebinding and evaluating one frame while it is
	/// enabled, then disables it so it does not drive the ball until PlayEnterHoleAnim turns it
	/// back on. The mesh offset added by PlayEnterHoleAnim is undone as well.
	/// </summary>
	private void OnEnable()
	{
		_doingCutscene = false;
		_enteringHole = false;
		_doingRevealEffect = false;
		Animator.enabled = true;
		Animator.SetBool("EnterHole", false);
		Animator.Rebind();
		Animator.Update(0);
		Animator.enabled = false;
		ReadyToLoadLevel = false;
		BallMesh.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// If a reveal is still flagged as running, this leaves the final state the coroutine would
	/// have set: props fully coloured, projector hidden, flag animation cleared. Non-boss reveals
	/// clear _doingRevealEffect early, so this only applies before that point.
	/// </summary>
	private void OnDisable()
	{
		if (_doingRevealEffect)
		{
			if (_currentNode != null)
				_currentNode.SetPropsColoured(1);
			RevealProjector.gameObject.SetActive(false);
			DoingFlagAnim = false;
		}
	}

	/// <summary>
	/// Requires OverworldManager.StartNode and GameScene.Players to be set. Places the ball on the
	/// start node with that node's lighting and music.
	/// </summary>
	public void Init()
	{
		_player = GameScene.Players[0];

		OverworldManager manager = OverworldManager.Instance;
		_currentNode = manager.StartNode;
		transform.position = _currentNode.transform.position;

		//Should get the sun/lights from everything spawned in beneath the world.
		MainLightSource mainLight = transform.root.GetComponentInChildren<MainLightSource>();
		// The light sources are initialised before SetLightingForNode, which writes through
		// MainLightSource.Instance and BackLightSource.Instance.
		if (mainLight != null)
			mainLight.Init();
		BackLightSource backLight = transform.root.GetComponentInChildren<BackLightSource>();
		if (backLight != null)
			backLight.Init();

		SetLightingForNode();
		GameScene.Instance.StartMusicForCategory(_currentNode.MusicCategories);

		// A pending reveal for the last completed level takes priority. The flag-change animation
		// runs only when no reveal is started.
		if (manager.LastCompletedLevelNode != null && !_doingCutscene)
		{
			StartCoroutine(DoRevealEffect(manager.LastCompletedLevelNode, false));
		}
		else if (_currentNode.Level.Completed && _currentNode.FlagMaterialNeedsChanging())
		{
			StartCoroutine(DoChangeFlagAnim(_currentNode));
		}
		// Raises or lowers the ball straight away if the start node is a secret hole with a height
		// offset.
		ApplySecretHoleHeightOffset();

		// Forces a visible-hole pass on the next LateUpdate.
		_cameraPosChanged = true;
	}

	private void OnDestroy()
	{
		if (_instance != null)
		{
			_instance = null;
		}
		// The handlers are removed because the events belong to GameData and would otherwise keep
		// calling this destroyed component.
		GameData.OnVignetteChanged -= UpdateVignetteVisibility;
		GameData.OnUseFXAAChanged -= OnUseFXAAChanged;
		GameData.OnUseDOFChanged -= OnUseDOFChanged;
		GameData.OnUseSSAOChanged -= OnUseSSAOChanged;
		GameData.OnBloomChanged -= OnBloomChanged;
	}

	public void OnPlayingColourReveal()
	{
		MasterAudio.PlaySoundAndForget(RevealNodeSound);
	}

	public void UpdateVignetteVisibility()
	{
		PostProcessing.profile.vignette.enabled = GameData.VignetteOn;
	}

	void OnUseFXAAChanged()
	{
		PostProcessing.profile.antialiasing.enabled = GameData.UseFXAA;
	}

	/// <summary>
	/// Flag emissive intensity uses a separate value when SSAO is off, so the flags' look depends
	/// on whether occlusion is present.
	/// </summary>
	void OnUseSSAOChanged()
	{
		AmbientOcclusion.enabled = GameData.UseSSAO;

		OverworldManager.Instance.BaseFlagMaterial.SetFloat("_EmissiveIntensity",
			AmbientOcclusion.enabled ? OverworldManager.Instance.FlagEmissive : OverworldManager.Instance.NoSSAOFlagEmissive);
		OverworldManager.Instance.FlagWithStarMaterial.SetFloat("_EmissiveIntensity",
			AmbientOcclusion.enabled ? OverworldManager.Instance.FlagWithStarEmissive : OverworldManager.Instance.NoSSAOFlagWithStarEmissive);
	}

	void OnUseDOFChanged()
	{
		PostProcessing.profile.depthOfField.enabled = GameData.UseDOF;
	}

	/// <summary>
	/// The bloom model's settings are structs, so each level is copied out, changed and written
	/// back in reverse order. Otherwise the change would be lost.
	/// </summary>
	void OnBloomChanged(float bloomAmount)
	{
		BloomModel modelBloom = PostProcessing.profile.bloom;
		BloomModel.Settings bloomModelSettings = modelBloom.settings;
		BloomModel.BloomSettings bloomSettings = bloomModelSettings.bloom;

		// Intensity is mapped in two pieces: 0 to 0.5 maps onto -0.01 to 0.4, and 0.5 to 1 maps
		// onto 0.4 to 1.8. Both pieces meet at 0.4 when bloomAmount is 0.5.
		bloomSettings.intensity = (bloomAmount < 0.5f) ? bloomAmount.MapValueOntoRange(0, 0.5f, -0.01f, 0.4f) :
			bloomAmount.MapValueOntoRange(0.5f, 1, 0.4f, 1.8f);
		bloomSettings.threshold = bloomAmount.MapValueOntoRange(0.5f, 1, 1.2f, 1.3f);

		bloomModelSettings.bloom = bloomSettings;
		modelBloom.settings = bloomModelSettings;

		// HDR is turned off entirely when bloom is set to zero.
		CameraObj.allowHDR = bloomAmount > 0;
	}

	/// <summary>
	/// Completes the current level on the first completion, or again when canRecomplete is set.
	/// Otherwise it only replays the flag change if the flag material is out of date.
	/// </summary>
	public void CompleteCurrentNode(bool canRecomplete)
	{
		if (_currentNode.Level != null)
		{
			if (canRecomplete || !_currentNode.Level.Completed)
			{
				_currentNode.Level.Completed = true;
				_currentNode.Level.GotHoleStar = true;
				// The best score becomes the MaxShots of the last StrokeStars entry, so the list
				// must not be empty.
				_currentNode.Level.SetBestScore(_currentNode.Level.StrokeStars[_currentNode.Level.StrokeStars.Count - 1].MaxShots);
				if (_currentNode.Level.CompletionStateFlag.IsValid)
				{
					_currentNode.Level.CompletionStateFlag.SetBool(true);
				}
				_currentNode.CheckForNewlyUnlockedRoutes();

				// Every connection on the map with a nonzero RevealAnimOrder plays its unlock
				// animation after the new routes are checked.
				OverworldManager.MapNodes.ForEach(node =>
				{
					node.Connections.ForEach(con =>
					{
						if (con.Connector != null && con.RevealAnimOrder != 0)
							con.Connector.PlayUnlockAnim();
					});
				});

				StartCoroutine(DoRevealEffect(_currentNode, true));
			}
			else if (_currentNode.Level.Completed && _currentNode.FlagMaterialNeedsChanging())
			{
				StartCoroutine(DoChangeFlagAnim(_currentNode));
			}
		}
	}

	public void CompleteCurrentNodeSecrets()
	{
		if (_currentNode.Level != null)
		{
			if (_currentNode.Level.SecretHoleFlag.IsValid)
			{
				// SetUnlockForSecrets is raised only around CheckForNewlyUnlockedRoutes and
				// lowered afterwards, so later route checks behave normally. LookForColourReveal
				// stays set until the next DoRevealEffect clears it.
				MapNode.SetUnlockForSecrets = true;
				_currentNode.Level.SecretHoleFlag.SetBool(true);
				_currentNode.CheckForNewlyUnlockedRoutes();
				MapNode.LookForColourReveal = true;
				MapNode.SetUnlockForSecrets = false;

				OverworldManager.MapNodes.ForEach(node =>
				{
					node.Connections.ForEach(con =>
					{
						if (con.Connector != null && con.RevealAnimOrder != 0)
							con.Connector.PlayUnlockAnim();
					});
				});
			}
		}
	}

	/// <summary>
	/// Marks every level completed (and every secret found), registers each node, gives each
	/// still-locked connector a RevealAnimOrder of 1 before its unlock animation, and colours all
	/// props at once.
	/// </summary>
	public void InstantlyRevealAllNodes()
	{
		for (int i = 0; i < OverworldManager.MapNodes.Count; i++)
		{
			var node = OverworldManager.MapNodes[i];
			if (node.Level != null)
			{
				node.Level.Completed = true;
				if (node.Level.IsSecret)
					node.Level.SecretFound = true;
				node.RegisterUnlockedNode();
			}

			node.Connections.ForEach(con =>
			{
				if (con.Connector != null && !con.Connector.Unlocked)
				{
					con.Connector.ConnectionData.RevealAnimOrder = 1;
					con.Connector.PlayUnlockAnim();
				}
			});
			node.SetPropsColoured(1);
		}
	}

	private void LateUpdate()
	{
		if (DisableMovement)
			return;

		// While entering a hole, the camera eases back to the ball over one second from the offset
		// saved in PlayEnterHoleAnim. UpdatePan is skipped during the cutscene, so this is what
		// moves it.
		if (_enteringHole)
		{
			float val = Mathf.Clamp01(Time.time - _lastMoveTime);
			CameraHolder.localPosition = Vector3.Lerp(_lastMoveCameraPos, Vector3.zero, iTween.FloatInterp(0, 1, val, iTween.EaseType.easeInOutCubic));
			_cameraPosChanged = true;
		}

		if (_isMovingToNode)
		{
			_cameraPosChanged = true;

			// The ball decelerates before the next node only if the leg ends there or the path
			// turns. The first connection out of the target that does not lead back decides. For
			// example, heading +x into a node whose next leg goes -x gives mismatched x signs,
			// which counts as a turn.
			bool doNoObviousTurning = _targetNode == _finalTargetNode;
			if (!doNoObviousTurning)
			{
				for (int i = 0; i < _targetNode.Connections.Count; i++)
				{
					if (_targetNode.Connections[i].Node != _currentNode)
					{
						var targetNodeConn = _targetNode.Connections[i].Node;
						Vector3 prevDir = _targetNode.transform.position - transform.position;
						Vector3 nextDir = targetNodeConn.transform.position - _targetNode.transform.position;
						if (prevDir.x.SignsMatch(nextDir.x) && prevDir.z.SignsMatch(nextDir.z))
							break;
						else
						{
							doNoObviousTurning = true;
							break;
						}
					}
				}
			}

			float distToTarget = transform.position.DistanceXZ(_targetNode.transform.position);

			// Quick mode jumps straight to QuickMoveSpeed after a fresh press. After a long hold
			// it ramps up at Acceleration instead.
			if (_movingQuickly)
			{
				if (_accelerateSlowly)
					_moveSpeed = Mathf.MoveTowards(_moveSpeed, QuickMoveSpeed, Acceleration * Time.deltaTime);
				else
					_moveSpeed = QuickMoveSpeed;
			}
			else
			{
				if (distToTarget < DecelerationDist && doNoObviousTurning)
					_moveSpeed = Mathf.MoveTowards(_moveSpeed, MinMoveSpeed, Deceleration * Time.deltaTime);
				else
					_moveSpeed = Mathf.MoveTowards(_moveSpeed, MaxMoveSpeed, Acceleration * Time.deltaTime);
			}

			bool calcedSecretHolePos = false;

			// MoveTowards lands exactly on the node, so arrival is an XZ distance below Epsilon.
			// The height can differ because the ball follows the terrain.
			if (distToTarget < Mathf.Epsilon)
			{
				MapNode oldNode = _currentNode;
				_currentNode = _targetNode;
				_targetNode = null;
				// At an intermediate node the ball continues along a connection that does not lead
				// back. The loop keeps the last such connection, so these nodes are expected to
				// have only one way on.
				if (_currentNode != _finalTargetNode)
				{
					for (int i = 0; i < _currentNode.Connections.Count; i++)
					{
						if (_currentNode.Connections[i].Node != oldNode)
							_targetNode = _currentNode.Connections[i].Node;
					}
				}
				else
				{
					GameScene.Instance.StartMusicForCategory(_currentNode.MusicCategories);

					bool foundNewPath = false;
					// A node that is not stoppable and has at most two connections is passed
					// through, and travel continues along its other connection.
					if (!_currentNode.IsStoppable && _currentNode.Connections.Count <= 2)
					{
						var newConnection = _currentNode.Connections.Find(con => con.Node != oldNode);
						if (newConnection != null)
						{
							foundNewPath = true;

							_finalTargetNode = newConnection.EndNode;
							_startNode = _currentNode;
							_targetNode = newConnection.Node;
							SetNewTargetLighting(_finalTargetNode.Lighting.Data);
						}
					}
					else
					{
						// Otherwise travel only continues by itself from a node without a level
						// that has exactly one crossable, non-teleport way forward and no gate
						// whose unlock has not been seen yet. Two eligible connections stop the
						// scan with no choice made.
						int foundEligibleNodes = 0;
						MapConnector.Connection nextEligibleConnection = null;

						bool foundStarGateConnector = false;
						if (_currentNode.Level == null)
						{
							for (int i = 0; i < _currentNode.Connections.Count; i++)
							{
								var connection = _currentNode.Connections[i];
								if (connection.Node == oldNode) continue;
								if (connection.IsTeleport) continue;
								if (connection.CanCross || AllowFreeMovement)
								{
									foundEligibleNodes++;
									if (foundEligibleNodes >= 2)
									{
										nextEligibleConnection = null;
										break;
									}
									else if (foundEligibleNodes == 1)
									{
										nextEligibleConnection = connection;
									}
								}

								// && binds tighter than ||, so this means an unseen star gate or
								// an unseen collectible gate.
								if (connection.StarsRequired > 0 && !connection.SeenStarGateUnlockFlag.IsSet
									|| connection.CollectiblesRequired > 0 && !connection.SeenCollectibleGateUnlockFlag.IsSet)
								{
									foundStarGateConnector = true;
								}
							}

						}

						if (foundStarGateConnector)
						{
							nextEligibleConnection = null;
						}

						if (nextEligibleConnection != null)
						{
							foundNewPath = true;

							_finalTargetNode = nextEligibleConnection.EndNode;
							_startNode = _currentNode;
							_targetNode = nextEligibleConnection.Node;
							SetNewTargetLighting(_finalTargetNode.Lighting.Data);
						}
					}

					// CheckForMoveInput returns false on every path, so this block always runs.
					// The stop event fires only if that call did not start a new move.
					if (!foundNewPath)
					{
						//reset everything to stop movement
						_isMovingToNode = false;
						_finalTargetNode = null;
						if (!CheckForMoveInput())
						{
							_movingQuickly = false;
							_moveSpeed = 0;

							if (!_isMovingToNode && OnPlayerStopMoving != null)
								OnPlayerStopMoving.Invoke(_currentNode);
						}
					}
				}

				// Recomputed on arrival so the ball settles at the right height if the node is a
				// secret hole.
				calcedSecretHolePos = ApplySecretHoleHeightOffset();
			}
			else
			{
				Vector3 startPos = transform.position;
				Vector3 moveDir = _targetNode.transform.position - transform.position;

				// Moves in full 3D toward the node. The ball mesh then rolls about the horizontal
				// axis perpendicular to the move, at speed times BallRotateSpeedScalar degrees per
				// second. At 20 units/s and the default 30, that is 600 degrees per second.
				transform.position = Vector3.MoveTowards(transform.position, _targetNode.transform.position, _moveSpeed * Time.deltaTime);
				Vector3 dirMoved = transform.position - startPos;
				// Turns the displacement into a velocity. The guard avoids dividing by zero on
				// paused frames.
				if (Time.deltaTime > 0)
					dirMoved = dirMoved / Time.deltaTime;
				float magnitude = dirMoved.magnitude;
				Vector3 rotateAxis = -Vector3.Cross(moveDir.normalized, Vector3.up);

				BallMesh.transform.RotateAround(BallMesh.transform.position, rotateAxis, magnitude * BallRotateSpeedScalar * Time.deltaTime);

				calcedSecretHolePos = ApplySecretHoleHeightOffset();
			}

			//Set vertical offset for going up/down hills.
			if (_targetNode != null)
			{
				Vector3 moveDir = _targetNode.transform.position - transform.position;
				// The slope uses only the x component, so a leg running purely along z has slope
				// 0.
				float slope = moveDir.x != 0 ? moveDir.y / moveDir.x : 0;

				// Ground following is skipped when the secret-hole curve has already set the
				// ball's height. A ray cast from 1.5 above the ball, 4 units down on the Floor
				// layer, puts the ball at the hit plus its rest height.
				if (!calcedSecretHolePos)
				{
					RaycastHit hit;
					int layerMask = MiscHelper.GetLayerMask("Floor");
					if (Physics.Raycast(new Ray(Ball.transform.position + new Vector3(0, 1.5f, 0), Vector3.down), out hit, 4, layerMask))
					{
						Vector3 newBallPos = Ball.transform.position;
						newBallPos.y = hit.point.y + _baseOffsetWorld;
						if (slope != 0)
							newBallPos.y -= slope * SlopeOffset;
						Ball.transform.position = newBallPos;
					}
				}
			}
		}

		// Input is read after movement, so a U-turn or new move takes effect on the next frame's
		// step.
		CheckForMoveInput();
		UpdatePan();
		UpdateLighting();

		// Keeps recomputing visible holes for 20 frames after a request, since one pass may come
		// too early.
		if (GameScene.UpdateHoleVisibility)
			_waitForVisibilityUpdateCount = 20;

		if (_cameraPosChanged || GameScene.UpdateHoleVisibility || _waitForVisibilityUpdateCount > 0)
		{
			_cameraPosChanged = false;
			GameScene.AssignVisibleHoles(CameraObj);
		}

		if (_waitForVisibilityUpdateCount > 0 && !GameUI.IsLoadingScene)
			_waitForVisibilityUpdateCount--;
	}

	/// <summary>
	/// Lowers the flag from FlagYPos to -FlagYPos over 0.4 s, holds for 0.3 s, swaps in the star
	/// flag, then raises it over 0.7 s. Input is blocked for the whole 1.4 s.
	/// </summary>
	private System.Collections.IEnumerator DoChangeFlagAnim(MapNode node)
	{
		_doingCutscene = true;
		_doingRevealEffect = true;

		GameTimer timer = new GameTimer(0.4f);
		while (!timer.Expired)
		{
			yield return null;
			float yPos = iTween.FloatInterp(node.GolfHole.FlagYPos, -node.GolfHole.FlagYPos, timer.ElapsedFraction, iTween.EaseType.easeInOutQuad);
			node.GolfHole.FlagPole.transform.localPosition = node.GolfHole.FlagPole.transform.localPosition.SetY(yPos);
		}
		timer.Start(0.3f);
		while (!timer.Expired)
		{
			yield return null;
		}

		timer.Start(0.7f);
		node.GolfHole.SetHasStar();

		while (!timer.Expired)
		{
			yield return null;
			float yPos = iTween.FloatInterp(-node.GolfHole.FlagYPos, node.GolfHole.FlagYPos, timer.ElapsedFraction, iTween.EaseType.easeInOutQuad);
			node.GolfHole.FlagPole.transform.localPosition = node.GolfHole.FlagPole.transform.localPosition.SetY(yPos);
		}

		_doingCutscene = false;
		_doingRevealEffect = false;
	}

	private System.Collections.IEnumerator DoRevealEffect(MapNode node, bool forceFlagAnim)
	{
		// Clears the pending-reveal request at once, so a second reveal is not queued while this
		// one runs.
		MapNode.LookForColourReveal = false;
		_doingCutscene = true;
		_doingRevealEffect = true;

		// Props on the player's current node are greyed out, and that node can differ from the
		// node argument passed in from Init.
		_currentNode.SetPropsColoured(0);
		// A flag reveal needs a level on the node, and either a forced reveal or the node's level
		// being the last newly completed one.
		bool doFlagAnim = (forceFlagAnim || OverworldManager.Instance.LastNewlyCompletedLevel == node.Level) && node.Level != null;
		if (doFlagAnim)
			node.GolfHole.HideFlagInstantly();

		DoingFlagAnim = doFlagAnim;

		// Yields one frame before polling the UI state, then waits for the fade and any
		// player-locking tutorial.
		yield return null;

		//wait for ui to move out
		while (GameUI.WaitingForFadeUp)
			yield return null;
		while (TutorialUI.IsPlayerLockedTutorialActive)
			yield return null;

		GameTimer timer = new GameTimer(1f);
		while (!timer.Expired)
			yield return null;

		RevealProjector.gameObject.SetActive(true);
		// The projector is re-parented to the overworld root, so it stays on the node instead of
		// following the ball.
		RevealProjector.transform.SetParent(OverworldRoot.Instance.transform);
		RevealProjector.transform.position = node.transform.position;
		Color projectorColor = Color.white; RevealProjector.GetColor(0, ref projectorColor);
		projectorColor.a = 1;
		RevealProjector.SetColor(0, projectorColor);
		RevealProjector.UpdateProperties();
		float curScale = 0;
		RevealProjector.transform.localScale = new Vector3(0, 0, 0);

		// The current node is captured here, so moving off during the reveal does not change which
		// props are coloured.
		MapNode currentNode = _currentNode;
		if (doFlagAnim)
		{
			timer.Start(0.5f);
			while (!timer.Expired) yield return null;
			node.GolfHole.gameObject.SetActive(true);
			node.GolfHole.DoRevealFlagAnim();
			node.SetFlagMaterial();
			timer.Start(1f);
			while (!timer.Expired) yield return null;
		}

		// Non-boss reveals give control back once this timer expires, while the effect keeps
		// playing. With the default 2 s duration, that happens after 0.5 s.
		GameTimer moveTimer = new GameTimer(Mathf.Max(0.5f, RevealEffectDuration - 1.5f));

		timer.Start(RevealEffectDuration);
		MasterAudio.PlaySoundAndForget(RevealNodeSound);

		foreach (var grassPcr in OverworldRoot.Instance.GetComponentsInChildren<GrassPointCloudRenderer>())
			grassPcr.InitRevealFXForAnim(CurrentNode.transform.position, CurrentNode, true);
		OverworldWorldGroup worldGroup = currentNode.GetComponentInParent<OverworldWorldGroup>();
		if (worldGroup != null && worldGroup.RevealFX != null)
		{
			worldGroup.RevealFX.transform.position = currentNode.transform.position;
			worldGroup.RevealFX.StartParticles();
		}

		bool isBossReveal = node.Level != null && node.Level.IsBossLevel;
		while (!timer.Expired)
		{
			yield return null;
			currentNode.SetPropsColoured(timer.ElapsedFraction, true);

			curScale = RevealEffectSizeCurve.Evaluate(timer.ElapsedFraction) * RevealEffectMaxSize;
			
			RevealProjector.transform.localScale = new Vector3(curScale, curScale, curScale);
			// The projector spins one full turn per second while its scale and alpha follow the
			// curves over the reveal duration.
			RevealProjector.transform.localEulerAngles += new Vector3(0, 360f * Time.deltaTime, 0);

			projectorColor.a = RevealEffectAlphaCurve.Evaluate(timer.ElapsedFraction);
			RevealProjector.SetColor(0, projectorColor);
			RevealProjector.UpdateProperties();

			if (moveTimer.Expired && !isBossReveal)
			{
				_doingRevealEffect = false;
				_doingCutscene = false;
			}
		}

		RevealProjector.gameObject.SetActive(false);

		// Boss reveals then tour every map node whose level has collectibles and is listed in the
		// boss level's CollectibleLevelsAfterCompletion.
		if (isBossReveal)
		{
			int worldIndex, courseIndex;
			GameData.Instance.GetCourseFromHole(node.Level, out worldIndex, out courseIndex);

			Dictionary<HoleData, MapNode> holeMapNodes = new Dictionary<HoleData, MapNode>();
			List<MapNode> nodeList = new List<MapNode>();

			for (int i = 0; i < OverworldManager.MapNodes.Count; i++)
			{
				var tmpHole = OverworldManager.MapNodes[i].Level;
				if (tmpHole != null && tmpHole.CollectibleFlags.Count > 0 && node.Level.CollectibleLevelsAfterCompletion.Contains(tmpHole))
				{
					holeMapNodes[tmpHole] = OverworldManager.MapNodes[i];
					nodeList.Add(OverworldManager.MapNodes[i]);
				}
			}

			Vector3 startPos = CameraHolder.position;
			List<MapNode> nodeSequence = new List<MapNode>();

			//Find order of nodes to visit
			if (node.Level.UseCollectibleLevelsOrderForReveal)
			{
				//sequence in order set in inspector
				nodeSequence = new List<MapNode>(nodeList);
			}
			else
			{
				// Greedy nearest-neighbour order in XZ, starting from the camera. For example,
				// with the camera at x=0 and nodes at x=10, 3 and 20, the order is 3, 10, 20.
				List<MapNode> tmpList = new List<MapNode>(nodeList);
				Vector3 lastNodePos = startPos;
				while (tmpList.Count > 0)
				{
					float closestDist = float.MaxValue;
					MapNode firstNode = null;
					tmpList.ForEach(testNode =>
					{
						float dist = testNode.transform.position.SquareDistanceXZ(lastNodePos);
						if (dist < closestDist)
						{
							firstNode = testNode;
							closestDist = dist;
						}
					});
					if (firstNode != null)
					{
						tmpList.Remove(firstNode);
						nodeSequence.Add(firstNode);
						lastNodePos = firstNode.transform.position;
					}
				}
			}

			// For each node in turn, the camera holder eases to the node in world space, the
			// collectible is shown, and the tour pauses for TimeBetweenCollectibleHoleReveals.
			for (int i = 0; i < nodeSequence.Count; i++)
			{
				startPos = CameraHolder.position;
				Vector3 endPos = nodeSequence[i].transform.position;

				//Move to node
				moveTimer = new GameTimer(BossCompletionCutsceneMoveDuration);
				while (!moveTimer.Expired)
				{
					yield return null;
					float moveLerp = iTween.FloatInterp(0, 1, moveTimer.ElapsedFraction, iTween.EaseType.easeInOutQuad);
					CameraHolder.position = Vector3.Lerp(startPos, endPos, moveLerp);
					_cameraPosChanged = true;
				}

				//reveal hole and show particle effects
				nodeSequence[i].ShowCollectible(true);

				//Wait until next reveal.
				timer = new GameTimer(TimeBetweenCollectibleHoleReveals);
				while (!timer.Expired)
					yield return null;
			}

			// Behind a colour fade the camera snaps back to the ball. The coroutine waits for that
			// callback before clearing the cutscene flags.
			bool finished = false;
			GameUI.Instance.FadeUpAndDownWithColour(() =>
			{
				_cameraPosChanged = true;
				finished = true;
				CameraHolder.localPosition = Vector3.zero;
			}, 1);
			while (!finished)
				yield return null;
		}

		_doingCutscene = false;
		_doingRevealEffect = false;
		DoingFlagAnim = false;
	}

	/// <summary>
	/// Reads the move stick with a 0.5 dead zone. It steers the current leg (U-turn or quick move)
	/// or starts a new leg from the current node. It returns false on every path.
	/// </summary>
	private bool CheckForMoveInput()
	{
		if (_doingCutscene)
			return false;
		if (SmartConsole.ConsoleActive)
			return false;

		float stickX = _player.PlayerInput.GetAxis("MoveHoriz");
		float stickY = _player.PlayerInput.GetAxis("MoveVert");

		if (Mathf.Abs(stickX) > 0.5f || Mathf.Abs(stickY) > 0.5f)
		{
			// A minor axis inside the dead zone is zeroed. If both axes pass 0.5, both are kept.
			if (Mathf.Abs(stickX) <= 0.5f) stickX = 0;
			else if (Mathf.Abs(stickY) <= 0.5f) stickY = 0;

			if (_isMovingToNode)
			{
				// The remaining direction is reduced to its dominant axis, so the stick is only
				// compared along the way the ball is actually rolling.
				Vector3 moveDir = _targetNode.transform.position - transform.position;
				if (Mathf.Abs(moveDir.x) > Mathf.Abs(moveDir.z)) moveDir.z = 0;
				else moveDir.x = 0;

				//going back the way we came from, eg. doing a u-turn at the node
				if ((moveDir.x != 0 && stickX != 0 && moveDir.x.SignWithZeroAndTolerance(0.01f) != stickX.SignWithZeroAndTolerance(0.01f)) ||
					(moveDir.z != 0 && stickY != 0 && moveDir.z.SignWithZeroAndTolerance(0.01f) != stickY.SignWithZeroAndTolerance(0.01f)))
				{
					// A U-turn swaps the leg's start and end and the current and target nodes, so
					// the ball rolls back toward where it came from, and lighting retargets to the
					// new end.
					MapNode tmpNode = _finalTargetNode;
					_finalTargetNode = _startNode;
					_startNode = tmpNode;
					tmpNode = _targetNode;
					_targetNode = _currentNode;
					_currentNode = tmpNode;

					moveDir = -moveDir;

					SetNewTargetLighting(_finalTargetNode.Lighting.Data);
				}
				else if (!_movingQuickly && ((moveDir.x != 0 && stickX != 0 && !_horizWasActive && moveDir.x.SignWithZeroAndTolerance(0.01f) == stickX.SignWithZeroAndTolerance(0.01f))
					|| (moveDir.z != 0 && stickY != 0 && !_vertWasActive && moveDir.z.SignWithZeroAndTolerance(0.01f) == stickY.SignWithZeroAndTolerance(0.01f))))
				{
					_movingQuickly = true;
				}
				else if (!_movingQuickly)
				{
					// The hold timer starts at 0.01 on the first frame and then accumulates. After
					// more than one second it enables quick movement with a slow ramp.
					if (_timeHoldingStickDown == 0)
						_timeHoldingStickDown = 0.01f;
					else
					{
						_timeHoldingStickDown += Time.deltaTime;
						if (_timeHoldingStickDown > 1)
						{
							_accelerateSlowly = true;
							_movingQuickly = true;
						}
					}
				}
			}
			else
			{
				// Tries every connection that is crossable (or free movement is on) and not a
				// teleport, comparing direction signs with the stick. The loop does not stop at a
				// match, so a later matching connection overrides an earlier one.
				for (int i = 0; i < _currentNode.Connections.Count; i++)
				{
					var connection = _currentNode.Connections[i];
					if ((!connection.CanCross && !AllowFreeMovement) || connection.IsTeleport)
						continue;

					Vector3 moveDir = connection.Node.transform.position - _currentNode.transform.position;
					if ((Mathf.Abs(stickX) > 0.5f && moveDir.x.SignWithZeroAndTolerance(0.01f) == stickX.SignWithZeroAndTolerance(0.01f)) ||
					   (Mathf.Abs(stickY) > 0.5f && moveDir.z.SignWithZeroAndTolerance(0.01f) == stickY.SignWithZeroAndTolerance(0.01f)))
					{
						_startNode = _currentNode;
						_targetNode = connection.Node;
						_finalTargetNode = connection.EndNode;
						// A new leg starts at MinMoveSpeed with quick mode off. Noting the time
						// and camera offset also starts the camera's one-second ease back to the
						// ball.
						_moveSpeed = MinMoveSpeed;
						_isMovingToNode = true;
						if (OnPlayerStartMoving != null)
							OnPlayerStartMoving.Invoke();
						_timeHoldingStickDown = 0.001f;
						_movingQuickly = false;
						_accelerateSlowly = false;

						_lastMoveTime = Time.time;
						_lastMoveCameraPos = CameraHolder.localPosition;
						SetNewTargetLighting(_finalTargetNode.Lighting.Data);
					}
				}
			}
		}
		else
		{
			_timeHoldingStickDown = 0;
		}

		// Recorded after dead-zone zeroing, so a minor axis near zero does not count as active.
		_horizWasActive = !(stickX == 0);
		_vertWasActive = !(stickY == 0);
		return false;
	}

	/// <summary>
	/// Raises or lowers the ball near a secret hole that uses the offset. The end node takes
	/// priority, then the start node, then the current node. The 999 starting distance means no
	/// such node. Returns true when the offset was applied, so LateUpdate skips ground following.
	/// </summary>
	private bool ApplySecretHoleHeightOffset()
	{
		float dist = 999;
		if (_finalTargetNode != null && _finalTargetNode.Level != null && _finalTargetNode.Level.IsSecret && _finalTargetNode.Level.DoSecretHoleOffset)
			dist = _finalTargetNode.transform.position.DistanceXZ(Ball.transform.position);
		else if (_startNode != null && _startNode.Level != null && _startNode.Level.IsSecret && _startNode.Level.DoSecretHoleOffset)
			dist = _startNode.transform.position.DistanceXZ(Ball.transform.position);
		else if (_currentNode != null && _currentNode.Level != null && _currentNode.Level.IsSecret && _currentNode.Level.DoSecretHoleOffset)
			dist = _currentNode.transform.position.DistanceXZ(Ball.transform.position);

		if (dist < SecretHoleAnimDistance)
		{
			// The curve input goes from 0 at the edge of SecretHoleAnimDistance to 1 at the node.
			// With the default 3, a distance of 1.5 samples the curve at 0.5.
			float heightMod = SecretHolePositionCurve.Evaluate(Mathf.InverseLerp(SecretHoleAnimDistance, 0, dist));
			Vector3 localPos = Ball.transform.localPosition;
			localPos.y = _baseOffset + heightMod;
			Ball.transform.localPosition = localPos;
			return true;
		}
		else
		{
			Vector3 localPos = Ball.transform.localPosition;
			localPos.y = _baseOffset;
			Ball.transform.localPosition = localPos;
			return false;
		}
	}

	/// <summary>
	/// True once the camera has been panned past either threshold on X or Z.
	/// </summary>
	public bool CanReturnToBall()
	{
		return Mathf.Abs(CameraHolder.localPosition.x) > CameraOffsetBeforeReturnToBallX || Mathf.Abs(CameraHolder.localPosition.z) > CameraOffsetBeforeReturnToBallZ;
	}

	/// <summary>
	/// Handles return-to-ball, right-mouse drag and stick panning of the camera holder, and clamps
	/// its offset. It is skipped during cutscenes.
	/// </summary>
	private void UpdatePan()
	{
		if (_doingCutscene)
			return;

		if (_player.PlayerInput.GetButtonDown("ReturnToBall") && CanReturnToBall())
		{
			_lastMoveTime = Time.time;
			_lastMoveCameraPos = CameraHolder.localPosition;
		}

		// For one second after a move or return request, the camera only eases back to the ball
		// and panning is ignored. It is then snapped exactly to zero.
		if (Time.time < _lastMoveTime + 1)
		{
			_returningToBall = true;
			float val = Mathf.Clamp01(Time.time - _lastMoveTime);
			CameraHolder.localPosition = Vector3.Lerp(_lastMoveCameraPos, Vector3.zero, iTween.FloatInterp(0, 1, val, iTween.EaseType.easeInOutCubic));
			_cameraPosChanged = true;
		}
		else
		{
			if (_returningToBall)
			{
				_returningToBall = false;
				CameraHolder.localPosition = Vector3.zero;
			}

			float x = _player.PlayerInput.GetAxis("PeekHoriz");
			float y = _player.PlayerInput.GetAxis("PeekVert");

			// MoveSensitivity is treated as a percentage, so a value of 100 gives a multiplier of
			// 1.
			float sensitivityMultiplier = Mathf.Abs(GameData.MoveSensitivity) * 0.01f;
			if (Input.GetMouseButtonDown(1) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
			{
				_panningRightMouse = true;
				_lastTouchPos = Input.mousePosition;
			}
			else if (_panningRightMouse && Input.GetMouseButtonUp(1))
				_panningRightMouse = false;

			if (_panningRightMouse)
			{
				Vector3 curTouch = Input.mousePosition;
				if (curTouch.SquareDistance(_lastTouchPos) > 0)
				{
					int layer = MiscHelper.GetLayerMask("LookTest");
					Ray curRay = CameraObj.ScreenPointToRay(curTouch);
					Ray lastRay = CameraObj.ScreenPointToRay(_lastTouchPos);
					RaycastHit hit, lastHit;

					// Both the current and the previous cursor positions are cast onto the
					// LookTest layer. The holder moves by the difference between the hits, so the
					// ground point under the cursor stays under it.
					if (Physics.Raycast(curRay, out hit, 200, layer) && Physics.Raycast(lastRay, out lastHit, 200, layer))
					{
						Vector3 moveVec = CameraHolder.position + lastHit.point - hit.point;
						CameraHolder.position = moveVec;
						_cameraPosChanged = true;
					}

					_lastTouchPos = curTouch;
				}
			}
			else if (x != 0 || y != 0)
			{
				// When the stick pushes further in the direction the camera is already offset, pan
				// speed is mapped from PanSpeed at the Min offset toward 0 at the Max offset.
				// Pushing back toward the ball always uses the full PanSpeed.
				float axisXVal = x.SignsMatch(CameraHolder.localPosition.x) ?
					Mathf.Abs(CameraHolder.localPosition.x).MapValueOntoRange(MinCameraMoveOffsetX, MaxCameraMoveOffsetX, PanSpeed, 0) : PanSpeed;
				float axisYVal = y.SignsMatch(CameraHolder.localPosition.z) ?
					Mathf.Abs(CameraHolder.localPosition.z).MapValueOntoRange(MinCameraMoveOffsetZ, MaxCameraMoveOffsetZ, PanSpeed, 0) : PanSpeed;

				CameraHolder.localPosition += new Vector3(x * axisXVal, 0, y * axisYVal) * sensitivityMultiplier * Time.deltaTime;
				_cameraPosChanged = true;
			}

			// Clamps the holder to within plus or minus the Max offsets on X and Z after any
			// change.
			if (_cameraPosChanged)
			{
				Vector3 localPos = CameraHolder.localPosition;
				if (localPos.x > MaxCameraMoveOffsetX)
					localPos.x = MaxCameraMoveOffsetX;
				else if (localPos.x < -MaxCameraMoveOffsetX)
					localPos.x = -MaxCameraMoveOffsetX;
				if (localPos.z > MaxCameraMoveOffsetZ)
					localPos.z = MaxCameraMoveOffsetZ;
				else if (localPos.z < -MaxCameraMoveOffsetZ)
					localPos.z = -MaxCameraMoveOffsetZ;
				CameraHolder.localPosition = localPos;
			}
		}
	}

	/// <summary>
	/// Ignored if the ball is already entering a hole. The secret-hole height is moved from the
	/// ball onto its mesh, so nothing jumps visually while the Animator takes over the ball. The
	/// camera ease back to the ball starts in LateUpdate.
	/// </summary>
	public void PlayEnterHoleAnim()
	{
		if (!_enteringHole)
		{
			_doingCutscene = true;
			_enteringHole = true;
			Vector3 ballLocalPos = Ball.transform.localPosition;
			float yOffset = ballLocalPos.y - _baseOffset;
			ballLocalPos.y = 0;
			Ball.transform.localPosition = ballLocalPos;
			BallMesh.transform.position += new Vector3(0, yOffset, 0);
			Animator.enabled = true;
			Animator.SetBool("EnterHole", true);

			_returningToBall = true;
			_lastMoveTime = Time.time;
			_lastMoveCameraPos = CameraHolder.localPosition;
		}
	}

	public void PlayEnterHoleSound()
	{
		MasterAudio.PlaySoundAndForget(EnterHoleSound);
	}

	/// <summary>
	/// Sets ReadyToLoadLevel, which OnEnable and InstantTeleport reset to false.
	/// </summary>
	public void BeginLevelLoad()
	{
		ReadyToLoadLevel = true;
	}

	/// <summary>
	/// A non-instant teleport happens in the fade callback, hidden by the colour fade.
	/// </summary>
	public void TeleportToNode(MapNode node, bool instant)
	{
		if (instant)
			InstantTeleport(node);
		else
			GameUI.Instance.FadeUpAndDownWithColour(() =>
			{
				InstantTeleport(node);
			}, 1);
	}

	/// <summary>
	/// Cancels any move, places the ball on the node and resets the Animator to its default pose.
	/// Lighting and music snap to the node's settings, and listeners are told the player stopped
	/// there.
	/// </summary>
	private void InstantTeleport(MapNode node)
	{
		_isMovingToNode = _movingQuickly = false;

		transform.position = node.transform.position;
		_currentNode = node;
		// Target is set to the node itself, so TargetNode returns it until a new move begins.
		_targetNode = node;

		_doingCutscene = false;
		_enteringHole = false;
		_cameraPosChanged = true;
		Animator.Rebind();
		Animator.Update(0);
		Animator.enabled = false;
		ReadyToLoadLevel = false;

		SetLightingForNode();
		GameScene.Instance.StartMusicForCategory(node.MusicCategories);

		if (OnPlayerStopMoving != null)
			OnPlayerStopMoving.Invoke(node);
	}

	/// <summary>
	/// Applies the current node's lighting at once, recording each value in _currentLighting. The
	/// ratio is set to 1, so UpdateLighting keeps these values until a new target is set.
	/// </summary>
	void SetLightingForNode()
	{
		_desiredLighting = _currentNode.Lighting.Data;
		CourseData.LightingData lightData = _currentNode.Lighting.Data;

		RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
		_currentLighting.AmbientEquatorColor = RenderSettings.ambientEquatorColor = lightData.AmbientEquatorColor;
		_currentLighting.AmbientGroundColor = RenderSettings.ambientGroundColor = lightData.AmbientGroundColor;
		_currentLighting.AmbientSkyColor = RenderSettings.ambientSkyColor = lightData.AmbientSkyColor;
		_currentLighting.LightColor = MainLightSource.Instance.Light.color = lightData.LightColor;
		_currentLighting.LightIntensity = MainLightSource.Instance.Light.intensity = lightData.LightIntensity;
		_currentLighting.BackLightColor = BackLightSource.Instance.Light.color = lightData.BackLightColor;
		_currentLighting.BackLightIntensity = BackLightSource.Instance.Light.intensity = lightData.BackLightIntensity;
		_currentLighting.MultiTexBlend = lightData.MultiTexBlend;
		_currentLighting.MinRenderFrameInterval = lightData.MinRenderFrameInterval;
		_currentLighting.HasFog = PostProcessing.profile.fog.enabled = lightData.HasFog;
		_currentLighting.FogColor = RenderSettings.fogColor = lightData.FogColor;
		_currentLighting.Bloom = PostProcessing.profile.bloom.enabled = lightData.Bloom;
		// Depth of field is only enabled when both the node data and the player's setting allow
		// it.
		_currentLighting.DepthOfField = PostProcessing.profile.depthOfField.enabled = lightData.DepthOfField && GameData.UseDOF;
		_currentLighting.WaterReflectionExtraYOffset = lightData.WaterReflectionExtraYOffset;
		MirrorReflectionShared.Main.SetExtraYOffset(_currentLighting.WaterReflectionExtraYOffset);
		_currentLighting.OverworldLightPitch = lightData.OverworldLightPitch;
		MainLightSource.Instance.transform.eulerAngles = MainLightSource.Instance.transform.eulerAngles.SetX(_currentLighting.OverworldLightPitch);

		if (RenderSettings.skybox != null)
			RenderSettings.skybox.SetFloat("_TexBlend", lightData.MultiTexBlend);
		_lightingRatio = 1;
	}

	/// <summary>
	/// Starts a blend only when the target lighting data changes. The live scene values become the
	/// starting point, so a blend cut short by a U-turn continues from wherever it had reached. Fog
	/// is not part of the blend.
	/// </summary>
	void SetNewTargetLighting(CourseData.LightingData newLighting)
	{
		if (newLighting != _desiredLighting)
		{
			_currentLighting.AmbientEquatorColor = RenderSettings.ambientEquatorColor;
			_currentLighting.AmbientGroundColor = RenderSettings.ambientGroundColor;
			_currentLighting.AmbientSkyColor = RenderSettings.ambientSkyColor;
			_currentLighting.LightColor = MainLightSource.Instance.Light.color;
			_currentLighting.LightIntensity = MainLightSource.Instance.Light.intensity;
			_currentLighting.BackLightColor = BackLightSource.Instance.Light.color;
			_currentLighting.BackLightIntensity = BackLightSource.Instance.Light.intensity;
			// Without a skybox the previous blend value is kept, as with the other skybox access.
			_currentLighting.MultiTexBlend = RenderSettings.skybox != null ? RenderSettings.skybox.GetFloat("_TexBlend") : _currentLighting.MultiTexBlend;
			_currentLighting.MinRenderFrameInterval = newLighting.MinRenderFrameInterval;
			_currentLighting.WaterReflectionExtraYOffset = MirrorReflectionShared.SharedExtraHeightOffset;
			_currentLighting.Bloom = newLighting.Bloom;
			_currentLighting.OverworldLightPitch = MainLightSource.Instance.transform.eulerAngles.x;

			_desiredLighting = newLighting;
			_lightingRatio = 0;
		}
	}

	/// <summary>
	/// Runs every frame, even once the blend has finished. The ratio advances by LightBlendRate per
	/// second, doubled while moving quickly, so with the default of 1 a blend takes 1 s, or 0.5 s
	/// in quick mode.
	/// </summary>
	void UpdateLighting()
	{
		float lightBlendSpeed = (_movingQuickly ? 2 : 1) * LightBlendRate;
		_lightingRatio = Mathf.MoveTowards(_lightingRatio, 1, lightBlendSpeed * Time.deltaTime);
		RenderSettings.ambientEquatorColor = Color.Lerp(_currentLighting.AmbientEquatorColor, _desiredLighting.AmbientEquatorColor, _lightingRatio);
		RenderSettings.ambientGroundColor = Color.Lerp(_currentLighting.AmbientGroundColor, _desiredLighting.AmbientGroundColor, _lightingRatio);
		RenderSettings.ambientSkyColor = Color.Lerp(_currentLighting.AmbientSkyColor, _desiredLighting.AmbientSkyColor, _lightingRatio);
		MainLightSource.Instance.Light.color = Color.Lerp(_currentLighting.LightColor, _desiredLighting.LightColor, _lightingRatio);
		MainLightSource.Instance.Light.intensity = Mathf.Lerp(_currentLighting.LightIntensity, _desiredLighting.LightIntensity, _lightingRatio);
		BackLightSource.Instance.Light.color = Color.Lerp(_currentLighting.BackLightColor, _desiredLighting.BackLightColor, _lightingRatio);
		BackLightSource.Instance.Light.intensity = Mathf.Lerp(_currentLighting.BackLightIntensity, _desiredLighting.BackLightIntensity, _lightingRatio);
		if (RenderSettings.skybox != null)
			RenderSettings.skybox.SetFloat("_TexBlend", Mathf.Lerp(_currentLighting.MultiTexBlend, _desiredLighting.MultiTexBlend, _lightingRatio));
		// The frame interval is blended and then rounded, since it is stored as whole frames.
		MirrorReflectionShared.MinRenderFrameInterval = Mathf.RoundToInt(Mathf.Lerp(_currentLighting.MinRenderFrameInterval, _desiredLighting.MinRenderFrameInterval, _lightingRatio));
		MirrorReflectionShared.Main.SetExtraYOffset(Mathf.Lerp(_currentLighting.WaterReflectionExtraYOffset, _desiredLighting.WaterReflectionExtraYOffset, _lightingRatio));
		MainLightSource.Instance.transform.eulerAngles = MainLightSource.Instance.transform.eulerAngles.SetX(Mathf.Lerp(_currentLighting.OverworldLightPitch, _desiredLighting.OverworldLightPitch, _lightingRatio));
		// Bloom cannot be blended, so it switches to the target setting once the blend passes
		// halfway.
		if (_lightingRatio > 0.5f)
			PostProcessing.profile.bloom.enabled = _desiredLighting.Bloom;
	}
}

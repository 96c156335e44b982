/*
 * Runs an orb-collection challenge. When the ball enters the activator, a trail effect reveals
 * each child orb in turn. Collecting all of them toggles the listed objects and plays effects,
 * then spawns a star or grows a hidden hole where one is set. Paths can chain through
 * ChildOrbPath: the top path links parent and root down the chain on Start, and finishing one path
 * passes its remaining time to the next. Completion bubbles up through Complete to the top path,
 * which may set the saved flag, and that path's OnResetMap undoes the chain recursively.
 */
using System.Collections;
using System.Collections.Generic;
using Peltelix.Core;
using UnityEngine;

public class OrbPathTrigger : GameObjectExt
{
    public GameplayActivator Activator;
    public GameObject CompleteFX;
    public GameObject InitChildFX;
    public bool RewardsStar;
    public StateFlagRef Flag;
    public Transform StarSpawnLocation;
    private OrbPathOrb[] _orbs;
    public ParticleSystem ActivationTrailFX;
    /// <summary>
    /// Set on a parent when a completed child lends it the child's HoleToReveal, so a map reset can
    /// drop the borrowed reference again.
    /// </summary>
    private bool _clearHoleToReveal { get; set; }

    public float OrbCollectDuration = 4f;

    public List<GameObject> ObjectsToActivate = new List<GameObject>();
    public List<GameObject> ObjectsToDeactivate = new List<GameObject>();

    /// <summary>
    /// Counts the orbs collected in the current run toward completion, while the second queue is
    /// drained by Update as each orb's duration expires.
    /// </summary>
    private Queue<OrbPathOrb> _collectedOrbs = new Queue<OrbPathOrb>();
    private Queue<OrbPathOrb> _collectedOrbsToProcess = new Queue<OrbPathOrb>();

    /// <summary>
    /// Grace period in seconds: orbs vanish this long after the ball leaves the trigger, or this
    /// long before a timed run ends.
    /// </summary>
    private const float ExitTriggerWaitTimer = 1f;

    private bool _orbsActive = false;

    private bool _doingActivationAnim = false;

    public float StopBallFriction = 3f;

    public GolfHole HoleToReveal;
    public bool RevealHoleAtStartIfFlagSet;
    public CutCamera CompleteCamera;
    public float AimingDurationScalar = 1f;

    public OrbPathTrigger ChildOrbPath;
    private float _startCollectionTime = 0f;
    private bool _challengeActive = false;

    /// <summary>
    /// True for chained paths started by a parent; such paths skip all Update logic, so the top
    /// path's Update handles the shared timing.
    /// </summary>
    private bool _activatedFromParent = false;
    public bool StartedMultiPathCollection { get; set; }
    
    private OrbPathTrigger _parent;
    private OrbPathTrigger _root;
    public bool ShowTimer = false;
    private bool _completed;
    private bool _graphicsStartedVisible = false;

    private float _challengeDuration;

    private GolfHole _mainHole;

    private void Awake()
    {
        // Captured in Awake so a reset can restore the activator's initial visibility after
        // Complete hid it.
        _graphicsStartedVisible = Activator.IsVisible();
    }


    void Start()
    {
        // Already-earned challenges remove themselves unless game data asks for respawning, though
        // their hole may still be revealed.
        if (Flag.IsSet && !GameData.ChallengesAlwaysRespawn)
        {
            if (HoleToReveal != null && RevealHoleAtStartIfFlagSet)
                HoleToReveal.gameObject.SetActive(true);
            Destroy(gameObject);
        }
        else
        {
            Activator.OnActivate += OnActivate;
            Activator.OnExitTrigger += OnExitTrigger;
            InitOrbs();
            
            // Only the top of a chain (no OrbPathTrigger parent) listens for map resets and sets
            // up links; resets then cascade to the children.
            if (transform.parent == null || transform.parent.GetComponent<OrbPathTrigger>() == null)
            {
                GameScene.OnResetMap += OnResetMap;

                if (ChildOrbPath != null)
                {
                    ChildOrbPath.InitChildPath(this);
                }

                _mainHole = GameScene.FindMainHole();
            }
        }


    }

    /// <summary>
    /// Walks down the chain so each descendant knows its direct parent and the shared root; e.g. in
    /// A→B→C, C gets parent B and root A.
    /// </summary>
    private void InitChildPath(OrbPathTrigger parent)
    {
        _parent = parent;

        if (parent._root != null)
            _root = parent._root;
        else
            _root = parent;


        if (ChildOrbPath != null)
        {
            ChildOrbPath.InitChildPath(this);
        }
    }

    void InitOrbs()
    {
        if (_orbs == null)
        {
            // Only active child orbs are gathered; each is bound to this trigger and hidden until
            // the activation animation shows it.
            _orbs = GetComponentsInChildren<OrbPathOrb>(false);

            for (int i = 0; i < _orbs.Length; i++)
            {
                _orbs[i].Init(this);
                _orbs[i].gameObject.SetActive(false);
            }
        }

    }

    private void OnDestroy()
    {
        Activator.OnActivate -= OnActivate;
        Activator.OnExitTrigger -= OnExitTrigger;
        GameScene.OnResetMap -= OnResetMap;
    }

    /// <summary>
    /// Child side of a reset: drops a borrowed hole, then recurses down the chain.
    /// </summary>
    private void ResetMapForChild()
    {
        if (HoleToReveal != null && _clearHoleToReveal)
            HoleToReveal = null;

        if (ChildOrbPath != null)
            ChildOrbPath.ResetMapForChild();
    }

    private void OnResetMap()
    {
        if (_mainHole != null)
        {
            _mainHole.Grow(0f);
        }

        // Completion side effects are undone only if the flag is set or this path finished.
        if (Flag.IsSet || _completed)
        {
            for (int i = 0; i < ObjectsToActivate.Count; i++)
            {
                if (ObjectsToActivate[i] != null)
                    ObjectsToActivate[i].SetActive(false);
            }

            for (int i = 0; i < ObjectsToDeactivate.Count; i++)
            {
                if (ObjectsToDeactivate[i] != null)
                    ObjectsToDeactivate[i].SetActive(true);
            }

            
            // A hole revealed without the flag being saved is hidden again.
            if (HoleToReveal != null && !Flag.IsSet)
            {
                HoleToReveal.gameObject.SetActive(false);
            }

            if (HoleToReveal != null && _clearHoleToReveal)
                HoleToReveal = null;

            if (ChildOrbPath != null)
                ChildOrbPath.ResetMapForChild();
        }

        // Brings back the activator that Complete hid or disabled.
        if (_completed)
        {
            _completed = false;
            Activator.gameObject.SetActive(true);
            if (_graphicsStartedVisible)
            {
                Activator.Show();
            }
        }

        ResetOrbs();
        DeactivateChallenge(true);

        if (Flag.IsSet)
            Destroy(gameObject);
        else
            gameObject.SetActive(true);


    }

    void ResetOrbs()
    {
        // Also stops a running activation animation, so no orb is shown after the reset.
        StopAllCoroutines();

        if (_orbs != null)
        {
            for (int i = 0; i < _orbs.Length; i++)
            {
                _orbs[i].Init(this);
                _orbs[i].gameObject.SetActive(false);
            }
        }

        if (ChildOrbPath != null)
        {
            ChildOrbPath.ResetOrbs();
        }

        // Chained paths return to hidden and not pre-activated; only their parent's DoTrigger
        // starts them again.
        if (_parent != null)
        {
            Activator.StartsActivated = false;
            Activator.Hide();
        }

    }

    void StartVanishingOrbs()
    {
        if (_orbs != null)
        {
            for (int i = 0; i < _orbs.Length; i++)
            {
                _orbs[i].StartVanish();
            }
        }

        if (ChildOrbPath != null)
            ChildOrbPath.StartVanishingOrbs();

    }


    void Update()
    {
        if (!_activatedFromParent)
        {
            // Top path of a chain: one second before the shared time runs out, orbs across the
            // whole chain start vanishing.
            if (ChildOrbPath != null && _orbsActive && _challengeActive && TimeHelper.GameTime.CurrentTime > _startCollectionTime + _challengeDuration - ExitTriggerWaitTimer)
            {
                _orbsActive = false;
                StartVanishingOrbs();
                if (!StartedMultiPathCollection)
                    Activator.Show();
            }


            if (_collectedOrbsToProcess.Count > 0)
            {
                // Only the oldest collected orb is checked and at most one is dequeued per frame;
                // e.g. with duration 4, an orb collected at 10s reappears after 14s if the ball is
                // still in the trigger.
                while (_collectedOrbsToProcess.Count > 0)
                {
                    OrbPathOrb orb = _collectedOrbsToProcess.Peek();
                    if (orb.CollectionTime + _challengeDuration < TimeHelper.GameTime.CurrentTime)
                    {
                        if (Activator.BallInside)
                            orb.gameObject.SetActive(true);

                        _collectedOrbsToProcess.Dequeue();

                        break;
                    }
                    else
                        break;
                }
            }
            else if (_orbsActive && !_doingActivationAnim && !ChildOrbPath)
            {
                bool shouldDisable = false;

                if (StartedMultiPathCollection)
                {
                    if (TimeHelper.GameTime.CurrentTime > _startCollectionTime + _challengeDuration - ExitTriggerWaitTimer)
                    {
                        shouldDisable = true;
                    }
                }
                else if (!Activator.BallInside)
                {
                    if (TimeHelper.GameTime.CurrentTime > Activator.LastTimeInTrigger + ExitTriggerWaitTimer)
                    {
                        shouldDisable = true;
                    }
                }

                if (shouldDisable)
                {
                    for (int i = 0; i < _orbs.Length; i++)
                    {
                        _orbs[i].StartVanish();
                    }
                    _orbsActive = false;
                    if (!StartedMultiPathCollection)
                        Activator.Show();
                }
            }
            // Timeout: a run not completed within the duration resets this path and its children.
            if (_challengeActive && TimeHelper.GameTime.CurrentTime > _startCollectionTime + _challengeDuration && !_completed)
            {
                _challengeActive = false;
                DeactivateChallenge(true);
            }
        }
    }

    /// <summary>
    /// Applies this trigger's aiming scalar to the player's camera and starts revealing orbs;
    /// OnExitTrigger restores 1.
    /// </summary>
    void OnActivate(GolfBall ball)
    {
        ball.Player.PlayerCamera.AimingDurationScalar = AimingDurationScalar;
        StartCoroutine(DoActivationAnim());
    }

    /// <summary>
    /// Callback passed to the timed hole challenge: full reset, then immediate reactivation for the
    /// camera's ball if the activator allows it.
    /// </summary>
    private void RetryChallenge()
    {
        StopAllCoroutines();
        OnResetMap();
        Activator.Show();
        if (Activator.CanActivate())
        {
            Activator.Activate(PlayerCamera.Instance.Ball);
        }
    }

    /// <summary>
    /// Sets the same links as InitChildPath, but also marks the path as parent-driven, which
    /// disables its Update, and reveals its orbs.
    /// </summary>
    public void ActivateFromParent(OrbPathTrigger parent)
    {
        _parent = parent;
        if (parent._root != null)
            _root = parent._root;
        else
            _root = parent;
        _activatedFromParent = true;
        StartCoroutine(DoActivationAnim());
    }


    void OnExitTrigger(GolfBall ball)
    {
        ball.Player.PlayerCamera.AimingDurationScalar = 1f;
    }

    public void OrbCollected(OrbPathOrb orb, GolfBall ball)
    {
        // The first orb of a run fixes the duration; 999999 seconds takes the place of a time
        // limit when timers are disabled.
        if (_collectedOrbs.Count == 0)
        {
            _challengeDuration = GameData.DisableChallengeTimers ? 999999f : OrbCollectDuration;
            // Only timer-showing paths start the visible timed challenge and shrink the main hole;
            // parent-driven paths keep the start time DoTrigger gave them.
            if (ShowTimer)
            {
                _challengeActive = true;
                _startCollectionTime = TimeHelper.GameTime.CurrentTime;

                if (_mainHole != null)
                    _mainHole.Shrink(true);

                GameScene.StartTimedHoleChallenge(Mathf.RoundToInt(_challengeDuration), 0f, null, true, false, RetryChallenge);
            }
            else if (!_activatedFromParent)
            {
                _startCollectionTime = TimeHelper.GameTime.CurrentTime;
            }
        }


        _collectedOrbs.Enqueue(orb);
        _collectedOrbsToProcess.Enqueue(orb);
        
        // Completion compares the number of collection calls in this run with the number of orbs.
        if (_collectedOrbs.Count == _orbs.Length)
        {
            DoTrigger(ball);
        }
    }

    void DoTrigger(GolfBall ball)
    {
        foreach(var obj in ObjectsToActivate)
        {
            if(obj != null)
                obj.SetActive(true);
        }

        foreach(var obj in ObjectsToDeactivate)
        {
            if(obj != null)
                obj.SetActive(false);
        }

        if (ChildOrbPath != null)
        {
            // Leftover time carries over: e.g. duration 4 with the last orb collected 2.5s after
            // the start leaves 1.5s for the child; with no time left the child is not started.
            float timeLeft = _challengeDuration - (TimeHelper.GameTime.CurrentTime - _startCollectionTime);
            if (timeLeft > 0f)
            {
                ChildOrbPath.OrbCollectDuration = ChildOrbPath._challengeDuration = timeLeft;
                ChildOrbPath.ShowTimer = false;
                ChildOrbPath._startCollectionTime = TimeHelper.GameTime.CurrentTime;
                ChildOrbPath.StartedMultiPathCollection = true;
                ChildOrbPath.Activator.Show();
                ChildOrbPath.Activator.Collider.radius = 1f;
                ChildOrbPath.gameObject.SetActive(true);
                ChildOrbPath.ActivateFromParent(this);
                InitChildFX.transform.position = ChildOrbPath.transform.position;
                InitChildFX.SetActive(true);
            }
        }
        else
        {
            // Last path of a chain: its completion bubbles up to the parents.
            if (_activatedFromParent && _parent != null)
            {
                Complete();
            }


            CompleteFX.SetActive(true);

            // The visible timer is finished by the path that owns it: this one, or the chain's
            // root.
            if (ShowTimer)
            {
                GameScene.FinishTimedHoleChallenge(true);
            }
            else if(_activatedFromParent && _root != null && _root.ShowTimer)
            {
                GameScene.FinishTimedHoleChallenge(true);
            }
        }

        if (CompleteCamera != null)
        {
            CompleteCamera.ShowCamera();
            
        }

        if (RewardsStar)
        {
            GameScene.Instance.SpawnStar(StarSpawnLocation.position, false);
        }
        else if (HoleToReveal != null)
        {
            // The argument is 1 when a completion camera is shown and 0 otherwise.
            HoleToReveal.Grow(CompleteCamera != null ? 1f : 0f);
        }



        // Here only a path with no child completes through the flag.
        if (Flag.IsValid && ChildOrbPath == null)
            Complete();

    }

    private void Complete()
    {
        _completed = true;

        // A child lends its hole to a parent that has none, so the top path can handle the hole's
        // flag.
        if (_parent != null)
        {
            if (HoleToReveal != null && _parent.HoleToReveal == null)
            {
                _parent._clearHoleToReveal = true;
                _parent.HoleToReveal = HoleToReveal;
            }
            _parent.Complete();
        }
        else if (Flag.IsValid)
        {
            // The trigger's own flag is set only when there is no hole, or when the hole still
            // lacks a valid flag after taking the current hole's secret flag.
            if (HoleToReveal == null || !HoleToReveal.StateFlag.IsValid)
            {
                if (HoleToReveal != null)
                {
                    HoleToReveal.StateFlag = GameScene.CurrentHole.SecretHoleFlag;
                    if (!HoleToReveal.StateFlag.IsValid)
                    {
                        Flag.SetBool(true, true);
                    }
                }
                else
                {
                    Flag.SetBool(true, true);
                }
            }
        }

        Activator.Hide();
        // The top path disables the activator object, while chained activators are only hidden.
        if(_parent == null)
            Activator.gameObject.SetActive(false);
    }

    IEnumerator DoActivationAnim()
    {

        // Restarting clears progress and hides the child path until this run completes.
        _collectedOrbs.Clear();
        _collectedOrbsToProcess.Clear();
        
        if (ChildOrbPath != null)
            ChildOrbPath.gameObject.SetActive(false);
        
        _doingActivationAnim = true;
        Vector3 nextPos = transform.position;

        ActivationTrailFX.gameObject.SetActive(true);
        ActivationTrailFX.transform.position = transform.position;
        ActivationTrailFX.Play();



        InitOrbs();
        // The trail moves to each orb in 0.1s, starting from where it last stopped, and that orb
        // is shown before the index advances.
        for (int i = 0; i < _orbs.Length;)
        {
            var startPos = ActivationTrailFX.transform.position;
            GameTimer timer = new GameTimer(0.1f);
            while (!timer.Expired)
            {
                yield return null;
                {
                    nextPos = Vector3.Lerp(startPos, _orbs[i].transform.position, timer.ElapsedFraction);
                    ActivationTrailFX.transform.position = nextPos;
                }
            }

            _orbs[i].Show();
            i++;
        }

        // Orbs count as active only after all are shown, so Update's vanish checks wait for the
        // animation.
        _orbsActive = true;
        _doingActivationAnim = false;
        ActivationTrailFX.gameObject.SetActive(false);
    }

    public void DeactivateChallenge(bool isRoot)
    {
        if (ChildOrbPath != null)
        {
            ChildOrbPath.gameObject.SetActive(false);
            ChildOrbPath.DeactivateChallenge(false);
        }

        _orbsActive = false;

        CompleteFX.SetActive(false);
        InitChildFX.SetActive(false);

        _collectedOrbs.Clear();
        _collectedOrbsToProcess.Clear();

        _challengeActive = false;

        // Only the path that started the deactivation shows its activator; children stay hidden.
        if (isRoot)
        {
            Activator.Show();
        }
    }
}

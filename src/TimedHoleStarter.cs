/*
 * Runs a timed challenge in which the ball must reach a target hole before time runs out. A ball
 * touching the trigger, or a StartChallenge call, starts the UpdateChallenge coroutine, which
 * toggles the configured objects, grows a hidden target hole, hooks the hole-won and interrupt
 * events and waits out the timer before restoring everything. OnHoleEnter completes the run, sets
 * the flag and destroys the object, while OnResetMap cancels an unfinished run.
 * _activatedHoleForChallenge and _holeGrown are shared by these paths so the hole is grown once
 * per run and shrunk only if this object revealed it.
 */
using System.Collections;
using System.Collections.Generic;
using Peltelix.Core;
using UnityEngine;

public class TimedHoleStarter : MonoBehaviour, IChallengeObject
{
    public StateFlagRef Flag;
	public int Duration = 20;
	public List<GameObject> ObjectsToActivate = new List<GameObject>();
	public List<GameObject> ObjectsToDeactivate = new List<GameObject>();
	public bool DarkMode = false;
    public GolfHole TargetHole;
    private GolfHole _targetHole;
    
    [System.NonSerialized]
    private bool _completed = false;

    private bool _activatedHoleForChallenge = false;
    private bool _holeGrown = false;

    private void OnEnable()
    {
        GameScene.OnResetMap += OnResetMap;
    }

    private void OnDisable()
    {
        GameScene.OnResetMap -= OnResetMap;
    }

    // Use this for initialization
    void Start () 
	{
		// A flag that is already set hides the starter on load unless the global respawn setting
		// is on.
		if (Flag.IsSet && !GameData.ChallengesAlwaysRespawn)
		{
			this.gameObject.SetActive(false);
			return;
		}
    }

    void OnDestroy()
    {
        GameScene.OnInterruptHoleChallenge -= OnResetMap;
        GameScene.OnHoleWon -= OnHoleEnter;
    }

    public float SpinSpeed = 200;
    private bool _isBeingCollected = false;
    
	// Update is called once per frame
	void Update ()
	{
        // The pickup graphic spins only while idle; it is hidden during a run.
        if (!_isBeingCollected)
        {
           Graphics.localEulerAngles += new Vector3(0, TimeHelper.GameTime.DeltaTime * SpinSpeed, 0);
        }
    }
    
    public Collider Collider;
    public Transform Graphics;
    
	void OnTriggerEnter(Collider other)
	{
		if (GolfBall.IsSimulating)
			return;

		if (!_isBeingCollected)
		{
			GolfBall ball = other.GetComponent<GolfBall>();
			if (ball != null)
			{
                StartCoroutine(UpdateChallenge(true));
			}
		}
    }

	IEnumerator UpdateChallenge(bool normalStart)
	{
		if (DarkMode)
		{
			GameScene.IsDarkWorld = true;
		}
        
		// The |= keeps this set across runs once the target hole has been found inactive, so every
		// later restore still shrinks it; _holeGrown stops a second Grow within the same run.
		_activatedHoleForChallenge |= TargetHole != null && !TargetHole.gameObject.activeSelf;
		if (_activatedHoleForChallenge && !_holeGrown)
		{
			_holeGrown = true;
			TargetHole.Grow(0);
		}

		for (int i = 0; i < ObjectsToActivate.Count; i++)
		{
			if (ObjectsToActivate[i] != null)
				ObjectsToActivate[i].SetActive(true);
		}

		for (int i = 0; i < ObjectsToDeactivate.Count; i++)
		{
			if (ObjectsToDeactivate[i] != null)
				ObjectsToDeactivate[i].SetActive(false);
		}

		_isBeingCollected = true;
        Graphics.gameObject.SetActive(false);
		// Removed again when the coroutine ends, on a win, on a reset and on destroy.
		GameScene.OnHoleWon += OnHoleEnter;
		
		// Without an assigned hole, the first found GolfHole with neither a WarpPoint nor a
		// SecretHole becomes the target; if none qualifies, _targetHole keeps its previous value.
		if (TargetHole == null)
	    {
		    GolfHole[] holes =  FindObjectsOfType<GolfHole>();
		    for (int i = 0; i < holes.Length; i++)
		    {
			    if (holes[i].WarpPoint == null && holes[i].SecretHole == null)
			    {
				    _targetHole = holes[i];
				    break;
			    }
		    }
	    }
	    else
	    {
		    _targetHole = TargetHole;
	    }
	    
		// Start the timer
		if (normalStart)
		{
			// With normalStart false the scene challenge timer is not started here, though the
			// local wait below still runs.
			GameScene.StartTimedHoleChallenge(Duration, 1, _targetHole, true, true, null);
		}
		GameScene.OnInterruptHoleChallenge += OnResetMap;
		
		// The one-second delay and the three-second countdown passed to the challenge timer come
		// before its Duration.
		GameTimer timer = new GameTimer(1 + 3 + Duration);
		while (!timer.Expired)
		{
			yield return null;
		}

		RestoreChallengeObjects();
		
		if (DarkMode)
		{
			GameScene.IsDarkWorld = false;
		}
		
		GameScene.OnInterruptHoleChallenge -= OnResetMap;

		_isBeingCollected = false;
		// Graphics come back only after a trigger start; a run begun through StartChallenge leaves
		// them hidden.
		if (normalStart)
			Graphics.gameObject.SetActive(true);
		GameScene.OnHoleWon -= OnHoleEnter;
	}
    
	private void OnHoleEnter(GolfBall ball, GolfHole hole, HoleData secretHole, StateFlagRef flagJustSet, bool allowFail)
	{
		// Wins in any other hole are ignored.
		if (hole == _targetHole)
		{
			_completed = true;
			if (DarkMode)
			{
				GameScene.IsDarkWorld = false;
			}
			
			GameScene.FinishTimedHoleChallenge(true);
			// The star appears one unit along x and half a unit above the hole's position.
			GameScene.Instance.SpawnStar(hole.transform.position + new Vector3(1, .5f, 0), false);	
			GameScene.OnInterruptHoleChallenge -= OnResetMap;

			if (Flag.IsValid)
			{
				Flag.SetBool(true, true);
			}
			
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

			if (_activatedHoleForChallenge)
			{
				// Only a hole this object revealed is shrunk.
				TargetHole.ShrinkAfterBallEnter();
			}
			
            // Destroying the object stops the coroutine, so its expiry restore never runs after a
            // win.
            Destroy(gameObject);
		}
	}

    public bool HasCompletedChallenge()
    {
        return _completed;
    }

    /// <summary>
    /// Overwrites Flag and Duration, then runs the challenge without starting the scene timer and
    /// without reshowing the graphics at the end.
    /// </summary>
    public void StartChallenge(StateFlagRef flag, int duration)
    {
        Flag = flag;
        Duration = duration;
        StartCoroutine(UpdateChallenge(false));
    }

    /// <summary>
    /// Handles both map resets and challenge interruptions: it unhooks both events, and for an
    /// unfinished run stops the coroutine, restores objects only if a run was underway and shows
    /// the pickup again.
    /// </summary>
    void OnResetMap()
    {
        GameScene.OnInterruptHoleChallenge -= OnResetMap;
        GameScene.OnHoleWon -= OnHoleEnter;
        if (DarkMode)
        {
            GameScene.IsDarkWorld = false;
        }

        if (!_completed)
        {
            StopAllCoroutines();
            if (_isBeingCollected)
            {
                RestoreChallengeObjects();
            }
            _isBeingCollected = false;
            Graphics.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Puts the challenge's objects back and shrinks a hole grown for it, unless a reset has
    /// already hidden that hole.
    /// </summary>
    void RestoreChallengeObjects()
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

        if (_activatedHoleForChallenge)
        {
            // Shrink is skipped when the hole is inactive in the hierarchy, but _holeGrown still
            // resets so the next run grows it again.
            if (TargetHole.gameObject.activeInHierarchy)
                TargetHole.Shrink(true);
            _holeGrown = false;
        }
    }

    public void SetTargetHole(GolfHole hole, float growDelay = 0)
    {
        // We're actually supposed to set this value only if we change the hole
        // But we aren't actually detecting if the hole has been changed currently
        // so for now we're just going to hardcode this value to true to be safe.
        bool setGrownToFalse = true;
	    TargetHole = hole;
		// An inactive hole is activated and grown after growDelay and marked grown, so
		// UpdateChallenge will not grow it a second time; an already active hole is only assigned.
		if (!TargetHole.gameObject.activeSelf)
		{
			_activatedHoleForChallenge |= setGrownToFalse;				
			TargetHole.gameObject.SetActive(true);
			TargetHole.Grow(growDelay);
			_holeGrown = true;
		}
    }
}

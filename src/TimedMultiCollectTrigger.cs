/*
 * Runs a timed challenge to collect every orb among this object's children. Start either hides the
 * trigger when its flag is set, optionally revealing a hole and its objects, or readies the orbs
 * and hooks the activator and the map reset. Activation or StartChallenge runs UpdateChallenge,
 * which starts the scene timer, shows the orbs, flashes uncollected ones ever faster as time runs
 * low and undoes everything on expiry. Each orb reports through OrbCollected; once the queue holds
 * every orb, CompleteChallenge rewards the player and deactivates the object, while OnResetMap and
 * RetryChallenge cancel a run.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Peltelix.Core;
using UnityEngine;

public class TimedMultiCollectTrigger : MonoBehaviour, IChallengeObject
{
    public StateFlagRef Flag;
	public int Duration = 20;
    private int _duration;
    public float SpinSpeed = 200;
    private bool _isBeingCollected = false;
	public GameplayActivator Activator;
	private MultiCollectOrb[] _orbs;
	private Queue<MultiCollectOrb> _collectedOrbs = new Queue<MultiCollectOrb>();
	public bool RewardsStar = true;
	public CutCamera RevealCamera;
	public List<GameObject> ObjectsToActivate = new List<GameObject>();
	public List<GameObject> ObjectsToDeactivate = new List<GameObject>();
	private bool _graphicsStartedVisible;
	public bool DarkMode = false;
	public GolfHole HoleToReveal;
	public bool RevealHoleAtStartIfFlagSet;
    public CutCamera CompleteCamera;
	private void Awake()
	{
        // Recorded before Start so OnResetMap only reshows an activator that was visible at first.
        _graphicsStartedVisible = Activator.IsVisible();
    }

	// Use this for initialization
	void Start () 
	{
		if (Flag.IsSet && !GameData.ChallengesAlwaysRespawn)
		{
			this.gameObject.SetActive(false);
            if (HoleToReveal != null && RevealHoleAtStartIfFlagSet)
            {
                HoleToReveal.gameObject.SetActive(true);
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
            }
			return;
		}

		// Only orbs active at Start are gathered; each is given its owner and hidden until a run
		// begins.
		_orbs = GetComponentsInChildren<MultiCollectOrb>(false);
		for (int i = 0; i < _orbs.Length; i++)
		{
		    _orbs[i].Init(this);
			_orbs[i].gameObject.SetActive(false);
		}

        Activator.OnActivate += OnActivate;
		GameScene.OnResetMap += OnResetMap;
    }

    void OnDestroy()
    {
        GameScene.OnResetMap -= OnResetMap;
		Activator.OnActivate -= OnActivate;
    }

	void Update()
	{
    }

    void OnActivate(GolfBall ball)
    {
		if (!_isBeingCollected)
		{
            StartCoroutine(UpdateChallenge(true));
        }
    }

	/// <summary>
	/// Passed to the scene timer as its retry callback; it tears the run down through OnResetMap,
	/// then shows the activator and activates it when CanActivate allows.
	/// </summary>
	void RetryChallenge()
	{
		StopAllCoroutines();
		OnResetMap();
		Activator.Show();
		if (Activator.CanActivate())
		{
			Activator.Activate(null);
		}
	}
	
	IEnumerator UpdateChallenge(bool normalStart)
	{
		// The timer's start delay is one second for a trigger start, or the reveal camera's blend
		// in, rest and blend out durations summed, e.g. 0.5 + 2 + 0.5 = 3 seconds.
		float timeUntilTimerStarts = (normalStart ? 1 : 0);
		if (DarkMode)
		{
			GameScene.IsDarkWorld = true;
		}

		if (RevealCamera != null && normalStart)
		{
			float revealCamEnterTransition = RevealCamera.BlendInDuration;
			float revealCamRestDuration = RevealCamera.RestDuration;
			float revealCamExitTransition = RevealCamera.BlendOutDuration;

			timeUntilTimerStarts = revealCamEnterTransition + revealCamRestDuration + revealCamExitTransition;
			RevealCamera.ShowCamera();
		}

        // With timers disabled both display flags passed below are false, since 999999 is not
        // under 99999; a StartChallenge run keeps the duration it stored.
        _duration = GameData.DisableChallengeTimers ? 999999 : (normalStart ? Duration : _duration);
		// Start the timer
		if (normalStart)
		{
		    GameScene.StartTimedHoleChallenge(_duration, timeUntilTimerStarts, null, _duration < 99999, _duration < 99999, RetryChallenge);
		}
		// A fresh queue each run makes the collected count start at zero.
		_collectedOrbs = new Queue<MultiCollectOrb>();
		_isBeingCollected = true;
		Activator.Hide();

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

		for (int i = 0; i < _orbs.Length; i++)
		{
			// Orbs get the full timer length plus the start delay.
			_orbs[i].Show(_duration + timeUntilTimerStarts);
		}

		// The local timer is sized from what the scene timer has left.
		GameTimer timer = new GameTimer(GameScene.ChallengeTimer.TimeRemaining);
		// Each time the remaining time drops below nextFlashTime, uncollected orbs toggle
		// visibility and the next threshold is read: below 5 seconds they flip and the threshold
		// becomes 4.5, and the gaps narrow to 0.15 seconds near the end. Past the last entry the
		// threshold stays at 0.
		float nextFlashTime = 5;
		int nextFlashIndex = 0;
		// Flashes
		float[] flashTimes = new float[] {5f, 4.5f, 4.0f, 3.5f, 3f, 2.75f, 2.5f, 2.25f, 2.0f, 1.75f, 1.5f, 1.25f, 1, .85f, .6f, .45f, .3f, .15f, 0};
		bool showOrbs = true;
		while (!timer.Expired)
		{
			yield return null;
			if (timer.TimeRemaining < nextFlashTime)
			{
				nextFlashIndex++;
				if (nextFlashIndex < flashTimes.Length)
				{
					nextFlashTime = flashTimes[nextFlashIndex];
				}
				showOrbs = !showOrbs;
				for (int i = 0; i < _orbs.Length; i++)
				{
					if (!_collectedOrbs.Contains(_orbs[i]))
					{
						_orbs[i].SetVisible(showOrbs);
					}
				}
			}
		}

		// On expiry every orb, collected or not, is deactivated and the swapped objects are put
		// back.
		for (int i = 0; i < _orbs.Length; i++)
		{
			_orbs[i].gameObject.SetActive(false);
		}
		
		if (DarkMode)
		{
			GameScene.IsDarkWorld = false;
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

		_isBeingCollected = false;
	}

	void CompleteChallenge()
	{
		if (DarkMode)
		{
			GameScene.IsDarkWorld = false;
		}

        if (CompleteCamera != null)
        {
            CompleteCamera.ShowCamera();
        }
		if (RewardsStar)
		{
			// A star spawns at the ball; otherwise a hole to reveal grows, one second late when a
			// completion camera plays.
			GameScene.Instance.SpawnStar(PlayerCamera.Instance.Ball.transform.position, true);
		}
		else if (HoleToReveal != null)
		{
			HoleToReveal.Grow(CompleteCamera != null ? 1 : 0);
		}
		GameScene.FinishTimedHoleChallenge(true);
		if (Flag.IsValid)
		{
			// This will get set shortly when revealed hole is entered
			if (HoleToReveal == null || !HoleToReveal.StateFlag.IsValid)
			{
				Flag.SetBool(true, true);
			}
		}
		// Deactivating stops the coroutine, so its expiry cleanup does not run after a win.
		gameObject.SetActive(false);
	}

	public void OrbCollected(MultiCollectOrb orb, GolfBall ball)
	{
		_collectedOrbs.Enqueue(orb);

		if (_collectedOrbs.Count == _orbs.Length)
		{
			CompleteChallenge();
		}
	}

    public bool HasCompletedChallenge()
    {
        // Before Start gathers orbs, or after it returned early on a set flag, completion comes
        // from the flag.
        return _orbs == null ? Flag.IsSet : _collectedOrbs.Count == _orbs.Length;
    }

    /// <summary>
    /// Stores into _duration, which UpdateChallenge keeps when normalStart is false and timers are
    /// enabled; the public Duration is unchanged.
    /// </summary>
    public void StartChallenge(StateFlagRef flag, int duration)
    {
        Flag = flag;
        _duration = duration;
        StartCoroutine(UpdateChallenge(false));
    }

    void OnResetMap()
    {
        // Objects are swapped back both after a finished challenge and during a run; the revealed
        // hole is hidden again only while the flag is unset.
        if (Flag.IsSet || _isBeingCollected)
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

            if (HoleToReveal != null && !Flag.IsSet)
            {
                HoleToReveal.gameObject.SetActive(false);
            }
            
        }

        if (_isBeingCollected)
        {
            if (DarkMode)
            {
                GameScene.IsDarkWorld = false;
            }
            _isBeingCollected = false;
            if (_graphicsStartedVisible)
				Activator.Show();
            StopAllCoroutines();
            for (int i = 0; i < _orbs.Length; i++)
            {
                _orbs[i].gameObject.SetActive(false);
            }
        }
        // A finished challenge removes the trigger for good; otherwise it is reactivated, which
        // also undoes CompleteChallenge's deactivation when the flag was left unset.
        if (Flag.IsSet)
        {
            Destroy(gameObject);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// Has no effect for this challenge type.
    /// </summary>
    public void SetTargetHole(GolfHole hole, float growDelay = 0)
    {
    }
}

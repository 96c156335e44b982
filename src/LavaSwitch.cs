/*
 * Runs a lava challenge. Activating the linked activator raises the scene's lava from height zero
 * to its resting height, optionally grows a target hole, and switches listed objects on or off. It
 * then waits for a timer, a challenge object or a flag to decide the outcome. Failure is reached
 * when the ball comes to rest in bounds below the lava surface, or when time runs out without
 * success. The challenge coroutine, the interrupt handler and the map-reset handler all tear down
 * through the shared _lavaVisible flag, and each stops running coroutines before restoring objects
 * and ground.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Peltelix.Core;
using UnityEngine;

public class LavaSwitch : MonoBehaviour
{
    /// <summary>
    /// Seconds for the timed phase; only values above zero start the scene's timed hole challenge,
    /// otherwise the challenge resolves without a timer.
    /// </summary>
    public int ChallengeDuration;
    public float RiseUpDuration = 2.0f;
    public float SinkDuration = 4.0f;
    public float RiseQuicklyDuration = 4.0f;

    public bool RiseDuringChallenge;
    /// <summary>
    /// Target height the lava climbs to over the whole timed phase when RiseDuringChallenge is set;
    /// it replaces endPos.y, so a later failure sink also starts from this height.
    /// </summary>
    public float FinalLavaYPosDuringChallenge = 10;
    public StateFlagRef Flag;

    public bool DoRevealCamera = false;
    public bool ShowTimer = true;
    public CutCamera RevealCamera;

    public List<GameObject> ObjectsToActivate = new List<GameObject>();
    public List<GameObject> ObjectsToDeactivate = new List<GameObject>(); 
    
    private DeadGround _ground;
    private GameObject _lava;
    private bool _lavaVisible;
    /// <summary>
    /// World position the lava had at Start; it is the top of the initial rise, and its Y swapped
    /// for zero gives the bottom.
    /// </summary>
    private Vector3 _lavaPos;

    public GameplayActivator Activator;
    public GolfHole TargetHole;
    /// <summary>
    /// Set once a challenge runs with a TargetHole; the fail, interrupt and reset paths check it
    /// before shrinking or hiding that hole.
    /// </summary>
    private bool _activatedHoleForChallenge;

    public bool KeepLavaOnSuccess = false;

    void Start()
    {
        // A completed challenge removes itself unless the game is set to respawn challenges.
        if (Flag.IsSet && !GameData.ChallengesAlwaysRespawn)
        {
            Destroy(gameObject);
            return;
        }
        
        _lavaVisible = false;
        _ground = FindObjectOfType<DeadGround>();
        if(_ground != null)
        {
            _lava = _ground.DeathGround;
            _lavaPos = _lava.transform.position;
        }
        // Both subscriptions are removed in OnDestroy; the interrupt event is subscribed only
        // while a timed challenge runs.
        GameScene.OnResetMap += OnResetMap;
        Activator.OnActivate += OnActivate;
    }

    void OnDestroy()
    {
        GameScene.OnResetMap -= OnResetMap;
        GameScene.OnInterruptHoleChallenge -= OnInterruptChallenge;
        Activator.OnActivate -= OnActivate;
    }

    void OnActivate(GolfBall ball)
    {
        // Starts when no lava is showing; if lava is already up, it restarts only when the
        // activator allows it, stopping the running challenge first so two coroutines never move
        // the lava.
        if (!_lavaVisible || Activator.CanActivate())
        {            
            if (_lavaVisible)
            {
                StopAllCoroutines();
            }
            StartCoroutine(DoChallenge());
            
        }
    }

    /// <summary>
    /// Passed to the timed challenge as its retry callback: it tears everything down immediately
    /// through OnResetMap, shows the activator again and re-triggers it with no ball when allowed.
    /// </summary>
    void RetryChallenge()
    {
        StopAllCoroutines();
        OnResetMap();
        Activator.Show();
        PlayerCamera.Instance.FadeInArcadeFX();
        if (Activator.CanActivate())
        {
            Activator.Activate(null);
        }
    }

    IEnumerator DoChallenge()
    {
        bool showTimer = true;
        _lavaVisible = true;
        var endPos = _lavaPos;
        // The lava rises from Y = 0 at its original X and Z up to its cached resting position.
        var startPos = endPos.SetY(0);
        _lava.transform.position = startPos;
        _lava.SetActive(true);
        bool hasChallengeObject = false;

        IChallengeObject challengeObject = null;
        // Only the first IChallengeObject found under the activated objects is used; later ones
        // are ignored.
        for (int i = 0; i < ObjectsToActivate.Count; i++)
        {
            if (ObjectsToActivate[i] != null)
            {
                ObjectsToActivate[i].SetActive(true);
                if (challengeObject == null)
                {
                    challengeObject = ObjectsToActivate[i].GetComponentInChildren<IChallengeObject>();
                    if (challengeObject != null)
                    {
                        hasChallengeObject = true;
                    }
                }
            }
        }
        for (int i = 0; i < ObjectsToDeactivate.Count; i++)
        {
            if (ObjectsToDeactivate[i] != null)
            {
                ObjectsToDeactivate[i].SetActive(false);
            }
        }

        PlayerCamera playerCamera = PlayerCamera.Instance;
        // Stops the ball so it does not keep rolling while the lava appears.
        playerCamera.Ball.RigidBody.velocity = Vector3.zero;

        float totalCamBlendTime = 0;
        float cameraBlendInDuration = DoRevealCamera && RevealCamera != null ? RevealCamera.BlendInDuration : 0;
        float cameraRestDuration = DoRevealCamera && RevealCamera != null ? RevealCamera.RestDuration : 0;
        float cameraBlendOutDuration = DoRevealCamera && RevealCamera != null ? RevealCamera.BlendOutDuration : 0;

        if(DoRevealCamera && RevealCamera != null)
        {
            RevealCamera.ShowCamera();
        }
        // Total camera time is handed to the timed challenge, for example blend in 1 + rest 2 +
        // blend out 1 gives 4 seconds.
        totalCamBlendTime = cameraBlendInDuration + cameraRestDuration + cameraBlendOutDuration;

        if (ChallengeDuration > 0)
        {
            // ShowTimer is passed for both display arguments, and RetryChallenge is the retry
            // callback.
            GameScene.StartTimedHoleChallenge(ChallengeDuration, totalCamBlendTime, 
                null, ShowTimer, ShowTimer, RetryChallenge);
            GameScene.OnInterruptHoleChallenge += OnInterruptChallenge;


        }
        if (TargetHole != null)
        {
            _activatedHoleForChallenge |= showTimer;
            if (challengeObject != null)
            {
                // A challenge object takes over showing the hole; otherwise the hole grows
                // directly, in step with the camera blend-in.
                challengeObject.SetTargetHole(TargetHole, cameraBlendInDuration);
            }
            else
            {
                TargetHole.Grow(cameraBlendInDuration);
            }
        }
        bool failedChallenge = false;
        PlayerCamera.Instance.FadeInArcadeFX();
        var timer = new GameTimer(RiseUpDuration);
        // Initial rise: the lava lerps to endPos over RiseUpDuration, and a resting in-bounds ball
        // below the surface ends the rise early as a failure.
        while (!timer.Expired)
        {
            _lava.transform.position = Vector3.Lerp(startPos, endPos, timer.ElapsedFraction);
            if (playerCamera.Ball.IsResting() && !playerCamera.Ball.IsOutOfBounds())
            {
                if (playerCamera.Ball.transform.position.y < _lava.transform.position.y)
                {
                    failedChallenge = true;
                    break;
                }  
            }
            
            yield return null;
        }
        
        
        // Runs once per pass and breaks at the bottom; the only repeat is the continue after a
        // failure in the timed phase, which re-enters through the failure branch.
        while (true) //any major break statements will occur inside this loop. Set the break flow to outter most loop.
        {
            if (failedChallenge)
            {
                var newStartPos = _lava.transform.position;
                // The quick-rise time scales by how far the lava has already risen, for example
                // endPos.y 5 and current height 2 give 0.4, so 0.4 × 4 = 1.6 seconds to reach the
                // top.
                var scale = Mathf.InverseLerp(startPos.y, endPos.y, _lava.transform.position.y);
                timer = new GameTimer(scale * RiseQuicklyDuration);
                while (!timer.Expired)
                {
                    _lava.transform.position = Vector3.Lerp(newStartPos, endPos, timer.ElapsedFraction);
                    yield return null;
                }

                if (_activatedHoleForChallenge)
                {
                    if (TargetHole)
                    {
                        TargetHole.Shrink(true);
                    }
                }
                // Failure order: finish the lava rise, shrink the hole, end the timed challenge as
                // lost, restore the object lists, sink the lava over SinkDuration, then offer the
                // activator again.
                GameScene.FinishTimedHoleChallenge(false);

                for (int i = 0; i < ObjectsToActivate.Count; i++)
                {
                    if (ObjectsToActivate[i] != null)
                    {
                        ObjectsToActivate[i].SetActive(false);
                    }
                }
                for (int i = 0; i < ObjectsToDeactivate.Count; i++)
                {
                    if (ObjectsToDeactivate[i] != null)
                    {
                        ObjectsToDeactivate[i].SetActive(true);
                    }
                }
                timer = new GameTimer(SinkDuration);
                while (!timer.Expired)
                {
                    _lava.transform.position = Vector3.Lerp(endPos, startPos, timer.ElapsedFraction);
                    yield return null;
                }

                if (Activator != null)
                {
                    PlayerCamera.Instance.FadeOutArcadeFX();
                    Activator.Show();
                }
            }
            else if(ChallengeDuration > 0)
            {
                if (challengeObject != null)
                {
                    // Remaining time is truncated to whole seconds, for example 12.7 becomes 12.
                    challengeObject.StartChallenge(Flag,(int) GameScene.ChallengeTimer.TimeRemaining);
                }

                // Waits for the scene's pre-challenge countdown before the timed phase starts.
                while (!GameScene.ChallengeCountdownTimer.Expired)
                {
                    yield return null;
                }

                // With challenge timers disabled, the phase runs 999999 seconds, leaving success
                // or failure as the only exits.
                float countdownDuration = GameData.DisableChallengeTimers ? 999999 : ChallengeDuration;
                // Reuses the rise timer by restarting it, so ElapsedFraction below runs from zero
                // over the new duration.
                timer.Start(countdownDuration);
                var newStartPos = _lava.transform.position;
                if (RiseDuringChallenge)
                {
                    endPos.y = FinalLavaYPosDuringChallenge;
                }

                while (!timer.Expired)
                {
                    // Success exits: a challenge object reporting completion when one exists,
                    // otherwise the flag becoming set.
                    if (hasChallengeObject)
                    {
                        if (challengeObject == null || challengeObject.HasCompletedChallenge())
                        {
                            break;
                        }
                    }
                    else if(Flag.IsSet)
                    {
                        break;
                    }
                    
                    if (RiseDuringChallenge)
                    {
                        _lava.transform.position = Vector3.Lerp(newStartPos, endPos, timer.ElapsedFraction);
                    }
                    if (playerCamera.Ball.IsResting())
                    {
                        if (!playerCamera.Ball.IsOutOfBounds())
                        {
                            if (playerCamera.Ball.transform.position.y < _lava.transform.position.y)
                            {
                                failedChallenge = true;
                                break;
                            }
                        }
                    }
                    
                    yield return null;
                }
                if (failedChallenge)
                {
                    // Jumps back to the top of the loop, where the failure branch raises the lava
                    // and ends the challenge.
                    continue;
                }
                // The challenge is over here, so an interrupt no longer applies.
                GameScene.OnInterruptHoleChallenge -= OnInterruptChallenge;
                if (hasChallengeObject)
                {
                    if (challengeObject != null)
                    {
                        if (!challengeObject.HasCompletedChallenge())
                        {
                            failedChallenge = true;
                            if (_activatedHoleForChallenge)
                            {
                                if (TargetHole)
                                {
                                    TargetHole.Shrink(true);
                                }
                            }
                        }
                        else
                        {
                            if (_activatedHoleForChallenge)
                            {
                                if (TargetHole)
                                {
                                    // On success the hole shrinks only after the ball enters, not
                                    // immediately as in the failure paths.
                                    TargetHole.ShrinkAfterBallEnter();
                                }
                            }

                            //remove star from our activated objects so it doesnt live around when we deactivate at the end
                            for (int i = 0; i < ObjectsToActivate.Count; i++)
                            {
                                if (ObjectsToActivate[i] != null && ObjectsToActivate[i].GetComponent<Star>())
                                {
                                    ObjectsToActivate[i] = null;
                                }
                            }
                            
                        }
                    }
                }
                else if (!Flag.IsSet)
                {
                    // With no challenge object, reaching this point without the flag set means the
                    // timer ran out.
                    failedChallenge = true;
                    if (_activatedHoleForChallenge)
                    {
                        if (TargetHole)
                        {
                            TargetHole.Shrink(true);
                        }
                    }
                }
                
                // Only failure ends the timed challenge here; on success FinishTimedHoleChallenge
                // is not called in this method.
                if (failedChallenge)
                {
                    GameScene.FinishTimedHoleChallenge(false);
                    if (Activator != null)
                    {
                        Activator.Show();
                        PlayerCamera.Instance.FadeOutArcadeFX();
                    }
                }
                
                for (int i = 0; i < ObjectsToActivate.Count; i++)
                {
                    if (ObjectsToActivate[i] != null)
                    {
                        ObjectsToActivate[i].SetActive(false);
                    }
                }
                
                for (int i = 0; i < ObjectsToDeactivate.Count; i++)
                {
                    if (ObjectsToDeactivate[i] != null)
                    {
                        ObjectsToDeactivate[i].SetActive(true);
                    }
                }

                // Lava sinks after failure, or after success unless KeepLavaOnSuccess is set.
                if (KeepLavaOnSuccess == false || failedChallenge)
                {
                    timer = new GameTimer(SinkDuration);
                    while (!timer.Expired)
                    {
                        _lava.transform.position = Vector3.Lerp(endPos, startPos, timer.ElapsedFraction);
                        yield return null;
                    }
                }
            }
            else if (hasChallengeObject)
            {
                // Without a timer, a challenge object is simply waited on until it completes or is
                // gone.
                while (challengeObject != null && !challengeObject.HasCompletedChallenge())
                {
                    yield return null;
                }
            }
            break;
        }

        // Final cleanup swaps the lava back to normal ground; with KeepLavaOnSuccess and a success
        // the lava stays up and _lavaVisible stays true.
        if (KeepLavaOnSuccess == false || failedChallenge)
        {
            _lava.SetActive(false);
            _ground.NormalGround.SetActive(true);
            _lavaVisible = false;
        }
    }

    void OnInterruptChallenge()
    {
        // Unsubscribes first, so each timed challenge handles at most one interrupt.
        GameScene.OnInterruptHoleChallenge -= OnInterruptChallenge;
        if (_lavaVisible)
        {
            // Stopping coroutines before starting CancelChallenge halts DoChallenge without also
            // stopping the new sink.
            StopAllCoroutines();
            StartCoroutine(CancelChallenge());
            if (_activatedHoleForChallenge)
            {
                if (TargetHole)
                {
                    TargetHole.Shrink(true);
                }
            }
            for (int i = 0; i < ObjectsToActivate.Count; i++)
            {
                if (ObjectsToActivate[i] != null)
                {
                    ObjectsToActivate[i].SetActive(false);
                }
            }
            for (int i = 0; i < ObjectsToDeactivate.Count; i++)
            {
                if (ObjectsToDeactivate[i] != null)
                {
                    ObjectsToDeactivate[i].SetActive(true);
                }
            }
        }
    }

    IEnumerator CancelChallenge()
    {
        // Sinks from wherever the lava currently is down to Y = 0 over the full SinkDuration,
        // however high it had risen.
        var startPos = _lava.transform.position;
        var endPos = startPos.SetY(0);
        var timer = new GameTimer(SinkDuration);
        while (!timer.Expired)
        {
            _lava.transform.position = Vector3.Lerp(startPos, endPos, timer.ElapsedFraction);
            yield return null;
        }
        
        _lava.SetActive(false);
        _ground.NormalGround.SetActive(true);
        _lavaVisible = false;
    }

    void OnResetMap()
    {
        if (_lavaVisible)
        {
            // Instant teardown with no sink animation; the arcade effect fades out in 0.01
            // seconds.
            PlayerCamera.Instance.FadeOutArcadeFX(0.01f);
            _lava.SetActive(false);
            _ground.NormalGround.SetActive(true);
            _lavaVisible = false;
            StopAllCoroutines();
            for (int i = 0; i < ObjectsToActivate.Count; i++)
            {
                if (ObjectsToActivate[i] != null)
                {
                    ObjectsToActivate[i].SetActive(false);
                }
            }
            for (int i = 0; i < ObjectsToDeactivate.Count; i++)
            {
                if (ObjectsToDeactivate[i] != null)
                {
                    ObjectsToDeactivate[i].SetActive(true);
                }
            }

            if (_activatedHoleForChallenge == true)
            {
                if (TargetHole)
                {
                    // On reset the hole is hidden outright rather than shrunk.
                    TargetHole.gameObject.SetActive(false);
                }
            }
        }
    }
}

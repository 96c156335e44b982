/*
 * Drives a scripted golf tutorial as a sequence of entries from Tutorials, each run by one
 * coroutine chosen by the entry's tutorial type. Start and OnReset both launch
 * WaitForFirstTutorialToStart, which rewinds to entry 0, locks most camera controls and calls
 * ShowTutorial after InitialDelay. ShowTutorial starts the coroutine for _currentEntry and shows
 * its text. Each coroutine polls PlayerCamera and the ball once per frame until its goal is met,
 * then calls AdvanceTutorialPhase and hands back to ShowTutorial, either directly or through the
 * TutorialUI completion callback. Permissions granted along the way, such as moving, zooming and
 * aiming, stay on for later entries until a reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Peltelix.Core;
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// One step of the sequence. Data picks the coroutine and the prompt, and TargetObject is what
    /// the step looks at, moves to or shoots at. A positive TargetRadiusOverride replaces
    /// TargetShotRadius. SecondaryData and RetryData are extra prompts that only the shot-based
    /// steps show.
    /// </summary>
    [Serializable]
    public class TutorialEntry
    {
        public bool ShowOnConsole = true;
        public TutorialData Data;
        public GameObject TargetObject;
        public float TargetRadiusOverride;
        /// <summary>
        /// Checked in AdvanceTutorialPhase just before the index moves on, so the wisp relocates as
        /// this entry finishes.
        /// </summary>
        public bool MoveWispOnComplete;
        public TutorialData SecondaryData;
        public TutorialData RetryData;
    }

    public enum EPhase
    {
        Look,
        LookAtFlag,
        MoveCamera,
        ZoomCamera,
        ReturnToBall,
        InformOfInputChange,
        StartShot,
        TakeShot,
        RiskyShot,
        Putt,
        Cancel,
        Waiting,
        Finished,
    }

    /// <summary>
    /// Seconds that WaitForFirstTutorialToStart waits, with camera movement held off, before the
    /// first entry appears.
    /// </summary>
    public float InitialDelay = 3f;

    public List<TutorialEntry> Tutorials = new List<TutorialEntry>();

    /// <summary>
    /// Index into Tutorials of the running entry. WaitForFirstTutorialToStart sets it to 0 and only
    /// AdvanceTutorialPhase raises it. Once it reaches Tutorials.Count, ShowTutorial shows the
    /// completion popup instead.
    /// </summary>
    private int _currentEntry;

    public TargetCylinder ShootTarget;

    public TargetCylinder FlagTarget;

    public Wisp WispObject;

    /// <summary>
    /// Fraction between the camera's NearHeight and FarHeight used as the starting height; 0.9
    /// starts the camera 90% of the way toward FarHeight.
    /// </summary>
    public float StartCameraDistanceRatio = 0.9f;

    /// <summary>
    /// Horizontal distance, ignoring height, within which a resting ball counts as on target,
    /// unless the entry sets TargetRadiusOverride above zero.
    /// </summary>
    public float TargetShotRadius = 4f;

    /// <summary>
    /// Field of view the look-at step eases to over one second while the player turns toward the
    /// target, then eases back from over half a second.
    /// </summary>
    public float ZoomFOV = 30f;

    /// <summary>
    /// Remembered aiming permission, which ShowTutorial restores for entries that don't set
    /// PreventAimingBall. It is false after each restart and becomes true once the input-change or
    /// start-shot step runs.
    /// </summary>
    private bool _canAimBall = true;

    /// <summary>
    /// Set on the first run of the input-change step and never cleared on reset; DoZoomTutorial
    /// reads it to choose the phase it records.
    /// </summary>
    private bool _doneInputChangeTutorialOnce;

    private EPhase _phase;

    private Coroutine _coroutine;

    /// <summary>
    /// Set by the TutorialUI OnFinishCompletely event and cleared on every advance; only
    /// DoTextTutorial waits on it.
    /// </summary>
    private bool _pressedContinue;

    /// <summary>
    /// Hides both targets before the delayed first entry starts; OnDestroy undoes the three event
    /// subscriptions.
    /// </summary>
    private void Start()
    {
        GameUI.Instance.TutorialUI.OnFinishCompletely += OnContinuePressed;
        ShootTarget.gameObject.SetActive(false);
        FlagTarget.gameObject.SetActive(false);
        _coroutine = StartCoroutine(WaitForFirstTutorialToStart());
        GameScene.OnHoleWon += OnHoleWon;
        GameScene.OnResetMap += OnReset;
    }

    private void OnDestroy()
    {
        GameUI.Instance.TutorialUI.OnFinishCompletely -= OnContinuePressed;
        GameScene.OnHoleWon -= OnHoleWon;
        GameScene.OnResetMap -= OnReset;
    }

    /// <summary>
    /// Sinking the ball marks the hole and the tutorial as done. A secret hole ends here and leaves
    /// the running step active. Otherwise the running coroutine is stopped, its entry is advanced
    /// past as if completed, and the next entry is shown, so winning mid-step jumps straight on.
    /// </summary>
    private void OnHoleWon(GolfBall ball, GolfHole hole, HoleData secretHole, Peltelix.Core.StateFlagRef flagJustSet, bool allowFail)
    {
        GameScene.CurrentHole.Completed = true;
        if (secretHole != null || hole.SecretHole != null)
        {
            GameData.CompletedTutorial = true;
            return;
        }
        GameData.CompletedTutorial = true;
        StopAllCoroutines();
        AdvanceTutorialPhase();
        ShowTutorial();
    }

    /// <summary>
    /// Continue button of the completion popup: it marks the hole completed and fades to the map
    /// scene.
    /// </summary>
    private void OnContinue()
    {
        GameScene.CurrentHole.Completed = true;
        GameUI.Instance.LoadSceneWithFade(GameData.GetMapScene());
    }

    /// <summary>
    /// Used by the retry and restart buttons: fades out, resets the hole through InGameUI, then
    /// fades back.
    /// </summary>
    private void OnRetry()
    {
        GameUI.Instance.FadeUpAndDown(ResetHole);
    }

    private void ResetHole()
    {
        GameUI.Instance.InGameUI.ResetHole();
    }

    /// <summary>
    /// Runs on GameScene.OnResetMap. It hides the reticles, prompt and targets, restores the wisp,
    /// and restarts the whole sequence from entry 0, dropping any progress.
    /// </summary>
    private void OnReset()
    {
        GameUI.Instance.InGameUI.Reticle.SetActive(false);
        GameUI.Instance.InGameUI.LookAtReticle.SetActive(false);
        WispObject.gameObject.SetActive(true);
        WispObject.OnReset();
        WispObject.WispObject.SetActive(true);
        GameUI.Instance.TutorialUI.HideTutorial();
        ShootTarget.gameObject.SetActive(false);
        FlagTarget.gameObject.SetActive(false);
        // All coroutines are stopped before restarting, so an old step can't advance the index
        // after the rewind.
        StopAllCoroutines();
        _coroutine = StartCoroutine(WaitForFirstTutorialToStart());
    }

    /// <summary>
    /// Rewinds the state and puts the camera into its locked starting setup; later steps each
    /// unlock their own control. An OverrideFOV of -1 is the same value the look-at step restores
    /// when it ends.
    /// </summary>
    private IEnumerator WaitForFirstTutorialToStart()
    {
        _currentEntry = 0;
        _phase = EPhase.Look;
        _pressedContinue = false;
        PlayerCamera.Instance.AutoAdjustDOFPosition = true;
        PlayerCamera.Instance.OverrideFOV = -1f;
        PlayerCamera.Instance.AllowRestoringBallTimer = false;
        PlayerCamera.Instance.AllowRiskyShot = false;
        PlayerCamera.Instance.AllowAimingBall = _canAimBall = false;
        PlayerCamera.Instance.AllowMovingCamera = false;
        PlayerCamera.Instance.AllowZoomingCamera = false;
        // Current height and start override get the same value, interpolated by
        // StartCameraDistanceRatio.
        PlayerCamera.Instance.CurrentHeight = PlayerCamera.Instance.StartHeightOverride = Mathf.Lerp(PlayerCamera.Instance.NearHeight, PlayerCamera.Instance.FarHeight, StartCameraDistanceRatio);
        GameTimer timer = new GameTimer(InitialDelay);
        while (!timer.Expired)
        {
            // Reapplied every frame of the delay so camera movement stays off for the whole wait.
            PlayerCamera.Instance.AllowMovingCamera = false;
            yield return null;
        }
        ShowTutorial();
    }

    /// <summary>
    /// Starts the coroutine for the current entry and displays its prompt when the entry has Text
    /// or ControllerText. A null entry or one without Data starts nothing, so the sequence stays
    /// there until a hole win or reset. PreventAimingBall entries force aiming off; all others get
    /// _canAimBall back.
    /// </summary>
    private void ShowTutorial()
    {
        if (_currentEntry < Tutorials.Count)
        {
            TutorialEntry tutorialEntry = Tutorials[_currentEntry];
            if (tutorialEntry != null && tutorialEntry.Data != null)
            {
                if (tutorialEntry.Data.PreventAimingBall)
                {
                    PlayerCamera.Instance.AllowAimingBall = false;
                }
                else
                {
                    PlayerCamera.Instance.AllowAimingBall = _canAimBall;
                }
                // A type with no case here starts no coroutine, so its prompt can show while
                // nothing advances.
                switch (tutorialEntry.Data.TypeOfTutorial)
                {
                    case TutorialData.ETutorialType.Look:
                        _coroutine = StartCoroutine(DoLookTutorial());
                        break;
                    case TutorialData.ETutorialType.LookAtObject:
                        _coroutine = StartCoroutine(DoLookAtTargetObjectTutorial());
                        break;
                    case TutorialData.ETutorialType.MoveCamera:
                        _coroutine = StartCoroutine(DoMoveTutorial());
                        break;
                    case TutorialData.ETutorialType.MoveCameraToObject:
                        _coroutine = StartCoroutine(DoMoveToObjectTutorial());
                        break;
                    case TutorialData.ETutorialType.InformOfInputChange:
                        _coroutine = StartCoroutine(DoInputChangeTutorial());
                        break;
                    case TutorialData.ETutorialType.ReturnToBall:
                        _coroutine = StartCoroutine(DoReturnToBallTutorial());
                        break;
                    case TutorialData.ETutorialType.ZoomCamera:
                        _coroutine = StartCoroutine(DoZoomTutorial());
                        break;
                    case TutorialData.ETutorialType.StartShot:
                        _coroutine = StartCoroutine(DoStartShotTutorial());
                        break;
                    case TutorialData.ETutorialType.TakeShot:
                        _coroutine = StartCoroutine(DoShootTutorial());
                        break;
                    case TutorialData.ETutorialType.RiskyShot:
                        _coroutine = StartCoroutine(DoRiskyShotTutorial());
                        break;
                    case TutorialData.ETutorialType.Putt:
                        _coroutine = StartCoroutine(DoPuttTutorial());
                        break;
                    case TutorialData.ETutorialType.Cancel:
                        _coroutine = StartCoroutine(DoCancelShotTutorial());
                        break;
                    case TutorialData.ETutorialType.Waiting:
                        _coroutine = StartCoroutine(DoWaiting());
                        break;
                    case TutorialData.ETutorialType.HoldBreath:
                        _coroutine = StartCoroutine(DoHoldBreathTutorial());
                        break;
                    case TutorialData.ETutorialType.LookBehind:
                        _coroutine = StartCoroutine(DoLookBehindTutorial());
                        break;
                    case TutorialData.ETutorialType.TextOnly:
                        _coroutine = StartCoroutine(DoTextTutorial());
                        break;
                }
                if (!string.IsNullOrEmpty(tutorialEntry.Data.Text) || !string.IsNullOrEmpty(tutorialEntry.Data.ControllerText))
                {
                    GameUI.Instance.TutorialUI.ShowTutorial(tutorialEntry.Data);
                }
            }
        }
        else
        {
            // Past the last entry: the popup's continue button loads the map, and retry resets the
            // hole through OnRetry.
            GameUI.Instance.ShowPopupUI(Localization.Get("LOC_Tutorial_CompletePrompt"), "LOC_ButtonContinue", "LOC_ButtonRetry", OnContinue, OnRetry);
        }
    }

    private void OnContinuePressed()
    {
        _pressedContinue = true;
    }

    /// <summary>
    /// Each finishing step calls this before the next entry is shown. It clears the continue flag,
    /// moves the wisp if the finished entry asks for it, then increments the index.
    /// </summary>
    private void AdvanceTutorialPhase()
    {
        _pressedContinue = false;
        if (Tutorials[_currentEntry].MoveWispOnComplete)
        {
            WispObject.MoveToNextSpot();
        }
        _currentEntry++;
    }

    /// <summary>
    /// Waits until the camera has turned 20 degrees in total, summing the absolute pitch and yaw
    /// change per frame. DeltaAngle takes the short way round, so crossing 0/360 adds 1 degree
    /// rather than 359. For example, ten frames of 2 degrees of yaw finish the step.
    /// </summary>
    private IEnumerator DoLookTutorial()
    {
        float totalAnglesMoved = 0f;
        Vector3 lastAngles = PlayerCamera.Instance.CameraObj.transform.eulerAngles;
        PlayerCamera.Instance.AllowMovingCamera = false;
        while (totalAnglesMoved < 20f)
        {
            yield return null;
            Vector3 eulerAngles = PlayerCamera.Instance.CameraObj.transform.eulerAngles;
            totalAnglesMoved += Mathf.Abs(Mathf.DeltaAngle(eulerAngles.x, lastAngles.x)) + Mathf.Abs(Mathf.DeltaAngle(eulerAngles.y, lastAngles.y));
            lastAngles = eulerAngles;
        }
        _phase = EPhase.LookAtFlag;
        AdvanceTutorialPhase();
        // ShowTutorial is passed as the completion callback, so the next entry starts through the
        // UI rather than being called directly here.
        GameUI.Instance.TutorialUI.CompleteTutorial(ShowTutorial);
    }

    /// <summary>
    /// Pulls the depth-of-field focus toward TargetObject at 30 units per second while the FOV
    /// eases from MaxFOV to ZoomFOV over one second. The step ends only when four conditions have
    /// held together for over a second: the view has turned more than 2 degrees in total, it points
    /// within 1 degree of the target, pitch is below 50, and over a second has passed since the
    /// start. Any frame that fails a test resets the hold time to zero.
    /// </summary>
    private IEnumerator DoLookAtTargetObjectTutorial()
    {
        TutorialEntry entry = Tutorials[_currentEntry];
        float totalAnglesMoved = 0f;
        Vector3 lastAngles = PlayerCamera.Instance.CameraObj.transform.eulerAngles;
        GameUI.Instance.InGameUI.LookAtReticle.SetActive(true);
        Transform dofObj = PlayerCamera.Instance.DofFocus;
        float _startTime = TimeHelper.GameTime.CurrentTime;
        // Auto focus is off so the manual focus movement below is not overridden; it is switched
        // back on after the step ends.
        PlayerCamera.Instance.AutoAdjustDOFPosition = false;
        GameTimer timer = new GameTimer(1f);
        float timeAtFlag = 0f;
        while (true)
        {
            dofObj.position = Vector3.MoveTowards(dofObj.position, entry.TargetObject.transform.position, TimeHelper.GameTime.DeltaTime * 30f);
            yield return null;
            PlayerCamera.Instance.OverrideFOV = iTween.FloatInterp(PlayerCamera.Instance.MaxFOV, ZoomFOV, timer.ElapsedFraction, iTween.EaseType.easeInOutCubic);
            Vector3 eulerAngles = PlayerCamera.Instance.CameraObj.transform.eulerAngles;
            totalAnglesMoved += Mathf.Abs(Mathf.DeltaAngle(eulerAngles.x, lastAngles.x)) + Mathf.Abs(Mathf.DeltaAngle(eulerAngles.y, lastAngles.y));
            lastAngles = eulerAngles;
            float angleToTarget = MathHelper.AngleFromSourceToTargetPos(PlayerCamera.Instance.CameraObj.transform, PlayerCamera.Instance.CameraObj.transform.eulerAngles.y, entry.TargetObject.transform.position);
            angleToTarget = Mathf.Abs(angleToTarget);
            if (totalAnglesMoved > 2f && angleToTarget < 1f && PlayerCamera.Instance.transform.eulerAngles.x < 50f && TimeHelper.GameTime.CurrentTime - _startTime > 1f)
            {
                timeAtFlag += Time.deltaTime;
                float holdTime = 1f;
                // When the target sits under a wisp, the wisp gets a ratio that rises from 0.15 to
                // 1 over the hold; half a second in gives Lerp(0.15, 1, 0.5) = 0.575.
                if ((bool)entry.TargetObject.GetComponentInParent<Wisp>())
                {
                    WispObject.RegisterAimingRatio(Mathf.Lerp(0.15f, 1f, timeAtFlag / holdTime));
                }
                if (timeAtFlag > holdTime)
                {
                    break;
                }
            }
            else
            {
                timeAtFlag = 0f;
            }
        }
        GameUI.Instance.InGameUI.LookAtReticle.SetActive(false);
        GameUI.Instance.TutorialUI.CompleteTutorial();
        // The same timer is reused for a 0.5 second ease back from ZoomFOV to MaxFOV.
        timer.Start(0.5f);
        while (!timer.Expired)
        {
            PlayerCamera.Instance.OverrideFOV = iTween.FloatInterp(ZoomFOV, PlayerCamera.Instance.MaxFOV, timer.ElapsedFraction, iTween.EaseType.easeInOutCubic);
            yield return null;
        }
        // -1 clears the override, matching the value set in the reset setup.
        PlayerCamera.Instance.OverrideFOV = -1f;
        _phase = EPhase.MoveCamera;
        AdvanceTutorialPhase();
        PlayerCamera.Instance.AutoAdjustDOFPosition = true;
        GameUI.Instance.TutorialUI.CompleteTutorial(OnFinishedTutorialFadeOut);
    }

    /// <summary>
    /// Enables camera movement and waits until the camera is 5 units from where it started. It then
    /// waits for panning to stop before advancing, so the next step doesn't begin mid-pan.
    /// </summary>
    private IEnumerator DoMoveTutorial()
    {
        PlayerCamera.Instance.AllowMovingCamera = true;
        Vector3 startPos = PlayerCamera.Instance.transform.position;
        while (Vector3.Distance(startPos, PlayerCamera.Instance.transform.position) < 5f)
        {
            yield return null;
        }
        GameUI.Instance.TutorialUI.CompleteTutorial();
        while (PlayerCamera.Instance.PanningCamera)
        {
            yield return null;
        }
        _phase = EPhase.ReturnToBall;
        AdvanceTutorialPhase();
        GameUI.Instance.TutorialUI.CompleteTutorial(OnFinishedTutorialFadeOut);
    }

    /// <summary>
    /// Advances only when continue has been pressed and at least half a second has passed. A press
    /// in the first half second still counts, because the flag stays set until the advance.
    /// </summary>
    private IEnumerator DoTextTutorial()
    {
        GameTimer timer = new GameTimer(0.5f);
        while (!_pressedContinue || !timer.Expired)
        {
            yield return null;
        }
        AdvanceTutorialPhase();
        GameUI.Instance.TutorialUI.CompleteTutorial(OnFinishedTutorialFadeOut);
    }

    /// <summary>
    /// Needs the camera within 3 units of TargetObject for one continuous second; moving out of
    /// range resets the count. The wisp is fed the elapsed fraction, capped at 1.
    /// </summary>
    private IEnumerator DoMoveToObjectTutorial()
    {
        TutorialEntry entry = Tutorials[_currentEntry];
        Transform dofObj = PlayerCamera.Instance.DofFocus;
        PlayerCamera.Instance.AllowMovingCamera = true;
        GameUI.Instance.InGameUI.Reticle.SetActive(value: true);
        float timeAtWisp = 0f;
        while (timeAtWisp < 1f)
        {
            float distanceToTarget = Vector3.Distance(PlayerCamera.Instance.transform.position, entry.TargetObject.transform.position);
            if (distanceToTarget < 3f)
            {
                timeAtWisp += Time.deltaTime;
                WispObject.RegisterAimingRatio(Mathf.Min(1f, timeAtWisp / 1f));
            }
            else
            {
                timeAtWisp = 0f;
            }
            yield return null;
        }
        GameUI.Instance.InGameUI.Reticle.SetActive(value: false);
        GameUI.Instance.TutorialUI.CompleteTutorial();
        while (PlayerCamera.Instance.PanningCamera)
        {
            yield return null;
        }
        AdvanceTutorialPhase();
        GameUI.Instance.TutorialUI.CompleteTutorial(OnFinishedTutorialFadeOut);
    }

    /// <summary>
    /// Waits until TimeSinceMove reaches TimeAfterMoveForRestore, then turns on the restore-to-ball
    /// timer for the rest of the run.
    /// </summary>
    private IEnumerator DoReturnToBallTutorial()
    {
        while (PlayerCamera.Instance.TimeSinceMove < PlayerCamera.Instance.TimeAfterMoveForRestore)
        {
            yield return null;
        }
        PlayerCamera.Instance.AllowRestoringBallTimer = true;
        _phase = EPhase.ZoomCamera;
        AdvanceTutorialPhase();
        GameUI.Instance.TutorialUI.CompleteTutorial(OnFinishedTutorialFadeOut);
    }

    /// <summary>
    /// Enables zoom and waits for CurrentHeight to move 10 either way from where it started, for
    /// example from 40 to 30 or to 50.
    /// </summary>
    private IEnumerator DoZoomTutorial()
    {
        PlayerCamera.Instance.AllowZoomingCamera = true;
        float startHeight = PlayerCamera.Instance.CurrentHeight;
        while (Mathf.Abs(PlayerCamera.Instance.CurrentHeight - startHeight) < 10f)
        {
            yield return null;
        }
        // InformOfInputChange is recorded only until the input-change step has run once; after
        // that the recorded phase goes straight to StartShot.
        _phase = (_doneInputChangeTutorialOnce ? EPhase.StartShot : EPhase.InformOfInputChange);
        AdvanceTutorialPhase();
        GameUI.Instance.TutorialUI.CompleteTutorial(OnFinishedTutorialFadeOut);
    }

    /// <summary>
    /// Waits at least one second, then until any button press on the first player's input or until
    /// ten seconds from the start, and then unlocks aiming. If GameData.UsingController changed
    /// during the wait, a popup replaces the normal completion and lets the player go on to the
    /// next entry or restart the hole.
    /// </summary>
    private IEnumerator DoInputChangeTutorial()
    {
        bool startedWithController = GameData.UsingController;
        float startTime = Time.time;
        // Set at the start, so a reset during this step still counts it as done.
        _doneInputChangeTutorialOnce = true;
        while (Time.time - startTime < 1f)
        {
            yield return null;
        }
        while (!GameScene.Players[0].PlayerInput.GetAnyButtonDown() && Time.time - startTime < 10f)
        {
            yield return null;
        }
        PlayerCamera.Instance.AllowAimingBall=_canAimBall = true;
        _phase = EPhase.StartShot;
        AdvanceTutorialPhase();
        if (startedWithController == GameData.UsingController)
        {
            GameUI.Instance.TutorialUI.CompleteTutorial(OnFinishedTutorialFadeOut);
        }
        else
        {
            GameUI.Instance.ShowPopupUI(Localization.Get("LOC_Tutorial_ControllerRestart"), "LOC_ButtonContinue", "LOC_ButtonRestart", ShowTutorial, OnRetry);
        }
    }

    /// <summary>
    /// Unlocks aiming and waits for the player to start aiming. The next entry is shown at once
    /// rather than through the completion callback.
    /// </summary>
    private IEnumerator DoStartShotTutorial()
    {
        PlayerCamera.Instance.AllowAimingBall=_canAimBall = true;
        while (!PlayerCamera.Instance.IsAimingBall)
        {
            yield return null;
        }
        GameUI.Instance.TutorialUI.CompleteTutorial();
        _phase = EPhase.TakeShot;
        AdvanceTutorialPhase();
        ShowTutorial();
    }

    /// <summary>
    /// Shows the target and waits until the ball is resting within the target radius, measured on
    /// the horizontal plane only. A ball that stops outside the radius keeps the step waiting for
    /// another shot; nothing resets it.
    /// </summary>
    private IEnumerator DoShootTutorial()
    {
        TutorialEntry entry = Tutorials[_currentEntry];
        entry.TargetObject.gameObject.SetActive(true);
        GolfBall ball = PlayerCamera.Instance.Ball;
        float targetRadius = ((entry.TargetRadiusOverride > 0f) ? entry.TargetRadiusOverride : TargetShotRadius);
        while (!ball.IsResting() || MyExtensions.DistanceXZ(ball.transform.position, entry.TargetObject.transform.position) > targetRadius)
        {
            yield return null;
        }
        _phase = EPhase.RiskyShot;
        AdvanceTutorialPhase();
        GameUI.Instance.TutorialUI.CompleteTutorial(OnFinishedTutorialFadeOut);
    }

    /// <summary>
    /// Loops until a risky shot lands in range. Each pass waits for the player to aim with a risky
    /// shot available, switches to SecondaryData, then waits for the ball's DidRiskyShot; losing
    /// HasRiskyShot first restarts the pass with the main prompt. After the ball rests, a missing
    /// TargetObject or a landing within the radius ends the step. Otherwise the ball returns to its
    /// launch position and the pass repeats.
    /// </summary>
    private IEnumerator DoRiskyShotTutorial()
    {
        PlayerCamera.Instance.AllowRiskyShot = true;
        GolfBall ball = PlayerCamera.Instance.Ball;
        TutorialEntry entry = Tutorials[_currentEntry];
        bool doneOnce = false;
        while (true)
        {
            // The first pass skips this because ShowTutorial has already displayed the prompt.
            if (doneOnce)
            {
                GameUI.Instance.TutorialUI.ShowTutorial(entry.Data);
            }
            doneOnce = true;
            while (!PlayerCamera.Instance.IsAimingBall || !PlayerCamera.Instance.HasRiskyShot)
            {
                yield return null;
            }
            GameUI.Instance.TutorialUI.CompleteTutorial();
            if (entry.SecondaryData != null)
            {
                GameUI.Instance.TutorialUI.ShowTutorial(entry.SecondaryData);
            }
            bool lostRiskyShot = false;
            while (!ball.DidRiskyShot)
            {
                if (!PlayerCamera.Instance.HasRiskyShot)
                {
                    lostRiskyShot = true;
                    break;
                }
                yield return null;
            }
            if (lostRiskyShot)
            {
                continue;
            }
            GameUI.Instance.TutorialUI.CompleteTutorial();
            float targetRadius = ((entry.TargetRadiusOverride > 0f) ? entry.TargetRadiusOverride : TargetShotRadius);
            while (!ball.IsResting())
            {
                yield return null;
            }
            if (!(entry.TargetObject != null) || !(MyExtensions.DistanceXZ(ball.transform.position, entry.TargetObject.transform.position) > targetRadius))
            {
                break;
            }
            ball.ResetBallToLaunchPos();
            yield return null;
        }
        _phase = EPhase.Cancel;
        AdvanceTutorialPhase();
        ShowTutorial();
    }

    /// <summary>
    /// Completes as soon as the player is aiming.
    /// </summary>
    private IEnumerator DoPuttTutorial()
    {
        while (!PlayerCamera.Instance.IsAimingBall)
        {
            yield return null;
        }
        _phase = EPhase.Finished;
        AdvanceTutorialPhase();
        GameUI.Instance.TutorialUI.CompleteTutorial(OnFinishedTutorialFadeOut);
    }

    /// <summary>
    /// The do-while yields at least one frame, then waits until aiming stops, so a player who is
    /// already aiming must cancel.
    /// </summary>
    private IEnumerator DoCancelShotTutorial()
    {
        do
        {
            yield return null;
        }
        while (PlayerCamera.Instance.IsAimingBall);
        _phase = EPhase.Waiting;
        AdvanceTutorialPhase();
        GameUI.Instance.TutorialUI.CompleteTutorial(OnFinishedTutorialFadeOut);
    }

    /// <summary>
    /// Each pass waits for aiming, then watches while the ball rests, and the |= latch keeps a
    /// camera flip seen on any frame. Stopping aiming with no delayed shot pending counts as a
    /// cancel and starts a new pass. Once the ball has moved and rested, the step ends only if a
    /// flip happened and the ball is in range or there is no target; otherwise RetryData shows for
    /// RETRY_DELAY seconds and the ball is reset.
    /// </summary>
    private IEnumerator DoLookBehindTutorial()
    {
       const float RETRY_DELAY = 1.5f;
       GolfBall ball = PlayerCamera.Instance.Ball;
       TutorialEntry entry = Tutorials[_currentEntry];
       while (true)
       {
           yield return null;
           if (entry.SecondaryData!= null)
           {
               GameUI.Instance.TutorialUI.ShowTutorial(entry.SecondaryData);
           }
           while (!PlayerCamera.Instance.IsAimingBall)
           {
               yield return null;
           }
           
           GameUI.Instance.TutorialUI.ShowTutorial(entry.Data);
           bool doneFlip = false;
           bool cancelledShot = false;
           while (ball.IsResting())
           {
               doneFlip |= PlayerCamera.Instance.CameraFlipped;
               // WaitingForDelayedShot keeps a shot that is queued but not yet launched from
               // reading as a cancel.
               if (!PlayerCamera.Instance.IsAimingBall && ball.IsResting() && !ball.WaitingForDelayedShot)
               {
                   cancelledShot = true;
                   break;
               }
               yield return null;
           }
           if (cancelledShot)
           {
               continue;
           }

           if (doneFlip)
           {
               GameUI.Instance.TutorialUI.CompleteTutorial();
           }
           while (!ball.IsResting())
           {
               yield return null;
           }
           float targetRadius = ((entry.TargetRadiusOverride > 0f) ? entry.TargetRadiusOverride : TargetShotRadius);
           if (doneFlip && (!(entry.TargetObject != null) || !(MyExtensions.DistanceXZ(ball.transform.position, entry.TargetObject.transform.position) > targetRadius)))
           {
               break;
           }
           GameUI.Instance.TutorialUI.ShowTutorial(entry.RetryData);
           yield return new WaitForSeconds(RETRY_DELAY);
           ball.ResetBallToLaunchPos();
       }
       _phase = EPhase.Finished;
       AdvanceTutorialPhase();
       GameUI.Instance.TutorialUI.CompleteTutorial(OnFinishedTutorialFadeOut);
    }
    
    /// <summary>
    /// Same loop as the look-behind step, with HoldingBreath as the required action and a fixed 1.5
    /// second retry pause. A shot taken without holding breath always retries, even when it lands
    /// on target.
    /// </summary>
    private IEnumerator DoHoldBreathTutorial()
    {
        GolfBall ball = PlayerCamera.Instance.Ball;
        TutorialEntry entry = Tutorials[_currentEntry];
        while (true)
        {
            yield return null;
            if (entry.SecondaryData!= null)
            {
                GameUI.Instance.TutorialUI.ShowTutorial(entry.SecondaryData);
            }
            while (!PlayerCamera.Instance.IsAimingBall)
            {
                yield return null;
            }
            
            GameUI.Instance.TutorialUI.ShowTutorial(entry.Data);
            bool doneHoldBreath = false;
            bool cancelledShot = false;
            while (ball.IsResting())
            {
                doneHoldBreath |= PlayerCamera.Instance.HoldingBreath;
                if (!PlayerCamera.Instance.IsAimingBall && ball.IsResting() && !ball.WaitingForDelayedShot)
                {
                    cancelledShot = true;
                    break;
                }
                yield return null;
            }
            if (cancelledShot)
            {
                continue;
            }

            if (doneHoldBreath)
            {
                GameUI.Instance.TutorialUI.CompleteTutorial();
            }
            while (!ball.IsResting())
            {
                yield return null;
            }
            float targetRadius = ((entry.TargetRadiusOverride > 0f) ? entry.TargetRadiusOverride : TargetShotRadius);
            if (doneHoldBreath && (!(entry.TargetObject != null) || !(MyExtensions.DistanceXZ(ball.transform.position, entry.TargetObject.transform.position) > targetRadius)))
            {
                break;
            }

            GameUI.Instance.TutorialUI.ShowTutorial(entry.RetryData);
            yield return new WaitForSeconds(1.5f);
            ball.ResetBallToLaunchPos();
        }
        _phase = EPhase.Finished;
        AdvanceTutorialPhase();
        GameUI.Instance.TutorialUI.CompleteTutorial(OnFinishedTutorialFadeOut);
    }
    
    /// <summary>
    /// Never finishes, so the sequence stays on this entry until OnHoleWon or OnReset stops all
    /// coroutines.
    /// </summary>
    private IEnumerator DoWaiting()
    {
        _ = PlayerCamera.Instance.Ball;
        while (true)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Completion callback used by most steps to show the next entry.
    /// </summary>
    private void OnFinishedTutorialFadeOut()
    {
        ShowTutorial();
    }
}

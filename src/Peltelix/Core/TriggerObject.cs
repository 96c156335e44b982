/*
 * Reacts when a GolfBall or an OverworldPlayer enters this object's trigger collider. It can set a
 * state flag, show a cut camera and wait out its delay, snap objects to the entry position, switch
 * objects on or off, and raise a UnityEvent. Start checks whether the flag is already set. It also
 * records the initial active state of each object so that OnResetHole can restore it when
 * GameScene raises OnResetMap. A ball trigger can fire at once or, with WaitForBallToRest, only
 * after the ball reports rest. Ball triggers also respect the TriggerOnce, MinTriggerDelay and
 * StateFlagThatMustBeTrue settings.
 */
using System.Collections;
using System.Collections.Generic;
using Sabresaurus.SabreCSG;
using UnityEngine;
using UnityEngine.Events;

namespace Peltelix.Core
{
    public class TriggerObject : GameObjectExt
    {
        public delegate void OnBallTriggerEnteredDelegate(TriggerObject trigger, GolfBall ball);

        public OnBallTriggerEnteredDelegate OnBallTriggerEntered;
        public List<GameObject> ObjectsToActivate = new List<GameObject>();
        public List<GameObject> ObjectsToDeactivate = new List<GameObject>();
        public List<Transform> ObjectsToMoveToBallPosition = new List<Transform>();
        public StateFlagRef StateFlag;
        public StateFlagRef StateFlagThatMustBeTrue;
        /// <summary>
        /// Only whether each component is non-zero matters. The size of a non-zero component has no
        /// effect.
        /// </summary>
        public Vector3 MoveAxis = new Vector3(0, 0, 0);
        public bool KeepObjectActiveEvenIfFlagSet;
        public bool SetStateFlagOnTrigger;
        public OneShotParticles TriggerFX;
        public bool SetFXToTriggerObjPos;
        public bool TriggerOnce;
        public bool WaitForBallToRest;
        /// <summary>
        /// The last ball object and frame seen. Together they drop repeated entries by the same
        /// ball within one frame.
        /// </summary>
        private GameObject _lastCollider;
        private int _lastColliderFrame;
        /// <summary>
        /// The GameTime of the last immediate ball trigger. MinTriggerDelay is measured from this
        /// value.
        /// </summary>
        private float _lastTriggerTime;
        /// <summary>
        /// Each list holds one entry per object, in the same order as ObjectsToActivate and
        /// ObjectsToDeactivate. Null objects are recorded as false.
        /// </summary>
        private List<bool> _objectsToActivateActiveState = new List<bool>();
        private List<bool> _objectsToDeactivateActiveState = new List<bool>();
        /// <summary>
        /// The ball whose OnBallRest event is currently subscribed. ClearBallWaiting unsubscribes
        /// and clears it.
        /// </summary>
        private GolfBall _ballWaiting;
        public UnityEvent TriggerEvent;
        public CutCamera TriggerCamera;
        private bool _triggeredOnce;
        public bool StopBallInertia;
        public bool ActivateObjectsAtStartIfSet;
        public float MinTriggerDelay;
        protected float _destroyStartTime = float.MaxValue;

        private void Start()
        {
            // The flag is already set from earlier play, so the trigger is retired: it is disabled
            // or destroyed. Unity defers Destroy until the frame ends, so the code below still
            // runs either way.
            if (StateFlag.IsSet && !GameData.ChallengesAlwaysRespawn)
            {
                if (KeepObjectActiveEvenIfFlagSet)
                {
                    enabled = false;
                }
                else
                {
                    Destroy(gameObject);
                }

                if (ActivateObjectsAtStartIfSet)
                {
                    for (int i = 0; i < ObjectsToActivate.Count; i++)
                    {
                        var obj = ObjectsToActivate[i];
                        if (obj != null)
                        {
                            obj.SetActive(true);
                        }
                    }
                    for (int i = 0; i < ObjectsToDeactivate.Count; i++)
                    {
                        var obj = ObjectsToDeactivate[i];
                        if (obj != null)
                        {
                            obj.SetActive(false);
                        }
                    }
                }
            }

            // This records the state after any start-time activation above. A map reset therefore
            // restores that state.
            foreach (var obj in ObjectsToActivate)
            {
                _objectsToActivateActiveState.Add(obj != null && obj.activeSelf);
            }
            foreach (var obj in ObjectsToDeactivate)
            {
                _objectsToDeactivateActiveState.Add(obj != null && obj.activeSelf);
            }

            GameScene.OnResetMap += OnResetHole;
        }

        private void OnDestroy()
        {
            GameScene.OnResetMap -= OnResetHole;
        }

        private void OnResetHole()
        {
            ClearBallWaiting();

            // Index i must still match the states recorded in Start, so neither list can grow
            // after Start.
            for (int i = 0; i < ObjectsToActivate.Count; i++)
            {
                var obj = ObjectsToActivate[i];
                if (obj != null)
                {
                    obj.SetActive(_objectsToActivateActiveState[i]);
                }
            }
            for (int i = 0; i < ObjectsToDeactivate.Count; i++)
            {
                var obj = ObjectsToDeactivate[i];
                if (obj != null)
                {
                    obj.SetActive(_objectsToDeactivateActiveState[i]);
                }
            }

            if (TriggerCamera != null)
            {
                TriggerCamera.gameObject.SetActive(false);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (GolfBall.IsSimulating)
                return;

            if (!TriggerOnce || !_triggeredOnce)
            {
                var ball = other.GetComponent<GolfBall>();
                if (ball != null)
                {
                    // This skips a repeat entry by the same ball in the same frame.
                    if (_lastCollider != ball.gameObject || Time.frameCount > _lastColliderFrame)
                    {
                        _lastCollider = ball.gameObject;
                        _lastColliderFrame = Time.frameCount;

                        // Waiting mode ignores MinTriggerDelay. The trigger fires from OnBallRest
                        // instead.
                        if (WaitForBallToRest)
                        {
                            ball.OnBallRest += OnBallRest;
                            _ballWaiting = ball;
                        }
                        else
                        {
                            // Example: with MinTriggerDelay 0.5 and a last trigger at 10.0, an
                            // entry at 10.3 gives 0.3. That is not above 0.5, so it is ignored.
                            if (GameTime.CurrentTime - _lastTriggerTime > MinTriggerDelay)
                            {
                                DoTrigger(ball);
                                _lastTriggerTime = GameTime.CurrentTime;
                            }
                        }
                    }
                }
                else
                {
                    // A player entry skips the frame check, the delay and the required flag.
                    var player = other.GetComponent<OverworldPlayer>();
                    if (player != null)
                    {
                        DoTrigger(player);
                    }
                }
            }
        }

        private void ClearBallWaiting()
        {
            if (_ballWaiting != null)
            {
                _ballWaiting.OnBallRest -= OnBallRest;
                _ballWaiting = null;
            }
        }

        private void OnBallRest(GolfBall ball)
        {
            if (ball == _ballWaiting)
            {
                DoTrigger(ball);
            }
        }

        private void DoTrigger(GolfBall ball)
        {
            // An invalid required-flag reference means there is no requirement. If the requirement
            // is unmet, nothing happens and any rest subscription stays, so a later OnBallRest
            // from that ball checks again.
            if (!StateFlagThatMustBeTrue.IsValid || StateFlagThatMustBeTrue.IsSet)
            {
                if (StopBallInertia && ball != null)
                {
                    ball.RigidBody.velocity = Vector3.zero;
                }
                ClearBallWaiting();
                _triggeredOnce = true;

                if (OnBallTriggerEntered != null)
                {
                    OnBallTriggerEntered(this, ball);
                }

                // The position is captured now, so objects move to where the ball was at trigger
                // time, even if the camera delay runs first.
                Vector3 ballPos = ball.transform.position;

                StartCoroutine(ApplyTrigger(ballPos));
            }
        }

        private void DoTrigger(OverworldPlayer player)
        {
            ClearBallWaiting();
            _triggeredOnce = true;

            Vector3 ballPos = player.transform.position;

            StartCoroutine(ApplyTrigger(ballPos));
        }

        private IEnumerator ApplyTrigger(Vector3 ballPos)
        {
            // The flag is set before any camera delay, so it is already set while the cut camera
            // plays.
            if (SetStateFlagOnTrigger)
            {
                StateFlag.SetBool(true, true);
            }

            // The cut camera is switched on here only when it has a positive delay. OnResetHole
            // switches it off again.
            if (TriggerCamera != null && TriggerCamera.OtherObjectsDelay > 0f)
            {
                TriggerCamera.gameObject.SetActive(true);
                var timer = new GameTimer(TriggerCamera.OtherObjectsDelay);

                while (!timer.Expired)
                {
                    yield return null;
                }
            }

            foreach (var obj in ObjectsToMoveToBallPosition)
            {
                Vector3 newPos = obj.position;
                // Example: with MoveAxis (1,0,1), an object at (5,2,5) and a ball at (0,1,3), the
                // object moves to (0,2,3).
                if (MoveAxis.x != 0)
                {
                    newPos.x = ballPos.x;
                }
                if (MoveAxis.y != 0)
                {
                    newPos.y = ballPos.y;
                }
                if (MoveAxis.z != 0)
                {
                    newPos.z = ballPos.z;
                }
                obj.position = newPos;
            }

            foreach (var obj in ObjectsToActivate)
            {
                if (obj != null)
                {
                    obj.SetActive(true);
                }
            }
            foreach (var obj in ObjectsToDeactivate)
            {
                if (obj != null)
                {
                    obj.SetActive(false);
                }
            }

            TriggerEvent.Invoke();
        }
    }
}

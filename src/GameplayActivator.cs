/*
 * Pad that captures the golf ball when it enters while visible: Activate centres the ball on the
 * pad, zeroes its velocity, calls OnActivate, hides the pad and plays ActivationFX. While the ball
 * stays in the trigger its horizontal speed is bled off and OnStayTrigger runs, and Update calls
 * OnExitTrigger once no trigger callback has been seen for more than two frames. Enter and stay
 * callbacks are skipped while GolfBall.IsSimulating is set. A GameScene map reset shows the pad
 * again when StartsActivated is set.
 */
using System;
using UnityEngine;

// Activator that activates a special gameplay mechanism when the ball stops on it.

public class GameplayActivator : MonoBehaviour
{
    /// <summary>
    /// NonSerialized, so the value is never saved or shown in the Inspector and must be set from
    /// code.
    /// </summary>
    [NonSerialized]
    public bool     StartsActivated = true;

    int     _lastFrameInTrigger = -1;
    bool    _ballInside = false;
    float   _lastTimeInTrigger = 0f;

    /// <summary>
    /// Horizontal speed removed per second while the ball stays inside.
    /// </summary>
    public float    StopBallFriction = 200f;

    public bool     BallInside      { get { return _ballInside; } }
    public float    LastTimeInTrigger  { get { return _lastTimeInTrigger; } }

    public Action<GolfBall>     OnActivate;
    public Action<GolfBall>     OnExitTrigger;
    public Action<GolfBall>     OnStayTrigger;

    public ParticleGroup    ActivationFX;

    public MeshRenderer     Graphics;
    public CapsuleCollider  Collider;
    float                   _colliderRadius;

    float       _lastActivationTime;

    public bool     TeleportToExactHeight;
    public float    TeleportHeightOffset;

    void    Start()
    {
        // Cached before any Hide call, because Hide widens the collider and Show restores this
        // value.
        _colliderRadius = Collider.radius;
        GameScene.OnResetMap += OnResetMap;
    }

    void OnDestroy()
    {
        GameScene.OnResetMap -= OnResetMap;
    }

    void    OnDisable()
    {
        // Clears the flag without calling OnExitTrigger.
        _ballInside = false;
    }

    void    OnResetMap()
    {
        if (StartsActivated)
        {
            Show();
        }
    }

    public bool     CanActivate()
    {
        // Needs the pad visible and more than 0.1 seconds since the last activation.
        return (IsVisible() && Time.time - _lastActivationTime > 0.1f);
    }

    public void     Activate( GolfBall ball )
    {
        if (CanActivate())
        {
            _ballInside = true;

            if (ball != null)
            {
                // Ball keeps its own height but takes the pad's x and z; TeleportToExactHeight
                // instead puts it at the pad height plus TeleportHeightOffset.
                var ballPos = transform.position;
                ballPos.y = ball.transform.position.y;

                if (TeleportToExactHeight)
                {
                    ballPos.y = transform.position.y + TeleportHeightOffset;
                }

                ball.transform.position = ballPos;
                ball.RigidBody.WakeUp();
                ball.RigidBody.useGravity = true;
                ball.RigidBody.velocity = Vector3.zero;
            }

            if (OnActivate != null)
            {
                OnActivate( ball );
            }

            _lastFrameInTrigger = TimeHelper.FrameCount;
            _lastTimeInTrigger = Time.time;
            _lastActivationTime = Time.time;
            // Hiding turns Graphics off, which blocks OnTriggerEnter from activating again until
            // Show runs.
            Hide();

            ActivationFX.StartParticles();
        }
    }

    public void OnTriggerEnter( Collider other )
    {
        if (GolfBall.IsSimulating)
        {
            return;
        }

        if (!_ballInside && Graphics.enabled)
        {
            var ball = other.GetComponent<GolfBall>();

            if (ball != null)
            {
                _lastFrameInTrigger = TimeHelper.FrameCount;
                _lastTimeInTrigger = Time.time;
                Activate( ball );
            }
        }
    }

    void Update()
    {
        // The ball counts as gone once more than two frames pass without enter or stay: last seen
        // on frame 100 means the exit fires on frame 103.
        if (_ballInside && TimeHelper.FrameCount > _lastFrameInTrigger + 2)
        {
            _ballInside = false;

            if (OnExitTrigger != null && PlayerCamera.Instance != null)
            {
                // The exit callback receives the camera's ball, not the ball that entered.
                OnExitTrigger( PlayerCamera.Instance.Ball );
            }
        }
    }

    void OnTriggerStay( Collider other )
    {
        if (GolfBall.IsSimulating)
        {
            return;
        }

        var ball = other.GetComponent<GolfBall>();

        if (ball != null)
        {
            // Skips braking for 0.5 seconds after launch; later, with friction 200 and a 0.02
            // delta, horizontal speed drops by 4 per call while vertical speed is kept.
            if (Time.time > ball.LaunchTime + 0.5f)
            {
                var velocity    = ball.RigidBody.velocity;
                velocity.y = 0f;
                velocity = Vector3.MoveTowards( velocity, Vector3.zero, TimeHelper.GameTime.DeltaTime * StopBallFriction );
                velocity.y = ball.RigidBody.velocity.y;
                ball.RigidBody.velocity = velocity;
            }

            _lastFrameInTrigger = TimeHelper.FrameCount;
            _lastTimeInTrigger = Time.time;

            if (OnStayTrigger != null)
            {
                OnStayTrigger( ball );
            }
        }
    }

    public void     Hide()
    {
        Graphics.enabled        = false;
        // Radius grows by half while hidden, e.g. 0.4 becomes 0.6.
        Collider.radius         = _colliderRadius * 1.5f;
    }

    public void     Show()
    {
        Graphics.enabled        = true;
        Collider.radius         = _colliderRadius;
    }

    public bool     IsVisible()
    {
        return Graphics.enabled;
    }
}

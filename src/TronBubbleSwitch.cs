/*
 * A trigger switch: when a golf ball enters, it enlarges its collider, hides its graphics while
 * the ball stays, and runs Activate. Activate returns an attached rotator and path mover to their
 * start and enables them and the extra scripts, hiding the jump by shrinking the bubbles,
 * regrowing them and flashing them. Update spins the graphics, restores the collider once the ball
 * has left, and blends the material toward the aiming colours while RegisterAimingAt keeps being
 * called. When the path ends, DoResetBubble shrinks the bubbles, restarts the path, waits and
 * regrows them. OnReset returns everything to the Start state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TronBubbleSwitch : MonoBehaviour, IAimable 
{
    public ParticleGroup CollectFX;
    public CapsuleCollider Collider;
    public Transform Graphics;

    /// <summary>
    /// Stops the spin in Update; Activate sets it and only OnReset clears it.
    /// </summary>
    private bool _isBeingCollected = false;

    [System.NonSerialized]
    private bool _isHitting = false;
    [System.NonSerialized]
    private bool _wasAiming = false;
    public Color NormalColor;
    [ColorUsage(true, true)]
    public Color NormalEmissiveColor;
    public Color AimingColor;
    [ColorUsage(true, true)]
    public Color AimingEmissiveColor;
    [ColorUsage(true, true)]
    public Color JustAimedEmissiveColor;
    public Renderer Renderer;
    public MoveOnPath Path;
    public Rotate Rotator;
    public float SpinSpeed = 200f;
    /// <summary>
    /// Scale target for the emissive renderer when not aimed at.
    /// </summary>
    public float DefaultScale = 1.123753f;
    public float AimingScale = 1.5f;
    public float AimingScalePulseRate = 1;

    public List<MonoBehaviour> TransformScripts = new List<MonoBehaviour>();
    public List<ShaderBubble> Bubbles = new List<ShaderBubble>();
    /// <summary>
    /// Parallel to Bubbles by index, filled in Start from each bubble's x scale; every bubble
    /// resize writes a uniform scale from this value.
    /// </summary>
    private List<float> _bubbleScales = new List<float>();

    public float ShrinkDurationAtEnd = 2;
    public float DelayBetweenRespawn = 2;
    /// <summary>
    /// Holds a frame number, not a time.
    /// </summary>
    private float _lastFrameInTrigger = -1;
    private bool _ballInside = false;
    private float _colliderRadius = 0f;

    // stop the ball on activate?
    public bool StopBallOnActivate = true;

    private Vector3 _startAngles = Vector3.zero;


    private void Start()
    {
        _colliderRadius = Collider.radius;
        // Reading Renderer.material gives this renderer its own material copy, so the
        // sharedMaterial edits in Update change only this switch.
        Renderer.material = Renderer.material; // get an instance
        GameScene.OnResetMap += OnReset;
        Bubbles.ForEach((ShaderBubble bubble) => 
        {
            _bubbleScales.Add(bubble.transform.localScale.x);
        });

        if(Path != null)
        {
            // The path is prepared but held still until activation; its end event drives
            // DoResetBubble.
            Path.DoInit();
            Path.enabled = false;
            Path.OnPathEnded += OnPathEnded;
        }
        if(Rotator != null)
        {
            _startAngles = Rotator.transform.localEulerAngles;
            Rotator.enabled = false;
        }

        TransformScripts.ForEach((MonoBehaviour script) =>
        {
            script.enabled = false;
        });
    }
    private void OnDestroy()
    {
        GameScene.OnResetMap -= OnReset;
    }

    private void Update()
    {
        // collider smoothing to not fall through since physics pauses
        if(_ballInside)
        {
            Graphics.gameObject.SetActive(false);
            // The ball counts as gone once OnTriggerStay has not refreshed the frame for more than
            // two frames: last stay at frame 100 means the radius and graphics come back at frame
            // 103.
            if(Time.frameCount > _lastFrameInTrigger + 2)
            {
                _ballInside = false;
                Collider.radius = _colliderRadius;
                Graphics.gameObject.SetActive(true);
            }
        }

        if(_isBeingCollected == false)
        {
            // Spins about local Y at SpinSpeed degrees per second of game time until collected.
            Graphics.localEulerAngles += new Vector3(0, TimeHelper.GameTime.DeltaTime * SpinSpeed, 0);
        }

        Color targetBaseColor = NormalColor;
        Color targetEmissiveColor = NormalEmissiveColor;
        float targetEmissiveRatio = DefaultScale;
        bool isJustAimed = false;
        if(_isHitting)
        {
            targetBaseColor = AimingColor;
            targetEmissiveColor = AimingEmissiveColor;
            // Only the first frame of an aiming streak counts as just aimed.
            if(!_wasAiming)
            {
                isJustAimed = true;
            }

            // The sine wave in -1..1 is mapped onto 1..AimingScale; with a pulse rate of 1 its
            // period is two seconds.
            targetEmissiveRatio = MathHelper.MapValueOntoRange(Mathf.Sin(Time.time * Mathf.PI * AimingScalePulseRate), -1, 1, 1, AimingScale);
            
            _wasAiming = true;
            _isHitting = false;
        }
        else
        {
            _wasAiming = false;
        }

        // blend base to targetBaseColor

        Color startBaseColor = Renderer.sharedMaterial.GetColor("_BaseColor");
        // The base colour steps by deltaTime times 5, half the emissive step, so the glow leads
        // the body colour.
        Renderer.sharedMaterial.SetColor("_BaseColor", MathHelper.ColorMoveTowards(startBaseColor, targetBaseColor, Time.deltaTime * 5f));
        // if just aimed, quickly blend to it
        // otherwise blend faster than main color
        Color startEmissiveColor = Renderer.sharedMaterial.GetColor("_EmissiveColor");
        if(isJustAimed)
        {
            // The first aimed frame snaps to the flash colour; following frames blend from there
            // toward AimingEmissiveColor.
            Renderer.sharedMaterial.SetColor("_EmissiveColor", JustAimedEmissiveColor);
        }
        else
        {
            Renderer.sharedMaterial.SetColor("_EmissiveColor", MathHelper.ColorMoveTowards(startEmissiveColor, targetEmissiveColor, Time.deltaTime * 10f));
        }

        Vector3 emissiveTargetScale = new Vector3(targetEmissiveRatio, targetEmissiveRatio, targetEmissiveRatio);
        // The renderer scale moves at most 3 units per second toward the target.
        Renderer.transform.localScale = Vector3.MoveTowards(Renderer.transform.localScale, emissiveTargetScale, Time.deltaTime * 3);
    }

    private void OnTriggerEnter(Collider other)
    {
        if(GolfBall.IsSimulating)
        {
            return;
        }
        // Ignored while the ball is still inside from an earlier entry.
        if(_ballInside == false)
        {
            GolfBall golfBall = other.GetComponent<GolfBall>();
            if(golfBall != null)
            {
                // Stops a running Activate or DoResetBubble so they do not fight over bubble
                // scales and the global brightness, which is zeroed here.
                StopAllCoroutines();
                Shader.SetGlobalFloat("_BrightShaderBubbleStrength", 0f);
                Bubbles.ForEach((ShaderBubble bubble) => 
                {
                    bubble.IsBright = false;
                });                
                if(Path != null)
                {
                    Path.enabled = false;
                    // The ball is only stopped if the path has moved away from its start.
                    if(StopBallOnActivate && !Path.IsAtStart())
                    {
                        golfBall.RigidBody.velocity = Vector3.zero;
                    }
                }
                if(Rotator != null)
                {
                    Rotator.enabled = false;
                }
                StartCoroutine(Activate());
            }
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if(_ballInside)
        {
            if(GolfBall.IsSimulating)
            {
                return;
            }
            if(other.GetComponent<GolfBall>() != null)
            {
                _lastFrameInTrigger = Time.frameCount;
            }
        }
    }

    private IEnumerator Activate()
    {
        // The enlarged radius keeps the ball inside the trigger; Update restores it when stays
        // stop arriving.
        Collider.radius = _colliderRadius * 1.5f;
        _ballInside = true;
        _lastFrameInTrigger = Time.frameCount;
        _isBeingCollected = true;
        CollectFX.StartParticles();

        if(Rotator != null)
        {
            Rotator.enabled = true;
        }

        // Only the Y angle is compared to decide whether the rotator has moved.
        bool resetRotator = (Rotator != null && Rotator.transform.localEulerAngles.y != _startAngles.y);
        bool resetPath = (Path != null && !Path.IsAtStart());
        // When something must jump back to its start, the bubbles first shrink to zero over 0.2
        // seconds to hide the jump.
        if(resetRotator || resetPath)
        {
            GameTimer timer = new GameTimer(0.2f);
            while(!timer.Expired)
            {
                yield return null;
                
                for(int i = 0; i < Bubbles.Count; i++)
                {
                    ShaderBubble bubble = Bubbles[i];
                    // A stored scale of 2 at half the elapsed time gives 1.
                    float scaleRatio = (1 - timer.ElapsedFraction) * _bubbleScales[i];
                    Vector3 scale = new Vector3(scaleRatio, scaleRatio, scaleRatio);
                    bubble.transform.localScale = scale;
                }
            }
        }

        if(resetRotator)
        {
            Rotator.transform.localEulerAngles = _startAngles;
            Rotator.enabled = true;
        }
        // The path restarts and runs whenever one exists, even if it was already at its start.
        if(Path != null)
        {
            Path.Restart();
            Path.enabled = true;
        }

        TransformScripts.ForEach((MonoBehaviour script) =>
        {
            script.enabled = true;
        });

        // Created before the regrow, so in the reset branch 0.2 of its 0.5 seconds have passed
        // when the regrow ends.
        GameTimer brightTimer = new GameTimer(0.5f);
        if(resetRotator || resetPath)
        {
            Bubbles.ForEach((ShaderBubble bubble) => 
            {
                bubble.IsBright = true;
            });

            GameTimer timer = new GameTimer(0.2f);
            Shader.SetGlobalFloat("_BrightShaderBubbleStrength", 1f);
            while(!timer.Expired)
            {
                // Brightness maps the elapsed fraction from 0.25..1 onto 1..0: at 0.2 seconds the
                // fraction is 0.4, giving 0.8.
                yield return null;

                // subtract more from brightness strength than expansion
                Shader.SetGlobalFloat("_BrightShaderBubbleStrength", MathHelper.MapValueOntoRange(brightTimer.ElapsedFraction,
                    0.25f, 1, 1f, 0f));

                for(int i = 0; i < Bubbles.Count; i++)
                {
                    ShaderBubble bubble = Bubbles[i];
                    float scaleRatio = timer.ElapsedFraction * _bubbleScales[i];
                    Vector3 scale = new Vector3(scaleRatio, scaleRatio, scaleRatio);
                    bubble.transform.localScale = scale;
                }
            }

            // The remaining 0.3 seconds of the bright timer finish the fade.
            while(!brightTimer.Expired)
            {
                yield return null;
                Shader.SetGlobalFloat("_BrightShaderBubbleStrength", MathHelper.MapValueOntoRange(brightTimer.ElapsedFraction,
                    0.25f, 1, 1f, 0f));
            }

            Bubbles.ForEach((ShaderBubble bubble) => 
            {
                bubble.IsBright = false;
            });
        }
        else
        {
            // Nothing to reset, so the bubbles only flash without resizing.
            Bubbles.ForEach((ShaderBubble bubble) => 
            {
                bubble.IsBright = true;
            });
            while(!brightTimer.Expired)
            {
                // subtract more from brightness strength than expansion
                yield return null;
                Shader.SetGlobalFloat("_BrightShaderBubbleStrength", MathHelper.MapValueOntoRange(brightTimer.ElapsedFraction,
                    0.25f, 1, 1f, 0f));
            }
            Bubbles.ForEach((ShaderBubble bubble) => 
            {
                bubble.IsBright = false;
            });
        }
    }

    private void OnPathEnded()
    {
        StartCoroutine(DoResetBubble());
    }

    private IEnumerator DoResetBubble()
    {
        // Movers are halted so the bubbles shrink in place; Path is restarted but left disabled,
        // and the next activation enables it again.
        TransformScripts.ForEach((MonoBehaviour script) =>
        {
            script.enabled = false;
        });

        if(Path != null)
        {
            Path.enabled = false;
        }
        if(Rotator != null)
        {
            Rotator.enabled = false;
        }

        GameTimer timer = new GameTimer(ShrinkDurationAtEnd);
        while(!timer.Expired)
        {
            yield return null;

            // reset to normal size over time
            for(int i = 0; i < Bubbles.Count; i++)
            {
                ShaderBubble bubble = Bubbles[i];
                float scaleRatio = (1 - timer.ElapsedFraction) * _bubbleScales[i];
                Vector3 scale = new Vector3(scaleRatio, scaleRatio, scaleRatio);
                bubble.transform.localScale = scale;
            }
        }
        if(Path != null)
        {
            Path.Restart();
        }

        TransformScripts.ForEach((MonoBehaviour script) =>
        {
            script.enabled = true;
        });

        // wait for new position before re-expanding
        timer.Start(DelayBetweenRespawn);
        while(!timer.Expired)
        {
            yield return null;
        }

        // The same timer is reused for the 0.8-second regrow.
        timer.Start(0.8f);
        while(!timer.Expired)
        {
            yield return null;
            // restore sizes to normal
            for(int i = 0; i < Bubbles.Count; i++)
            {
                ShaderBubble bubble = Bubbles[i];
                float scaleRatio = timer.ElapsedFraction * _bubbleScales[i];
                Vector3 scale = new Vector3(scaleRatio, scaleRatio, scaleRatio);
                bubble.transform.localScale = scale;
            }
        }
    }

    /// <summary>
    /// Must be called every frame the switch is aimed at.
    /// </summary>
    public void RegisterAimingAt()
    {
        _isHitting = true;
    }

    /// <summary>
    /// Puts bubbles, path and rotator back to their Start state, with all movers disabled until the
    /// next activation.
    /// </summary>
    public void OnReset()
    {
        Collider.enabled = true;
        _isBeingCollected = false;
        Graphics.gameObject.SetActive(true);
        StopAllCoroutines();
        for(int i = 0; i < Bubbles.Count; i++)
        {
            ShaderBubble bubble = Bubbles[i]; 
            float scaleRatio = _bubbleScales[i];
            Vector3 scale = new Vector3(scaleRatio, scaleRatio, scaleRatio);
            bubble.transform.localScale = scale;
        }

        if(Path != null)
        {
            Path.Restart();
            Path.enabled = false;
        }
        if(Rotator != null)
        {
            Rotator.transform.localEulerAngles = _startAngles;
            Rotator.enabled = false;
        }

        TransformScripts.ForEach((MonoBehaviour script) =>
        {
            script.enabled = false;
        });
    }
}

/*
 * Makes an object drop to the ground after the golf ball enters its trigger, then restores it when
 * GameScene raises its map reset event. DoFall waits a random delay, raycasts down for the landing
 * height, moves the object down with growing speed each frame, then plays the impact effect and
 * hides the object. OnResetMap stops the coroutine and restores position, collider, renderer,
 * impact effect parent and active state.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;

// Object that tips over and falls when ball hits it.

public class FallWhenHit :  MonoBehaviour
{
    [SoundGroup]
    public string StartFallSound;

    [SoundGroup]
    public string HitGroundSound;

    public float    MaxFallDelay;

    public  Collider        Collider;
    public  MeshRenderer    Renderer;

    public  ParticleGroup   ImpactFX;

    bool    _isFalling;

    Vector3 _startPos;
    Vector3 _impactFXPos;

    public  float   GravityScalar = 0.5f;

    public bool     HideAtEnd = true;

    void Start()
    {
        GameScene.OnResetMap += OnResetMap;
        _startPos = transform.position;

        if (ImpactFX != null)
        {
            _impactFXPos = ImpactFX.transform.localPosition;
        }
    }

    void OnDestroy()
    {
        GameScene.OnResetMap -= OnResetMap;
    }

    void    OnTriggerEnter( Collider other )
    {
        // _isFalling stops a second trigger entry from starting another fall until the next map
        // reset.
        if (!_isFalling && other.gameObject.GetComponent<GolfBall>() != null)
        {
            StartCoroutine( DoFall() );
        }
    }

    IEnumerator DoFall()
    {
        _isFalling = true;

        // Delay is uniform between 0 and MaxFallDelay; a delay of 0 skips the wait.
        var waitTime  = Random.Range( 0f, MaxFallDelay );

        if (waitTime > 0f)
        {
            yield return new WaitForSeconds( waitTime );
        }
        
        MasterAudio.PlaySound3DAtTransformAndForget( StartFallSound, transform );

        RaycastHit hit;
        var layerMask = MiscHelper.GetLayerMask( "Floor" ) | MiscHelper.GetLayerMask( "Floor" ) | MiscHelper.GetLayerMask( "Default" ) | MiscHelper.GetLayerMask( "Water" );

        Collider.enabled = false;

        // If the raycast misses, the object still drops 20 units below where it started falling.
        var endPos  = transform.position;
        endPos.y    -= 20;

        bool hasHit = false;
        if (Physics.Raycast( transform.position, Vector3.down, out hit, 20f, layerMask ))
        {
            endPos.y    = hit.point.y;
            hasHit = true;
        }

        var speed = 0f;

        while (transform.position.y > endPos.y)
        {
            // Speed grows by |gravity.y| times GravityScalar each frame, not each second: with
            // gravity 9.81 and scalar 0.5, speed is 4.905 after one frame and 9.81 after two.
            speed += Mathf.Abs( Physics.gravity.y ) * GravityScalar;
            transform.position -= new Vector3( 0, speed * GameTime.DeltaTime, 0 );

            yield return null;
        }

        MasterAudio.PlaySound3DAtTransformAndForget( HitGroundSound, transform );

        // Only with a ground hit and an impact effect does the object stay active, with its
        // renderer hidden if HideAtEnd, so the effect can play; otherwise HideAtEnd deactivates
        // the whole object.
        if (hasHit && ImpactFX != null)
        {
            ImpactFX.transform.position = endPos;

            ImpactFX.StartParticles();

            Renderer.enabled = !HideAtEnd;
        }
        else if (HideAtEnd)
        {
            gameObject.SetActive( false );
        }
    }

    void OnResetMap()
    {
        transform.position  = _startPos;
        Collider.enabled    = true;
        Renderer.enabled    = true;

        StopAllCoroutines();

        _isFalling = false;

        if (ImpactFX != null)
        {
            ImpactFX.StopAllCoroutines();
            // Puts the impact effect back under this object after DoFall moved it to the landing
            // point.
            ImpactFX.transform.parent = transform;
        }

        gameObject.SetActive( true );
    }
}

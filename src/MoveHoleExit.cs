/*
 * Shows a spinning exit decal while the ball is inside a moving hole. Static enter and exit events
 * from PlayerMoveableObject start a fade-in or fade-out of the decal material's alpha, and Update
 * rotates the decal while it is marked visible. Start forces the alpha to zero so the decal begins
 * hidden.
 */
using System.Collections;
using System.Collections.Generic;
using LlockhamIndustries.Decals;
using UnityEngine;

public class MoveHoleExit : MonoBehaviour
{
    public ProjectionRenderer Projector;
    public Projector Decal;
    private Color _startColor;
    public float RotateSpeed = 360;
    public PlayerStart LaunchPoint;
    bool _visible;

    void Start()
    {
        // The fade-in target is white's alpha of 1.
        _startColor = Color.white;
        if(Decal != null)
        {
            var c = Decal.material.GetColor("_Color");
            c.a = 0;
            Decal.material.SetColor("_Color", c);
        }
        _visible = false;
        // Static events are removed in OnDestroy so a destroyed instance is not called.
        PlayerMoveableObject.OnBallEnteredMovingHole += OnBallInHole;
        PlayerMoveableObject.OnBallExitMovingHole += OnBallExitHole;
    }
    void OnDestroy()
    {
        PlayerMoveableObject.OnBallEnteredMovingHole -= OnBallInHole;
        PlayerMoveableObject.OnBallExitMovingHole -= OnBallExitHole;
    }

    void OnBallInHole()
    {
        if (Projector != null)
        {
            StartCoroutine(FadeIn());
        }
    }

    void OnBallExitHole()
    {
        if (Projector != null)
        {
            StartCoroutine(FadeOut());
        }
        
    }

    IEnumerator FadeOut()
    {
        var c = Decal.material.GetColor("_Color");
        while (c.a > 0)
        {
            yield return null;
            // Alpha moves by one unit per game-time second, so a full fade from 1 to 0 takes about
            // one second.
            c.a = Mathf.MoveTowards(c.a, 0, TimeHelper.GameTime.DeltaTime);
            Decal.material.SetColor("_Color", c);
        }
        // Rotation continues until the fade-out has fully finished.
        _visible = false;
    }

    IEnumerator FadeIn()
    {
        // Visible is set before fading so the decal spins while it fades in.
        _visible = true;
        var c = Decal.material.GetColor("_Color");
        while (c.a < _startColor.a)
        {
            yield return null;
            c.a = Mathf.MoveTowards(c.a, _startColor.a, TimeHelper.GameTime.DeltaTime);
            Decal.material.SetColor("_Color", c);
        }
    }

    void Update()
    {
        if (_visible)
        {
            // Spins around Y at RotateSpeed degrees per second, 360 by default, using Unity's
            // frame delta rather than game time.
            Decal.transform.localEulerAngles += new Vector3(0, RotateSpeed * Time.deltaTime, 0);
        }
    }
}

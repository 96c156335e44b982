/*
 * Drives a terrain prop's reactions: impact and bounce particles, a shockwave wobble, a looping
 * hint shake while a star flag is unset, and a one-shot hit callback. Every animation coroutine
 * resets MainMesh to the rotation and local position cached in Awake before rotating it around Pos
 * each frame, so rotations never pile up. Most entry points call StopAllCoroutines first, so a new
 * animation replaces a running one. Props with CanWobble and a MainMesh are listed in the static
 * WobbleProps.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Peltelix.Core;

public class TerrainProp : MonoBehaviour {
    public TerrainBlock Block;
    public ParticleSystem ImpactFx = null;
    public ParticleSystem BounceFx = null;
    public bool RepositionBounceFx = true;
    public MeshFilter MainMesh = null;
    public float PassTroughEnergyLossScalar = 1f;
    public int PropIndexInCategory = -1;
    public int PropIDInWorld = -1;
    public bool CanWobble = false;
    public Vector3 Pos;
    public float MaxWobbleDegrees = 10f;
    /// <summary>
    /// Shared across all props. Entries are added in Awake only when MainMesh is set, and removed
    /// in OnDestroy whenever CanWobble is true; List.Remove does nothing if the prop is absent.
    /// </summary>
    public static List<TerrainProp> WobbleProps = new List<TerrainProp>();
    /// <summary>
    /// Rest pose of MainMesh. Every animation restores it before applying its frame's rotation.
    /// </summary>
    private Quaternion _originalRot;
    private Vector3 _offset;

    public StateFlagRef StarFlag;
    public Transform StarSpawnTransform;
    public float SecretShakeDegrees = 0.7f;
    public float SecretShakeWaitTime = 5f;
    public float SecretShakeShakeTime = 1f;
    public int SecretShakeNumShakes = 3;

    public bool BallCanRestOn = true;

    private Action<TerrainProp> _onTreeHit = null;

    void Awake()
    {
        if(MainMesh != null)
        {
            if(CanWobble)
            {
                WobbleProps.Add(this);
            }
            _originalRot = MainMesh.transform.rotation;
            _offset = MainMesh.transform.localPosition;
        }
        // Pos is cached once and is the pivot for every rotation and the shockwave direction, so
        // moving the prop afterwards does not update it.
        Pos = transform.position;

        // The hint shake only starts while the star has not been collected and there is somewhere
        // to spawn it and something to shake.
        if (StarFlag.IsValid && !StarFlag.IsSet && StarSpawnTransform != null && MainMesh != null)
        {
            StartCoroutine(DoSecretShake());
        }
    }

    void OnDestroy()
    {
        if(CanWobble)
        {
            WobbleProps.Remove(this);
        }
    }
    public void Start()
    {
        // -1 marks an unassigned world ID.
        if(PropIDInWorld == -1)
        {
            PropIDInWorld = TerrainHelper.FindFirstUnusedInWorldIndex();
        }

        // While any shader bubble exists, renderers whose bounds are not inside a bubble get
        // replacement materials; null material slots stay null.
        if (ShaderBubble.NumBubbles > 0)
        {
            Renderer[] rendToTest = GetComponentsInChildren<Renderer>();
            for (int j = 0; j < rendToTest.Length; ++j)
            {
                Renderer renderer = rendToTest[j];
                if (!ShaderBubble.AreBoundsInsideBubble(renderer.bounds))
                {
                    Material[] replacementMats = new Material[renderer.sharedMaterials.Length];
                    for (int i = 0; i < renderer.sharedMaterials.Length; ++i)
                    {
                        Material replacement = renderer.sharedMaterials[i] != null ? ShaderBubble.GetOverrideBubbleMaterialReplacement(renderer.sharedMaterials[i]) : null;
                        replacementMats[i] = replacement;
                    }
                    renderer.sharedMaterials = replacementMats;
                }
            }
        }
    }

    void RegisterHit()
    {
        // The first hit on an unset star flag sets it, spawns the star and stops the hint shake.
        // Otherwise a pending callback is cleared before it runs, so it fires at most once per
        // DoShake, even if it causes another hit.
        if (StarFlag.IsValid && !StarFlag.IsSet)
        {
            StarFlag.SetBool(true);
            GameScene.Instance.SpawnStar(StarSpawnTransform.position);
            StopAllCoroutines();
        }
        else if (_onTreeHit != null)
        {
            Action<TerrainProp> temp = _onTreeHit;
            _onTreeHit = null;
            StopAllCoroutines();
            temp(this);
        }
    }

    public void PlayImpact(Vector3 pos, Vector3 velocity)
    {
        if(ImpactFx != null)
        {
            // Points the effect along the travel direction.
            ImpactFx.transform.forward = velocity.normalized;
            ImpactFx.transform.position = pos;
            ImpactFx.Play();
        }

        RegisterHit();
    }

    public void PlayBounce(Vector3 pos, Vector3 velocity)
    {
        if(BounceFx != null)
        {
            if(RepositionBounceFx)
            {
                BounceFx.transform.forward = velocity.normalized;
                BounceFx.transform.position = pos;
            }

            BounceFx.Play();
        }

        RegisterHit();
    }

    public void ApplyShockwave(Vector3 sourcePos, float strength)
    {
        // Only the horizontal direction from the source to the prop is used.
        Vector3 dir = Pos - sourcePos;
        dir.y = 0f;
        StopAllCoroutines();
        StartCoroutine(DoWobble(dir.normalized, strength));
    }

    /// <summary>
    /// Runs three phases of equal length, 0.3 * Lerp(0.5, 1, strength) seconds each: tilt up to the
    /// peak, oscillate near the peak, then ease back to rest. With strength 1 and MaxWobbleDegrees
    /// 10, each phase lasts 0.3 s and the peak is 10 degrees. Mathf.Lerp clamps the duration
    /// factor, but the angle scales with strength unclamped.
    /// </summary>
    private IEnumerator DoWobble(Vector3 forceDir, float strength)
    {
        Transform graphics = MainMesh.transform;
        // The axis is horizontal and perpendicular to the push, so the mesh tilts in the vertical
        // plane that contains the push direction.
        Vector3 axis = Vector3.Cross(-forceDir, Vector3.up);

        float timerScalar = Mathf.Lerp(0.5f, 1f, strength);
        GameTimer timer = new GameTimer(0.3f * timerScalar);
        float wobble = MaxWobbleDegrees * strength;
        while(!timer.Expired)
        {
            // RotateAround changes both rotation and position cumulatively, so the pose is reset
            // first and only the current frame's angle is applied.
            graphics.rotation = _originalRot;
            graphics.localPosition = _offset;
            graphics.RotateAround(Pos, axis, wobble * timer.ElapsedFraction);
            yield return null;
        }

        float lastWobble = wobble;
        timer.Start(0.3f * timerScalar);
        while (!timer.Expired)
        {
            graphics.rotation = _originalRot;
            graphics.localPosition = _offset;

            float currentWobble = Mathf.Cos(timer.Elapsed * 60f);
            // The cosine, passed through MapValueOntoRange from -1..1 to 0.75..1, scales the peak
            // each frame.
            lastWobble = wobble * MathHelper.MapValueOntoRange(currentWobble, -1f, 1f, 0.75f, 1f);

            graphics.RotateAround(Pos, axis, lastWobble);
            yield return null;
        }


        timer.Start(0.3f * timerScalar);
        while (!timer.Expired)
        {
            graphics.rotation = _originalRot;
            graphics.localPosition = _offset;
            // Easing starts from the last oscillation angle, so the return to rest has no jump.
            graphics.RotateAround(Pos, axis, Mathf.Lerp(lastWobble, 0f, timer.ElapsedFraction));
            yield return null;
        }

        graphics.localPosition = _offset;
        graphics.rotation = _originalRot;
    }
    /// <summary>
    /// Stores the callback and restarts the looping hint shake; the callback runs on the next hit
    /// registered through RegisterHit.
    /// </summary>
    public void DoShake(Action<TerrainProp> onTreeHit)
    {
        _onTreeHit = onTreeHit;
        StopAllCoroutines();
        StartCoroutine(DoSecretShake());
    }

    private IEnumerator DoSecretShake()
    {
        Transform graphics = MainMesh.transform;
        // Cross(right, up) is the world forward axis, so the shake rocks side to side about Z.
        Vector3 axis = Vector3.Cross(Vector3.right, Vector3.up);

        // Loops until StopAllCoroutines runs or the prop is destroyed: wait SecretShakeWaitTime,
        // then shake for SecretShakeShakeTime.
        while (true)
        {
            GameTimer timer = new GameTimer(SecretShakeWaitTime);
            while (!timer.Expired)
            {
                yield return null;
            }

            timer.Start(SecretShakeShakeTime);
            float wobble = SecretShakeDegrees;
            // Makes the sine complete SecretShakeNumShakes full cycles as ElapsedFraction goes
            // from 0 to 1; with 3 shakes the angle swings 3 times and ends near zero.
            float scalar = Mathf.PI * 2 * SecretShakeNumShakes;
            while (!timer.Expired)
            {
                graphics.rotation = _originalRot;
                graphics.localPosition = _offset;
                graphics.RotateAround(Pos, axis, wobble * Mathf.Sin(timer.ElapsedFraction * scalar));
                yield return null;
            }

            graphics.localPosition = _offset;
            graphics.rotation = _originalRot;
        }
    }

    /// <summary>
    /// Unlike the other entry points, this does not stop running coroutines, so it can run
    /// alongside another animation that also resets the pose each frame.
    /// </summary>
    public void DoImpactShake(float duration, float degrees, int numShakes)
    {
        StartCoroutine(UpdateImpactShake(duration, degrees, numShakes));
    }

    private IEnumerator UpdateImpactShake(float duration, float degrees, int numShakes)
    {
        Transform graphics = MainMesh.transform;
        Vector3 axis = Vector3.Cross(Vector3.right, Vector3.up);


        GameTimer timer = new GameTimer(duration);

        float wobble = degrees;
        float scalar = Mathf.PI * 2 * numShakes;
        while (!timer.Expired)
        {
            graphics.rotation = _originalRot;
            graphics.localPosition = _offset;
            graphics.RotateAround(Pos, axis, wobble * Mathf.Sin(timer.ElapsedFraction * scalar));
            yield return null;
        }

        graphics.localPosition = _offset;
        graphics.rotation = _originalRot;
    }
}

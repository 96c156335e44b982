/*
 * Runs a collectible gem that wobbles and spins in place, highlights while aimed at, and plays a
 * collect sequence when a golf ball touches it. Unless IsTronBubbleSequence is set, Start decides
 * from the state flag and the current hole whether the gem appears at all. Collecting sets the
 * flag and raises OnCollected; outside that sequence it also raises OnGotGem and starts a camera
 * focus. Reset undoes a collection for objects that were only deactivated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Peltelix.Core;
using UnityEngine;
using Random = UnityEngine.Random;

public class SpecialCollectible : MonoBehaviour, IChallengeObject, IAimable
{
    public static Action<SpecialCollectible> OnCollected;
    public static Action OnGotGem;

    public List<GameObject> ObjectsToActivateWhileActive = new List<GameObject>();

    public float StartCollectSpinSpeed = 360;
    public float EndCollectSpinSpeed = 1000;

    public float CollectAnimDuration = 2;
    public float CollectTimeout = 2;
    public float WobbleHeightOffset = 0.5f;
    public float WobbleHeightSpeed = 0.5f;
    public float SpinSpeed = 200;
    public float DefaultScale = 1.123753f;
    public float AimingScale = 1.5f;
    public float AimingScalePulseRate = 1f;

    public ParticleGroup CollectFX;
    public bool IsCollectible;
    public float CollectMoveUpDistance;
    public float CollectScale;

    public Collider Collider;
    public Transform Graphics;

    private bool _isBeingCollected;

    public StateFlagRef Flag;


    public bool IsTronBubbleSequence;


    [NonSerialized]
    private bool _inOverworld;
    public ParticleGroup EnterLevelFX;

    [NonSerialized]
    private bool _isHitting;
    [NonSerialized]
    private bool _wasAiming;
    public Color NormalColor;
    [ColorUsage(true, true)]
    public Color NormalEmissiveColor;
    public Color AimingColor;
    [ColorUsage(true, true)]
    public Color AimingEmissiveColor;
    [ColorUsage(true, true)]
    public Color JustAimedEmissiveColor;
    public Renderer Renderer;

    public CutCamera FocusCamera;
    
    
    // Cleans up possibility that the star will not be deactivated
    private void OnEnable()
    {
        ObjectsToActivateWhileActive.ForEach((obj) =>
        {
            if (obj != null)
            {
                obj.SetActive(true);
            }
        });
    }
    private void OnDisable()
    {
        ObjectsToActivateWhileActive.ForEach((obj) =>
        {
            if (obj != null)
            {
                obj.SetActive(false);
            }
        });
    }

    private void Start()
    {
        if (_inOverworld)
        {
            Collider.enabled = false;
            return;
        }

        _graphicsPos = Graphics.localPosition;
        
        if (!IsTronBubbleSequence)
        {
            // A hole with exactly one collectible flag lends it to a collectible whose own flag is
            // not valid.
            if (GameScene.CurrentHole != null && GameScene.CurrentHole.CollectibleFlags.Count == 1 && !Flag.IsValid)
            {
                Flag = GameScene.CurrentHole.CollectibleFlags[0];
            }
            
            if (Flag.IsSet && !GameData.ChallengesAlwaysRespawn)
            {
                gameObject.SetActive(false);
                return;
            }

            if (GameScene.CurrentHole == null || GameScene.CurrentHole.HoleThatUnlocksCollectibles == null)
            {
                // This collectible is useless
                gameObject.SetActive(false);
                return;
            }


            // Unlike the checks above, this does not return, so a hidden collectible still has its
            // material and collider set up below.
            if (!GameScene.CurrentHole.HoleThatUnlocksCollectibles.Completed)
            {
                gameObject.SetActive(false);
            }
        }
        
        // Break material ref so this can individually fade
        Renderer.material = Renderer.material;
        
        // Non-collectible instances run the collect sequence at once.
        if (!IsCollectible)
        {
            StartCoroutine(UpdateCollectAnim());
        }
        Collider.enabled = IsCollectible;
    }

    private void Update()
    {
        if (!_isBeingCollected)
        {
            Graphics.localPosition = Graphics.localPosition.SetY(Mathf.Sin(WobbleHeightSpeed * TimeHelper.GameTime.CurrentTime) * WobbleHeightOffset);
            Graphics.localEulerAngles += new Vector3(0, TimeHelper.GameTime.DeltaTime * SpinSpeed, 0);
        }

        Color targetColor = NormalColor;
        Color targetESpecColor = NormalEmissiveColor;
        float scale = DefaultScale;

        bool startJustAimed = false;
        // _isHitting is cleared after each use, so the aim highlight lasts only while
        // RegisterAimingAt keeps being called every frame, and _wasAiming makes the first aimed
        // frame flash JustAimedEmissiveColor.
        if (_isHitting)
        {
            targetColor = AimingColor;
            targetESpecColor = AimingEmissiveColor;
            if (!_wasAiming)
            {
                startJustAimed = true;
            }
            // The sine in -1..1 is mapped onto 1..AimingScale; with AimingScalePulseRate 1, one
            // pulse takes 2 seconds.
            scale = MathHelper.MapValueOntoRange(Mathf.Sin(Time.time * Mathf.PI *AimingScalePulseRate), -1, 1, 1, AimingScale);
            _wasAiming = true;
            _isHitting = false;
        }
        else
        {
            _wasAiming = false;
        }

        Color col = Renderer.sharedMaterial.GetColor("_BaseColor");
        // The renderer holds its own material instance from Start, so these sharedMaterial writes
        // colour only this collectible, easing at 5 per second for the base colour and 10 for
        // emission.
        Renderer.sharedMaterial.SetColor("_BaseColor", MathHelper.ColorMoveTowards(col, targetColor, Time.deltaTime * 5));

        col = Renderer.sharedMaterial.GetColor("_EmissiveColor");
        if (startJustAimed)
        {
            Renderer.sharedMaterial.SetColor("_EmissiveColor", JustAimedEmissiveColor);
        }
        else
        {
            Renderer.sharedMaterial.SetColor("_EmissiveColor", MathHelper.ColorMoveTowards(col, targetESpecColor, Time.deltaTime * 10));
        }

        Vector3 scaleV = new Vector3(scale, scale, scale);
        // The pulse scale goes on the renderer's transform, separate from the wobbling Graphics
        // transform.
        Renderer.transform.localScale = Vector3.MoveTowards(Renderer.transform.localScale, scaleV, Time.deltaTime * 3);
    }

    IEnumerator UpdateCollectAnim()
    {
        // These lines run as soon as StartCoroutine is called, before the first yield, so the
        // collider is off before another trigger can start a second sequence.
        Collider.enabled = false;
        _isBeingCollected = true;

        GameTimer timer = new GameTimer(CollectAnimDuration);
        CollectFX.StartParticles();
        Graphics.gameObject.SetActive(false);

        if (Flag.IsValid)
        {
            Flag.SetBool(true, true);
        }

        OnCollected?.Invoke(this);
        if (!IsTronBubbleSequence)
        {
            OnGotGem?.Invoke();

            // Focus
            PlayerCamera.Instance.DoLookAtAnimation(FocusCamera, FocusCamera.BlendInDuration, FocusCamera.RestDuration, FocusCamera.BlendOutDuration, false, false);
        }

        // Restarting the timer means the wait below lasts CollectTimeout.
        timer.Start(CollectTimeout);
        while (!timer.Expired)
        {
            // Graphics stays parked far away until the timeout ends, and Reset restores the saved
            // position.
            Graphics.localPosition = new Vector3(9999, 9999, 9999);
            yield return null;
        }

        // A sequence object is only deactivated, so Reset can bring it back; all others are
        // destroyed.
        if (IsTronBubbleSequence)
        {
            gameObject.SetActive(false);
        }
        else
        {
            Destroy(gameObject);
        }
    }


    private void OnTriggerEnter(Collider other)
    {
        if (GolfBall.IsSimulating)
            return;

        if (other.GetComponent<GolfBall>() != null)
        {
            StartCoroutine(UpdateCollectAnim());
        }
    }

    public bool HasCompletedChallenge()
    {
        // This is true from the moment the collect sequence starts, not when it finishes.
        return _isBeingCollected;
    }

    public void StartChallenge(StateFlagRef flag, int duration)
    {
        Flag = flag;
    }

    public void SetTargetHole(GolfHole hole, float growDelay = 0)
    {
    }

    public void RevealInOverworld(MapNode node, bool doAnim)
    {
        gameObject.SetActive(true);
        transform.localScale = Vector3.one;
        _inOverworld = true;

        if (doAnim)
        {
            Graphics.gameObject.SetActive(false);
            EnterLevelFX.StartParticles();
        }
    }


    public void RegisterAimingAt()
    {
        _isHitting = true;
    }

    Vector3 _graphicsPos;
    public void Reset()
    {
        // Stopping coroutines first cancels any collect sequence in progress before state is
        // restored.
        StopAllCoroutines();
        gameObject.SetActive(true);
        Collider.enabled = true;
        _isBeingCollected = false;
        Graphics.gameObject.SetActive(true);
        Graphics.localPosition = _graphicsPos;
    }
}

/*
 * A collectible orb for a timed multi-collect trigger. The owner calls Init and then Show to arm
 * it. A ball entering the trigger records the collection time, plays a sound, reports to the owner
 * and plays collect particles before the orb deactivates. The owner can also dismiss it with a
 * vanish effect. A separate aim highlight lights up on frames in which RegisterAimingAt has been
 * called.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;

public class MultiCollectOrb : MonoBehaviour, IAimable
{
    private TimedMultiCollectTrigger _owner;
    [SoundGroup]
    public string CollectSound = "SFX_CollectOrb";
    public ParticleSystem MainFX;
    public ParticleSystem ChildFX;
    public ParticleSystem VanishFX;
    public Light DarkModeLight;

    bool _isHitting;
    bool _wasAimingAt;
    public ParticleSystem AimingAtFX;
    private Color _aimingParticleColor;

    /// <summary>
    /// -1 means not yet collected; any other value is the Time.time of collection.
    /// </summary>
    public float CollectionTime { get; private set; }

    public void Init(TimedMultiCollectTrigger owner)
    {
        // Resets the collected state so the orb can be collected again.
        CollectionTime = -1;
        this._owner = owner;
    }

    void OnDisable()
    {
        // Leaves child effects off, so the next activation starts with only the main effect.
        ChildFX.gameObject.SetActive(false);
        VanishFX.gameObject.SetActive(false);
    }

    public void Show(float duration)
    {
        CollectionTime = -1;
        gameObject.SetActive(true);

        MainFX.gameObject.SetActive(true);
        ChildFX.gameObject.SetActive(false);
        VanishFX.gameObject.SetActive(false);
        StopAllCoroutines();
        if (DarkModeLight)
        {
            // The light is on only in dark worlds.
            DarkModeLight.enabled = GameScene.IsDarkWorld;
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        // A simulated ball is ignored unless the collect effect is already playing.
        if (GolfBall.IsSimulating && ChildFX.isPlaying == false)
        {
            return;
        }

        // Each orb is collected at most once until Show or Init resets it.
        if (CollectionTime != -1)
        {
            return;
        }
        GolfBall ball = other.GetComponent<GolfBall>();
        if (ball != null)
        {
            CollectionTime = Time.time;
            MasterAudio.PlaySoundAndForget(CollectSound);
            _owner.OrbCollected(this, ball);

            // Coroutines only run on active objects, so the effect is skipped if the owner
            // deactivated the orb during OrbCollected.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(DoCollectFX());
            }
        }
    }

    IEnumerator DoCollectFX()
    {
        MainFX.Stop();
        ChildFX.gameObject.SetActive(true);
        ChildFX.Play();
        // Waits one frame, then until the particles finish, before hiding the orb.
        yield return null;
        while (ChildFX.IsAlive())
        {
            yield return null;
        }

        gameObject.SetActive(false);
    }

    public void StartVanish()
    {
        if (gameObject.activeSelf)
        {
            StartCoroutine(DoVanishFX());
        }
    }

    IEnumerator DoVanishFX()
    {
        MainFX.Stop();
        VanishFX.gameObject.SetActive(true);
        VanishFX.Play();
        yield return null;
        while (VanishFX.IsAlive())
        {
            yield return null;
        }

        gameObject.SetActive(false);
    }

    public void SetVisible(bool visible)
    {
        MainFX.gameObject.SetActive(visible);
    }

    public void RegisterAimingAt()
    {
        // Must be called every frame the orb is aimed at, since Update clears the flag each frame.
        _isHitting = true;
    }


    void Update()
    {
        bool active = MainFX.gameObject.activeSelf;
        // The highlight starts only while the main effect is shown, and only on the first aimed
        // frame.
        if (_isHitting && active)
        {
            if (_wasAimingAt == false)
            {
                AimingAtFX.gameObject.SetActive(true);
                AimingAtFX.Play();
                _wasAimingAt = true;
            }
        }
        else
        {
            if (_wasAimingAt)
            {
                _wasAimingAt = false;
                AimingAtFX.Stop();
                // The highlight object is deactivated only when the main effect is hidden;
                // otherwise its particles just stop.
                if (active == false)
                {
                    AimingAtFX.gameObject.SetActive(false);
                }
            }
        }

        _isHitting = false;
    }
}

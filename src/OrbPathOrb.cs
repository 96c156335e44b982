/*
 * An orb on a path-collection trigger. Show reactivates it with its collect and vanish effects
 * hidden. A real ball entering the trigger records the game time, reports to the owner and plays a
 * sound, then the collect particles run before the orb deactivates. StartVanish plays a separate
 * dismissal effect before hiding it the same way.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;

public class OrbPathOrb : MonoBehaviour
{
    private OrbPathTrigger _owner;
    public ParticleSystem MainFX;
    public ParticleSystem ChildFX;
    public ParticleSystem VanishFX;
    [SoundGroup]
    public string CollectSound = "SFX_OrbPathCollect";

    public float CollectionTime { get; private set; }

    public void Init(OrbPathTrigger owner)
    {
        this._owner = owner;
    }

    void OnDisable()
    {
        // Child effects are switched off so they are hidden when the orb is shown again.
        ChildFX.gameObject.SetActive(false);
        VanishFX.gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
        ChildFX.gameObject.SetActive(false);
        VanishFX.gameObject.SetActive(false);
        StopAllCoroutines();
    }

    public void OnTriggerEnter(Collider other)
    {
        // Simulated balls never collect the orb.
        if (GolfBall.IsSimulating)
        {
            return;
        }
        GolfBall ball = other.GetComponent<GolfBall>();
        if (ball != null)
        {
            CollectionTime = TimeHelper.GameTime.CurrentTime; //game ball uses game time for triggers
            // The owner is told before the sound and effect start.
            _owner.OrbCollected(this, ball);
            MasterAudio.PlaySoundAndForget(CollectSound);

            // StartCoroutine needs an active object, so the effect is skipped if the orb was
            // deactivated during OrbCollected.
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
        // Waits one frame, then until the collect particles finish, then hides the orb.
        yield return null;
        while (ChildFX.IsAlive())
        {
            yield return null;
        }

        gameObject.SetActive(false);
    }

    public void StartVanish()
    {
        // Only starts the vanish when the orb is active in the hierarchy, since coroutines cannot
        // run otherwise.
        if (gameObject.activeInHierarchy)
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
}

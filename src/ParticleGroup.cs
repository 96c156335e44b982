/*
 * Drives a set of particle systems through a start, a timed stop and a fade-out. Playback begins
 * from OnEnable when AutoPlay is set, or from StartParticles, after a random delay between
 * PlayDelayMin and PlayDelayMax; emission is then enabled, OnPlay runs and a stop is scheduled
 * Duration seconds later. TimeEvents fire as their Lifetime passes, both during emission and while
 * stopped particles die out. When no system is alive, the group restarts if Loop is set, or else
 * invokes OnFinishedEvent and is destroyed or deactivated, with the shared flags and _stopRequest
 * letting newer calls cancel older coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class ParticleGroup : GameObjectExt
{
    public ParticleSystem[] Particles = new ParticleSystem[0];
    /// <summary>
    /// Callbacks keyed by seconds since emission began; each fires once per cycle when elapsed time
    /// first reaches its Lifetime.
    /// </summary>
    public List<TimeEvent> TimeEvents = new List<TimeEvent>();

    [Serializable]
    public class TimeEvent
    {
        public float Lifetime;
        public UnityEvent Event;
    }

    public UnityEvent OnFinishedEvent;

    public bool AutoPlay;
    public float PlayDelayMin;
    public float PlayDelayMax;
    public bool Loop;

    public bool KillAtEnd; // kills the PFX gameobject when ended and not looping

    public bool PlayWhenStarted = true;
    private bool _wantsStopped = true;
    private bool _wantsActive;
    /// <summary>
    /// Bumped by every timed stop; a StopParticlesDelayed coroutine holding an older value gives
    /// up, so only the latest timed stop takes effect.
    /// </summary>
    private int _stopRequest;
    public bool CanRotate = true;
    /// <summary>
    /// Seconds of emission before the automatic stop, unless StopParticlesAfterTime gets a positive
    /// override.
    /// </summary>
    public float Duration;

    [DarkTonic.MasterAudio.SoundGroup]
    public string Sound;
    public bool PlaySoundWithoutDelay;

    private void OnEnable()
    {
        if (AutoPlay)
            StartCoroutine(StartParticlesDelayed(UnityEngine.Random.Range(PlayDelayMin, PlayDelayMax)));
    }

    private IEnumerator StartParticlesDelayed(float duration)
    {
        this._wantsActive = true;
        this._wantsStopped = false;

        if (PlaySoundWithoutDelay && !string.IsNullOrEmpty(Sound))
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget(Sound, transform);

        if (duration > 0)
        {
            var timer = new GameTimer(duration);
            // StopParticlesAfterTime called during the delay sets _wantsStopped and cuts this wait
            // short.
            while (!this._wantsStopped && !timer.Expired)
                yield return null;
        }

        if (!this._wantsStopped && this._wantsActive)
        {
            if (!PlaySoundWithoutDelay && !string.IsNullOrEmpty(Sound))
                DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget(Sound, transform);

            for (var i = 0; i < this.Particles.Length; ++i)
            {
                var e = this.Particles[i].emission;
                e.enabled = true;

                if (PlayWhenStarted)
                    this.Particles[i].Play();
            }

            OnPlay();

            // Every successful start schedules its own stop, so emission lasts Duration seconds.
            StopParticlesAfterTime();
        }
        else
        {
            StopParticles(0.0f);
        }
    }

    public virtual void OnPlay()
    {
    }

    public void StartParticles()
	{
        this._wantsActive = true;
        this._wantsStopped = false;
        gameObject.SetActive(true);
        StartCoroutine(StartParticlesDelayed(UnityEngine.Random.Range(PlayDelayMin, PlayDelayMax)));
    }

    private void PlayLifeTimeEvents(float prevTime, float currentTime)
	{
        for (var i = 0; i < TimeEvents.Count; ++i)
        {
            var ev = TimeEvents[i];
            // The window is (prevTime, currentTime], so an event on a frame boundary fires exactly
            // once: with frames at 0.2 and 0.25, an event at 0.25 fires on the second frame only.
            // An event with Lifetime 0 or less never fires.
            if (ev.Lifetime > prevTime && ev.Lifetime <= currentTime)
                ev.Event.Invoke();
        }
	}

    public void StopParticlesAfterTime(float durationOverride = 0.0f)
    {
        this._wantsStopped = true;
        ++this._stopRequest;
        StartGameCoroutine(StopParticlesDelayed(durationOverride > 0.0f ? durationOverride : Duration));
    }

    private IEnumerator StopParticlesDelayed(float duration)
    {
        var prevTime = 0.0f;
        var timeSinceStart = 0.0f;
        var timer = new GameTimer(duration);
        var request = this._stopRequest;
        // The loop ends early if StartParticles clears _wantsStopped, which cancels this timed
        // stop. A newer timed stop also replaces this one.
        while (this._wantsStopped && request == this._stopRequest && !timer.Expired)
        {
            yield return null;

            // Find all the events that have been exceeded
            timeSinceStart = timer.Elapsed;
            PlayLifeTimeEvents(prevTime, timeSinceStart);

            prevTime = timeSinceStart;
        }

        // Only the latest stop request that no restart has cancelled goes ahead; clearing
        // _wantsStopped marks it as handled.
        if (this._wantsStopped && request == this._stopRequest)
        {
            this._wantsStopped = false;
            StopParticles(timeSinceStart);
        }
    }

    public void StopParticles(float timeSinceStart)
    {        
        // Ignores repeated stops and inactive objects, which cannot start the fade-out coroutine.
        if (this._wantsActive && this.gameObject.activeSelf)
        {
            this._wantsActive = false;
            
            for (var i = 0; i < this.Particles.Length; ++i)
            {
                var e = this.Particles[i].emission;
                e.enabled = false;

                this.Particles[i].Stop();
            }

            if (this.gameObject.activeSelf)
                StartGameCoroutine(UpdateStoppedParticles(timeSinceStart));
        }
    }

    private IEnumerator UpdateStoppedParticles(float timeSinceStart)
    {
        var prevTime = timeSinceStart;
        // Runs until every system has died out or a restart sets _wantsActive again.
        while (!this._wantsActive)
        {
            var done = true;
            for (var i = 0; i < Particles.Length; ++i)
            {
                if (Particles[i].IsAlive())
                {
                    done = false;
                    break;
                }
            }

            if (done)
            {
                if (Loop)
                {
                    break;
                }

                OnFinishedEvent.Invoke();

                if (this.KillAtEnd)
                {
                    _wantsActive = false;
                    Destroy(gameObject);

                    yield break;
                }

                gameObject.SetActive(false);
                break;
            }
            else
            {
                // Continues the timeline from where the timed stop left off, so events placed
                // after Duration fire during the fade-out.
                timeSinceStart += Time.deltaTime;

                PlayLifeTimeEvents(prevTime, timeSinceStart);
                prevTime = timeSinceStart;
            }
            
            yield return null;

        }

        // Skipped when something restarted the group during the fade-out, so looping does not
        // begin a second playback.
        if (!this._wantsActive && Loop)
        {
            StartCoroutine(StartParticlesDelayed(UnityEngine.Random.Range(PlayDelayMin, PlayDelayMax)));
        }
    }
}

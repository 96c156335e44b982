/*
 * Rotates SpinTarget about SpinAxis in alternating idle and spinning phases of random length. In
 * each spinning phase it accelerates toward a random speed, then slows to zero in the idle phase.
 * Above MinSpeedForLoopSound it keeps a looping sound playing; below it, the loop is stopped and a
 * creak plays each time the accumulated turn passes DegreesTurnedForCreak.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class Windmill : MonoBehaviour
{
    private bool _isSpinning = false;
    private float _timeInSpinPhase = 0;
    private float _spinPhaseDuration = 0;
    private float _spinSpeed = 0;

    public Transform SpinTarget;
    private float _spinSpeedTarget = 0;

    public float AccelRate = 50;
    public float DecelRate = 30;

    public float MinSpinAngleSpeed = 50;
    public float MaxSpinAngleSpeed = 100;

    public float MinDelay = 5;
    public float MaxDelay = 20;

    public float MinSpinDuration = 3;
    public float MaxSpinDuration = 10;

    public Vector3 SpinAxis = new Vector3(1, 0, 0);

    private void OnEnable()
    {
        // _isSpinning starts false, so the first phase is an idle delay between MinDelay and
        // MaxDelay.
        CalculateSpinPhaseDuration();
    }

    private void OnDestroy()
    {
        if(_loopSound != null && _loopSound.IsPlaying)
        {
            _loopSound.Stop();
            _loopSound = null;
        }
    }

    private void CalculateSpinPhaseDuration()
    {
        _spinPhaseDuration = _isSpinning ? Random.Range(MinSpinDuration, MaxSpinDuration) : Random.Range(MinDelay, MaxDelay);
    }

    [SoundGroupAttribute]
    public string CreakSound;
    [SoundGroupAttribute]
    public string SpinLoopSound;

    public float DegreesTurnedForCreak = 180;
    private float _degreesSinceLastSound = 0;

    public float MinSpeedForLoopSound = 90;
    private SoundGroupVariation _loopSound;

    private void Update()
    {
        _timeInSpinPhase += Time.deltaTime;

        // When a phase runs out the state flips and a new length is drawn for the new state.
        if(_timeInSpinPhase > _spinPhaseDuration)
        {
            _isSpinning = !_isSpinning;
            _timeInSpinPhase = 0;
            CalculateSpinPhaseDuration();

            if(_isSpinning)
            {
                // A new target speed is drawn only on entering a spinning phase.
                _spinSpeedTarget = Random.Range(MinSpinAngleSpeed, MaxSpinAngleSpeed);
            }
        }

        if(_isSpinning)
        {
            // Speed changes by at most AccelRate degrees per second each second: from 0 to 80 at
            // 50 takes 1.6 seconds.
            _spinSpeed = Mathf.MoveTowards(_spinSpeed, _spinSpeedTarget, AccelRate * Time.deltaTime);
        }
        else
        {
            _spinSpeed = Mathf.MoveTowards(_spinSpeed, 0, DecelRate * Time.deltaTime);
        }

        // Post-multiplying rotates about SpinAxis in the target's local frame.
        SpinTarget.localRotation *= Quaternion.Euler(SpinAxis * _spinSpeed * Time.deltaTime);

        _degreesSinceLastSound += _spinSpeed * Time.deltaTime;
        if(_spinSpeed > MinSpeedForLoopSound)
        {
            // The counter is zeroed while the loop sound covers the spin, so creaks count only
            // slow turning.
            _degreesSinceLastSound = 0;

            if(!string.IsNullOrEmpty(SpinLoopSound) &&  (_loopSound == null || _loopSound.IsPlaying == false))
            {
                var result = MasterAudio.PlaySound3DAtTransform(SpinLoopSound, this.transform);
                if(result != null)
                {
                    _loopSound = result.ActingVariation;
                }
            }

        }
        else
        {
            if(_loopSound != null && _loopSound.IsPlaying)
            {
                _loopSound.Stop();
                _loopSound = null;
            }

            // With the 180-degree default at 60 degrees per second, a creak plays every three
            // seconds.
            if(_degreesSinceLastSound > DegreesTurnedForCreak)
            {
                MasterAudio.PlaySound3DAtTransformAndForget(CreakSound, this.transform);
                _degreesSinceLastSound = 0;
            }
        }
    }
}

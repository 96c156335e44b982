/*
 * Runs a star pickup that wobbles and spins until it is touched, by the overworld player in the
 * overworld or by a golf ball otherwise. It then plays a rise-and-stretch collect animation, sets
 * its state flag, raises OnStarCollected and destroys itself. A star whose flag is already set is
 * hidden in Start, and one that is not collectible starts its animation immediately.
 */
using System;
using System.Collections;
using DarkTonic.MasterAudio;
using Peltelix.Core;
using UnityEngine;

public class Star : MonoBehaviour, IChallengeObject
{
    public static Action OnStarCollected;

    public float StartCollectSpinSpeed = 360;
    public float EndCollectSpinSpeed = 1000;

    public float CollectMoveUpDistance = 30;
    public float CollectScale = 5;
    public float CollectHScale = 1;
    public float CollectAnimDuration = 6;
    public float CollectTimeout = 2;
    public float WobbleHeightOffset = 0.5f;
    public float WobbleHeightSpeed = 0.5f;
    public float SpinSpeed = 200;
    public float ClearanceToSpawn = 0.8f;

    public ParticleSystem CollectFX;
    public bool IsCollectible;

    public Collider Collider;
    public Transform Graphics;

    private bool _isBeingCollected;

    public StateFlagRef Flag;

    [SoundGroup]
    public string CollectSound = "SFX_PickupStar";
    private float _startY;

    // Use this for initialization
    private void Start()
    {
        // Recorded before any early return; the wobble and the collect rise are both offsets from
        // this height.
        _startY = Graphics.localPosition.y;
        if (Flag.IsSet)
        {
            gameObject.SetActive(false);
            return;
        }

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
            Graphics.localPosition = Graphics.localPosition.SetY(_startY + Mathf.Sin(WobbleHeightSpeed * TimeHelper.GameTime.CurrentTime) * WobbleHeightOffset);
            Graphics.localEulerAngles += new Vector3(0, TimeHelper.GameTime.DeltaTime * SpinSpeed, 0);
        }
    }

    IEnumerator UpdateCollectAnim()
    {
        // This runs synchronously up to the first yield, so the collider is off before another
        // trigger can restart the sequence.
        Collider.enabled = false;
        _isBeingCollected = true;

        GameTimer timer = new GameTimer(CollectAnimDuration);
        CollectFX.gameObject.SetActive(true);

        Vector3 startScale = Graphics.localScale;
        Vector3 startPos = Graphics.localPosition;

        MasterAudio.PlaySoundAndForget(CollectSound);
        if (Flag.IsValid)
        {
            Flag.SetBool(true, true);
        }

        OnStarCollected?.Invoke();

        while (!timer.Expired)
        {
            // Spin speed is mapped from an elapsed fraction of 0.5..1 onto
            // StartCollectSpinSpeed..EndCollectSpinSpeed.
            float speed = MathHelper.MapValueOntoRange(timer.ElapsedFraction,
                0.5f, 1f,
                StartCollectSpinSpeed,
                EndCollectSpinSpeed);

            Graphics.localEulerAngles += new Vector3(0, TimeHelper.GameTime.DeltaTime * speed, 0);

            // t stays 0 for the first half of the animation, so the star only rises and stretches
            // in the second half. With CollectAnimDuration 6 it holds for 3 seconds, then climbs
            // CollectMoveUpDistance with a cubic ease-in.
            float t = Mathf.InverseLerp(0.5f, 1f, timer.ElapsedFraction);
            Vector3 pos = startPos;
            pos.y = _startY + iTween.FloatInterp(0, CollectMoveUpDistance, t, iTween.EaseType.easeInCubic);
            Graphics.localPosition = pos;


            float v = iTween.FloatInterp(0f, 1f, t, iTween.EaseType.easeInOutCubic);
            float scale = Mathf.Lerp(1f, CollectScale, v);
            float hScale = Mathf.Lerp(1f, CollectHScale, v);
            // Height scales toward CollectScale and the horizontal axes toward CollectHScale, both
            // relative to the scale when collection started.
            Graphics.localScale = new Vector3(hScale * startScale.x, scale * startScale.y, hScale * startScale.z);
            yield return null;
        }

        timer.Start(CollectTimeout);
        while (!timer.Expired)
        {
            // After the animation, the graphics are parked far away for CollectTimeout before the
            // object is destroyed.
            Graphics.localPosition = new Vector3(9999, 9999, 9999);
            yield return null;
        }
        Destroy(gameObject);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (GolfBall.IsSimulating)
            return;

        if (GameScene.InOverworld)
        {
            if (other.GetComponent<OverworldPlayer>() != null)
            {
                StartCoroutine(UpdateCollectAnim());
            }
        }
        else
        {
            if (other.GetComponent<GolfBall>() != null)
            {
                StartCoroutine(UpdateCollectAnim());
            }
        }
    }

    public bool HasCompletedChallenge()
    {
        // This is true as soon as collection starts.
        return _isBeingCollected;
    }

    public void StartChallenge(StateFlagRef flag, int duration)
    {
        Flag = flag;
    }

    public void SetTargetHole(GolfHole hole, float growDelay = 0)
    {
    }
}

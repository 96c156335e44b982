using UnityEngine;

// A light that has a flicker effect, for that extra level of immersion.

public class FlickeringLight : SecondaryLightSource
{
    public float    Amount = 0.03f;

    Vector3     _initPos;

    protected override void Awake()
    {
        base.Awake();
        
        _initPos = transform.position;
    }

    protected void Update()
    {
        // Moves only every third frame, giving a stepped jitter of up to Amount on each axis
        // around the start position.
        if (Time.frameCount % 3 == 0)
        {
            transform.position = _initPos + new Vector3( Random.Range( -Amount, Amount ), Random.Range( -Amount, Amount ), Random.Range( -Amount, Amount ) );
        }
    }
}

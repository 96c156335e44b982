using UnityEngine;

// A game object that toggles between active & inactive for a flicker effect.

public class FlickeringObject : MonoBehaviour
{
    public float MinOnDuration = 0.5f;
    public float MaxOnDuration = 2f;
    public float OffDuration = 0.1f;
    public GameObject TargetObject;

    RealTimer       _flickerTimer;
    
    // Use this for initialization
    void Start ()
    {
        // On time is random between MinOnDuration and MaxOnDuration. Off time is always
        // OffDuration.
        _flickerTimer = new RealTimer( Random.Range( MinOnDuration, MaxOnDuration ) );
    }

    // Update is called once per frame
    protected void Update ()
    {
        if (_flickerTimer.Expired)
        {
            if (TargetObject.activeSelf)
            {
                TargetObject.SetActive( false );
                _flickerTimer = new RealTimer( OffDuration );
            }
            else
            {
                TargetObject.SetActive( true );
                _flickerTimer = new RealTimer( Random.Range( MinOnDuration, MaxOnDuration ) );
            }
        }
    }
}

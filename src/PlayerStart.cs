using UnityEngine;

/// <summary>
/// Script that's on every hole start point marker.
/// </summary>
public class PlayerStart : MonoBehaviour
{
    public Transform LaunchTarget;
    public float LaunchSpeed;
    public float LaunchDelay;
    public float InitialDelay;
    public float LaunchOffsetY;
    public bool SpawnsPlayer = true;
    public float RestOffsetY = -0.4f;
    public bool StayInUntilShotTaken;

    private void Awake()
    {
        //Deactivate all child objects.
        for (int i = 0; i < transform.childCount; ++i)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }

        // Online games skip this automatic spawn, so the ball for this start has to be created
        // through SpawnBalls.
        if (SpawnsPlayer && !GameScene.InOnlineGame)
        {
            SpawnBalls();
        }
    }

    public void SpawnBalls()
    {
        Instantiate(GameData.Instance.BallPrefab, transform.position,transform.rotation);
    }

    private void OnDrawGizmos()
    {
        if (!Application.isPlaying)
        {
            if(LaunchTarget)
                Gizmos.DrawLine(LaunchTarget.position, transform.position);
        }
    }
}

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
        // A ball learns its player from its view's instantiation data ("Id;<index>"). Offline the
        // prefab is cloned inactive, so the data is in place before the ball wakes, as
        // PhotonNetwork.Instantiate does online. Pass-and-play players share one ball.
        GameObject prefab = GameData.Instance.BallPrefab.gameObject;
        int numBalls = GameScene.InPassAndPlay ? 1 : GameScene.NumPlayers;
        for (int i = 0; i < numBalls; ++i)
        {
            object[] data = { "Id;" + i };
            if (GameScene.InOnlineGame)
            {
                if (GameScene.Players[i].IsLocal)
                    Photon.Pun.PhotonNetwork.Instantiate(prefab.name, transform.position, transform.rotation, 0, data);
                continue;
            }
            prefab.SetActive(false);
            GameObject ball = Instantiate(prefab, transform.position, transform.rotation);
            prefab.SetActive(true);
            ball.GetComponent<Photon.Pun.PhotonView>().InstantiationData = data;
            ball.SetActive(true);
        }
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

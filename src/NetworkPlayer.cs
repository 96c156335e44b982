/*
 * Keeps a networked object alive across scene loads, binds it to a scene player, and forwards
 * Photon stream serialization to that player; until OnEnable assigns Player, serialization does
 * nothing.
 */
using Photon.Pun;
using UnityEngine;

public class NetworkPlayer : MonoBehaviour, IPunObservable
{
    public PlayerInfo Player;

    public PhotonView PhotonView { get; private set; }


    //
    // IPunObservable
    //

    void IPunObservable.OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (Player != null)
        {
            Player.OnPhotonSerializeView(stream, info);
        }
    }


    private void OnEnable()
    {
        DontDestroyOnLoad(gameObject);

        PhotonView = GetComponent<PhotonView>();

        // The index is fixed at 0, so every instance gets the same name and binds to
        // GameScene.Players[0].
        int PLAYER_INDEX = 0;

        name = "NetPlayer_" + PLAYER_INDEX;

        Player = GameScene.Players[PLAYER_INDEX];

        Player.AssignNetPlayer(this);
    }
}

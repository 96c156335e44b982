/*
 * Represents one row of the room list, holding the Photon room info it shows, its three text
 * fields, its owning list and a selection highlight.
 */
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;

public class RoomListEntry : MonoBehaviour
{
    public RoomInfo RoomInfo => _roomInfo;

    public Text PlayerCountText;
    public Text RoomName;
    public Text MapName;

    private RoomList _list;
    private RoomInfo _roomInfo;

    public GameObject SelectionHighlight;
}

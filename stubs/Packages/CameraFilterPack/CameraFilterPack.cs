// Stand-in for the Camera Filter Pack screen filters the game uses (CameraFilterPack_TV_ARCADE,
// CameraFilterPack_3D_Distortion): components that keep their values and draw nothing.
using UnityEngine;

public class CameraFilterPack_TV_ARCADE : MonoBehaviour
{
    [Range(0f, 10f)] public float Fade = 1f;
    [Range(0f, 1f)] public float Alpha = 1f;
}

public class CameraFilterPack_3D_Distortion : MonoBehaviour
{
}

// Stand-in for Amplify Occlusion's AmplifyOcclusionEffect (screen-space ambient occlusion): a component the game
// switches on and off; nothing is drawn.
using UnityEngine;

public class AmplifyOcclusionEffect : MonoBehaviour
{
    public float Intensity = 1.0f;
    public float Radius = 2.0f;
}

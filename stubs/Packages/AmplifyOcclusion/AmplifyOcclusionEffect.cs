// Stand-in for Amplify Occlusion's AmplifyOcclusionEffect (screen-space ambient occlusion): a component the game
// switches on and off; nothing is drawn.
using UnityEngine;

public class AmplifyOcclusionEffect : MonoBehaviour
{
}

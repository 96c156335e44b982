// Stand-in for the Kino fog image effect as the game uses it (Kino.SkyboxFog): keeps its values, draws nothing.
using UnityEngine;

namespace Kino
{
    public class SkyboxFog : MonoBehaviour
    {
        public float startDistance = 1f;
    }
}

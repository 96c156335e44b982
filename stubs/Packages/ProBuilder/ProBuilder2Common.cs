// Stand-in for the namespace of ProBuilder 2's core (ProBuilder2.Common): the game only imports it, so it holds just
// the pb_Object mesh component.
using UnityEngine;

namespace ProBuilder2.Common
{
    public class pb_Object : MonoBehaviour
    {
    }
}

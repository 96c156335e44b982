/*
 * Empty MonoBehaviour component that adds no behaviour to the object it sits on.
 */
using UnityEngine;

public class OneShotParticles : MonoBehaviour
{
}

// Stand-in for the namespace of Unity's Cinemachine: the game only imports it, so it holds just the brain and the
// virtual camera components, which keep their values.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineBrain : MonoBehaviour
    {
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public int m_Priority = 10;
        public Transform m_LookAt;
        public Transform m_Follow;
    }
}

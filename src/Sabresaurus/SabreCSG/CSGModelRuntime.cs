/*
 * Removes this component from its GameObject as soon as Start runs, in edit mode as well.
 */
using UnityEngine;

namespace Sabresaurus.SabreCSG
{
    [ExecuteInEditMode]
    public class CSGModelRuntime : MonoBehaviour
    {
        void Start()
        {
            DestroyImmediate(this);
        }
    }
}

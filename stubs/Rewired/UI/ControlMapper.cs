// Stand-in for Rewired.UI.ControlMapper (Rewired's ready-made remapping screen). The game imports
// the namespace but builds its own remapping screen, so this only keeps its open state.
using UnityEngine;

namespace Rewired.UI.ControlMapper
{
    public class ControlMapper : MonoBehaviour
    {
        public bool isOpen { get; private set; }
        public void Open() => isOpen = true;
        public void Close(bool save) => isOpen = false;
    }
}

// Stand-in for the namespace of Rewired's ready-made remapping screen (Rewired.UI.ControlMapper): the game imports it but builds its own remapping screen.
// Its one type, empty, carries the namespace into the assembly.
namespace Rewired.UI.ControlMapper
{
    public class ControlMapper { }
}

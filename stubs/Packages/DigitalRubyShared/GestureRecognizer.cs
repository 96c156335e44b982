// Stand-in for the namespace of DigitalRuby's Fingers gestures (DigitalRubyShared): the game only imports it and uses none of its types.
// Its one type, empty, carries the namespace into the assembly.
namespace DigitalRubyShared
{
    public class GestureRecognizer { }
}

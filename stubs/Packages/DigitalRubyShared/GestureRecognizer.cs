// Stand-in for the namespace of DigitalRuby's Fingers gestures (DigitalRubyShared): the game only imports it, so it
// holds just the base gesture recognizer, which keeps its state; no gesture fires.
namespace DigitalRubyShared
{
    public enum GestureRecognizerState { Possible, Began, Executing, Ended, EndPending, Failed }

    public class GestureRecognizer
    {
        public GestureRecognizerState State { get; protected set; } = GestureRecognizerState.Possible;
        public bool Enabled { get; set; } = true;
    }
}

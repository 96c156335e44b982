// Stand-in for TouchKit's TKPinchRecognizer (global namespace): a pinch gesture recognizer that keeps its values; no
// gesture fires, as no touches are fed to it.
using System;

public class TKPinchRecognizer
{
}

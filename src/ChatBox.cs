/*
 * Holds the chat panel's scene references and state: a visibility flag, two real-time timers, the
 * last text seen, and fade durations of 5 and 15 seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;

public class ChatBox : MonoBehaviour
{
    private bool _chatActive = false;
    private RealTimer _focusedChatTimer;

    public CanvasGroup ChatWindow;
    public Text Messages;
    public InputField TextInput;
    public bool AlwaysOn;

    private bool _isTogglingActiveState = false;

    private RealTimer _chatTimer = new RealTimer(0.0f);
    private string _lastText = "";

    private static float FADE_DURATION = 5.0f;
    private static float FADE_DURATION_WHEN_INPUTTING = 15.0f;
}

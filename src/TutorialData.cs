using UnityEngine;

public class TutorialData : ScriptableObject {

	public ETutorialType TypeOfTutorial = ETutorialType.Look;

	public enum ETutorialType
	{
		Look,
		/// <summary>
		/// The enum is serialized by value in assets, so new entries must not shift existing ones.
		/// </summary>
		LookAtObject,   // move ball to look cursor and pan
		MoveCamera,     // move camera to look cursor
		ZoomCamera,     // Zoom camera in to korf
		ReturnToBall,   // Reset camera to look at ball
		InformOfInputChange,
		StartShot,      // Start a shot (and or cancel it)
		TakeShot,       // Press shot button, wait for shot to be made
		RiskyShot,      // do a risky shot
		Putt,			// Do a putt
		Cancel,         // Cancel last shot made
		Waiting,        // Wait until someone else has made a shot
		Finished,       // finished the tutorial!
        MoveCameraToObject,
        HoldBreath,
		LookBehind,		// Look behind until ball in view
		TextOnly,		// show only text, no buttons or anything else
	};

	[Localize(true, 4)]
	public string Text = null;

	[Localize(true, 4)]
	public string ControllerText = null;

	public bool ShowGuide = false;

	public string GuideAnimTrigger;

	public float HorizMargins;
	public float VertMargins;
	public float MinWidth;
	public float MinHeight;
	public float MaxWidth;
	public float MaxHeight;

	/// <summary>
	/// Only affects the ball while this prompt is on screen.
	/// </summary>
	public bool PreventAimingBall;   // Prevents aiming ball while showing tutorial

	public bool ShowButton;
	public bool IsSpecial = false;

	/// <summary>
	/// Leave this null to end the chain of prompts after this one.
	/// </summary>
	public TutorialData NextTutorial;

	public Peltelix.Core.StateFlagRef CompletionFlag;

	/// <summary>
	/// When set, the prompt closes by itself instead of waiting for the player to press the button.
	/// </summary>
	public bool AutoDismiss = false;

	public float ShowDelay = 0f;

	public enum EButtonBehaviour
	{
		Default,
		Flip,
		Open
	}
	public EButtonBehaviour ButtonBehaviour = EButtonBehaviour.Default;

	/// <summary>
	/// Delay before the button shows, in the same units as ShowDelay.
	/// </summary>
	public float ButtonDelay = 0f;

	// change any position of the tutorial overlay
	public float PositionScaleY = 1f;
	/// <summary>
	/// Used instead of PositionScaleY when the controller text is shown.
	/// </summary>
	public float PositionScaleYController = 1f;
    
	public bool OverrideColours = false;

	public bool OverrideButtonColour = false;

	/// <summary>
	/// Turn off to keep the overlay within the fixed margin and size limits below.
	/// </summary>
	public bool AllowAutoSizing = true;

	public Color TextColor = Color.white;
	public Color BackgroundColor = Color.white;
	public Color BorderColor = Color.white;
	public Color ButtonColor = Color.blue;
}

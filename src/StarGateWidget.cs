/*
 * Shows a map gate marker with the number of stars needed to pass a connector. Init places its
 * world position on the line between two of the connector's nodes. UpdatePos moves it on screen
 * and fades it by its height difference from the player. DoGateUnlockedAnim waits for any fade-up
 * plus a short delay, then enables the animator. UnlockAnimFinished then unlocks routes from the
 * stored node, sets the state flag and destroys the widget. If the widget is disabled mid-unlock,
 * OnDisable unlocks the paths instantly instead.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using TMPro;
using Peltelix.Core;
using UnityEngine;

public class StarGateWidget : MonoBehaviour
{
	public float VerticalOffset = 3.0f;
	
	public float HorizOffset = 3.0f;

	public float HeightDiffForNoAlpha = 35.0f;

	public float HeightDiffForFullAlpha = 40.0f;
	
	public TextMeshProUGUI StarCountText;
	public TextMeshProUGUI LeftStarCountText;
	public TextMeshProUGUI RightStarCountText;
	
	public CanvasGroup MainGroup;
	public Animator AnimController;

	[SoundGroup] public string WooshSound;
	[SoundGroup] public string ShineSound;
	[SoundGroup] public string UnlockSound;
	
	public MapConnector Connector { get; private set; }
	public Vector3 WorldPos { get; private set; }
	public int NumStarsNeeded { get; private set; }

	private RectTransform _rect;

	public GameObject Graphics;

	private bool _doingUnlockAnim;
	private StateFlagRef _stateFlag;
	
	private MapNode _unlockingNode;
	
	public void Init(int starsRequired, MapConnector connector, StateFlagRef stateFlag)
	{
		NumStarsNeeded = starsRequired;
		
		StarCountText.text = starsRequired.ToString();
		LeftStarCountText.text = RightStarCountText.text = starsRequired.ToString();

		Connector = connector;

		_rect = transform as RectTransform;

		var mapCorner = connector.ConnectionData.GateUsesStartEndNodes
			? connector.ConnectionData.EndNode
			: connector.ConnectionData.Node;
		var mapCenter = connector.ConnectionData.GateUsesStartEndNodes
			? connector.ConnectionData.StartNode
			: connector.ConnectionData.OtherNode;
		var cornerPos = mapCorner.transform.position;
		var centerPos = mapCenter.transform.position;

		var worldOffset = Vector3.zero;
		
		// A ratio of 0 places the gate at the corner node and 1 at the center node; without an
		// override it sits at the midpoint.
		var ratio = connector.ConnectionData.OverrideGateRatio
			? connector.ConnectionData.GatePositionRatio
			: 0.5f;
		
		WorldPos = Vector3.Lerp(cornerPos, centerPos, ratio);
		WorldPos += worldOffset;

		_stateFlag = stateFlag;
	}

	private void OnDisable()
	{
		// There is a chance this widget is removed (because the level was solved)
		// before the overall unlock animations.
		// In this case we just want to instantly unlock the relevant node structure,
		// instead of waiting until it would "normally" have unlocked
		if (_doingUnlockAnim && _unlockingNode != null)
		{
			_unlockingNode.CheckForNewlyUnlockedRoutes(_stateFlag);
			OverworldManager.UnlockPathsInstantly();
		}
	}

	public void UpdatePos(Vector3 anchorPos, Vector3 worldPos, Vector3 playerPos)
	{
		_rect.anchoredPosition = anchorPos;

		// A height gap of 37.5 maps to an alpha of 0.5, with a gap of 35 giving 0 and 40 giving 1.
		MainGroup.alpha = MathHelper.InverseLerp(HeightDiffForNoAlpha, HeightDiffForFullAlpha, Mathf.Abs(worldPos.y - playerPos.y));
	}

	public void DoGateUnlockedAnim(MapNode node)
	{
		if (!_doingUnlockAnim)
		{
			_doingUnlockAnim = true;

			StartCoroutine(UnlockGate(node));
		}
	}

	private IEnumerator UnlockGate(MapNode node)
	{
		_unlockingNode = node;
		
		// Records whether a fade-up was pending, so the later delay is one second after a fade
		// instead of half a second.
		var fadingUp = GameUI.WaitingForFadeUp;
		
		while (GameUI.WaitingForFadeUp)
		{
			yield return null;
		}

		var timer = new GameTimer(fadingUp ? 1.0f : 0.5f);

		while (!timer.Expired)
		{
			yield return null;
		}

		// Enabling the animator starts the unlock animation. _unlockingNode is already set, so
		// OnDisable can finish the unlock if the widget goes away first.
		AnimController.enabled = true;
	}

	public void UnlockAnimFinished()
	{
		if (_unlockingNode != null)
		{
			_unlockingNode.CheckForNewlyUnlockedRoutes(_stateFlag);
			OverworldManager.PlayUnlockAnims();
		}

		if (_stateFlag.IsValid)
		{
			_stateFlag.SetBool(true);
		}
		
		_doingUnlockAnim = false;
		Destroy(gameObject);
	}

	public void PlayWooshSound()
	{
		MasterAudio.PlaySoundAndForget(WooshSound);
	}
	
	public void PlayShineSound()
	{
		MasterAudio.PlaySoundAndForget(ShineSound);
	}
	
	public void PlayUnlockSound()
	{
		MasterAudio.PlaySoundAndForget(UnlockSound);
	}
}

/*
 * Draws and animates one link between two map nodes. Init sets whether both directions can be
 * crossed, sets visibility and material, shortens star or collectible gates, and subscribes to
 * unlock flags while the link is locked. For a connection with a positive RevealAnimOrder,
 * DoUnlockAnim, started from Init or PlayUnlockAnim, grows the line between its nodes. As it grows
 * it shows reveal stars and colours the props of one or both end nodes. OnDisable jumps an
 * unfinished reveal to its end state and OnDestroy removes the flag subscriptions, so Init must
 * run before either, since both read _connection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Peltelix.Core;

public class MapConnector : MonoBehaviour
{
	/// <summary>
	/// A serialized point along a connection; NewNode is marked NonSerialized, so it only holds a
	/// value assigned at runtime.
	/// </summary>
	[System.Serializable]
	public class IntermediateNode
	{
		public Vector3 Pos;
		public Transform Props;
		public List<GameObject> ObjectsToActivateWhenRevealed = new List<GameObject>();

		[System.NonSerialized] public MapNode NewNode;

		public IntermediateNode(Vector3 pos) { Pos = pos;}
	}

	/// <summary>
	/// One direction of a link. Node and OtherNode are its two ends and OtherConnection is the
	/// record for the opposite direction, which is why this class always writes CanCross on both
	/// together.
	/// </summary>
	[System.Serializable]
	public class Connection
	{
		public MapNode Node;
		public MapNode OtherNode {get; set;}
		public MapNode StartNode {get; set;}
		public MapNode EndNode {get; set;}
		public MapConnector.Connection OtherConnection {get; set;}
		public MapConnector Connector {get; set;}
		public bool CanCross {get; set;}
		public bool IsOriginalConnection {get ;set;}
		public bool HasBeenProcessed {get; set;}
		public int RevealAnimOrder {get; set;}
		public bool ReverseRevealAnim {get; set;}
		public bool IsTeleport;

		public StateFlagRef UnlockRequirement;
		public bool UnlocksWithSecretHole;

		public int StarsRequired;
		public StateFlagRef SeenStarGateUnlockFlag;
		public int CollectiblesRequired;
		public StateFlagRef SeenCollectibleGateUnlockFlag;

		public bool OverrideGateRatio;
        public bool GateUsesStartEndNodes;

		private int _hashId;

		public List<IntermediateNode> IntermediateNodes = new List<IntermediateNode>();
		public bool VisibleAtStart = true;
		public float GatePositionRatio = 0.5f;

		public int NumNodes {get; set;}

		public List<Star> RevealStars = new List<Star>();

		/// <summary>
		/// Folds both end positions and the scene index into one vector and hashes it. For example,
		/// Node at (1,0,2), index 3 and OtherNode at (0,0,1) give (1,3000,1002). Swapping the ends
		/// gives (1000,3000,2001), so the two directions usually hash differently unless CopyHashId
		/// shares one.
		/// </summary>
		public void CalculateHashId(int MapSceneIndex)
		{
			Vector3 wsPos = Node.transform.position + new Vector3(0, MapSceneIndex * 1000, 0) + OtherNode.transform.position * 1000;
			_hashId = wsPos.GetHashCode();
		}

		public void CopyHashId(MapConnector.Connection other)
		{			
			_hashId = other.GetHashId();
		}

		public int GetHashId() { return _hashId;	}
	}

	public System.Action OnStarGateUnlockedAnim;

	public MeshRenderer Renderer;
	public Material LockedMaterial;
	public Material TraversableMaterial;

	public float BrokenLineTilingScalar = 0.33f;

	/// <summary>
	/// The z scale read in Init before any gate halving; it is the full length that the unlock
	/// animation and OnDisable restore.
	/// </summary>
	float _finalScale;

	Connection _connection;

	/// <summary>
	/// Kept as a field rather than a local so OnDisable can still finish colouring Node's props if
	/// the animation is cut off.
	/// </summary>
	bool _revealEndNode = false;

	public bool PlayingUnlockAnim {get; private set;}
	public bool Unlocked {get; private set;}

	public Connection ConnectionData {get { return _connection;} }

	void OnDestroy()
	{
		_connection.UnlockRequirement.RemoveEvent(onUnlocked);
		_connection.SeenStarGateUnlockFlag.RemoveEvent(onUnlocked);
		_connection.SeenCollectibleGateUnlockFlag.RemoveEvent(onUnlocked);
	}

	void OnDisable()
	{
		// A disabled object stops its coroutine, so a pending or running reveal would freeze half
		// done; this forces the finished state instead: full length, crossable both ways, props
		// fully coloured, reveal cleared.
		if (_connection.RevealAnimOrder > 0 || PlayingUnlockAnim)
		{
			transform.localScale = transform.localScale.SetZ(_finalScale);
			_connection.CanCross = _connection.OtherConnection.CanCross = true;
			_connection.OtherNode.SetPropsColoured(1, false);
			
			if (_revealEndNode)
				_connection.Node.SetPropsColoured(1, false);

			_connection.RevealAnimOrder = 0;
			_connection.ReverseRevealAnim = false;
			PlayingUnlockAnim = false;
			
		}
	}

	public void Init(bool unlocked, bool visible, Connection connection)
	{
		_connection = connection;
		// An unlocked link is always shown, except teleport links, whose renderer stays hidden.
		visible |= unlocked;

		if (connection.IsTeleport)
			visible = false;

		_connection.CanCross = unlocked;
		_connection.OtherConnection.CanCross = unlocked;
		Renderer.gameObject.SetActive(visible);
		// Must be read before the gate checks below halve the scale.
		_finalScale = transform.localScale.z;

		// Stars stay hidden so the reveal animation can switch them on as the line passes them.
		if (!visible || _connection.RevealAnimOrder > 0)
		{
			for (int i = 0; i < _connection.RevealStars.Count; i++)
				_connection.RevealStars[i].gameObject.SetActive(false);
		}

		if (unlocked)
		{
			Renderer.sharedMaterial = TraversableMaterial;
			Unlocked = true;
			// A positive order means this link is queued to reveal; the coroutine restarts it from
			// zero length.
			if (_connection.RevealAnimOrder > 0)//Play Unlock animation
			{
				StartCoroutine(DoUnlockAnim());
			}

		}
		else
		{
			Renderer.sharedMaterial = LockedMaterial;
			
			// Gives this renderer its own copy, so the tiling set on sharedMaterial below changes
			// only this connector.
			Renderer.material = Renderer.material; // creates a new instance of the shared material

			if (_connection.UnlockRequirement.IsValid)
				_connection.UnlockRequirement.AddEvent(onUnlocked);
			
			if (_connection.SeenStarGateUnlockFlag.IsValid)
				_connection.SeenStarGateUnlockFlag.AddEvent(onUnlocked);

			
			if (_connection.SeenCollectibleGateUnlockFlag.IsValid)
				_connection.SeenCollectibleGateUnlockFlag.AddEvent(onUnlocked);

			// A star gate is drawn at half length while the player has too few stars or the seen
			// flag fails; the collectible check applies only when no stars are required.
			if (_connection.StarsRequired > 0)
			{
				if (GameScene.Instance.GameData.GetNumStars() < _connection.StarsRequired || !connection.SeenStarGateUnlockFlag.Passes)
				{
					transform.localScale = transform.localScale.SetZ(_finalScale * 0.5f);
				}
			}
			else if (_connection.CollectiblesRequired > 0)
			{
				
				if (GameScene.Instance.GameData.GetNumCollectibles() < _connection.CollectiblesRequired || !connection.SeenCollectibleGateUnlockFlag.Passes)
				{
					transform.localScale = transform.localScale.SetZ(_finalScale * 0.5f);
				}
			}

			// Tiling follows length. A z scale of 12 gives round(3.96) = 4 repeats, and the halved
			// 6 gives round(1.98) = 2.
			Renderer.sharedMaterial.SetTextureScale("_MainTex", new Vector3(1, Mathf.Round(transform.localScale.z * BrokenLineTilingScalar)));
		}
	}

	void onUnlocked(StateFlag flag, bool isSet)
	{
	}

	/// <summary>
	/// Does nothing unless a reveal is pending.
	/// </summary>
	public void PlayUnlockAnim()
	{
		if (_connection.RevealAnimOrder > 0)
		{
			StartCoroutine(DoUnlockAnim());
		}
	}

	/// <summary>
	/// Applies the unlocked state at once, with no growth or prop-colouring animation.
	/// </summary>
	public void UnlockInstantly()
	{
		if (_connection.RevealAnimOrder > 0)
		{
			Unlocked = true;
			_connection.UnlockRequirement.RemoveEvent(onUnlocked);
			Renderer.sharedMaterial = TraversableMaterial;
			Renderer.gameObject.SetActive(!_connection.IsTeleport);
			_connection.CanCross = _connection.OtherConnection.CanCross = true;
			
			_connection.Node.RevealProps();
		}
	}

	IEnumerator DoUnlockAnim()//Play Unlock animation
	{
		Unlocked = true;
		_connection.UnlockRequirement.RemoveEvent(onUnlocked);
		float desiredScale = _finalScale;
		// The line starts at zero length and is grown back to desiredScale below.
		transform.localScale = transform.localScale.SetZ(0);
		Renderer.sharedMaterial = TraversableMaterial;
		Renderer.gameObject.SetActive(!_connection.IsTeleport);

		
			
		PlayingUnlockAnim = true;
		// The start is held back in stages: wait for the fade, wait for the tutorial, wait 0.5s,
		// add 1s if a level was just completed, then stagger by (order-1)*0.5s, so order 3 starts
		// 1s after order 1.
		while (GameUI.WaitingForFadeUp)//Wait until fade from character map is complete
			yield return null;

		while (TutorialUI.IsPlayerLockedTutorialActive)
			yield return null;

		GameTimer timer = new GameTimer(0.5f);
		while (!timer.Expired)
			yield return null;

		if (OverworldManager.Instance.LastNewlyCompletedLevel != null)
		{
			timer.Start(1.0f);
			while (!timer.Expired)
				yield return null;
		}
		
		timer.Start((_connection.RevealAnimOrder - 1) * 0.5f);
		while (!timer.Expired)
			yield return null;

		// Crossing is enabled only when the line starts to grow.
		_connection.CanCross = _connection.OtherConnection.CanCross = true;
		Vector3 startPos = _connection.OtherNode.transform.position;
		Vector3 endPos = _connection.Node.transform.position;

		_connection.Node.RevealProps();

		timer.Start(0.5f);

		// Delay before prop colouring begins; both colouring timers stay paused until it expires.
		float delayTime = (OverworldPlayer.DoingFlagAnim) ? 1.5f : 0.001f;
		GameTimer delayTimer = new GameTimer(delayTime);
		GameTimer revealTimer = new GameTimer(1.2f);
		GameTimer otherRevealTimer = new GameTimer(1.7f);
		revealTimer.Pause();
		otherRevealTimer.Pause();

		_revealEndNode = false;
		bool revealStartNode = true;

		if (_connection.RevealAnimOrder > 0)
		{
			_revealEndNode = true;

			// Node is coloured only if none of its connections still has a pending reveal, it is
			// unlocked, and its level, if any, is completed. With no connections, the loop body
			// never runs and the flag stays true.
			for (int i = 0; i < _connection.Node.Connections.Count; i++)
			{
				if ((_connection.Node.Connections[i].RevealAnimOrder > 0) || !_connection.Node.IsUnlocked())
				{
					_revealEndNode = false;
					break;
				}

				HoleData afterNodeLevel = _connection.Node.Level;
				if (afterNodeLevel != null && !afterNodeLevel.Completed)
				{
					_revealEndNode = false;
					break;	
				}
			}

			// In a reverse reveal, the start node stays uncoloured while its level is unfinished.
			if (_connection.ReverseRevealAnim && _connection.OtherNode.Level != null && !_connection.OtherNode.Level.Completed)
			{
				revealStartNode = false;
			}
		}

		GrassPointCloudRenderer[] fx = OverworldRoot.Instance.GetComponentsInChildren<GrassPointCloudRenderer>();
		for (int i = 0; i < fx.Length; i++)
		{
			if (revealStartNode)
			{
				fx[i].InitRevealFXForAnim(_connection.OtherNode.transform.position, _connection.OtherNode, false);
			}

			if (_revealEndNode)
			{
				fx[i].InitRevealFXForAnim(_connection.Node.transform.position, _connection.Node, false);
			}
		}
		
		// Points the line away from the node it grows out of (OtherNode normally, Node when
		// reversed) and moves its origin out to that node's Radius.
		if (_connection.ReverseRevealAnim)
		{
			transform.rotation = Quaternion.LookRotation(startPos - endPos, Vector3.up);
			Vector3 dir = (startPos - endPos).normalized;
			transform.position = endPos + dir * _connection.Node.Radius;
		}
		else
		{
			transform.rotation = Quaternion.LookRotation(endPos - startPos, Vector3.up);
			Vector3 dir = (endPos - startPos).normalized;
			transform.position = startPos + dir * _connection.OtherNode.Radius;
		}

		float lastTime = 0;
		while (!timer.Expired)
		{
			yield return null;
			// lastPos uses the previous frame's fraction and pos uses this frame's, so each star
			// is compared against the line's movement over one frame.
			Vector3 lastPos = Vector3.Lerp(startPos, endPos, lastTime);
			transform.localScale = transform.localScale.SetZ(Mathf.Lerp(0, desiredScale, timer.ElapsedFraction));
			// Fires the callback once, on the frame the growth crosses halfway.
			if (timer.ElapsedFraction > 0.5f && lastTime <= 0.5f)
			{
				if (OnStarGateUnlockedAnim != null)
				{
					OnStarGateUnlockedAnim();
				}
			}
			lastTime = timer.ElapsedFraction;

			Vector3 pos = Vector3.Lerp(startPos, endPos, lastTime);
			for (int i = 0; i < _connection.RevealStars.Count; i++)
			{
				Star star = _connection.RevealStars[i];
				// A star with no flag, or an unset one, appears once the line starts moving away
				// from it, that is, after the line has passed it; stars with a set flag stay
				// hidden.
				if (!star.Flag.IsValid || !star.Flag.IsSet)
				{
					float oldGap = MyExtensions.SquareDistanceXZ(star.transform.position, lastPos);
					float newGap = MyExtensions.SquareDistanceXZ(star.transform.position, pos);

					if (newGap > oldGap)
					{
						star.gameObject.SetActive(true);
					}
				}
			}

			// Maps 0.3 to 1.2 seconds of elapsed time to a colour amount of 0 to 1 for the start
			// node, so 0.75s gives 0.5. The end node uses 0.8 to 1.7 seconds on its own timer.
			if (_connection.RevealAnimOrder > 1)
			{
				if (delayTimer != null && delayTimer.Expired)
				{
					revealTimer.Resume();
					otherRevealTimer.Resume();
					delayTimer = null;
				}

				if (revealTimer.Running)
				{
					if (revealStartNode)
					{
						_connection.OtherNode.SetPropsColoured(Mathf.InverseLerp(0.3f, 1.2f, revealTimer.Elapsed), true);
					}

					if (_revealEndNode)
					{
						_connection.Node.SetPropsColoured(Mathf.InverseLerp(0.8f, 1.7f, otherRevealTimer.Elapsed), true);
					}
				}

			}
		}
		
		// Shows Node's golf hole if it has both a hole and a level; otherwise it falls back to
		// OtherNode's.
		if (_connection.Node.GolfHole != null && _connection.Node.Level != null)
		{
			_connection.Node.GolfHole.gameObject.SetActive(true);
			if (_connection.Node.IsTeleportNode)
				_connection.Node.TeleportFX.SetActive(true);
		}
		else if (_connection.OtherNode.GolfHole != null && _connection.OtherNode.Level != null)
		{
			_connection.OtherNode.GolfHole.gameObject.SetActive(true);
		}

		if (_connection.RevealAnimOrder > 0)
		{
			// Growth may finish before the delay does, so the delay is awaited here before
			// colouring continues.
			while (delayTimer != null)
			{
				yield return null;

				if (delayTimer.Expired)
				{
					revealTimer.Resume();
					otherRevealTimer.Resume();
					delayTimer = null;
				}
			}

			if (otherRevealTimer.Running)
			{
				while (!otherRevealTimer.Expired)
				{
					yield return null;
					if (_connection.RevealAnimOrder > 1)
					{
						if (revealStartNode)
						{
							_connection.OtherNode.SetPropsColoured(Mathf.InverseLerp(0.3f, 1.2f, revealTimer.Elapsed), true);
						}

						if (_revealEndNode)
						{
							_connection.Node.SetPropsColoured(Mathf.InverseLerp(0.8f, 1.7f, otherRevealTimer.Elapsed), true);
						}
					}
				}

				if (_revealEndNode)
				{
					while (!otherRevealTimer.Expired)
					{
						yield return null;
						_connection.Node.SetPropsColoured(Mathf.InverseLerp(0.8f, 1.7f, otherRevealTimer.Elapsed), true);
					}
				}
			}
		}

		// Clearing the order marks the reveal as done, so PlayUnlockAnim, UnlockInstantly and
		// OnDisable leave the link alone afterwards.
		_connection.RevealAnimOrder = 0;
		PlayingUnlockAnim = false;
	}
}

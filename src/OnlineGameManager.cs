using UnityEngine;

/// <summary>
/// Runs an online match while it exists (one at a time). LocalPlayerIndex is the index, in
/// GameScene.Players, of the player on this machine; the network player always binds to player 0,
/// which is the default.
/// </summary>
public class OnlineGameManager : MonoBehaviour
{
	public static OnlineGameManager Instance { get; private set; }

	public static int LocalPlayerIndex;

	void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marks a player's view camera (it sits with a PlayerCamera, on the same object or below it).
/// Once the camera's PlayerCamera has its player, the camera counts as added: it becomes that
/// player's GameCamera and the added listeners hear of it; when it is disabled or destroyed the
/// removed listeners do. The UI keeps one viewport per added camera.
/// </summary>
public class GameCamera : MonoBehaviour
{
	private static readonly List<GameCamera> _cameras = new List<GameCamera>();
	private static Action<GameCamera> _onCameraAdded;

	public static event Action<GameCamera> OnCameraRemoved;

	public PlayerCamera PlayerCamera { get; private set; }

	private bool _added;

	/// <summary>
	/// Adds a listener for cameras being added; it is told straight away of the cameras already
	/// added.
	/// </summary>
	public static void RegisterOnCameraAdded(Action<GameCamera> callback)
	{
		if (callback == null)
			return;
		_onCameraAdded += callback;
		GameCamera[] current = _cameras.ToArray();
		for (int i = 0; i < current.Length; i++)
			callback(current[i]);
	}

	public static void UnregisterOnCameraAdded(Action<GameCamera> callback)
	{
		_onCameraAdded -= callback;
	}

	void Awake()
	{
		PlayerCamera = GetComponentInParent<PlayerCamera>();
	}

	void Start()
	{
		TryAdd();
	}

	void OnEnable()
	{
		TryAdd();
	}

	// The player is given to the PlayerCamera when its ball comes in, which may be after this
	// object starts, so the add is retried until it happens.
	void Update()
	{
		if (!_added)
			TryAdd();
	}

	void OnDisable()
	{
		Remove();
	}

	void OnDestroy()
	{
		Remove();
	}

	private void TryAdd()
	{
		if (_added || !isActiveAndEnabled)
			return;
		if (PlayerCamera == null)
			PlayerCamera = GetComponentInParent<PlayerCamera>();
		if (PlayerCamera == null || PlayerCamera.Player == null)
			return;
		_added = true;
		_cameras.Add(this);
		PlayerCamera.Player.GameCamera = this;
		if (_onCameraAdded != null)
			_onCameraAdded(this);
	}

	private void Remove()
	{
		if (!_added)
			return;
		_added = false;
		_cameras.Remove(this);
		if (OnCameraRemoved != null)
			OnCameraRemoved(this);
	}
}

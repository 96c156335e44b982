using System;
using UnityEngine;

/// <summary>
/// Reports changes of the screen resolution. The first subscriber makes a hidden watcher object
/// (kept across scenes) that compares Screen.width and Screen.height every frame and raises
/// OnResolutionChange with the new size.
/// </summary>
public class DeviceChange : MonoBehaviour
{
	private static Action<Vector2> _onResolutionChange;
	private static DeviceChange _watcher;

	private Vector2 _resolution;

	public static event Action<Vector2> OnResolutionChange
	{
		add
		{
			_onResolutionChange += value;
			EnsureWatcher();
		}
		remove
		{
			_onResolutionChange -= value;
		}
	}

	private static void EnsureWatcher()
	{
		if (_watcher != null)
			return;
		GameObject go = new GameObject("DeviceChange");
		go.hideFlags = HideFlags.HideAndDontSave;
		DontDestroyOnLoad(go);
		_watcher = go.AddComponent<DeviceChange>();
	}

	void Awake()
	{
		_resolution = new Vector2(Screen.width, Screen.height);
	}

	void Update()
	{
		Vector2 resolution = new Vector2(Screen.width, Screen.height);
		if (resolution != _resolution)
		{
			_resolution = resolution;
			if (_onResolutionChange != null)
				_onResolutionChange(resolution);
		}
	}

	void OnDestroy()
	{
		if (_watcher == this)
			_watcher = null;
	}
}

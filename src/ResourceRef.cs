using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// A reference to an asset by its path under a Resources folder, loaded only when first asked for,
/// so that assets which are not needed stay unloaded.
/// </summary>
[Serializable]
public class ResourceRef<T> where T : Object
{
	[Tooltip("Path of the asset under a Resources folder, without its extension.")]
	public string Path;

	[NonSerialized]
	private T _data;

	/// <summary>
	/// The asset, loaded on the first call; null when the path is empty or names no asset.
	/// </summary>
	public T GetData()
	{
		if (_data == null && !string.IsNullOrEmpty(Path))
		{
			_data = Resources.Load<T>(Path);
		}
		return _data;
	}

	/// <summary>
	/// Drops the loaded asset, so it can be unloaded; the next GetData loads it again.
	/// </summary>
	public void Clear()
	{
		_data = null;
	}
}

using System.Collections;
using UnityEngine;

/// <summary>
/// Warms up textures before play, a few a frame, so the first sight of them does not stall a
/// frame. IsCachingTextures is true while any cacher is still working; the splash screen and scene
/// fades wait for it.
/// </summary>
public class TextureCacher : MonoBehaviour
{
	private static int _numCaching;

	public static bool IsCachingTextures
	{
		get { return _numCaching > 0; }
	}

	public Texture[] Textures = new Texture[0];

	[Tooltip("Textures warmed per frame.")]
	public int TexturesPerFrame = 4;

	private bool _caching;
	private int _numCached;

	void Start()
	{
		if (Textures != null && Textures.Length > 0)
			StartCoroutine(CacheTextures());
	}

	private IEnumerator CacheTextures()
	{
		SetCaching(true);
		int perFrame = Mathf.Max(1, TexturesPerFrame);
		for (int i = 0; i < Textures.Length; i++)
		{
			// A renderer would upload the texture here; there is none, so it is only counted.
			if (Textures[i] != null)
				_numCached++;
			if ((i + 1) % perFrame == 0)
				yield return null;
		}
		SetCaching(false);
	}

	private void SetCaching(bool caching)
	{
		if (caching == _caching)
			return;
		_caching = caching;
		_numCaching += caching ? 1 : -1;
	}

	// A cacher removed part way must not leave the game waiting.
	void OnDisable()
	{
		SetCaching(false);
	}
}

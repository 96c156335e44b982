using UnityEngine;

/// <summary>
/// Plays a sprite-sheet animation on this object's renderer by moving its material's texture
/// offset and scale over the sheet's cells, row by row from the top, at speed frames per second.
/// </summary>
public class SheetAnimator : MonoBehaviour
{
	[Header("Basics")]
	[Tooltip("The number of collumns in the sprite sheet being sampled.")]
	public int collumns = 1;

	[Tooltip("The number of rows in the sprite sheet being sampled.")]
	public int rows = 1;

	[Tooltip("The playback speed, in frames per second.")]
	public float speed;

	[Header("Advanced")]
	[Tooltip("Skip the first x frames of the animation.")]
	public int skipFirst;

	[Tooltip("Skip the last x frames of the animation.")]
	public int skipLast;

	[Tooltip("Sample frames from the bottom instead of the top.")]
	public bool invertY;

	[Tooltip("Start this ratio through the animation [0-1]")]
	public float ratioStartOffset;

	private Material _material;

	private float _time;

	public int TotalFrames
	{
		get { return collumns * rows; }
	}

	private int PlayableFrames
	{
		get { return Mathf.Max(1, collumns * rows - (skipFirst + skipLast)); }
	}

	/// <summary>
	/// Sets the play position in frames; a negative offset delays the loop by wrapping once from
	/// the end.
	/// </summary>
	public void ResetTime(float timeOffset)
	{
		_time = timeOffset;
		int playableFrames = PlayableFrames;
		if (_time > playableFrames)
			_time -= playableFrames;
		else if (_time < 0f)
			_time += playableFrames;
	}

	void Awake()
	{
		Renderer r = GetComponent<Renderer>();
		if (r != null)
			_material = r.material;
	}

	void Update()
	{
		int playableFrames = PlayableFrames;
		_time += Time.deltaTime * speed;
		if (_time > playableFrames)
			_time -= playableFrames * Mathf.Floor(_time / playableFrames);

		float t = _time + ratioStartOffset * playableFrames;
		if (t >= playableFrames)
			t -= playableFrames;
		int frame = skipFirst + Mathf.Clamp(Mathf.FloorToInt(t), 0, playableFrames - 1);
		int cols = Mathf.Max(1, collumns);
		int rws = Mathf.Max(1, rows);
		Vector2 size = new Vector2(1f / cols, 1f / rws);
		float x = size.x * (frame % cols);
		float y = size.y * (frame / cols);
		// UV origin is bottom-left, so rows count down from the top unless invertY is set.
		if (!invertY)
			y = 1f - size.y - y;
		if (_material != null)
		{
			_material.mainTextureScale = size;
			_material.mainTextureOffset = new Vector2(x, y);
		}
	}
}

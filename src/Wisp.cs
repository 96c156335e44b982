using UnityEngine;

/// <summary>
/// The tutorial's guide light. It waits at one of its spots and glides on to the next when a step
/// is done; while the player aims at it (RegisterAimingRatio, 0..1 each frame) its visible object
/// swells, and it shrinks back once the player looks away.
/// </summary>
public class Wisp : MonoBehaviour
{
	/// <summary>
	/// The visible part, shown and hidden by the tutorial.
	/// </summary>
	public GameObject WispObject;

	[Tooltip("The places the wisp waits at, in tutorial order.")]
	public Transform[] Spots = new Transform[0];

	[Tooltip("Gliding speed between spots, in units per second.")]
	public float MoveSpeed = 4f;

	[Tooltip("Extra scale of the visible wisp when fully aimed at.")]
	public float AimedGrowth = 0.5f;

	private int _spotIndex;
	private float _aimingRatio;
	private int _aimingFrame = -10;
	private Vector3 _baseScale = Vector3.one;

	void Awake()
	{
		if (WispObject != null)
			_baseScale = WispObject.transform.localScale;
	}

	/// <summary>
	/// Back to the first spot, not aimed at.
	/// </summary>
	public void OnReset()
	{
		_spotIndex = 0;
		_aimingRatio = 0f;
		Transform spot = CurrentSpot;
		if (spot != null)
			transform.position = spot.position;
		ApplyScale();
	}

	/// <summary>
	/// Glides on to the next spot; at the last spot it stays.
	/// </summary>
	public void MoveToNextSpot()
	{
		if (Spots != null && _spotIndex < Spots.Length - 1)
			_spotIndex++;
	}

	public void RegisterAimingRatio(float ratio)
	{
		_aimingRatio = Mathf.Clamp01(ratio);
		_aimingFrame = Time.frameCount;
	}

	private Transform CurrentSpot
	{
		get { return Spots != null && _spotIndex < Spots.Length ? Spots[_spotIndex] : null; }
	}

	void Update()
	{
		float dt = TimeHelper.GameTime.DeltaTime;
		Transform spot = CurrentSpot;
		if (spot != null)
			transform.position = Vector3.MoveTowards(transform.position, spot.position, MoveSpeed * dt);

		// Aiming is registered from coroutines, which run after Update, so a ratio from the last
		// frame still counts.
		if (Time.frameCount - _aimingFrame > 1)
			_aimingRatio = Mathf.MoveTowards(_aimingRatio, 0f, dt * 2f);
		ApplyScale();
	}

	private void ApplyScale()
	{
		if (WispObject != null)
			WispObject.transform.localScale = _baseScale * (1f + _aimingRatio * AimedGrowth);
	}
}

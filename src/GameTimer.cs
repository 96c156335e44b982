/*
 * Elapsed is the clock reading Now minus a start time. Pause stores the reading, which freezes
 * Elapsed, and Resume moves the start forward by the paused span, so time spent paused never
 * counts.
 */
using UnityEngine;

/// <summary>
/// Counts down a duration on game time (TimeHelper.GameTime), so it stands still while the game is paused.
/// </summary>
public class GameTimer
{
	public float Duration;
	private float _startTime;
	/// <summary>
	/// -1 means not paused; a paused reading is at or above zero.
	/// </summary>
	private float _pausedAt = -1f;

	public GameTimer(float duration)
	{
		Start(duration);
	}

	protected virtual float Now { get { return TimeHelper.GameTime.CurrentTime; } }

	public void Start(float duration)
	{
		Duration = duration;
		_startTime = Now;
		_pausedAt = -1f;
	}

	public bool Running { get { return _pausedAt < 0f && !Expired; } }

	public float Elapsed
	{
		get { return (_pausedAt >= 0f ? _pausedAt : Now) - _startTime; }
		// Moves the start so that Elapsed reads value: at Now 10, setting 3 gives a start of 7.
		set { _startTime = (_pausedAt >= 0f ? _pausedAt : Now) - value; }
	}

	public bool Expired { get { return Elapsed >= Duration; } }

	public float TimeRemaining { get { return Mathf.Max(0f, Duration - Elapsed); } }

	public float ElapsedFraction { get { return Duration > 0f ? Mathf.Clamp01(Elapsed / Duration) : 1f; } }

	public void Pause()
	{
		if (_pausedAt < 0f)
			_pausedAt = Now;
	}

	public void Resume()
	{
		if (_pausedAt >= 0f)
		{
			_startTime += Now - _pausedAt;
			_pausedAt = -1f;
		}
	}
}

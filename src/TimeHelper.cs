using UnityEngine;

/// <summary>
/// A clock: time and the step of the current frame.
/// </summary>
public class TimeIndex
{
	public float DeltaTime;
	public float CurrentTime;
}

/// <summary>
/// The game's clocks. Game time follows Time.deltaTime and stops while Paused; game real time follows
/// unscaled time and also stops while Paused. Both catch up once a frame, when first read in that frame.
/// </summary>
public static class TimeHelper
{
	public static bool Paused;

	private static readonly TimeIndex _gameTime = new TimeIndex();
	private static float _gameRealTime;
	private static int _lastFrame = -1;
	private static float _lastTime, _lastRealTime;

	public static int FrameCount { get { return Time.frameCount; } }

	public static TimeIndex GameTime
	{
		get { Advance(); return _gameTime; }
	}

	public static float GameRealTime
	{
		get { Advance(); return _gameRealTime; }
	}

	private static void Advance()
	{
		if (_lastFrame == Time.frameCount)
			return;
		_lastFrame = Time.frameCount;
		_gameTime.DeltaTime = Paused ? 0f : Time.deltaTime;
		if (!Paused)
		{
			_gameTime.CurrentTime += Time.time - _lastTime;
			_gameRealTime += Time.unscaledTime - _lastRealTime;
		}
		_lastTime = Time.time;
		_lastRealTime = Time.unscaledTime;
	}
}

/// <summary>
/// Shorthand for TimeHelper.GameTime.
/// </summary>
public static class GameTime
{
	public static float DeltaTime { get { return TimeHelper.GameTime.DeltaTime; } }
	public static float CurrentTime { get { return TimeHelper.GameTime.CurrentTime; } }
}

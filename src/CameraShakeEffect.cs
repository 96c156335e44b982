using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shakes the camera it sits on. Each added shake fades out linearly over its duration on game
/// time (so it freezes while paused); the shakes' smooth noise offsets are summed and laid over the
/// position and rotation the camera was given this frame. Each shake also starts a pad rumble,
/// whose strengths and length can be overridden from the debug menu; no device is driven here, the
/// rumble is only kept.
/// </summary>
public class CameraShakeEffect : MonoBehaviour
{
	public static bool OverrideRumble;
	public static float RumbleDurationOverride = 0.2f;
	public static float RumbleStrengthOverride1 = 0.3f;
	public static float RumbleStrengthOverride2 = 0.6f;

	private struct Shake
	{
		public CameraShakeData Data;
		public float Strength;
		public float StartTime;
		public float Seed;
	}

	private readonly List<Shake> _shakes = new List<Shake>();

	private bool _applied;
	private Vector3 _basePos, _appliedPos;
	private Quaternion _baseRot, _appliedRot;

	private float _rumbleLow, _rumbleHigh, _rumbleEndTime;

	public void AddShake(CameraShakeData data, float strength)
	{
		if (data == null || strength <= 0f)
			return;
		float now = TimeHelper.GameTime.CurrentTime;
		Shake shake = new Shake();
		shake.Data = data;
		shake.Strength = strength;
		shake.StartTime = now;
		shake.Seed = Random.Range(0f, 100f);
		_shakes.Add(shake);

		float duration = OverrideRumble ? RumbleDurationOverride : data.RumbleDuration;
		float low = OverrideRumble ? RumbleStrengthOverride1 : data.RumbleStrengthLow * strength;
		float high = OverrideRumble ? RumbleStrengthOverride2 : data.RumbleStrengthHigh * strength;
		_rumbleLow = Mathf.Clamp01(Mathf.Max(low, now < _rumbleEndTime ? _rumbleLow : 0f));
		_rumbleHigh = Mathf.Clamp01(Mathf.Max(high, now < _rumbleEndTime ? _rumbleHigh : 0f));
		_rumbleEndTime = Mathf.Max(_rumbleEndTime, now + duration);
	}

	void LateUpdate()
	{
		Vector3 pos = transform.localPosition;
		Quaternion rot = transform.localRotation;
		// What we wrote last frame is replaced by its base; anything else was set by another script
		// this frame and becomes the new base.
		if (_applied)
		{
			if (pos == _appliedPos)
				pos = _basePos;
			if (rot == _appliedRot)
				rot = _baseRot;
		}
		_basePos = pos;
		_baseRot = rot;

		float now = TimeHelper.GameTime.CurrentTime;
		Vector3 offset = Vector3.zero;
		Vector3 tilt = Vector3.zero;
		for (int i = _shakes.Count - 1; i >= 0; i--)
		{
			Shake s = _shakes[i];
			float t = now - s.StartTime;
			if (s.Data == null || t >= s.Data.Duration)
			{
				_shakes.RemoveAt(i);
				continue;
			}
			float fade = s.Data.Duration > 0f ? 1f - t / s.Data.Duration : 0f;
			float phase = t * s.Data.Frequency;
			Vector3 n = new Vector3(Noise(s.Seed, phase), Noise(s.Seed + 31f, phase), Noise(s.Seed + 67f, phase));
			offset += n * (s.Data.PositionAmplitude * s.Strength * fade);
			tilt += new Vector3(n.y, n.z, n.x) * (s.Data.RotationAmplitude * s.Strength * fade);
		}

		if (_shakes.Count == 0)
		{
			if (_applied)
			{
				transform.localPosition = _basePos;
				transform.localRotation = _baseRot;
				_applied = false;
			}
			return;
		}

		transform.localPosition = _basePos + offset;
		transform.localRotation = _baseRot * Quaternion.Euler(tilt);
		_appliedPos = transform.localPosition;
		_appliedRot = transform.localRotation;
		_applied = true;
	}

	void OnDisable()
	{
		_shakes.Clear();
		if (_applied)
		{
			transform.localPosition = _basePos;
			transform.localRotation = _baseRot;
			_applied = false;
		}
	}

	// Smooth noise in -1..1 along one line through the noise field.
	private static float Noise(float seed, float phase)
	{
		return (float)PerlinNoise.GetNoise(seed, phase, 0.5) * 2f - 1f;
	}
}

using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// A looping sound played at this object while the component is enabled, stopped when it is
/// disabled.
/// </summary>
public class AmbientSound : MonoBehaviour
{
	[MasterAudio.SoundGroupAttribute]
	public string Sound;

	public float Volume = 1f;

	private SoundGroupVariation _variation;

	void OnEnable()
	{
		if (string.IsNullOrEmpty(Sound))
			return;
		PlaySoundResult result = MasterAudio.PlaySound3DAtTransform(Sound, transform, Volume, null, 0f, null, default(double?), false, false);
		if (result != null)
			_variation = result.ActingVariation;
	}

	void OnDisable()
	{
		if (_variation != null && _variation.IsPlaying)
			_variation.Stop(false, false);
		_variation = null;
	}
}

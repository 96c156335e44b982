using System;
using UnityEngine;

/// <summary>
/// The ambient sounds of a hole or course. Entries that share a channel take turns, picked at
/// random by their weighting.
/// </summary>
[CreateAssetMenu(menuName = "Background Audio Data")]
public class BackgroundAudioData : ScriptableObject
{
	[Serializable]
	public class AudioDataEntry
	{
		public AudioData Audio;
		[Tooltip("Relative chance of this sound being picked among its channel's entries.")]
		public int Weighting = 1;
	}

	public AudioDataEntry[] Entries = new AudioDataEntry[0];
}

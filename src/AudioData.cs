using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// One ambient sound: its MasterAudio group, the channel it plays on and the random wait before
/// it plays again.
/// </summary>
[CreateAssetMenu(menuName = "Audio Data")]
public class AudioData : ScriptableObject
{
	[SoundGroup]
	public string Sound;
	[Tooltip("Sounds on the same channel never overlap.")]
	public int ChannelId;
	[Tooltip("Seconds to wait, picked between these two, before the sound plays (again).")]
	public float MinDelay = 5f;
	public float MaxDelay = 15f;
	[Tooltip("Plays as soon as the hole starts instead of after a first wait.")]
	public bool StartImmediately;
}

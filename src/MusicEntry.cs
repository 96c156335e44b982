/*
 * Asset describing one music track: its sound group, name, composer, an optional loop track that
 * follows it, and its categories.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class MusicEntry : ScriptableObject
{
    [SoundGroup]
    public string Sound;
    public string Name;
    public string Composer;
    [Tooltip("USe this if this sound is an intro sound and needs to be followed by a loop sound")]
    public MusicEntry LoopMusic;
    public ECategory Category = ECategory.Generic;

    /// <summary>
    /// Values are powers of two so categories combine, e.g. Cave and Moon give 40.
    /// </summary>
    [System.Flags]
    public enum ECategory {
        None = 0,
        Generic = 1,
        Synth = 2,
        Magical = 4,
        Cave = 8,
        EndGame = 16,
        Moon = 32
    }
}

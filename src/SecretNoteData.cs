/*
 * Asset describing one secret note: its type (secret hole, challenge hole or challenge shortcut),
 * its state flag, an Id, the hole where it is found and the hole it names as unlocked, and
 * localizable main and flipped text strings.
 */
using Peltelix.Core;
using UnityEngine;

public class SecretNoteData : ScriptableObject {
    public enum ENoteType {
        SecretHole,
        ChallengeHole,
        ChallengeShortcut
    }

    public StateFlagRef StateFlag;

    public int Id;
    public HoleData LevelFoundIn;
    public HoleData LevelUnlocked;

    public ENoteType NoteType;

    [Localize(true, 1)]
    public string MainTitleOverride;

    [Localize(true, 3)]
    public string MainBodyOverride;

    [Localize(true, 1)]
    public string MainSubTextOverride;

    [Localize(true, 1)]
    public string FlippedTitle;

    [Localize(true, 5)]
    public string FlippedBody;


}

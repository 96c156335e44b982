/*
 * Asset holding localizable title, body and sub-text strings for secret-hole and challenge notes,
 * along with two lists of the note assets involved.
 */
using Peltelix.Core;
using System.Collections.Generic;
using UnityEngine;


public class SecretData : ScriptableObject {
    [Localize(false, 1)]
    public string SecretHoleTitleText;

    [Localize(true, 1)]
    public string ChallengeTitleText;

    [Localize(false, 1)]
    public string SecretHoleBodyText;

    [Localize(true, 3)]
    public string ChallengeHoleBodyText;

    [Localize(true, 3)]
    public string ChallengeShortcutBodyText;

    [Localize(true, 1)]
    public string SubText;

    /// <summary>
    /// Both lists start empty, so a new asset never has a null list.
    /// </summary>
    public List<SecretNoteData> SecretHoles = new List<SecretNoteData>();
    public List<SecretNoteData> ChallengeHoles = new List<SecretNoteData>();
}

using System.Collections.Generic;
using Peltelix.Core;
using UnityEngine;


/// <summary>
/// Sets a flag when all its assigned triggers have been passed through, all within one shot.
/// </summary>
public class MultiTriggerInShot : MonoBehaviour
{
    public List<TriggerObject> Triggers = new List<TriggerObject>();

    public StateFlagRef Flag;


    private int _numPassed;


    private void OnEnable()
    {
        // Subscribed only while enabled, so a disabled component keeps its count across shots.
        GameData.OnShotTaken += OnShotTaken;
    }

    private void OnDisable()
    {
        GameData.OnShotTaken -= OnShotTaken;
    }


    private void OnShotTaken()
    {
        _numPassed = 0;
    }


    public void OnPassThroughTrigger()
    {
        _numPassed ++;

        // Counts passes, not distinct triggers, so passing one trigger twice counts twice; an
        // empty list sets the flag on the first pass.
        if (_numPassed >= Triggers.Count)
        {
            Flag.SetBool(true, true);
        }
    }
}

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


    private HashSet<TriggerObject> _passed = new HashSet<TriggerObject>();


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
        _passed.Clear();
    }


    /// <summary>
    /// Each trigger's TriggerEvent passes the trigger itself, so passing one trigger twice counts
    /// once; an empty list sets the flag on the first pass.
    /// </summary>
    public void OnPassThroughTrigger(TriggerObject trigger)
    {
        _passed.Add(trigger);

        if (_passed.Count >= Triggers.Count)
        {
            Flag.SetBool(true, true);
        }
    }
}

// The host's part of a challenge's pieces on a hole: the orbs a challenge trigger finds among its children stand in
// the terrain file as props of their own (each where it is placed), after the trigger they belong to.
using UnityEngine;

public static partial class SceneBuilder
{
    /// <summary>An orb prop goes under the last challenge trigger placed before it, as the trigger's prefab holds its orbs.</summary>
    static void ParentChallengeOrb(LevelProp copy, ref Transform trigger)
    {
        if (copy.GetComponent<TimedMultiCollectTrigger>() != null || copy.GetComponent<OrbPathTrigger>() != null)
            trigger = copy.transform;
        else if (trigger != null && (copy.GetComponent<MultiCollectOrb>() != null || copy.GetComponent<OrbPathOrb>() != null))
            copy.transform.SetParent(trigger, true);
    }
}

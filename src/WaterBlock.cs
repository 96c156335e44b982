/*
 * Water block prefab component holding a UID and two replacement references.
 */
using UnityEngine;

public class WaterBlock : MonoBehaviour
{
    [Tooltip("Change this so it's unique for every block prefab. Leave untouched for the instances.")]
    public int UID;
    public WaterBlockReplacement Replacement;
    public WaterBlockReplacement AlternateReplacement;
}

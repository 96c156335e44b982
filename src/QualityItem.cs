/*
 * Groups the high, medium and low quality prefab references for one object.
 */
using UnityEngine;

public class QualityItem : ScriptableObject
{
    public ResourceRefObject HighQualityPrefab;
    public ResourceRefObject MediumQualityPrefab;
    public ResourceRefObject LowQualityPrefab;
}

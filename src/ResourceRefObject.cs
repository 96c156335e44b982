using System;

/// <summary>
/// A ResourceRef to an asset of any type (a prefab, a material, ...).
/// </summary>
[Serializable]
public class ResourceRefObject : ResourceRef<UnityEngine.Object>
{
}

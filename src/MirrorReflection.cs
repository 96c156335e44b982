using UnityEngine;

/// <summary>
/// Planar reflection of one object's surface (water in the course selector). Reflections are not
/// rendered here; the component only marks the surface.
/// </summary>
public class MirrorReflection : MonoBehaviour
{
}

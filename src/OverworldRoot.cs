/*
 * Publishes the most recently awakened object through Instance and keeps it across scene loads.
 */
using UnityEngine;

public class OverworldRoot : MonoBehaviour
{
    public static OverworldRoot Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }
}

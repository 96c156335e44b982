using UnityEngine;

// Objects that should only be present in Adventure mode.

public class AdventureObjectsToggle : MonoBehaviour
{
    public bool     UsedForAdventure = true;

    void    Awake()
    {
        // Active only when UsedForAdventure matches the current mode, so false marks objects that
        // exist only outside Adventure.
        gameObject.SetActive( UsedForAdventure == GameScene.InAdventureGame );
    }
}

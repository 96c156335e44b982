using System.Collections.Generic;
using UnityEngine;

// Game objects that we toggle active/inactive when this game-object becomes disabled/enabled so we can have more objects for gameplay. Fanciness!

public class InverseActiveState : MonoBehaviour
{
    public List<GameObject> Objects = new List<GameObject>();

    void OnEnable()
    {
        // These objects are always in the opposite state to this one. A null entry throws.
        Objects.ForEach( o => o.SetActive( false ) );
    }

    void OnDisable()
    {
        Objects.ForEach( o => o.SetActive( true ) );
    }
}

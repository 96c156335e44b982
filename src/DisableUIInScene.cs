/*
 * Waits one frame after Start, then destroys the first InGameView and MapSelectorView found, if
 * present.
 */
using System.Collections;
using UnityEngine;

public class DisableUIInScene : MonoBehaviour
{
    void Start ()
    {
        StartCoroutine(DestroyView());
    }

    IEnumerator DestroyView()
    {
        yield return null;
        
        var view = FindObjectOfType<InGameView>();
        if (view != null) Destroy(view.gameObject);

        var mss = FindObjectOfType<MapSelectorView>();
        if (mss != null) Destroy(mss.gameObject);
    }
}

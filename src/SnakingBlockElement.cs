/*
 * Holds a trail element's corner filler pieces. Start hides them and, one frame later, moves them
 * to the element's parent, after which the element's scale and active state no longer apply to
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using Peltelix.Core;
using UnityEngine;

public class SnakingBlockElement : MonoBehaviour {
    
    public List<GameObject> FillerPieces;

    private void Start()
    {
        for (int i = 0; i < FillerPieces.Count; ++i)
        {
            GameObject piece = FillerPieces[i];
            piece.gameObject.SetActive(false);
        }
        StartCoroutine(Reparent());
    }

    private IEnumerator Reparent()
    {
        yield return null;
        for (int i = 0; i < FillerPieces.Count; ++i)
        {
            GameObject piece = FillerPieces[i];
            piece.transform.parent = this.transform.parent;
        }
    }
}

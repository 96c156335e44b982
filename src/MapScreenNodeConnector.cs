/*
 * Holds references to two map-screen nodes and has no behaviour.
 */
using UnityEngine;
public class MapScreenNodeConnector : MonoBehaviour
{
    public MapScreenNode Node1;
    public MapScreenNode Node2;
}

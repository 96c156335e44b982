/*
 * Map-screen marker for one overworld node; pressing it asks the parent MapScreenUI to move there,
 * so Init must run first.
 */
using UnityEngine;
public class MapScreenNode : MonoBehaviour
{
    private MapScreenUI _parentUI;
    public OverworldManager.UIMapNode MapNode;
    public RectTransform RectTrans => base.transform as RectTransform;
    public void Init(MapScreenUI parentUI, OverworldManager.UIMapNode mapNode)
    {
        _parentUI = parentUI;
        MapNode = mapNode;
    }
    public void OnPress()
    {
        _parentUI.MoveToNode(MapNode);
    }
}

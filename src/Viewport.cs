/*
 * Represents one player's screen region, with Id indexing GameScene.Players. Setup fits the region
 * and that player's camera to a split-screen area, puts the player's projector and prediction arc
 * on a per-player layer, shows the in-game view and links the player's input module to this
 * viewport. Navigation events are forwarded to NavGroup when one is set.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class Viewport : View
{
    [System.NonSerialized] public int Id;
    [System.NonSerialized] public View CurrentView;
    public RawImage Vignette;

    public ButtonNavGroup NavGroup { get; set; }
    /// <summary>
    /// True once a NavGroup is assigned; the three forwarding methods drop events while it is null.
    /// </summary>
    public bool AcceptsMoveEvents { get { return NavGroup != null; } }

    public PlayerInfo Player
    {
        get
        {
            return GameScene.Players[Id];
        }
    }

    public void Setup()
    {
        RectTransform rtr = GetComponent<RectTransform>();
        // The loop counts every player, so activePlayerCount equals GameScene.NumPlayers.
        int activePlayerCount = 0;

        for(int i = 0; i < GameScene.NumPlayers; ++i)
        {
            activePlayerCount++;
        }

        // Two players get halves side by side; three or four get quadrants. With columns 2, Id 0
        // is top left (0,0.5)-(0.5,1), Id 1 top right, Id 2 bottom left (0,0)-(0.5,0.5) and Id 3
        // bottom right.
        int rows = (activePlayerCount > 1 && GameScene.IsSplitScreen) ? 2 : 1;
        int columns = (activePlayerCount > 2 && GameScene.IsSplitScreen) ? 2 : 1;

        if (rows > 1 || columns > 1)
        {
            bool right = Id % 2 == 1;
            bool top = Id < 2;
            rtr.anchorMin = new Vector2((right) ? 0.5f : 0f, (top && columns == 2) ? 0.5f : 0f);
            rtr.anchorMax = new Vector2((right) ? 1f : 0.5f, (top || columns == 1) ? 1f : 0.5f);

            PlayerCamera p = GameScene.Players[Id].PlayerCamera;
            // The camera's viewport rect uses the same normalized anchors, so the 3D view matches
            // the UI region.
            p.CameraObj.rect = new Rect(rtr.anchorMin, rtr.anchorMax - rtr.anchorMin);

            string layerName = "Player" + (Id + 1);
            // Expects layers named Player1, Player2 and so on; NameToLayer returns -1 for a layer
            // that doesn't exist.
            int layer = LayerMask.NameToLayer(layerName);
            p.TouchProjector.gameObject.layer = layer;
            List<Transform> allChildTransforms = new List<Transform>();
            ObjectHelper.RecursiveFindAllGameObjects(p.PredictionArc.transform, ref allChildTransforms);
            for (int i = 0; i < allChildTransforms.Count; ++i)
            {
                allChildTransforms[i].gameObject.layer = layer;
            }
     
            // The culling mask drops the Player1 layer and adds this player's layer, so the camera
            // draws its own arc and projector instead of player one's.
            int arrowCullingMask = p.CameraObj.cullingMask;
            arrowCullingMask &= ~MiscHelper.GetLayerMask("Player1");
            arrowCullingMask |= MiscHelper.GetLayerMask(layerName);
            p.CameraObj.cullingMask = arrowCullingMask;

            // Every object under the player's camera is renamed with a prefix such as "Plr 2 ".
            string pfix = "Plr " + (Id + 1).ToString() + " ";
            allChildTransforms = new List<Transform>();
            ObjectHelper.RecursiveFindAllGameObjects(p.transform, ref allChildTransforms);
            for (int i = 0; i < allChildTransforms.Count; ++i)
            {
                allChildTransforms[i].name = pfix + allChildTransforms[i].name;
            }

        }

        if(GameScene.CurrentHole != null && !GameScene.CurrentHole.IsMapLevel)
        {
            ShowInGameUI();
        }

        Vignette.enabled = GameData.VignetteOn;

        if (GameScene.Players[Id].InputModule != null)
        {
            GameScene.Players[Id].InputModule.enabled = true;
            GameScene.Players[Id].InputModule.Viewport = this;
        }

        Vignette.enabled = false;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if(GameScene.Players[Id].InputModule != null)
        {
            GameScene.Players[Id].InputModule.Viewport = null;

            // Player 0's input module stays enabled after its viewport is destroyed; other
            // players' modules are turned off.
            if(Id != 0)
            {
                GameScene.Players[Id].InputModule.enabled = false;
            }
        }
    }

    public void ShowInGameUI()
    {
        if(CurrentView != null)
        {
            // Destroy takes effect at the end of the frame, so the old view briefly coexists with
            // the new one.
            Destroy(CurrentView.gameObject);
        }

        CurrentView = Instantiate(GameUI.Instance.InGameUIPrefab, transform);
    }

    void UpdateVignetteVisibility()
    {
        Vignette.enabled = GameData.VignetteOn;
    }

    void OnPlayerVisibilityChanged(PlayerInfo player, bool visible)
    {
        // A player's visibility toggles this viewport's view only in shared-screen multiplayer.
        if(GameScene.NumPlayers > 1 && !GameScene.IsSplitScreen)
        {
            CurrentView.gameObject.SetActive(visible);
        }
    }

    public void MoveSelection(AxisEventData eventData)
    {
        if(NavGroup != null)
        {
            NavGroup.MoveSelection(eventData);
        }
    }

    public void SubmitSelection(BaseEventData eventData)
    {
        if (NavGroup != null)
        {
            NavGroup.SubmitSelection(eventData);
        }
    }

    public void CancelSelection(BaseEventData eventData)
    {
        if (NavGroup != null)
        {
            NavGroup.CancelSelection(eventData);
        }
    }
}

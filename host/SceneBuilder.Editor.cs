// The host's part of loading the in-game terrain editor's level: beside an ordinary hole's objects (terrain, tee, cup),
// the editor (TerrainEditorController with its free camera and brush rings), the ControllerSwitcher that moves between
// playing and editing, and the editor's views. The level starts on a new, flat terrain.
using UnityEngine;

public static partial class SceneBuilder
{
    /// <summary>The dedicated editing level (a hidden hole of the game's data, so that it has a par).</summary>
    const string EditorScene = "DEV_InGameEditor";

    static void BuildEditor(HoleData hole)
    {
        BlockyTerrain terrain = Object.FindObjectOfType<BlockyTerrain>();
        terrain.TileWidth = terrain.TileHeight = 16;
        terrain.CreateTerrain(Vector2.zero, new Vector2(terrain.TileWidth, terrain.TileHeight), false);
        PlayerStart start = Object.FindObjectOfType<PlayerStart>();
        start.transform.position = new Vector3(4, 1, 4);
        GolfHole cup = Object.FindObjectOfType<GolfHole>();
        cup.transform.position = new Vector3(12, 1, 12);
        BuildHoleProps(terrain.TerrainConfig, new PropData[0], hole); // the props the editor places, ready to copy

        GameObject editorObj = new GameObject("TerrainEditor");
        editorObj.SetActive(false);
        TerrainEditorController editor = editorObj.AddComponent<TerrainEditorController>();
        editor.IsInPureEditingLevel = true;
        editor.terrain = terrain;
        editor.StartPoint = start;
        editor.MainHole = cup.gameObject;
        // The free camera looks down on the middle of the terrain from above and behind.
        SimpleXComCam editCam = new GameObject("EditCam", typeof(SimpleXComCam)).GetComponent<SimpleXComCam>();
        editCam.transform.SetParent(editorObj.transform);
        editCam.transform.position = new Vector3(8, 0, 8);
        editCam.enabled = false; // until the switcher hands it control
        editCam.StickAxisCurve = AnimationCurve.Linear(0, 0, 1, 1);
        GameObject camObj = new GameObject("EditCamera", typeof(Camera));
        camObj.transform.SetParent(editCam.transform);
        camObj.transform.localPosition = new Vector3(0, 12, -12);
        camObj.transform.localEulerAngles = new Vector3(45, 0, 0);
        editCam.myCamera = camObj.transform;
        // The brush: its two rings and the texture brush ride on BrushRoot, which follows the cursor.
        editor.BrushRoot = new GameObject("BrushRoot");
        editor.BrushRoot.transform.SetParent(editorObj.transform);
        editor.InnerRing = new GameObject("InnerRing", typeof(StaticSoundWave)).GetComponent<StaticSoundWave>();
        editor.InnerRing.transform.SetParent(editor.BrushRoot.transform);
        editor.OuterRing = new GameObject("OuterRing", typeof(StaticSoundWave)).GetComponent<StaticSoundWave>();
        editor.OuterRing.transform.SetParent(editor.BrushRoot.transform);
        editor.InnerRing.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "InnerRing" };
        editor.OuterRing.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "OuterRing" };
        DiamondBrush brush = new GameObject("PaintBrush", typeof(DiamondBrush)).GetComponent<DiamondBrush>();
        brush.transform.SetParent(editor.BrushRoot.transform);
        brush.terrain = terrain;
        brush.ToAdjust = brush.transform;
        brush.TileMarkerPrefab = Engine.CreatePrefab("TileMarker", typeof(MaskMarker));
        brush.SplitTileMarkerPrefab = Engine.CreatePrefab("SplitTileMarker", typeof(MaskMarkerSplit));
        editor.PaintBrushes = new Brush[] { brush };

        ControllerSwitcher switcher = new GameObject("ControllerSwitcher").AddComponent<ControllerSwitcher>();
        switcher.transform.SetParent(editorObj.transform);
        switcher.editController = editor;
        switcher.editCamController = editCam;
        TerrainInGameEditorView view = new GameObject("TerrainInGameEditorView", typeof(RectTransform)).AddComponent<TerrainInGameEditorView>();
        view.transform.SetParent(editorObj.transform);
        view.EditorController = editor;
        view.controlSwitcher = switcher;
        TerrainInGameEditorView_3D view3D = new GameObject("TerrainInGameEditorView_3D").AddComponent<TerrainInGameEditorView_3D>();
        view3D.transform.SetParent(editorObj.transform);
        view3D.editorController = editor;
        view3D.MaskOn = new Material((Shader)null) { name = "MaskOn" };
        view3D.MaskOff = new Material((Shader)null) { name = "MaskOff" };
        // The markers a mask and its preview put on each tile are prefabs the view copies.
        view3D.MaskMarker = Engine.CreatePrefab("MaskMarker", typeof(MaskMarker)).GetComponent<MaskMarker>();
        view3D.MaskPreview = Engine.CreatePrefab("MaskPreview", typeof(MaskMarker)).GetComponent<MaskMarker>();

        Engine.PrepareSceneObject(editorObj);
        // What the editor holds, hovers or finds at run time starts empty, as the scene saves it.
        editor.manipulatedProp = editor.nearestProp = editor.hoveredIngredient = switcher.hoveringProp = null;
        editorObj.SetActive(true);
    }
}

/*
 * Drives the terrain editor end to end by starting a fresh game process per run and feeding it
 * console commands. Every run first plays the shared Editing prefix, which loads the editor level,
 * switches to edit mode and parks the mouse at the screen centre. Then come brush, undo, save or
 * load commands, and the values printed by the trailing `get` commands are read back from the end
 * of the output with Last. Tests that run twice on the same save folder check what a saved level
 * and its history bring back into a new process.
 */
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The in-game terrain editor's level (DEV_InGameEditor, as the debug menu's "Load scene" opens it): F5 leaves testing
/// for editing; the brush acts where the mouse points on the terrain (the middle of the screen is block 8,7, the
/// 121st block of the flat 16 x 16 terrain).
/// </summary>
public class EditorTests
{
    /// <summary>
    /// The mouse is placed last, after edit mode is on, so the first brush action already aims at
    /// the block under the screen centre.
    /// </summary>
    static readonly string[] Editing =
    {
        "wait 2", "call GameScene.LoadHole DEV_InGameEditor", "wait 3", "press GoToEditMode", "frames 2", "mouse 960 540",
    };

    /// <summary>
    /// Block 120 is the block under the cursor, and its mesh top reads "1" while the terrain is
    /// flat.
    /// </summary>
    const string Height = "get TerrainBlock[120].Filter.sharedMesh.bounds.max.y";
    /// <summary>
    /// Block 122 lies two blocks along from the cursor's block. It stays inside the circle brush,
    /// which is what the mask test needs.
    /// </summary>
    const string NeighbourHeight = "get TerrainBlock[122].Filter.sharedMesh.bounds.max.y";

    /// <summary>
    /// The saves folder decides which save files the game sees. Any "Error:" fails the test, and
    /// blank lines are dropped so that counting back from the end lands on the trailing `get`
    /// values.
    /// </summary>
    static string[] Run(string saves, params string[] commands)
    {
        string output = GameProcess.RunIn(saves, Editing.Concat(commands).ToArray());
        Assert.DoesNotContain("Error:", output);
        return output.Replace("\r", "").Split('\n').Where(line => line.Length > 0).ToArray();
    }

    /// <summary>
    /// With 10 lines and a count of 3, this skips 7 and returns the last three lines.
    /// </summary>
    static string[] Last(string[] lines, int count) => lines.Skip(lines.Length - count).ToArray();

    [Fact]
    public void RaisedBlockUndoesRedoesSavesAndLoadsBackInAFreshRun()
    {
        string saves = GameProcess.NewSaveFolder();
        string[] lines = Run(saves, "press PreviousBrush", "hold Paint 0.5", "wait 1", Height,
            "press Undo", "wait 1", Height, "press Redo", "wait 1", Height, "press OpenSaveLoad", "press QuickSave", "frames 2");
        // Raised height, then flat after Undo, then the raised height again after Redo.
        string[] heights = Last(lines, 3);
        Assert.True(float.Parse(heights[0]) > 2f);
        Assert.Equal("1", heights[1]);
        Assert.Equal(heights[0], heights[2]);
        Assert.True(File.Exists(Path.Combine(saves, "retrox_save.dat")));
        Assert.True(File.Exists(Path.Combine(saves, "retrox_save.history")));

        // The first Height reads the flat terrain of a fresh run, before Load brings the saved
        // level back.
        lines = Run(saves, Height, "press OpenSaveLoad", "press OpenLoadMenu", "frames 2", "press Load", "wait 1", Height,
            "press Undo", "wait 1", Height);
        Assert.Equal(new[] { "1", "2.5107427", "1" }, Last(lines, 3)); // the saved heights, then the saved history's undo
    }

    [Fact]
    public void MaskShapesSelectTilesAndOnlyMaskedTilesArePainted()
    {
        // First the load list of a save folder with no levels yet, and back (the list stays empty, no error).
        string[] lines = Run(GameProcess.NewSaveFolder(), "press OpenSaveLoad", "press OpenLoadMenu", "frames 2", "press Back",
            "frames 1", "press Back", "frames 1", "press PreviousBrush", "press ToggleMaskMode", "frames 2",
            "get TerrainEditorController.hoveredTiles.Count", "press NextBrushShape", "frames 1", "press NextBrushShape",
            "frames 1", "get TerrainEditorController.hoveredTiles.Count", "hold Paint 0.1",
            "get TerrainEditorController.currentMask.Count", "get TerrainEditorController.CurrentMaskMode",
            "press ToggleMaskMode", "frames 2", "hold Paint 0.5", "wait 1", Height, NeighbourHeight);
        // A circle of radius 3.3 around the snapped block holds 37 blocks; the world-aligned square 3 x 3.
        Assert.Equal(new[] { "37", "9", "9", "On" }, Last(lines, 6).Take(4));
        // The block under the cursor lies inside the mask, so the stroke raises it.
        Assert.True(float.Parse(Last(lines, 2)[0]) > 2f);
        Assert.Equal("1", Last(lines, 1)[0]); // inside the brush, outside the mask
    }

    [Fact]
    public void MaskBrushGrowsWithItsModalAxisAndNeverShrinksBelowOneTile()
    {
        // With the values below, one second at -1 widens the 3.3 radius to about 8.3. Three
        // seconds at +1 would take it below 1, so the radius stops at 1.
        string[] lines = Run(GameProcess.NewSaveFolder(), "press ToggleMaskMode", "frames 2", "axis BrushSizeChange -1",
            "hold BrushSizeModal 1", "get TerrainEditorController.hoveredTiles.Count", "axis BrushSizeChange 1",
            "hold BrushSizeModal 3", "get TerrainEditorController._paintAreaRadius",
            "get TerrainEditorController.hoveredTiles.Count");
        string[] values = Last(lines, 3);
        Assert.True(int.Parse(values[0]) > 37); // 5 units a second wider than the 3.3 it started at
        Assert.Equal("1", values[1]);
        Assert.Equal("1", values[2]); // only the block under the cursor
    }

    [Fact]
    public void TilesAndTreesPaintAndUndoAsOneStroke()
    {
        // Three NextBrush presses reach the brush that adds trees. Block 0, at the terrain's
        // corner, shows that the textured stroke stayed local to the brush.
        string[] lines = Run(GameProcess.NewSaveFolder(), "press NextBrush", "frames 1", "press NextBrush", "frames 1",
            "press NextBrush", "frames 1", "hold Paint 0.3", "wait 1", "get TerrainBlock[120].Trees.Count", "press Undo",
            "wait 1", "get TerrainBlock[120].Trees.Count", "press NextBrush", "frames 1", "press PaintTextureWithCircle",
            "press NextTexture", "hold Paint 0.3", "wait 1", "get TerrainBlock[120].TileIndex", "get TerrainBlock[0].TileIndex",
            "press Undo", "wait 1", "get TerrainBlock[120].TileIndex");
        // Tree added, tree undone, tile set, corner tile untouched, tile undone.
        Assert.Equal(new[] { "1", "0", "1", "0", "0" }, Last(lines, 5));
    }

    [Fact]
    public void HistoryStopsAtItsEndsAndANewStrokeDropsTheRedo()
    {
        // The second Undo and the second Redo each find nothing left to do, so each pair moves the
        // height only once.
        string[] lines = Run(GameProcess.NewSaveFolder(), "press PreviousBrush", "hold Paint 0.3", "wait 1",
            "press Undo", "wait 1", "press Undo", "wait 1", Height, "press Redo", "wait 1", "press Redo", "wait 1", Height,
            "press Undo", "wait 1", "hold Paint 0.2", "wait 1", Height, "press Redo", "wait 1", Height);
        string[] heights = Last(lines, 4);
        Assert.Equal("1", heights[0]);
        Assert.True(float.Parse(heights[1]) > 1.5f);
        // The new, shorter stroke gives a different height, and the Redo after it changes nothing.
        Assert.NotEqual(heights[1], heights[2]);
        Assert.Equal(heights[2], heights[3]);
    }

    [Fact]
    public void TeeHoleAndParAreSavedAndLoadedBack()
    {
        string saves = GameProcess.NewSaveFolder();
        // MoveTee places the tee at the centre block, 8,7. The mouse then moves right and down
        // before MoveHole, so the hole lands elsewhere.
        Run(saves, "press PreviousBrush", "frames 1", "press PreviousBrush", "frames 1", "press MoveTee", "frames 1",
            "mouse 1200 700", "press MoveHole", "frames 1", "press NextTexture", "frames 1", "press OpenSaveLoad",
            "press QuickSave", "frames 2");
        string saved = File.ReadAllText(Path.Combine(saves, "retrox_save.dat"));
        Assert.Contains("\"Par\":4", saved);

        string[] lines = Run(saves, "get GameScene.CurrentHole.Par", "press OpenSaveLoad", "press OpenLoadMenu", "frames 2",
            "press Load", "wait 1", "get GameScene.CurrentHole.Par", "get PlayerStart.transform.position.x",
            "get PlayerStart.transform.position.z", "get GolfHole.transform.position.x");
        string[] values = Last(lines, 5);
        // A fresh run has par 3 until Load restores the saved 4, and the tee's x and z match block
        // 8,7.
        Assert.Equal(new[] { "3", "4", "8", "7" }, values.Take(4));
        // The hole's x lies past 9 because the mouse was moved right of the screen centre before
        // MoveHole.
        Assert.True(float.Parse(values[4]) > 9f);
    }
}

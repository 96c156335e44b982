/// <summary>
/// The tool of the terrain editor. The in-game editor steps through the values with +1 and -1
/// from Settings up to PaintTexture (after which come the prop modes of
/// TerrainEditorController.ExtraMode), so those modes are declared in that order. PaintStamps and
/// Regions come after PaintTexture and are not reached by that cycle: stamps need stamp data that
/// nothing in the game builds, and PaintBlocks has no Regions tool.
/// </summary>
public enum EEditMode
{
	Settings,
	RaiseTerrain,
	PaintHeight,
	SmoothHeight,
	PaintLayers,
	PaintTrees,
	PaintTexture,
	PaintStamps,
	Regions
}

/// <summary>
/// Shape of the mask brush of the in-game terrain editor. Circle selects blocks within the radius;
/// Square uses a square turned with the brush ring; WorldAlignedSquare uses a square along the
/// world axes. Max ends the cycle of NextBrushShape, and PrevBrushShape wraps from Circle to the
/// last shape, WorldAlignedSquare. (TerrainHelper has its own nested BrushShape for PaintBlocks.)
/// </summary>
public enum BrushShape
{
	Circle,
	Square,
	WorldAlignedSquare,
	Max
}

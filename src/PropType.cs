/// <summary>
/// Which kind of prop an editor history step refers to: a LevelProp placed on the terrain, or a
/// TerrainProp (tree) that belongs to a block.
/// </summary>
public enum PropType
{
	Level,
	Terrain
}

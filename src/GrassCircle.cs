using System.Collections.Generic;
using Peltelix.Core;
using UnityEngine;

/// <summary>
/// A circle on the ground that changes the grass point cloud around it: it can tint the plants
/// inside it (which plant set grows there, by colour channel), raise or lower their height, add
/// grass where a grass tile failed the surface test, or clear grass. Every enabled circle is in
/// Circles, which GrassPointCloudRenderer reads.
/// </summary>
public class GrassCircle : MonoBehaviour
{
	/// <summary>
	/// Channel of the plant-split texture: Black picks the main plants, Green and Blue the two
	/// extra sets.
	/// </summary>
	public enum EColour
	{
		Black,
		Green,
		Blue
	}

	public static List<GrassCircle> Circles = new List<GrassCircle>();

	[Tooltip("Radius in world units")]
	public float MaxRange = 2f;

	public bool ModifyColour = true;
	public EColour Colour;
	public float IntensityRatio;

	[Tooltip("Height added to the plants at the centre; 0 leaves heights alone")]
	public float MaxHeightModifier;
	[Range(0f, 1f)]
	public float MinRangeRatioForHeights = 0.5f;

	[Tooltip("Allows grass inside the circle on a grass tile whose surface did not match")]
	public bool PlaceGrass;
	[Tooltip("Tile types PlaceGrass applies to; empty means any")]
	public List<TerrainTile.ETileType> PlaceOnTiles = new List<TerrainTile.ETileType>();
	[Tooltip("Removes all grass inside the circle")]
	public bool RemoveGrass;

	private void OnEnable()
	{
		if (!Circles.Contains(this))
		{
			Circles.Add(this);
		}
	}

	private void OnDisable()
	{
		Circles.Remove(this);
	}

	private bool Contains(Vector3 pos)
	{
		return transform.position.SquareDistanceXZ(pos) <= MaxRange * MaxRange;
	}

	/// <summary>
	/// True when a placing circle covers pos and accepts the tile found there.
	/// </summary>
	public static bool CanPlaceGrassHere(Vector3 pos, TerrainTile tile)
	{
		for (int i = 0; i < Circles.Count; i++)
		{
			GrassCircle circle = Circles[i];
			if (circle == null || !circle.PlaceGrass || !circle.Contains(pos))
			{
				continue;
			}
			if (circle.PlaceOnTiles.Count == 0 || (tile != null && circle.PlaceOnTiles.Contains(tile.TileType)))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True when a removing circle covers pos.
	/// </summary>
	public static bool RemoveGrassHere(Vector3 pos)
	{
		for (int i = 0; i < Circles.Count; i++)
		{
			GrassCircle circle = Circles[i];
			if (circle != null && circle.RemoveGrass && circle.Contains(pos))
			{
				return true;
			}
		}
		return false;
	}
}

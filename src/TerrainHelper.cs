/*
 * Edits a grid of TerrainBlock meshes that are looked up by IntPoint block coordinates in a
 * dictionary callers pass by ref. PaintBlocks applies one brush stroke to the blocks near the
 * brush and collects each block it counts as changed in _blocksEdited. UpdateBlockMeshes then
 * works through that list: after texture painting it merges and re-splits blocks, and after other
 * edits it smooths edge and interior vertices. It then refreshes colliders and trees and clears
 * the list. BuildVertBoundaryData precomputes per-vertex distances to the edge of a surface-type
 * region, PaintWaterBlocks moves whole water islands, and the static delegates let other code
 * observe tile, geometry and tree changes.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Globalization;
using Peltelix.Core;

public class TerrainHelper
{
	/// <summary>
	/// Raised by PaintBlocks, when it tracks state, the first time a block whose tile index changed
	/// enters the edited list; prevTileIndex is the index before the stroke.
	/// </summary>
	public delegate void TerrainBlockTileIndexChanged(BlockyTerrain terrain, TerrainBlock block, int prevTileIndex);
	/// <summary>
	/// prevHeights holds the y of the block mesh's first 16 vertices, captured before the stroke;
	/// this is raised instead of the tile event when the tile index is unchanged.
	/// </summary>
	public delegate void TerrainBlockGeometryChanged(BlockyTerrain terrain, TerrainBlock block, float[] prevHeights);
	public delegate void TerrainBlockSplit(BlockyTerrain terrain, TerrainBlock oldBlock, TerrainBlock splitBlock);
	/// <summary>
	/// Signature shared by OnTreeAdded and OnTreeRemoved.
	/// </summary>
	public delegate void TreeAction(BlockyTerrain terrain, TerrainProp tree);

	public static TerrainBlockTileIndexChanged OnBlockTileIndexChanged;
	public static TerrainBlockGeometryChanged OnBlockGeometryChanged;
	public static TerrainBlockSplit OnBlockSplit;
	/// <summary>
	/// Fired after the new tree is parented, placed, rotated and scaled, so handlers see its final
	/// transform.
	/// </summary>
	public static TreeAction OnTreeAdded;
	/// <summary>
	/// Fired after the tree leaves the block's list but before DestroyImmediate, so handlers can
	/// still read the prop.
	/// </summary>
	public static TreeAction OnTreeRemoved;

	/// <summary>
	/// Negative sentinels compared with terrain.PaintPatternIndex; when painting with patterns,
	/// each swaps the block's tile for the configured Hidden, Water or Fake tile. They are static
	/// fields rather than constants, and -1 is also the pattern index written when patterns are
	/// off.
	/// </summary>
	public static int HiddenTilePatternIndex = -1;
	public static int WaterTilePatternIndex = -2;
	public static int FakeTilePatternIndex = -3;

	/// <summary>
	/// Only Square changes behaviour here: texture painting then uses an axis-aligned box instead
	/// of the radial distance, while Circle and Diamond both take the radial test.
	/// </summary>
	public enum BrushShape
	{
		Circle,
		Square,
		Diamond
	}

	public const float MIN_CLOSE_VERT_DIST = 0.09f;
	/// <summary>
	/// Square of MIN_CLOSE_VERT_DIST (0.09 × 0.09), for comparing against squared distances.
	/// </summary>
	public const float MIN_CLOSE_VERT_SQUARE_DIST = 0.0081f;
	
	/// <summary>
	/// Returns every active TerrainBlock under the terrain's transform, including split halves
	/// parented under another block.
	/// </summary>
	public static TerrainBlock[] GetValidBlocks(BlockyTerrain terrain, bool testHeightLayer = true)
	{
		return  terrain.transform.GetComponentsInChildren<TerrainBlock>();
	}
	
	/// <summary>
	/// Splits an unsplit block diagonally when two perpendicular sides border the same tile. It
	/// collects up to four qualifying side neighbours and picks the first tile index held by
	/// exactly two of them. If those two sides meet at a corner, it creates a split at that corner
	/// using that tile and the highest pattern index seen for it. With canRecurse it also calls
	/// itself once on each neighbour found, with recursion off. Returns null for a null or already
	/// split block, otherwise the block.
	/// </summary>
	public static TerrainBlock TryToSplitBlock(TerrainBlock block, BlockyTerrain terrain, ref Dictionary<IntPoint, TerrainBlock> _blockLocs, bool canRecurse)
	{	
		if(block == null)
		{
			return null;
		}

		if(block.IsSplit == true)
		{
			return null;
		}

		// Steps through the four side neighbours in the order left (-1,0), down (0,-1), right
		// (1,0), up (0,1); that step is direction index i, which later becomes the split corner.
		IntPoint neighbourLoc = new IntPoint(-1, 0);
		IntPoint _block_loc = new IntPoint();

		int topTextureCount = 0;
		// tileCounts counts qualifying neighbours per tile index, and tilePatterns keeps the
		// highest pattern index seen per tile, starting at -1; both are sized to the configured
		// tile list, so neighbour tile indices are used directly as array indices.
		int[] tileCounts = new int[terrain.TerrainConfig.TerrainTiles.Count];
		int[] tilePatterns = new int[terrain.TerrainConfig.TerrainTiles.Count];
		for(int i = 0; i < tilePatterns.Length; i++)
		{
			tilePatterns[i] = -1;
		}
		// _neighbourIndices[n] and neighbours[n] record the direction and block of the n-th
		// qualifying neighbour, filled in direction order, so an earlier slot always holds a
		// smaller direction.
		int[] _neighbourIndices = new int[4] {-1, -1, -1, -1};
		TerrainBlock[] neighbours = new TerrainBlock[4];
		int topTileIndex = 0;	
		int topPattern = 0;	
		for(int i = 0; i < 4; i++)
		{
			if(i == 0 || i == 2)
			{
				neighbourLoc.y = 0;
			}
			else if(i == 1)
			{
				neighbourLoc.y = -1;
			}
			else
			{
				neighbourLoc.y = 1;
			}
			
			_block_loc.x = block.BlockX + neighbourLoc.x;
			_block_loc.y = block.BlockZ + neighbourLoc.y;
			
			TerrainBlock neighbour = null;
			if(_blockLocs.TryGetValue(_block_loc, out neighbour) == true)
			{	
				// When the neighbour is split and this half has our surface type, the test moves
				// to its other half, the part that can differ from us.
				if(neighbour.IsSplit == true && neighbour.SurfaceType == block.SurfaceType)
				{
					neighbour = neighbour.OtherSplitBlock;
				}

				// Grass neighbours never count, and neither do neighbours with both our surface
				// type and our tile index.
				if(neighbour.SurfaceType != TerrainTile.ETileType.Grass)
				{
					if(neighbour.SurfaceType != block.SurfaceType || neighbour.TileIndex != block.TileIndex)
					{
						bool applySplit = true;
						// A split neighbour only counts if its upper corner is one of the two
						// corners after direction i, wrapped mod 4; for i = 3 those are 0 and 1.
						if(neighbour.IsSplit == true)
						{
							int neighbourSplitIndex1 = i + 1;
							if(neighbourSplitIndex1 > 3)
							{
								neighbourSplitIndex1 -= 4;
							}
							int neighbourSplitIndex2 = neighbourSplitIndex1 + 1;
							if(neighbourSplitIndex2 > 3)
							{
								neighbourSplitIndex2 -= 4;
							}
							if(neighbourSplitIndex1 != neighbour.SplitUpperCorner && neighbourSplitIndex2 != neighbour.SplitUpperCorner)
							{
								applySplit = false;
							}
						}

						if(applySplit == true)
						{
							topTileIndex = neighbour.TileIndex;
							topPattern = neighbour.PatternIndex;

							_neighbourIndices[topTextureCount] = i;
							neighbours[topTextureCount] = neighbour;
							topTextureCount++;

							tileCounts[neighbour.TileIndex]++;

							if(neighbour.PatternIndex > tilePatterns[neighbour.TileIndex])
							{
								tilePatterns[neighbour.TileIndex] = neighbour.PatternIndex;
							}
						}
					}
				}
				
				// The nested call gets the neighbour after any switch to its other half; a split
				// neighbour returns null straight away there.
				if(canRecurse == true)
				{
					TryToSplitBlock(neighbour, terrain, ref _blockLocs, false);
				}
			}
			neighbourLoc.x++;
			if(neighbourLoc.x == 2)
			{
				neighbourLoc.x = 0;
			}
		}
		
		// Fewer than two differing neighbours leaves no corner to cut.
		if(topTextureCount < 2)
		{
			return block;
		}
		
		topTextureCount = 0;		
		int[] _validNeighbourIndices = new int[2];
				
		// Only the first tile index with exactly two neighbours is used, so three or four
		// neighbours of one tile give no split. E.g. left and down both on tile 3 give
		// tileCounts[3] = 2 and slots 0 and 1.
		for(int i = 0; i < tileCounts.Length; i++)
		{
			if(tileCounts[i] == 2)
			{
				topTileIndex = i;
				topPattern = tilePatterns[i];
				for(int j = 0; j < _neighbourIndices.Length; j++)
				{
					if(neighbours[j] != null && neighbours[j].TileIndex == i)
					{
						_validNeighbourIndices[topTextureCount] = j;
						topTextureCount++;
					}
				}
				break;
			}
		}
		
		// If no tile has exactly two neighbours, topTextureCount stays 0 and the block is returned
		// unchanged.
		if(topTextureCount == 2)
		{
			int diff = MathHelper.Abs(_neighbourIndices[_validNeighbourIndices[0]] - _neighbourIndices[_validNeighbourIndices[1]]);
			
			// A direction difference of 1 or 3 means the two sides are perpendicular; 2 means
			// opposite sides, which share no corner.
			if(diff == 1 || diff == 3)
			{
				int result = _neighbourIndices[_validNeighbourIndices[0]];
				
				// The first direction is the smaller one, so pairs map to corners (0,1)→0,
				// (1,2)→1, (2,3)→2 and (0,3)→3, the last through -1 + 4.
				if(result == 0 && _neighbourIndices[_validNeighbourIndices[1]] == 3)
				{
					result -= 1;
				}
				
				if(result < 0)
				{
					result += 4;
				}
				
				if(block.IsSplit == false || block.SplitUpperCorner != result)
				{	
					// Locked blocks are never split.
					if(block.IsLocked == false)
					{
						if(block.IsSplit == true)
						{
							int prevTextureIndex = block.TileIndex;
							int prevPatternIndex = block.PatternIndex;
							if(block.IsSplitParent() == true)
							{
								block = terrain.MergeBlocks(block, block.OtherSplitBlock);
							}
							else
							{
								block = terrain.MergeBlocks(block.OtherSplitBlock, block);
							}

							if(block.TileIndex != prevTextureIndex)
							{
								block.TileIndex = prevTextureIndex;
							}
							if(block.PatternIndex != prevPatternIndex)
							{
								block.PatternIndex = prevPatternIndex;
							}
						}
						
						BlockyTerrain.CreateSplitBlock(block, result, terrain, topTileIndex, topPattern, false);
					}
				}
			}
		}
		return block;
	}

	/// <summary>
	/// Averages GetAverageHeight over blocks that pass the paint filter and whose origin lies
	/// within the radius in XZ; squareRadius must already be squared. PaintBlocks takes such a
	/// value as smoothTotal, the target height for SmoothHeight.
	/// </summary>
	public static float GetSmoothTotal(BlockyTerrain terrain, ref TerrainBlock[] blocks, Vector3 _paintAreaPos, float squareRadius)
	{
		float smoothTotal = 0.0f;
		float smoothBlocks = 0.0f;
		foreach(TerrainBlock block in blocks)
		{
			if(terrain.PaintTileFilter == TerrainTile.ETileType.None || block.MatchesFilter(terrain.PaintTileFilter) == true)
			{
				float _squareTargetDist = block.transform.position.SquareDistanceXZ(_paintAreaPos);
				if(_squareTargetDist < squareRadius)
				{
					smoothBlocks += 1.0f;
					smoothTotal += block.GetAverageHeight();
				}
			}
		}
		// With no qualifying block this is 0 / 0, which gives NaN for floats.
		smoothTotal /= smoothBlocks;
		return smoothTotal;
	}

	// vertically lift the center vertices of the faces of this block
	public static void SmoothBlockInside(TerrainBlock block, ref Dictionary<IntPoint, TerrainBlock> _blockLocs)
	{
		IntPoint cornerLoc = new IntPoint(1, 0);
		
		// Mesh.vertices returns a copy, so edits go into this array and are written back at the
		// end. Neighbours are read from their current meshes, so blocks already smoothed earlier
		// in the same pass feed in their new heights.
		Vector3[] vertices = block.Filter.sharedMesh.vertices;
		Vector3 pos = block.transform.position;
		
		TerrainBlock upBlock = null;
		TerrainBlock leftBlock = null;	
		TerrainBlock rightBlock = null;
		TerrainBlock downBlock = null;	
		_blockLocs.TryGetValue(new IntPoint(block.BlockX + 1, block.BlockZ), out rightBlock);
		_blockLocs.TryGetValue(new IntPoint(block.BlockX - 1, block.BlockZ), out leftBlock);
		_blockLocs.TryGetValue(new IntPoint(block.BlockX, block.BlockZ + 1), out upBlock);
		_blockLocs.TryGetValue(new IntPoint(block.BlockX, block.BlockZ - 1), out downBlock);

		// Rows follow the edge order used elsewhere here (edge 0 on the -Z side, 1 on +X, 2 on +Z,
		// 3 on -X) and give each edge's neighbours before and after it, going counter-clockwise.
		TerrainBlock[,] neighbourBlocks = new TerrainBlock[,]
		{
			{ leftBlock, rightBlock },
			{ downBlock, upBlock },
			{ rightBlock, leftBlock },
			{ upBlock, downBlock }
		};

		for (int i = 0; i < 4; i++)
		{
			// Folded edges of a split block are left alone, as in SmoothBlockEdges.
			if (!block.IsSplit || !block.EdgeIsFolded(i))
			{
				TerrainBlock prevBlock = neighbourBlocks[i, 0];
				TerrainBlock nextBlock = neighbourBlocks[i, 1];

				int nextCorner = TerrainBlock.IncCorner(i);
				TerrainBlock farPrevBlock = neighbourBlocks[nextCorner, 0];
				TerrainBlock farNextBlock = neighbourBlocks[nextCorner, 1];

				int farPrevCorner = TerrainBlock.DecCorner(i);
				int prevCorner = TerrainBlock.DecCorner(i, 2);

				Vector3 prevPos = pos + vertices[BlockyTerrain.Edges[prevCorner][2]];
				Vector3 centerPos = pos + vertices[BlockyTerrain.Edges[i][1]];
				Vector3 farPrevPos = pos + vertices[BlockyTerrain.Edges[farPrevCorner][2]];
				Vector3 farNextPos = pos + vertices[BlockyTerrain.Edges[nextCorner][1]];

				// A missing neighbour is replaced by mirroring one edge point through the one
				// beside it, a straight-line extrapolation, so the curve stays straight at the
				// terrain's border.
				Vector3 leftNeighbour = farNextBlock != null ? farNextBlock.transform.position + farNextBlock.Filter.sharedMesh.vertices[BlockyTerrain.Edges[prevCorner][2]] : prevPos + (prevPos - centerPos);
				Vector3 rightNeighbour = farPrevBlock != null ? farPrevBlock.transform.position + farPrevBlock.Filter.sharedMesh.vertices[BlockyTerrain.Edges[i][1]] : centerPos - (prevPos - centerPos);
				Vector3 nextNeighbour = prevBlock != null ? prevBlock.transform.position + prevBlock.Filter.sharedMesh.vertices[BlockyTerrain.Edges[farPrevCorner][2]] : farPrevPos - (farNextPos - farPrevPos);
				Vector3 prevNeighbour = nextBlock != null ? nextBlock.transform.position + nextBlock.Filter.sharedMesh.vertices[BlockyTerrain.Edges[nextCorner][1]] : farNextPos + (farNextPos - farPrevPos);

				// Neighbour heights far off the straight-line trend are pulled in before sampling,
				// so a cliff next door doesn't make the curve overshoot.
				GetLimitedNeighbourEdgeHeights(farPrevPos.y, farNextPos.y, ref nextNeighbour.y, ref prevNeighbour.y);

				GetLimitedNeighbourEdgeHeights(prevPos.y, centerPos.y, ref leftNeighbour.y, ref rightNeighbour.y);

				// Each inner vertex gets the mean of two Catmull-Rom samples, t = 0.1 on one edge
				// line and t = 0.9 on the other, both turned back into local height by subtracting
				// pos.
				float center1Height = (MathHelper.CatmullRom(nextNeighbour, farPrevPos, farNextPos, prevNeighbour, 0.1f) - pos).y;
				float center2Height = (MathHelper.CatmullRom(leftNeighbour, prevPos, centerPos, rightNeighbour, 0.9f) - pos).y;
				vertices[BlockyTerrain.InnerCorners[i]].y = (center1Height + center2Height) * 0.5f;
			}
			
			if(cornerLoc.x != 0)
			{
				cornerLoc.y = cornerLoc.x;
				cornerLoc.x = 0;
			}
			else
			{
				cornerLoc.x = -cornerLoc.y;
				cornerLoc.y = 0;
			}
		}
		
		block.Filter.sharedMesh.vertices  = vertices;
		block.Filter.sharedMesh.RecalculateNormals();
		block.Filter.sharedMesh.RecalculateBounds();
	}

	// Joins the corners of this block to the blocks opposite corners
	public static void JoinBlockCorners(TerrainBlock block, ref Dictionary<IntPoint, TerrainBlock> _blockLocs)
	{
		// Snaps each corner's height to a coinciding corner of any of the eight neighbours.
		// cornerStates tracks each corner: 0 untouched, 1 snapped to water, 2 snapped to land and
		// final. Land heights therefore win over water, and the first water match is kept only
		// until land is found. The mesh is written back only when something changed.
		Vector3[] vertices = block.Filter.sharedMesh.vertices;
		IntPoint _block_loc = new IntPoint();

		Vector3[] cornerPositions = new Vector3[4];
		int[] cornerStates = new int[] {0, 0, 0, 0};
		Vector3 pos = block.transform.position;
		for(int i = 0; i < 4; i++)
		{
			cornerPositions[i] = pos + vertices[BlockyTerrain.Corners[i]];
		}
		
		bool dirty = false;
		// The outer variable steps the X offset and the inner one the Z offset, despite their
		// names; (0,0) is this block.
		for(int y = -1; y <= 1; y++)
		{
			_block_loc.x = block.BlockX + y;
			for(int x = -1; x <= 1; x++)
			{
				if(x == 0 && y == 0)
				{
					continue;
				}
				_block_loc.y = block.BlockZ + x;
				TerrainBlock neighbour = null;
				if(_blockLocs.TryGetValue(_block_loc, out neighbour) == true && neighbour != null)
				{
					Vector3 neighPos = neighbour.transform.position;
					Vector3[] neighVertices = neighbour.Filter.sharedMesh.vertices;
					for(int i = 0; i < 4; i++)
					{
						if(cornerStates[i] != 2)
						{
							// join opposite corners
							for(int j = 0; j < 4; j++)
							{
								// A corner is never matched against the neighbour's corner with
								// the same index.
								if(i == j)
								{
									continue;
								}
								
								Vector3 cornerPos = neighPos + neighVertices[BlockyTerrain.Corners[j]];
								// Match in XZ within 0.09 units; only the height is copied, and XZ
								// stays as is.
								if(cornerPositions[i].PointIsCloseEnoughInXZ(cornerPos, MIN_CLOSE_VERT_DIST) == true)
								{
									if(neighbour.SurfaceType != TerrainTile.ETileType.Water)
									{
										cornerStates[i] = 2;
										dirty = true;
										vertices[BlockyTerrain.Corners[i]].y = cornerPos.y;
									}
									else if(cornerStates[i] == 0)
									{
										cornerStates[i] = 1;
										dirty = true;
										vertices[BlockyTerrain.Corners[i]].y = cornerPos.y;
									}
								}
							}
						}
					}
				}
			}
		}
		if(dirty == true)
		{
			block.Filter.sharedMesh.vertices = vertices;
			block.Filter.sharedMesh.RecalculateNormals();
			block.Filter.sharedMesh.RecalculateBounds();
		}
	}

	/// <summary>
	/// Samples stamp geometry under each block. For each of the first 16 mesh vertices it casts a
	/// 40-unit ray on the TerrainStamp layer, from 20 units above going down or 20 below going up,
	/// and stores the hit height relative to the terrain's y. Misses store -9999. Every call
	/// rewrites all 16 entries, so a second call for the other side replaces the first.
	/// </summary>
	public static void BuildStampData(BlockyTerrain terrain, TerrainBlock[] blocks, bool checkTopSide)
	{
		RaycastHit hit;
		int mask = MiscHelper.GetLayerMask("TerrainStamp");
		Vector3 dir = checkTopSide == true ? Vector3.down : Vector3.up;
		float checkOffset = checkTopSide == true ? 20.0f : -20.0f;	// since the mesh raycast doesn't hit backfaces, do separate checks for both sides of the block
		float terrainY = terrain.transform.position.y;

		foreach(TerrainBlock block in blocks)
		{
			if(block.StampHeights == null)
			{
				// Allocated once per block and reused on later calls.
				block.StampHeights = new float[16];
			}
			Vector3[] vertices = block.Filter.sharedMesh.vertices;
			for(int k = 0; k < 16; k++)
			{
				Vector3 pos = block.transform.TransformPoint(vertices[k]);
				pos.y += checkOffset;
				if(Physics.Raycast(pos, dir, out hit, 40.0f, mask))
				{
					block.StampHeights[k] = hit.point.y - terrainY;
				}
				else
				{
					block.StampHeights[k] = -9999.0f;
				}
			}
		}
	}

	/// <summary>
	/// Computes VertDistToBoundary for blocks matching filter: each vertex's XZ distance to the
	/// edge of its filter region. Pass one groups blocks into islands, flags boundary vertices and
	/// measures distances inside each boundary block. JoinIsland then builds joinedIslands. The
	/// last pass refines boundary blocks against boundary vertices in their 3×3 neighbourhood. It
	/// also gives inner blocks distances to nearby boundary blocks, or float.MaxValue when none
	/// lies within the paint area plus one.
	/// </summary>
	public static void BuildVertBoundaryData(TerrainBlock[] blocks, TerrainTile.ETileType filter, float _paintAreaRadius, float _paintSoftness, ref Dictionary<IntPoint, TerrainBlock> _blockLocs)
	{
		IntPoint _block_loc = new IntPoint();
		// visited maps each processed block to its island. A block is added only when processed
		// itself, so a later block links to an earlier neighbour's island through ReparentIslands.
		Dictionary<TerrainBlock, TerrainIsland> visited = new Dictionary<TerrainBlock, TerrainIsland>();
		List<TerrainIsland> _islands = new List<TerrainIsland>();
		for(int b_i = 0; b_i < blocks.Length; b_i++)
		{
			TerrainBlock block = blocks[b_i];
				
			if(block == null)
			{
				continue;
			}
			
			// For a split block, work continues with whichever half matches the filter; if neither
			// does, the block is skipped below.
			if(block.IsSplit == true && block.MatchesFilter(filter) == false)
			{
				block = block.OtherSplitBlock;
			}
			
			if(block.MatchesFilter(filter))
			{
				// mark the blocks of adjacent islands so we can continue recursing through them
				TerrainIsland parentIsland = null;
				if(visited.TryGetValue(block, out parentIsland) == false)
				{
					parentIsland = new TerrainIsland();
					visited[block] = parentIsland;
					_islands.Add(parentIsland);
				}
				
				bool isBoundary = false;
				
				// store the indices of the vertices that are within 1 unit of a different surface type
				bool[] boundaryVertIndices = new bool[16];

				// we are visiting this block again since its other split block is not the same surface type filter we are checking, so we merely want to check
				// for the edge of this half to match the new edges. Do not recurse and find all additional boundaries
				if(block.IsSplit == true && block.OtherSplitBlock.MatchesFilter(filter) == false)
				{ 
					isBoundary = true;
					// The two edges before the split corner (corner - 2 and corner - 3, wrapped)
					// face the non-matching half; e.g. corner 0 marks edges 2 and 1, and corner 3
					// marks edges 1 and 0.
					foreach(int splitIndex in new int[2] {block.SplitUpperCorner - 2, block.SplitUpperCorner - 3})
					{
						int i = splitIndex;
						if(i < 0)
						{
							i += 4;
						}
						int[] edge = BlockyTerrain.Edges[i];
						for(int j = 0; j < 4; j++)
						{
							boundaryVertIndices[edge[j]] = true;
						}
					}		
				}
				
				Vector3 pos = block.transform.position;
				Vector3[] vertices = block.Filter.sharedMesh.vertices;
				// Scans the eight surrounding cells; a cell with no block is ignored rather than
				// counted as a boundary.
				for(int x = -1; x <= 1; x++)
				{
					_block_loc.x = block.BlockX + x;
					for(int y = -1; y <= 1; y++)
					{
						if(x == 0 && y == 0)
						{
							continue;
						}
						
						_block_loc.y = block.BlockZ + y;
						TerrainBlock neighbour = null;					
						if(_blockLocs.TryGetValue(_block_loc, out neighbour) == true && neighbour != null)
						{
							if(neighbour.IsSplit == true && neighbour.MatchesFilter(filter) == false)
							{
								neighbour = neighbour.OtherSplitBlock;
							}
							
							// Prefers the non-water half of a split neighbour when that half's
							// surface type equals filter.
							if(neighbour.IsSplit == true && neighbour.SurfaceType == TerrainTile.ETileType.Water && neighbour.OtherSplitBlock.SurfaceType == filter)
							{
								neighbour = neighbour.OtherSplitBlock;
							}

							bool neighbourMatches = neighbour.MatchesFilter(filter);
							bool boundary = !neighbourMatches;
							if(neighbourMatches == true)
							{
								// A matching neighbour still counts as a boundary when a split is
								// involved, neither block's other half matches, and no corner of
								// this block lies within 0.09 in XZ of any corner of the
								// neighbour. If they do touch, any of this block's vertices that
								// coincide with a vertex of the neighbour's non-matching half are
								// flagged instead.
								if(block.IsSplit == true || neighbour.IsSplit == true)
								{
									// check for split blocks where matching surface types touch. We don't want to count a boundary in this but we'll check its corners
									// for boundaries seperately
									bool extraneousSplits = true;
									if(neighbour.IsSplit == true && neighbour.OtherSplitBlock.MatchesFilter(filter) == true)
									{
										extraneousSplits = false;
									}
									else if(block.IsSplit == true && block.OtherSplitBlock.MatchesFilter(filter) == true)
									{
										extraneousSplits = false;
									}
									if(extraneousSplits == true)
									{
										Vector3[] neighVertices = neighbour.Filter.sharedMesh.vertices;
										Vector3 neighPos = neighbour.transform.position;
										bool isValid = false;
										for(int c_i = 0; c_i < BlockyTerrain.Corners.Length && isValid == false; c_i++)
										{
											Vector3 cornerPos = pos + vertices[BlockyTerrain.Corners[c_i]];
											for(int ni_i = 0; ni_i < BlockyTerrain.Corners.Length; ni_i++)
											{
												Vector3 neighCornerPos = neighPos + neighVertices[BlockyTerrain.Corners[ni_i]];
												if(cornerPos.PointIsCloseEnoughInXZ(neighCornerPos, MIN_CLOSE_VERT_DIST) == true)
												{
													isValid = true;
													break;
												}
											}
										}
										
										if(isValid == false)
										{
											neighbourMatches = false;
											boundary = true;
										}
									
										// specifically check for corners
										if(boundary == false && neighbour.IsSplit == true)
										{
											neighbour = neighbour.OtherSplitBlock;
											if(neighbour.MatchesFilter(filter) == false)
											{
												Vector3[] otherVertices = neighbour.Filter.sharedMesh.vertices;
												Vector3 otherPos = neighbour.transform.position;
												for(int c_i = 0; c_i < 16; c_i++)
												{
													if(boundaryVertIndices[c_i] == false)
													{
														Vector3 cornerPos = pos + vertices[c_i];
														for(int ni_i = 0; ni_i < 16; ni_i++)
														{
															Vector3 neighCornerPos = otherPos + otherVertices[ni_i];
															if(cornerPos.PointIsCloseEnoughInXZ(neighCornerPos, MIN_CLOSE_VERT_DIST) == true)
															{
																boundaryVertIndices[c_i] = true;
																isBoundary = true;
																break;
															}
														}
													}
												}
											}
										}
									}
								}
							}
							
							if(boundary == true)
							{
								isBoundary = true;
								// From what direction are these edges - up,down,left,right?
								int edgeIndex = -1;
								// Side cells flag a whole edge: x = -1 → edge 3, x = 1 → edge 1, y
								// = -1 → edge 0, y = 1 → edge 2. Diagonal cells flag one corner:
								// (-1,-1) → 0, (1,-1) → 1, (1,1) → 2, (-1,1) → 3.
								if(y == 0)
								{
									if(x == -1)
									{
										edgeIndex = 3;
									}
									else if(x == 1)
									{
										edgeIndex = 1;
									}
								}
								else if(x == 0)
								{
									if(y == -1)
									{
										edgeIndex = 0;
									}
									else if(y == 1)
									{
										edgeIndex = 2;
									}
								}
								
								if(edgeIndex != -1)
								{
									int[] edgeVerts = BlockyTerrain.Edges[edgeIndex];
									for(int i = 0; i < 4; i++)
									{
										boundaryVertIndices[edgeVerts[i]] = true;
									}
								}
								else
								{
									if(x == -1)
									{
										if(y == -1)
										{
											boundaryVertIndices[BlockyTerrain.Corners[0]] = true;
										}
										else if(y == 1)
										{
											boundaryVertIndices[BlockyTerrain.Corners[3]] = true;
										}
									}
									else if(x == 1)
									{
										if(y == -1)
										{
											boundaryVertIndices[BlockyTerrain.Corners[1]] = true;
										}
										else if(y == 1)
										{
											boundaryVertIndices[BlockyTerrain.Corners[2]] = true;
										}
									}
								}
							}
								
							if(neighbourMatches == true)
							{
								// Returns to the matching half, since the corner check above may
								// have moved to the other half.
								if(neighbour.IsSplit == true && neighbour.MatchesFilter(filter) == false)
								{
									neighbour = neighbour.OtherSplitBlock;
								}
								// is this part of a different island? Mark them as adjacent
								TerrainIsland neighbourParentIsland = null;
								// Only neighbours processed earlier are in visited; later ones
								// link back when their own turn comes.
								if(visited.TryGetValue(neighbour, out neighbourParentIsland) == true)
								{
									parentIsland.ReparentIslands(neighbourParentIsland);
								}
							}
						}
					}
				}

				if(isBoundary)
				{
					parentIsland.BoundaryBlocks.Add(block);
				}
				else
				{
					parentIsland.InnerBlocks.Add(block);
				}
				
				// calculate the distance of each vertex to the boundaries
				if(isBoundary == true)
				{
					// Flagged vertices get 0; every other vertex gets the XZ distance to the
					// nearest flagged vertex of this same block, measured in local coordinates.
					block.VertDistToBoundary = new float[16];
					for(int i = 0; i < 16; i++)
					{
						if(boundaryVertIndices[i] == true)
						{
							block.VertDistToBoundary[i] = 0.0f;
						}
						else
						{
							float closestVert = float.MaxValue;
							Vector3 currPos = vertices[i];
							for(int j = 0; j < 16; j++)
							{
								if(boundaryVertIndices[j] == true)
								{
									float newDist = currPos.SquareDistanceXZ(vertices[j]);
									if(newDist < closestVert)
									{
										closestVert = newDist;
									}
								}
							}
							closestVert = MathHelper.FastestSqrt(closestVert);
							block.VertDistToBoundary[i] = closestVert;
						}
					}
				}
				else
				{
					// Inner blocks get their distances in the last pass.
					block.VertDistToBoundary = null;
				}
			}
		}
		
		// Each island is handed the shared list, and the passes below work only on islands in
		// joinedIslands.
		List<TerrainIsland> joinedIslands = new List<TerrainIsland>();
		foreach(TerrainIsland mainIsland in _islands)
		{
			mainIsland.JoinIsland(joinedIslands);
		}
		
		// for each block that's flagged as both an inner and boundary block, we need to look at neighbouring
		// boundaries to find the 'real' distance to a boundary, since our first pass from above only looks to 
		// 2 boundaries and can easily result in struts towards other neighbours
		foreach(TerrainIsland island in joinedIslands)
		{
			for(int i = 0; i < island.BoundaryBlocks.Count; i++)
			{
				TerrainBlock block = island.BoundaryBlocks[i];
				
				// Split boundary blocks keep their pass-one distances.
				if(block == null || block.IsSplit == true)
				{
					continue;
				}
				
				List<TerrainBlock> otherBoundaries = new List<TerrainBlock>();
				for(int j = 0; j < island.BoundaryBlocks.Count; j++)
				{
					TerrainBlock checkBoundary = island.BoundaryBlocks[j];
					// we've calculated distances to boundaries for boundaries waaay back, so if we're within 
					// a single block, that's good enough
					if(checkBoundary != block && MathHelper.Abs(checkBoundary.BlockX - block.BlockX) <= 1 && MathHelper.Abs(checkBoundary.BlockZ - block.BlockZ) <= 1)
					{
						// we don't really want to use the water on opposite sides of this block, we want to ignore them.
						// to simulate this, use the non-water part for distance
						if(checkBoundary.IsSplit == true && checkBoundary.SurfaceType == TerrainTile.ETileType.Water)
						{
							if(checkBoundary.OtherSplitBlock.SurfaceType == filter)
							{
								otherBoundaries.Add(checkBoundary.OtherSplitBlock);
							}
							else
							{
								otherBoundaries.Add(checkBoundary);
							}
						}
						else
						{
							otherBoundaries.Add(checkBoundary);
						}
					}
				}
				
				if(otherBoundaries.Count > 0)
				{
					Vector3[] vertices = block.Filter.sharedMesh.vertices;
					Vector3 pos = block.transform.position;
					for(int k = 0; k < 16; k++)
					{
						// Vertices at 0 are boundary vertices and stay 0. Others can only
						// decrease, since world-space squared XZ distances are compared against
						// the squared pass-one value.
						if(block.VertDistToBoundary[k] > 0.0f)
						{
							float closestVert = block.VertDistToBoundary[k];
							closestVert *= closestVert;
							Vector3 currPos = vertices[k] + pos;
							for(int j = 0; j < otherBoundaries.Count; j++)
							{
								TerrainBlock otherBoundary = otherBoundaries[j];
								if(otherBoundary.VertDistToBoundary != null)
								{
									float[] otherBoundaryDists = otherBoundary.VertDistToBoundary;
									Vector3[] otherBoundaryVerts = otherBoundary.Filter.sharedMesh.vertices;
									Vector3 otherPos = otherBoundary.transform.position;
									for(int l = 0; l < otherBoundaryDists.Length; l++)
									{
										if(otherBoundaryDists[l] == 0.0f)
										{
											float otherDist = currPos.SquareDistanceXZ(otherPos + otherBoundaryVerts[l]);
											if(otherDist < closestVert)
											{
												closestVert = otherDist;
											}
										}
									}
								}
							}
							closestVert = MathHelper.FastestSqrt(closestVert);
							block.VertDistToBoundary[k] = closestVert;
						}
					}
				}
			}
			
			// We then need to go through all the blocks marked as Inner and find the distance of their vertices to all of
			// the possible boundaries so we can fixup dists inside of the paint area
			float region = _paintAreaRadius + _paintSoftness + 1;
			// Example: radius 3 and softness 1 give region 5, so only boundary blocks whose
			// origins lie within 5 units (squared 25) of the inner block's origin are considered.
			float BOUND_DIST = region * region;
			for(int i = 0; i < island.InnerBlocks.Count; i++)
			{
				TerrainBlock block = island.InnerBlocks[i];
				if(block == null)
				{
					continue;
				}
				
				Vector3 pos = block.transform.position;
				float minSqrDist = float.MaxValue;
				float[] boundaryDists = new float[island.BoundaryBlocks.Count];
				for(int k = 0; k < island.BoundaryBlocks.Count; k++)
				{
					float dist = island.BoundaryBlocks[k].transform.position.SquareDistanceXZ(pos);					
					if(dist < minSqrDist && dist < BOUND_DIST)
					{
						minSqrDist = dist;
					}
					boundaryDists[k] = dist;
				}
				
				List<TerrainBlock> validBoundaries = new List<TerrainBlock>();
				// Keeps boundary blocks up to 1.5 units farther than the nearest one: nearest at
				// squared 4 gives 2 + 1.5 = 3.5, squared 12.25. If none lies within BOUND_DIST,
				// minSqrDist stays float.MaxValue and the BOUND_DIST test leaves the list empty.
				float boundary = MathHelper.FastestSqrt(minSqrDist) + 1.5f;
				float squareBoundary = MathHelper.Square(boundary);
				for(int k = 0; k < island.BoundaryBlocks.Count; k++)
				{
					if(boundaryDists[k] < squareBoundary && boundaryDists[k] < BOUND_DIST)
					{
						TerrainBlock validBoundary = island.BoundaryBlocks[k];
						validBoundaries.Add(validBoundary);
					}
				}
			
				Vector3[] vertices = block.Filter.sharedMesh.vertices;
				block.VertDistToBoundary = new float[16];
				if(validBoundaries.Count > 0)
				{
					for(int vertIndex = 0; vertIndex < 16; vertIndex++)
					{
						float minDist = float.MaxValue;
						Vector3 vertPos = vertices[vertIndex] + block.transform.position;
						for(int j = 0; j < validBoundaries.Count; j++)
						{
							TerrainBlock boundaryBlock = validBoundaries[j];
							float[] boundaryDistBuffer = boundaryBlock.VertDistToBoundary;
							Vector3[] buonaryVertBuffer = boundaryBlock.Filter.sharedMesh.vertices;
							Vector3 boundaryPos = boundaryBlock.transform.position;
							// Only each candidate's boundary vertices (distance 0) count. The rest
							// of that block's vertices are skipped once one of them is at least 1
							// squared unit farther than the best distance so far.
							for(int dIndex = 0; dIndex < boundaryDistBuffer.Length; dIndex++)
							{
								if(boundaryDistBuffer[dIndex] == 0.0f)
								{
									float boundaryDist = vertPos.SquareDistanceXZ(boundaryPos + buonaryVertBuffer[dIndex]);
									if(boundaryDist < minDist)
									{
										minDist = boundaryDist;
									}
									else if(boundaryDist >= minDist + 1)
									{
										break;
									}
								}
							}
						}
						
						block.VertDistToBoundary[vertIndex] = MathHelper.FastestSqrt(minDist);
					}
				}
				else
				{
					// float.MaxValue marks vertices with no boundary in range.
					for(int vertIndex = 0; vertIndex < 16; vertIndex++)
					{
						block.VertDistToBoundary[vertIndex] = float.MaxValue;
					}				
				}
			}
		}
	}

	/// <summary>
	/// Reshapes the two inner vertices of each unfolded edge onto a Catmull-Rom curve. The curve
	/// runs through the edge's two corners plus one corner from the blocks before and after it
	/// along the edge. Neighbours on another height layer are dropped and replaced by the diagonal
	/// blocks beside the cell across the edge; if still missing, the control point is extrapolated.
	/// Normals and bounds are rebuilt only for blocks not yet in _blocksEdited.
	/// </summary>
	public static void SmoothBlockEdges(TerrainBlock block, bool checkLayer, int heightLayer, List<TerrainBlock> _blocksEdited, ref Dictionary<IntPoint, TerrainBlock> _blockLocs)
	{
		// cornerLoc turns counter-clockwise once per edge through (1,0), (0,1), (-1,0), (0,-1);
		// the previous neighbour is at block - cornerLoc and the next at block + cornerLoc.
		IntPoint cornerLoc = new IntPoint(1, 0);
		IntPoint _block_loc = new IntPoint();
		
		Vector3[] vertices = block.Filter.sharedMesh.vertices;
		Vector3[] corners = new Vector3[4];
		
		Vector3 parentPos = block.transform.position;
		for(int i = 0; i < 4; i++)
		{
			corners[i] = parentPos + vertices[BlockyTerrain.Corners[i]];
		}
		
		TerrainBlock prevBlock = null;
		TerrainBlock nextBlock = null;

		// if we're making an edit with the layer brush then we aren't checking for the layer
		// so find the ID of each union terrain we will be editing
		checkLayer = true;
		// From here on checkLayer is always true and heightLayer is this block's own layer,
		// whatever the caller passed.
		heightLayer = block.HeightLayer;
		for(int i = 0; i < 4; i++)
		{
			// skip over edges that we have shifted vertically. This prevents us from shifting again so we don't have gaps
			bool foldEdge = true;
			if(block.IsSplit == true && block.EdgeIsFolded(i) == true)
			{
				foldEdge = false;
			}
			
			if(foldEdge == true)
			{
				_block_loc.x = block.BlockX - cornerLoc.x;
				_block_loc.y = block.BlockZ - cornerLoc.y;
				_blockLocs.TryGetValue(_block_loc, out prevBlock);
				
				_block_loc.x = block.BlockX + cornerLoc.x;
				_block_loc.y = block.BlockZ + cornerLoc.y;
				_blockLocs.TryGetValue(_block_loc, out nextBlock);
				
				int prevLocalCorner = i;
				int p2Index = TerrainBlock.IncCorner(i);
				int nextLocalCorner = p2Index;
				// A split neighbour whose edge i is folded is swapped for its other half when that
				// half is on this block's layer.
				if(prevBlock != null && prevBlock.IsSplit == true && prevBlock.EdgeIsFolded(i))
				{
					if(checkLayer == false || heightLayer == prevBlock.OtherSplitBlock.HeightLayer)
					{
						prevBlock = prevBlock.OtherSplitBlock;
					}
				}
				if(nextBlock != null && nextBlock.IsSplit == true && nextBlock.EdgeIsFolded(nextLocalCorner)) 
				{
					if(checkLayer == false || heightLayer == nextBlock.OtherSplitBlock.HeightLayer)
					{
						nextBlock = nextBlock.OtherSplitBlock;
					}
				}
				Vector3 prevVert = Vector3.zero;
				Vector3 nextVert = Vector3.zero;
				
				if(checkLayer == true)
				{
					if(prevBlock != null && prevBlock.HeightLayer != block.HeightLayer)
					{
						prevBlock = null;
					}
					if(nextBlock != null && nextBlock.HeightLayer != block.HeightLayer)
					{
						nextBlock = null;
					}
					
					// if we can't 'see' our previous neighbour because its a different union layer, look behind us
					if(prevBlock == null || nextBlock == null)
					{
						// The cell behind is the one across edge i, at (x + cornerLoc.y, z -
						// cornerLoc.x); for edge 0 that is (x, z - 1). Its before and after
						// neighbours are diagonal to us, and the corner index read from them
						// shifts one step back or forward.
						_block_loc.x = block.BlockX + cornerLoc.y;
						_block_loc.y = block.BlockZ - cornerLoc.x;
						
						TerrainBlock behindBlock = null;
						if(_blockLocs.TryGetValue(_block_loc, out behindBlock) == true)
						{
							if(prevBlock == null)
							{
								_block_loc.x = behindBlock.BlockX - cornerLoc.x;
								_block_loc.y = behindBlock.BlockZ - cornerLoc.y;
								_blockLocs.TryGetValue(_block_loc, out prevBlock);
								prevLocalCorner = TerrainBlock.DecCorner(prevLocalCorner);
								
								if(prevBlock != null && prevBlock.IsSplit == true && prevBlock.EdgeIsFolded(i))
								{
									if(checkLayer == false || heightLayer == prevBlock.OtherSplitBlock.HeightLayer)
									{
										prevBlock = prevBlock.OtherSplitBlock;
									}
								}
							}
							if(nextBlock == null)
							{								
								_block_loc.x = behindBlock.BlockX + cornerLoc.x;
								_block_loc.y = behindBlock.BlockZ + cornerLoc.y;
								_blockLocs.TryGetValue(_block_loc, out nextBlock);
								nextLocalCorner = TerrainBlock.IncCorner(nextLocalCorner);
								
								if(nextBlock != null && nextBlock.IsSplit == true && nextBlock.EdgeIsFolded(nextLocalCorner)) 
								{
									if(checkLayer == false || heightLayer == nextBlock.OtherSplitBlock.HeightLayer)
									{
										nextBlock = nextBlock.OtherSplitBlock;
									}
								}
							}
						}
					}
				}
				Vector3 p1Pos = corners[i];
				Vector3 p2Pos = corners[p2Index];
				// Without a neighbour the control point mirrors the far corner through the near
				// one: corners at heights 1 and 3 give 1 - 2 = -1 before and 3 + 2 = 5 after.
				Vector3 prevPos = prevBlock != null ? prevBlock.transform.position + prevBlock.Filter.sharedMesh.vertices[BlockyTerrain.Corners[prevLocalCorner]] + prevVert : p1Pos - (p2Pos - p1Pos);
				Vector3 nextPos = nextBlock != null ? nextBlock.transform.position + nextBlock.Filter.sharedMesh.vertices[BlockyTerrain.Corners[nextLocalCorner]] + nextVert : p2Pos + (p2Pos - p1Pos);
				GetLimitedNeighbourEdgeHeights(p1Pos.y, p2Pos.y, ref prevPos.y, ref nextPos.y);
				
				// Samples at t = 0.1 and 0.9 between the two corners, turned back into local
				// height.
				vertices[BlockyTerrain.Edges[i][1]].y = (MathHelper.CatmullRom(prevPos, p1Pos, p2Pos, nextPos, 0.1f) - parentPos).y;
				vertices[BlockyTerrain.Edges[i][2]].y = (MathHelper.CatmullRom(prevPos, p1Pos, p2Pos, nextPos, 0.9f) - parentPos).y;
				// The vertices at 16 + i × 8 + 5 and + 6 get the same heights as the edge's inner
				// vertices, e.g. 21 and 22 for edge 0, 45 and 46 for edge 3.
				int edgeBaseIndex = 16 + (i * 8) + 4;
				vertices[edgeBaseIndex + 1].y = vertices[BlockyTerrain.Edges[i][1]].y;
				vertices[edgeBaseIndex + 2].y = vertices[BlockyTerrain.Edges[i][2]].y;
			}
			
			if(cornerLoc.x != 0)
			{
				cornerLoc.y = cornerLoc.x;
				cornerLoc.x = 0;
			}
			else
			{
				cornerLoc.x = -cornerLoc.y;
				cornerLoc.y = 0;
			}
		}
		
		block.Filter.sharedMesh.vertices = vertices;
		if(_blocksEdited.Contains(block) == false)
		{
			block.Filter.sharedMesh.RecalculateNormals();
			block.Filter.sharedMesh.RecalculateBounds();
		}
	}
	
	/// <summary>
	/// Limits how far the outer control heights stray from the straight line through p1Y and p2Y.
	/// The expected heights are p1Y - slope before and p2Y + slope after. A deviation within ±1 is
	/// kept; a larger one goes through MapValueOntoRangeSmooth with input range 1 to 2 and outputs
	/// 1 to 0.1 (mirrored for negatives), and is then added back. E.g. p1Y 0, p2Y 1, prevY 3:
	/// expected -1, deviation 4, so it is remapped.
	/// </summary>
	public static void GetLimitedNeighbourEdgeHeights(float p1Y, float p2Y, ref float prevY, ref float nextY)
	{
		float p1NormY = p2Y - p1Y;
		float p2NormY = p1Y - p1NormY;
		float p0H = (prevY - p2NormY);
		
		float nearDist = 1.0f;
		float farDist = 2.0f;
		float clampDist = 0.1f;
		if(p0H > nearDist)
		{
			p0H = MathHelper.MapValueOntoRangeSmooth(p0H, nearDist, farDist, nearDist, clampDist); 			
			prevY = p0H + p2NormY;
		}
		else if(p0H < -nearDist)
		{
			p0H = MathHelper.MapValueOntoRangeSmooth(p0H, -nearDist, -farDist, -nearDist, -clampDist);
			prevY = p0H + p2NormY;
		}
		
		float p3NormY = p2Y + p1NormY;
		float p3H = (nextY - p3NormY);
		if(p3H > nearDist)
		{
			p3H = MathHelper.MapValueOntoRangeSmooth(p3H, nearDist, farDist, nearDist, clampDist);
			nextY = p3H + p3NormY;
		}
		else if(p3H < -nearDist)
		{
			p3H = MathHelper.MapValueOntoRangeSmooth(p3H, -nearDist, -farDist, -nearDist, -clampDist); 
			nextY = p3H + p3NormY;
		}
	}

	/// <summary>
	/// Moves water with the brush. When a block in range is among the InnerBlocks of an island in
	/// _contiguousWater, every water object of that island moves together. RaiseTerrain shifts each
	/// one by opacity, and PaintHeight adds opacity but caps at PaintTargetHeight.
	/// waterBlocksEditedThisFrame stops a block moving twice. Blocks outside every island are
	/// neither moved nor marked, and SmoothHeight does nothing.
	/// </summary>
	public static void PaintWaterBlocks(EEditMode _editMode, BlockyTerrain terrain, TerrainBlock[] blocks, Vector3 _paintAreaPos, float squareRadius, float opacity, ref Dictionary<TerrainBlock, bool> waterBlocksEditedThisFrame, ref List<TerrainIsland> _contiguousWater)
	{
		foreach(TerrainBlock block in blocks)
		{
			Vector3 pos = block.transform.position;
			if(waterBlocksEditedThisFrame.ContainsKey(block) == false && pos.SquareDistanceXZ(_paintAreaPos) < squareRadius)
			{
				switch(_editMode)
				{
					case EEditMode.SmoothHeight:
						break;
					case EEditMode.RaiseTerrain:
					{
						foreach(TerrainIsland island in _contiguousWater)
						{
							if(island.InnerBlocks.Contains(block) == true)
							{
								foreach(TerrainBlock waterBlock in island.InnerBlocks)
								{
									if(waterBlocksEditedThisFrame.ContainsKey(waterBlock) == false)
									{
										waterBlock.Water.transform.position += new Vector3(0.0f, opacity, 0.0f);
										// WaterHeight ends up as the last moved block's water y
										// plus BaseWaterHeight.
										terrain.WaterHeight = waterBlock.Water.transform.position.y + BlockyTerrain.BaseWaterHeight;
										waterBlocksEditedThisFrame[waterBlock] = true;
									}
								}
								break;
							}
						}
						break;
					}
			
					case EEditMode.PaintHeight:
					{
						foreach(TerrainIsland island in _contiguousWater)
						{
							if(island.InnerBlocks.Contains(block) == true)
							{
								foreach(TerrainBlock waterBlock in island.InnerBlocks)
								{
									if(waterBlocksEditedThisFrame.ContainsKey(waterBlock) == false)
									{
										Vector3 waterPos = waterBlock.Water.transform.position;
										// Min also pulls water above the target down: y 5, opacity
										// 0.5 and target 3 give 3.
										waterPos.y = Mathf.Min(waterPos.y + opacity, terrain.PaintTargetHeight);
										waterBlock.Water.transform.position = waterPos;
										waterBlocksEditedThisFrame[waterBlock] = true;
									}
								}
								break;
							}
						}
						break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Calls the block's own JoinSeams for blocks whose origin lies within radius + softness + 2 of
	/// the brush in XZ. Blocks that report a change are added to _blocksEdited without checking for
	/// duplicates.
	/// </summary>
	public static void JoinSeams(BlockyTerrain terrain, TerrainBlock[] blocks, TerrainBlock[] allBlocks, Vector3 _paintAreaPos, float opacity, float _paintAreaRadius, float _paintSoftness, ref List<TerrainBlock> _blocksEdited)
	{
		float len = _paintAreaRadius + _paintSoftness + 2;
		float squareRadius = len * len;
		for(int i = 0; i < blocks.Length; i++)
		{
			TerrainBlock block = blocks[i];
			if(block.transform.position.SquareDistanceXZ(_paintAreaPos) < squareRadius)
			{
				if(block.JoinSeams(allBlocks, _paintAreaRadius, _paintAreaRadius + _paintSoftness, opacity, terrain.SmoothPaint, _paintAreaPos))
				{
					_blocksEdited.Add(block);
				}
			}
		}
	}
	
	/// <summary>
	/// Applies one brush stroke to every block whose centre (origin + 0.5 in X and Z) lies within
	/// radius + softness + 2 in XZ; block methods receive the inner radius and radius + softness. A
	/// block enters _blocksEdited the first time it counts as written. With
	/// trackPreviousStateAndBroadcast, that is also when OnBlockTileIndexChanged or
	/// OnBlockGeometryChanged fires, so each block is announced once until the list is cleared, as
	/// UpdateBlockMeshes does.
	/// </summary>
	public static void PaintBlocks(
		EEditMode _editMode,
		BlockyTerrain terrain,
		TerrainBlock[] blocks,
		Vector3 _paintAreaPos,
		float opacity,
		float smoothTotal,
		BrushShape brushShape,
		float _paintAreaRadius,
		float _paintSoftness,
		bool _dragSelectBlocks,
		bool _removeSelectBlocks,
		bool _deleteTrees,
		bool _editTrees,
		bool _paintAdditive,
		ref List<TerrainBlock> _blocksEdited,
		ref List<TerrainBlock> _blockSelection,
		bool trackPreviousStateAndBroadcast = false, bool moveStampedBlocksToNewLayer = false)
	{
		float squareRadius = (_paintAreaRadius + _paintSoftness + 2);
		squareRadius = MathHelper.Square(squareRadius);
		float targetSquareRadius = MathHelper.Square(_paintAreaRadius);
		Bounds diamondBounds = new Bounds();
		if(brushShape == BrushShape.Square)
		{
			// Bounds takes a full size, so the square spans radius / 2 on each side of the centre:
			// radius 4 gives a 4 × 4 square. The y size of 100 makes height irrelevant.
			diamondBounds = new Bounds(_paintAreaPos, new Vector3(_paintAreaRadius, 100.0f, _paintAreaRadius));
		}
		float[] prevHeights = null;
		for(int j = 0; j < blocks.Length; j++)
		{
			TerrainBlock block = blocks[j];
			// Height, stamp and selection modes leave canWrite true, so their blocks are listed as
			// edited even when the filter skipped them; texture and layer modes set it only on an
			// actual change, and tree painting never does.
			bool canWrite = true;
			Vector3 pos = block.transform.position;
			pos += new Vector3(0.5f, 0.0f, 0.5f);
			float _squareTargetDist = pos.SquareDistanceXZ(_paintAreaPos);
			if(_squareTargetDist < squareRadius)
			{
				// store these so we can track history
				int prevTextureIndex = block.TileIndex;
				if(trackPreviousStateAndBroadcast == true)
				{
					// Snapshot of the first 16 vertex heights before the edit, for
					// OnBlockGeometryChanged; with tracking off prevHeights stays null.
					prevHeights = new float[16];
					for(int i = 0; i < 16; i++)
					{
						prevHeights[i] = block.Filter.sharedMesh.vertices[i].y;
					}
				}
				switch(_editMode)
				{
		            case EEditMode.RaiseTerrain:
					{
						if(terrain.PaintTileFilter == TerrainTile.ETileType.None || block.MatchesFilter(terrain.PaintTileFilter) == true)
						{
							block.RaiseTerrain(_paintAreaPos, _paintAreaRadius, _paintAreaRadius + _paintSoftness, opacity, terrain.SmoothPaint);
						}
					}
					break;
					case EEditMode.PaintHeight:
					{
						if(terrain.PaintTileFilter == TerrainTile.ETileType.None || block.MatchesFilter(terrain.PaintTileFilter) == true)
						{
							if(_paintAdditive)
							{
								// The last argument is true only on a block's first stroke since
								// the list was last cleared.
								block.AddHeight(_paintAreaPos, terrain.PaintTargetHeight, _paintAreaRadius, _paintAreaRadius + _paintSoftness, opacity, terrain.SmoothPaint, !_blocksEdited.Contains(block));
							}
							else
							{
								block.SetHeight(_paintAreaPos, terrain.PaintTargetHeight, _paintAreaRadius, _paintAreaRadius + _paintSoftness, opacity, terrain.SmoothPaint);
							}
						}
					}
					break;
					case EEditMode.PaintStamps:
					{
						if(terrain.PaintTileFilter == TerrainTile.ETileType.None || block.MatchesFilter(terrain.PaintTileFilter) == true)
						{
							if(block.MatchStampHeights(_paintAreaPos, _paintAreaRadius, _paintAreaRadius + _paintSoftness, opacity, terrain.SmoothPaint, _paintAdditive))
							{
								if(moveStampedBlocksToNewLayer == true)
								{
									block.HeightLayer = terrain.PaintTargetLayer;
									canWrite = true;
								}
							}
						}
					}
					break;
					case EEditMode.SmoothHeight:
					{
						if(terrain.PaintTileFilter == TerrainTile.ETileType.None || block.MatchesFilter(terrain.PaintTileFilter) == true)
						{
							block.SetHeight(_paintAreaPos, smoothTotal, _paintAreaRadius, _paintAreaRadius + _paintSoftness, opacity, terrain.SmoothPaint);
						}
					}
					break;
					case EEditMode.PaintTexture:
					{
						canWrite = false;
						// Repainting the same tile is skipped unless patterns are used.
						if(terrain.PaintTexIndex != block.TileIndex || terrain.UsePaintPatterns == true)
						{
							if(terrain.PaintTileFilter == TerrainTile.ETileType.None || terrain.FilterTexturePainting == false || terrain.PaintTileFilter == block.SurfaceType)
							{
								// apply a square boundary if necessary
								if(brushShape == BrushShape.Square)
								{
									_squareTargetDist = diamondBounds.Contains(pos) == true ? 0.0f : float.MaxValue;
								}
								if(_squareTargetDist < targetSquareRadius && block.IsLocked == false)
								{
									block.TileIndex = terrain.PaintTexIndex;
									if(terrain.UsePaintPatterns == true)
									{
										block.PatternIndex = terrain.PaintPatternIndex;
										// Sentinel patterns swap in the configured tile of the
										// matching type. The loop keeps the last match, and the
										// tile index stays as painted if none exists.
										if(terrain.PaintPatternIndex == HiddenTilePatternIndex)
										{
											for(int i = 0; i < terrain.TerrainConfig.TerrainTiles.Count; i++)
											{
												if(terrain.TerrainConfig.TerrainTiles[i].TileType == TerrainTile.ETileType.Hidden)
												{
													block.TileIndex = i;
												}
											}
										}
										else if(terrain.PaintPatternIndex == FakeTilePatternIndex)
										{
											for(int i = 0; i < terrain.TerrainConfig.TerrainTiles.Count; i++)
											{
												if(terrain.TerrainConfig.TerrainTiles[i].TileType == TerrainTile.ETileType.Fake)
												{
													block.TileIndex = i;
												}
											}
										}
										else if(terrain.PaintPatternIndex == WaterTilePatternIndex)
										{
											for(int i = 0; i < terrain.TerrainConfig.TerrainTiles.Count; i++)
											{
												if(terrain.TerrainConfig.TerrainTiles[i].TileType == TerrainTile.ETileType.Water)
												{
													block.TileIndex = i;
												}
											}
										}
									}
									else
									{
										block.PatternIndex = -1;
									}
									
									block.UpdateSurface();
									canWrite = true;
								}
							}
						}
					}
					break;
					case EEditMode.PaintLayers:
					{
						canWrite = false;
						if(terrain.PaintTileFilter == TerrainTile.ETileType.None || terrain.PaintTileFilter == block.SurfaceType)
						{
							if(_squareTargetDist < targetSquareRadius && block.IsLocked == false && block.HeightLayer != terrain.PaintTargetLayer)
							{
								// Only land blocks change layer.
								if(block.IsLandBlock == true)
								{
									block.HeightLayer = terrain.PaintTargetLayer;
									canWrite = true;
								}
							}
						}
					}
					break;
					case EEditMode.Settings:
					{
						// Brush selection adds unlocked blocks within the inner radius to
						// _blockSelection, or removes them when _removeSelectBlocks is set;
						// nothing happens unless _dragSelectBlocks is set.
						if(_dragSelectBlocks == true)
						{
							if(terrain.PaintTileFilter == TerrainTile.ETileType.None || terrain.FilterTexturePainting == false || terrain.PaintTileFilter == block.SurfaceType)
							{
								if(_squareTargetDist < targetSquareRadius && block.IsLocked == false)
								{
									if(_removeSelectBlocks == true)
									{
										_blockSelection.Remove(block);
									}
									else if(_blockSelection.Contains(block) == false)
									{
										_blockSelection.Add(block);
									}
								}
							}
						}
					}
					break;
					case EEditMode.PaintTrees:
					{
						if(_deleteTrees == true)
						{
							// radius holds the squared outer radius; a tree is deleted when its
							// squared XZ distance to the brush is below it, i.e. when it lies
							// within radius + softness.
							float radius = MathHelper.Square(_paintAreaRadius + _paintSoftness);
							if(Mathf.Abs(pos.x - _paintAreaPos.x) < radius + 1.0f && Mathf.Abs(pos.z - _paintAreaPos.z) < radius + 1.0f)
							{
								// Iterates backwards so RemoveAt doesn't skip the next tree.
								for(int i = block.Trees.Count - 1; i >= 0; i--)
								{
									TerrainProp prop = block.Trees[i];
									if(prop != null)
									{
										bool canDelete = true;
										if(terrain.DeleteSelectedTreeTypeOnly == true)
										{
											// With DeleteSelectedTreeTypeOnly, only trees of the
											// selected type are deleted, and none at all if the
											// selection index is out of range.
											if(!(terrain.PaintTreeIndex >= 0 && terrain.PaintTreeIndex < terrain.TerrainConfig.TerrainTrees.Count && canDelete == true && prop.PropIndexInCategory == terrain.PaintTreeIndex))
											{
												continue;
											}
										}
										if(prop.transform.position.SquareDistanceXZ(_paintAreaPos) < radius)
										{
											block.Trees.RemoveAt(i);
											
											if(OnTreeRemoved != null)
											{
												OnTreeRemoved(terrain, prop);
											}
											
											UnityEngine.Object.DestroyImmediate(prop.gameObject);
										}
									}
								}
							}
						}
						else if(_editTrees == false)
						{
							if(block.SurfaceType == terrain.PaintTileFilter || terrain.PaintTileFilter == TerrainTile.ETileType.None)
							{
								pos = block.transform.position + new Vector3(0.5f, 0.0f, 0.5f);
								
								// make sure we're in the circle
								float distToCenter = pos.DistanceXZ(_paintAreaPos);
								if(distToCenter < _paintAreaRadius + _paintSoftness)
								{
									// get how many should be tried to be placed
									float amount = Mathf.InverseLerp(_paintAreaRadius + _paintSoftness, _paintAreaRadius, distToCenter);

									// amount is 0 at the outer edge and 1 inside the inner radius:
									// radius 3, softness 2 and distance 4 give InverseLerp(5, 3,
									// 4) = 0.5.
									int desiredTreeCount = Mathf.RoundToInt(amount * terrain.TreesPerTile);
									int minTileDist = terrain.MinTilesBetweenTrees;
									
									// In the soft ring at most one tree is tried, with probability
									// amount squared; for 0.5 that is a 25% chance.
									if(amount < 1.0f)
									{
										amount *= amount;
										desiredTreeCount = UnityEngine.Random.value < amount ? 1 : 0;
									}
									
									// Trees on the other split half count toward the tile's total.
									int treeCount = block.Trees.Count;
									if(block.OtherSplitBlock != null)
									{
										treeCount += block.OtherSplitBlock.Trees.Count;
									}
									
									// With a minimum spacing, only one tree per tile is allowed.
									// None is placed if any block in blocks that has trees lies
									// fewer than minTileDist tiles away on both axes; e.g. spacing
									// 2 rejects a tile when any of the eight surrounding tiles has
									// trees.
									if(desiredTreeCount - treeCount > 0 && minTileDist > 0)
									{										
										desiredTreeCount = 1;
										// make sure no touching tiles are within the min distance
										for(int i = 0; i < blocks.Length; i++)
										{
											if(blocks[i].Trees.Count > 0)
											{
												if(Mathf.Abs(blocks[i].BlockX - block.BlockX) < minTileDist && Mathf.Abs(blocks[i].BlockZ - block.BlockZ) < minTileDist)
												{
													desiredTreeCount = 0;
													break;
												}
											}
										}
									}
									
									for(int i = treeCount; i < desiredTreeCount; i++)
									{
										float treeRandomness = Mathf.Lerp(0.0f, 0.4f, terrain.TreeRandomness);
										// Offsets reach up to ±0.4 in X and Z at full
										// TreeRandomness. The ray starts 40 units above the tile
										// centre and tests only this block's own collider over 50
										// units.
										Vector3 randVec = pos + new Vector3(UnityEngine.Random.Range(-treeRandomness, treeRandomness), 40.0f, UnityEngine.Random.Range(-treeRandomness, treeRandomness));
										Ray ray = new Ray(randVec, Vector3.down);
										RaycastHit hit;
										if(block.MeshHits.Raycast(ray, out hit, 50.0f) == true && terrain.PaintTreeIndex >= 0 && terrain.PaintTreeIndex < terrain.TerrainConfig.TerrainTrees.Count)
										{
											TerrainProp prop = UnityEngine.Object.Instantiate(terrain.TerrainConfig.TerrainTrees[terrain.PaintTreeIndex]);
										
											prop.PropIndexInCategory = terrain.PaintTreeIndex;
											TerrainBlock _block = block;
											// Trees always attach to the parent half of a split.
											if(_block.OtherSplitBlock != null && _block.transform.parent == _block.OtherSplitBlock.transform)
											{
												_block = _block.OtherSplitBlock;
											}
											_block.Trees.Add(prop);
											prop.Block = _block;
											
											randVec.y = hit.point.y;
											
											prop.transform.parent = _block.transform;
											prop.transform.position = randVec;
											prop.transform.localRotation = terrain.RandomTreeRotations ? Quaternion.Euler(0.0f, (float)UnityEngine.Random.Range(0, 360), 0.0f) : Quaternion.identity;
											if(terrain.TreeScaleVariationHoriz != 0.0f || terrain.TreeScaleVariationVert != 0.0f)
											{
												// Scale is random around DefaultScale and kept at
												// least 0.001. With uniform variation one value is
												// used on all axes; otherwise y gets its own range.
												float xzScale = UnityEngine.Random.Range(terrain.DefaultScale - terrain.TreeScaleVariationHoriz, terrain.DefaultScale + terrain.TreeScaleVariationHoriz);
												// xyz scales don't accept 0, so set a minimum of 0.001
												xzScale = Mathf.Max(0.001f, xzScale);
												
												if(terrain.UseUniformScaleVariation == true)
												{
													prop.transform.localScale = new Vector3(xzScale, xzScale, xzScale);
												}
												else
												{
													float yScale = UnityEngine.Random.Range(terrain.DefaultScale - terrain.TreeScaleVariationVert, terrain.DefaultScale + terrain.TreeScaleVariationVert);
													prop.transform.localScale = new Vector3(xzScale, yScale, xzScale);
												}
											}
											else if(terrain.DefaultScale != 1.0f)
											{
												// xyz scales don't accept 0, so set a minimum of 0.001
												float p_scale = Mathf.Max(0.001f, terrain.DefaultScale);
												prop.transform.localScale = new Vector3(p_scale, p_scale, p_scale);
											}							
										
											if(OnTreeAdded != null)
											{
												OnTreeAdded(terrain, prop);
											}
										}
									}
								}
							}
						}
						canWrite = false;						
					}
					break;
				}
				
				// A tile change takes precedence. Geometry is reported only when the tile index is
				// unchanged, which includes layer and selection edits.
				if(canWrite == true)
				{
					if(_blocksEdited.Contains(block) == false)
					{
						if(trackPreviousStateAndBroadcast)
						{
							if(prevTextureIndex != block.TileIndex)
							{
								if(OnBlockTileIndexChanged != null)
								{
									OnBlockTileIndexChanged(terrain, block, prevTextureIndex);
								}
							}
							else if(OnBlockGeometryChanged != null)
							{
								OnBlockGeometryChanged(terrain, block, prevHeights);
							}						
						}
						
						_blocksEdited.Add(block);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Coroutine that rebuilds meshes after a stroke. Reassigning _blockLocs here changes only this
	/// method's reference, so the caller's dictionary is untouched. Texture edits merge each edited
	/// block with its split partner when they share a tile again, then re-split from neighbours.
	/// Other modes snap water corners, smooth every block's edges and then interiors. In both cases
	/// each edited block's collider and trees are refreshed, yielding after every 11.
	/// </summary>
	public static IEnumerator UpdateBlockMeshes(EEditMode _editMode, BlockyTerrain terrain, List<TerrainBlock> _blocksEdited, Dictionary<IntPoint, TerrainBlock> _blockLocs)
	{
		int countThisFrame = 0;
		TerrainBlock[] blocks = GetValidBlocks(terrain);
		_blockLocs = terrain.BuildBlockLocs(blocks);
		
		switch(_editMode)
		{
			case EEditMode.PaintTexture:
			{
				// Merge blocks if they have the same texture index
				for(int b_i = 0; b_i < _blocksEdited.Count; b_i++)
				{
					TerrainBlock block = _blocksEdited[b_i];
					// Unity's == also treats destroyed objects as null.
					if(block != null)
					{
						TerrainBlock childBlock = null;
						if(block.transform.childCount > 0)
						{
							// The partner is the first child block, or the parent block when this
							// one is itself a child.
							childBlock = block.transform.GetChild(0).GetComponent<TerrainBlock>();
						}
						if(block.transform.parent != terrain.transform)
						{
							childBlock = block.transform.parent.GetComponent<TerrainBlock>();
						}
						// Merging needs matching tiles, an unlocked block and, with the height
						// layer filter on, the same layer.
						if(childBlock != null && childBlock.TileIndex == block.TileIndex && block.IsLocked == false)
						{
							if(!terrain.UseHeightLayerFilter || childBlock.HeightLayer == block.HeightLayer)
							{
								block.transform.parent = childBlock.transform.parent;
								terrain.MergeBlocks(block, childBlock);
							}
						}
					}
				}
				
				for(int b_i = 0; b_i < _blocksEdited.Count; b_i++)
				{
					TerrainBlock block = _blocksEdited[b_i];
					if(block != null)
					{
						TryToSplitBlock(block, terrain, ref _blockLocs, true);
					}
				}
				break;
			}
				
			default:
			{
				if(terrain.PaintTileFilter != TerrainTile.ETileType.None)
				{
					for(int b_i = 0; b_i < _blocksEdited.Count; b_i++)
					{
						TerrainBlock block = _blocksEdited[b_i];
						if(block != null)
						{
							if(block.SurfaceType == TerrainTile.ETileType.Water)
							{
								JoinBlockCorners(block, ref _blockLocs);
							}
						}
					}
				}
				
				// All edges are smoothed before any interior, since SmoothBlockInside reads the
				// edge vertices that SmoothBlockEdges writes, including those of neighbours.
				for(int b_i = 0; b_i < blocks.Length; b_i++)
				{
					TerrainBlock block = blocks[b_i];
					if(block != null)
					{
						SmoothBlockEdges(block, terrain.UseHeightLayerFilter, terrain.HeightLayerFilter, _blocksEdited, ref _blockLocs);
					}
				}
				
				for(int b_i = 0; b_i < blocks.Length; b_i++)
				{
					TerrainBlock block = blocks[b_i];
					if(block != null)
					{
						SmoothBlockInside(block, ref _blockLocs);
					}
				}
				break;
			}
		}

		for(int i = 0; i < _blocksEdited.Count; i++)
		{
			TerrainBlock block = _blocksEdited[i];
			if(block != null)
			{
				// Clearing and then reassigning makes the collider take the updated vertices,
				// which the tree raycasts in PaintBlocks test against.
				block.MeshHits.sharedMesh = null;
				block.MeshHits.sharedMesh = block.Filter.sharedMesh;
				block.UpdateTrees();
				countThisFrame++;
			}
			
			// Yields after every 11 refreshed blocks, spreading the work over frames.
			if(countThisFrame > 10)
			{
				countThisFrame = 0;
				yield return null;
			}
		}
		
		_blocksEdited.Clear();
		// Forced collection only outside play mode.
		if(Application.isPlaying == false)
		{
			System.GC.Collect();
		}
	}

	/// <summary>
	/// Searches all loaded LevelProp objects, then TerrainProp objects, for PropIDInWorld == id and
	/// returns the first match's GameObject, or null. FindObjectsOfType skips inactive objects and
	/// scans the scene on every call.
	/// </summary>
	public static GameObject FindPropOfWorldIndex(int id)
	{	
		LevelProp[] props = UnityEngine.Object.FindObjectsOfType<LevelProp>();
		foreach(LevelProp prop in props)
		{
			if(id == prop.PropIDInWorld)
			{
				return prop.gameObject;
			}
		}
		
		TerrainProp[] tprops = UnityEngine.Object.FindObjectsOfType<TerrainProp>();
		foreach(TerrainProp prop in tprops)
		{
			if(id == prop.PropIDInWorld)
			{
				return prop.gameObject;
			}
		}

		return null;
	}

	public static int FindFirstUnusedInWorldIndex()
	{
		return 0;
	}
	
	public static void PrepareTreesForIndexing(BlockyTerrain terrain)
	{
		
	}
	
	/// <summary>
	/// Loads terrain from JSON, preferring the StrippedTerrainData asset over the file at GetPath.
	/// It returns IEnumerator but has no yield, so loading runs at once when called. The value
	/// returned is the unstarted UpdateBlockMeshes coroutine, which the caller must run, or null
	/// when there is no data or parsing gives null.
	/// </summary>
	public static IEnumerator LoadDevTerrain(BlockyTerrain terrain, List<TerrainBlock> blocksEdited, Dictionary<IntPoint, TerrainBlock> blockLocs)
	{
		// find the data in the relative file path
		string path = GetPath(GetShortPath(terrain));
		string json = "";
		if (terrain.StrippedTerrainData != null)
		{
			json = terrain.StrippedTerrainData.text;
		}
		else if (File.Exists(path))
		{
			json = File.ReadAllText(path);
		}

		if(string.IsNullOrEmpty(json) == false)
		{
			// Version 2 and older are parsed as DevTerrainData_Ver2 after renaming keys; Replace
			// changes every occurrence of each text anywhere in the JSON, values included.
			float version = JsonUtility.FromJson<DevTerrainData_VersionReader>(json).version;
			if(version <= 2)
			{
				json = json.Replace("blocksData", "blocksData2");
				json = json.Replace("trees", "trees2");
				DevTerrainData_Ver2 data = JsonUtility.FromJson<DevTerrainData_Ver2>(json);
				if(data == null)
				{
					return null;
				}
				data.Load(terrain, null, blocksEdited, blockLocs);
			}
			else
			{
				DevTerrainData data = JsonUtility.FromJson<DevTerrainData>(json);
				if(data == null)
				{
					return null;
				}
				data.Load(terrain, null, blocksEdited, blockLocs);
			}
			// RaiseTerrain selects the smoothing branch of UpdateBlockMeshes.
			return UpdateBlockMeshes(EEditMode.RaiseTerrain, terrain, blocksEdited, blockLocs);
		}
		return null;
	}

	public static string GetGameExtension()
	{
		return "json";
	}
	public static string GetFolder()
	{
		// Lies under Application.dataPath, which in the editor is the project's Assets folder.
		return Application.dataPath + "/TerrainData/Scenes";
	}
	public static string GetPath(string shortPath)
	{
		return GetFolder() + "/" + shortPath + "." + GetGameExtension();
	}

	/// <summary>
	/// Scene name and object name joined by an underscore: scene Forest and terrain Ground give
	/// Forest_Ground, stored as Forest_Ground.json.
	/// </summary>
	public static string GetShortPath(BlockyTerrain terrain)
	{
		return terrain.gameObject.scene.name + "_" + terrain.name;
	}

	/// <summary>
	/// Invariant culture keeps '.' as the decimal mark; up to three decimals, with trailing zeros
	/// dropped: 1.23456 → 1.235, 2.0 → 2.
	/// </summary>
	public static string ToJsonStringLessPrecision(float val)
	{
		return string.Format(CultureInfo.InvariantCulture, "{0:0.###}", val);
	}

	/// <summary>
	/// Same with five decimals: 1.234567 → 1.23457.
	/// </summary>
	public static string ToJsonString(float val)
	{
		return string.Format(CultureInfo.InvariantCulture, "{0:0.#####}", val);
	}

	/// <summary>
	/// Parses with the invariant culture, so '.' is the decimal mark; text that isn't a number
	/// makes Convert throw FormatException, and the double is narrowed to float.
	/// </summary>
	public static float FromJsonString(string val)
	{
		return (float)System.Convert.ToDouble(val, CultureInfo.InvariantCulture);
	}
}

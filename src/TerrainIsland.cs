/*
 * Merges terrain islands with a union-find scheme. ReparentIslands links the root of one island
 * tree under the root of another. JoinIsland then collapses the trees: a root adds itself to the
 * result list, and any other island appends its blocks onto its root. Every ReparentIslands call
 * has to finish before any JoinIsland call, or blocks can land on an island that is later
 * reparented.
 */
using UnityEngine;
using System.Collections.Generic;

public class TerrainIsland
{
	public List<TerrainBlock> InnerBlocks = new List<TerrainBlock>();
	public List<TerrainBlock> BoundaryBlocks = new List<TerrainBlock>();
	public TerrainIsland ParentIsland = null;

	/// <summary>
	/// A root keeps its own blocks where they are, while a non-root copies its blocks to the root.
	/// The non-root's own lists are left unchanged.
	/// </summary>
	public void JoinIsland(List<TerrainIsland> finalIslands)
	{
		// Jump all the way up the parent islands, adding the islands being merged onto that one then.
		if (ParentIsland == null)
		{
			finalIslands.Add(this);
		}
		else
		{
			TerrainIsland lastParentIsland = ParentIsland;
			while (lastParentIsland.ParentIsland != null)
			{
				lastParentIsland = lastParentIsland.ParentIsland;
			}

			lastParentIsland.InnerBlocks.AddRange(InnerBlocks);
			lastParentIsland.BoundaryBlocks.AddRange(BoundaryBlocks);
		}
	}

	/// <summary>
	/// Both chains are walked to their roots, so linking works on whole trees. Islands that already
	/// share a root are left unchanged, which prevents a cycle.
	/// </summary>
	public void ReparentIslands(TerrainIsland otherIsland)
	{
		if (this == otherIsland)
			return;

		TerrainIsland ultimateOtherIsland = otherIsland;
		while (ultimateOtherIsland.ParentIsland != null)
		{
			ultimateOtherIsland = ultimateOtherIsland.ParentIsland;
		}

		TerrainIsland ultimateParentIsland = this;
		while (ultimateParentIsland.ParentIsland != null)
		{
			ultimateParentIsland = ultimateParentIsland.ParentIsland;
		}

		// They're the same!
		if (ultimateParentIsland == ultimateOtherIsland)
		{
			// We're already combined
			return;
		}
		else
		{
			// Combine them!
			ultimateParentIsland.ParentIsland = ultimateOtherIsland;
		}
	}
}

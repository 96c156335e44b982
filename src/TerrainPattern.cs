/*
 * Stores a resizable grid of tile IDs as a list of rows, each row a list of ints. New patterns
 * start as 2x2 of zeros, and SetSize rebuilds the grid while keeping the overlapping cells.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// This is what you use when creating a new Pattern.
/// It's basically just a grid of tile ID's. We make it
/// this way so it can be serialized easily with Unity.
/// </summary>
[Serializable]
public class TerrainPattern
{
    [Serializable]
    public struct PatternRow
    {
        public List<int> Tiles;
        /// <summary>
        /// A default or freshly deserialized struct can have null Tiles, so Count reports 0 instead
        /// of throwing.
        /// </summary>
        public int Count
        {
            get
            {
                if (Tiles == null)
                {
                    return 0;
                }
                return Tiles.Count;
            }
        }

        /// <summary>
        /// Width only sets the list capacity; the row starts empty until tiles are added.
        /// </summary>
        public PatternRow(int Width)
        {
            Tiles = new List<int>(Width);
        }
    }


    public List<PatternRow> Matrix;
    public int Width = 2;
    public int Height = 2;

    public TerrainPattern()
    {
        Width = Height = 2;
        Matrix = new List<PatternRow>();

        for (int i = 0; i < Height; ++i)
        {
            PatternRow newRow = new PatternRow(Width);
            for (int j = 0; j < Width; ++j)
            {
                newRow.Tiles.Add(0);
            }
            Matrix.Add(newRow);
        }
    }

    /// <summary>
    /// Copies old cells where both indices fit and pads with 0 elsewhere. For example, going from
    /// 2x2 [[a,b],[c,d]] to 3x1 gives [[a,b,0]], and row c,d is dropped.
    /// </summary>
    public void SetSize(int NewWidth, int NewHeight)
    {
        List<PatternRow> newMat = new List<PatternRow>();
        for (int i = 0; i < NewHeight; ++i)
        {
            // The old Width is only a capacity hint; the row is filled to NewWidth below.
            PatternRow newRow = new PatternRow(Width);
            if (i < Matrix.Count)
            {
                PatternRow oldRow = Matrix[i];
                for (int j = 0; j < NewWidth; ++j)
                {
                    newRow.Tiles.Add(j < oldRow.Count ? oldRow.Tiles[j] : 0);
                }
            }
            else
            {
                for (int j = 0; j < NewWidth; ++j)
                {
                    newRow.Tiles.Add(0);
                }
            }
            newMat.Add(newRow);
        }

        Width = NewWidth;
        Height = NewHeight;
        Matrix = newMat;
    }
}

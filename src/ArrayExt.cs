/*
 * Builds copies of arrays with one element removed, wraps Array.Sort for arrays and tests whether
 * an array holds a value.
 */
using System;

public static class ArrayExt
{
    /// <summary>
    /// Leaves rSource unchanged on an empty array or an out-of-range index; otherwise copies the
    /// parts before and after rIndex, e.g. length 5 and index 2 copies two items, then two more.
    /// </summary>
    public static void RemoveAt<T>(ref T[] rSource, int rIndex)
    {
        if (rSource.Length == 0) return;
        if (rIndex < 0 || rIndex >= rSource.Length) return;

        T[] destinationArray = new T[rSource.Length - 1];
        if (rIndex > 0)
            Array.Copy(rSource, 0, destinationArray, 0, rIndex);

        if (rIndex < rSource.Length - 1)
            Array.Copy(rSource, rIndex + 1, destinationArray, rIndex, rSource.Length - rIndex - 1);

        rSource = destinationArray;
    }

    /// <summary>
    /// Unlike the ref form, returns null on an empty array or an out-of-range index rather than
    /// leaving the input as it is.
    /// </summary>
    public static T[] RemoveAt<T>(T[] rSource, int rIndex)
    {
        int length = rSource.Length;
        if (length == 0)             return null;        
        if (rIndex < 0 || rIndex >= length) return null;

        int count = 0;
        int numArray = 0;
        T[] items = new T[length - 1];
        while (count < length)
        {
            if (count != rIndex)
            {
                items[numArray] = rSource[count];
                numArray++;
            }
            count++;
        }
        return items;
    }

    public static void Sort<T>(this T[] rSource, Comparison<T> rComparison)
    {
        // Arrays of zero or one element are already in order, so Array.Sort is skipped.
        if (rSource.Length <= 1) return;
        Array.Sort(rSource, rComparison);
    }

    public static bool ContainsValue<T>(this T[] rArray, T rValue)
        => Array.Exists(rArray, item => item != null && item.Equals(rValue));    
}

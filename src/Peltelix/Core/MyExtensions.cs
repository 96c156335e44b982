/*
 * Extension helpers for Unity vectors, transforms, rects, colours, arrays, lists, strings and
 * scroll rects, mostly small geometric and collection utilities. Distance helpers come in squared
 * forms, which skip the square root and suit comparisons, and in XZ forms that ignore height.
 * Vector, Rect and Color are structs, so every Set, Add and Encapsulate helper edits its own copy
 * and returns it, and the caller must assign the result. The string helpers pair UTF-8 Base64
 * encoding with a decode that reports failure through its return value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Peltelix.Core
{
    public static class MyExtensions
    {
        //Returns squared value of the vector (as opposed to the magnitude which is sqrt)
        public static float SquareDistance(this Vector3 source, Vector3 to)
        {
            return MathHelper.Square(source.x - to.x) + MathHelper.Square(source.y - to.y) + MathHelper.Square(source.z - to.z);
        }

        /// <summary>
        /// True only when both the X and Z differences are strictly under tolerance, so the test is
        /// a square box rather than a circle, and Y is ignored.
        /// </summary>
        public static bool PointIsCloseEnoughInXZ(this Vector3 source, Vector3 to, float tolerance)
        {
            return MathHelper.Abs(source.x - to.x) < tolerance && MathHelper.Abs(source.z - to.z) < tolerance;
        }

        public static float SquareDistanceXZ(this Vector3 source, Vector3 to)
        {
            return MathHelper.Square(source.x - to.x) + MathHelper.Square(source.z - to.z);
        }

        public static float SquareDistance(this Vector2 source, Vector2 to)
        {
            return MathHelper.Square(source.x - to.x) + MathHelper.Square(source.y - to.y);
        }

        public static float Distance(this Vector2 source, Vector2 to)
        {
            return Mathf.Sqrt(MathHelper.Square(source.x - to.x) + MathHelper.Square(source.y - to.y));
        }

        /// <summary>
        /// Length of the vector projected onto the ground plane: for (3, 10, 4) it gives 5,
        /// whatever the 10.
        /// </summary>
        public static float magnitudeXZ(this Vector3 source)
        {
            return Mathf.Sqrt(MathHelper.Square(source.x) + MathHelper.Square(source.z));
        }

        public static float DistanceXZ(this Vector3 source, Vector3 to)
        {
            return Mathf.Sqrt(MathHelper.Square(source.x - to.x) + MathHelper.Square(source.z - to.z));
        }

        public static void TranslateLocal(this Transform transform, Vector3 translation)
        {
            // localPosition is a property holding a struct, so the sum is built on a local copy
            // and then assigned back to move the transform.
            var pos = transform.localPosition;
            pos += translation;
            transform.localPosition = pos;
        }

        public static bool Near(this float A, float other)
        {
            return Mathf.Approximately(A, other);
        }

        public static bool Overlaps(this Rect A, Rect other)
        {
            // Each axis is checked both ways, A's start against other's span and other's start
            // against A's span, so containment in either direction is caught as well as partial
            // overlap.
            var xOverlaps = MathHelper.FloatInRange(A.x, other.x, other.x + other.width) || MathHelper.FloatInRange(other.x, A.x, A.x + A.width);
            var yOverlaps = MathHelper.FloatInRange(A.y, other.y, other.y + other.height) || MathHelper.FloatInRange(other.y, A.y, A.y + A.height);
            return xOverlaps && yOverlaps;
        }

        public static Rect Encapsulate(this Rect A, Vector2 point)
        {
            // Setting xMin or xMax moves only that edge, so the rect grows just enough to include
            // the point: (0,0,1,1) with point (3,-1) becomes xMin 0, xMax 3, yMin -1, yMax 1.
            A.xMin = Mathf.Min(A.xMin, point.x);
            A.xMax = Mathf.Max(A.xMax, point.x);
            A.yMin = Mathf.Min(A.yMin, point.y);
            A.yMax = Mathf.Max(A.yMax, point.y);
            return A;
        }

        public static float Distance(this Rect a, Rect other)
        {
            // The result is zero when the rects overlap, the edge-to-edge gap when they overlap on
            // one axis only, and otherwise the distance between their nearest corners. The overlap
            // tests are strict, so touching edges fall through to the gap branches, which then
            // give 0.
            if (a.x < other.xMax && other.x < a.xMax) // X Overlaps
            {
                if (a.y < other.yMax && other.y < a.yMax) // XY Overlaps
                {
                    return 0;
                }
                
                // Separated only in y: when a starts higher in y the gap runs from other's yMax to
                // a's y, otherwise from a's yMax to other's y.
                if (a.y > other.y)
                {
                    return a.y - other.yMax;
                }
                return other.y - a.yMax;
                
            }
            else
            {
                if (a.y < other.yMax && other.y < a.yMax) // Y Overlaps
                {
                    // Example: a at x 5 with width 2 and other at x 0 with width 2, with
                    // overlapping y ranges, gives 5 - 2 = 3.
                    if (a.x > other.x)
                    {
                        return a.x - other.xMax;
                    }
                    return other.x - a.xMax;
                }
                
                // Diagonal case: the corner of a that faces other is paired with other's facing
                // corner, chosen by which side a lies on in x and in y.
                if (a.x > other.x)
                {
                    if (a.y > other.y)
                    {
                        return MathHelper.Distance(a.x, a.y, other.xMax, other.yMax);
                    }
                    return MathHelper.Distance(a.x, a.yMax, other.xMax, other.y);
                }

                if (a.y > other.y)
                {
                    return MathHelper.Distance(a.xMax, a.y, other.x, other.yMax);
                }
                return MathHelper.Distance(a.xMax, a.yMax, other.x, other.y);
            }
        }

        /// <summary>
        /// Random.Range with int arguments excludes the maximum, so the index runs from 0 to Length
        /// - 1; an empty array returns defaultValue instead.
        /// </summary>
        public static T PureRandomElement<T>(this T[] list, T defaultValue)
        {
            if (list.Length == 0)
            {
                return defaultValue;
            }

            var index = UnityEngine.Random.Range(0, list.Length);
            return list[index];
        }

        /// <summary>
        /// Unlike the overload above, an empty array is not checked, so the caller must pass at
        /// least one element.
        /// </summary>
        public static T PureRandomElement<T>(this T[] list)
        {
            var index = UnityEngine.Random.Range(0, list.Length);
            return list[index];
        }

        public static T PureRandomElement<T>(this List<T> list)
        {
            var index = UnityEngine.Random.Range(0, list.Count);
            return list[index];
        }

        public static bool ContainsItem<T>(this T[] list, T item)
        {
            for (var i = 0; i < list.Length; ++i)
            {
                // EqualityComparer<T>.Default uses T's own equality and accepts nulls in the array
                // or in item without throwing.
                if (EqualityComparer<T>.Default.Equals(list[i], item))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when y should replace x as the current best.
        /// </summary>
        public delegate bool IsYBetterThanXTest<in T>(T x, T y);

        public static T GetBestElement<T>(this T[] list, IsYBetterThanXTest<T> IsYBetterThanX)
            where T : class
        {
            if (list.Length == 0)
            {
                return null;
            }

            // The first comparison passes null as x, so the test must accept a null x; returning
            // true there is what seeds the first candidate, and each later element replaces it
            // only when the test returns true.
            T bestSoFar = null;
            for (var i = 0; i < list.Length; ++i)
            {
                if (IsYBetterThanX(bestSoFar, list[i]))
                {
                    bestSoFar = list[i];
                }
            }

            return bestSoFar;
        }

        public static T GetBestElement<T>(this List<T> list, IsYBetterThanXTest<T> IsYBetterThanX)
            where T : class
        {
            if (list.Count == 0)
            {
                return null;
            }

            T bestSoFar = null;
            for (var i = 0; i < list.Count; ++i)
            {
                if (IsYBetterThanX(bestSoFar, list[i]))
                {
                    bestSoFar = list[i];
                }
            }

            return bestSoFar;
        }

        public static Color SetAlpha(this Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }

        public static Vector2 ToVector2FromXZ(this Vector3 pos)
        {
            return new Vector2(pos.x, pos.z);
        }

        public static Vector3 ToVector3XZ(this Vector2 pos)
        {
            return new Vector3(pos.x, 0, pos.y);
        }

        public static Vector3 ToVector3XY(this Vector2 pos)
        {
            return new Vector3(pos.x, pos.y, 0);
        }

        public static Vector2 SetX(this Vector2 vec, float x)
        {
            vec.x = x;
            return vec;
        }

        public static Vector2 SetY(this Vector2 vec, float y)
        {
            vec.y = y;
            return vec;
        }

        public static Vector3 SetX(this Vector3 vec, float x)
        {
            vec.x = x;
            return vec;
        }

        public static Vector3 SetY(this Vector3 vec, float y)
        {
            vec.y = y;
            return vec;
        }

        public static Vector3 SetZ(this Vector3 vec, float z)
        {
            vec.z = z;
            return vec;
        }

        public static Vector3 AddX(this Vector3 vec, float addAmount)
        {
            vec.x += addAmount;
            return vec;
        }

        public static Vector3 AddY(this Vector3 vec, float addAmount)
        {
            vec.y += addAmount;
            return vec;
        }

        public static Vector3 AddZ(this Vector3 vec, float addAmount)
        {
            vec.z += addAmount;
            return vec;
        }

        public static string EncodeToBase64(this string text)
        {
            return ToBase64(text, Encoding.UTF8);
        }

        public static string ToBase64(this string text, Encoding encoding)
        {
            // Null or empty input is returned as is rather than encoded.
            if (string.IsNullOrEmpty(text))
                return text;

            var textAsBytes = encoding.GetBytes(text);
            return Convert.ToBase64String(textAsBytes);
        }

        /// <returns>False if text is not base64</returns>
        public static bool DecodeFromBase64(this string text, out string decodedText)
        {
            return TryParseBase64(text, Encoding.UTF8, out decodedText);
        }

        public static bool TryParseBase64(this string text, Encoding encoding, out string decodedText)
        {
            // Null or empty input reports false and hands the input back through decodedText, not
            // null.
            if (string.IsNullOrEmpty(text))
            {
                decodedText = text;
                return false;
            }

            try
            {
                var contentAsBytes = Convert.FromBase64String(text);
                decodedText = encoding.GetString(contentAsBytes);
                return true;
            }
            catch (Exception)
            {
                // A malformed Base64 string throws FormatException, which is caught here, so
                // callers see null and false instead of an exception.
                decodedText = null;
                return false;
            }
        }

        public static T CloneObject<T>(this object source)
        {
            return Activator.CreateInstance<T>();
        }

        /// <summary>
        ///     Move content window to show child. I have no clue why the scroll rect has its own
        ///     internal snapping method already, but it doesn't work and there's no visible way to use it?
        /// </summary>
        public static void SnapToChild(this ScrollRect scrollRect, Transform child)
        {
            // Runs pending layout so the content and child positions read below are current.
            Canvas.ForceUpdateCanvases();
            var contentPos = (Vector2) scrollRect.transform.InverseTransformPoint(scrollRect.content.position);
            var childPos = (Vector2) scrollRect.transform.InverseTransformPoint(child.position);
            // Both positions are expressed in the scroll rect's local space, and their difference
            // is written as the content's anchored position to bring the child into view.
            var endPos = contentPos - childPos;
            // If no horizontal scroll, then don't change contentPos.x
            if (!scrollRect.horizontal)
                endPos.x = scrollRect.content.anchoredPosition.x;
            // If no vertical scroll, then don't change contentPos.y
            if (!scrollRect.vertical)
                endPos.y = scrollRect.content.anchoredPosition.y;
            scrollRect.content.anchoredPosition = endPos;
        }
    }
}

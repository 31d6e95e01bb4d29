/*
 * Small helpers for camera and UI rectangles, string casing, and overlapping windows over a
 * sequence.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ExtensionMethods
{
    public static class Extensions
    {
        public static Rect OrthoViewportRectInWorldUnits(this Camera camera)
        {
            Vector3 min = camera.ViewportToWorldPoint(Vector3.zero);
            Vector3 max = camera.ViewportToWorldPoint(Vector3.one);
            return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
        }

        public static Rect GetWorldRect(this RectTransform rectTransform)
        {
            var corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners 0
            // and 2 span the rect.
            return new Rect(corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y);
        }

        public static string Capitalized(this string text)
        {
            // The rest of the string is lowered: "hELLO wORLD" gives "Hello world"; null or empty
            // comes back as is.
            return string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0]) + text.Substring(1).ToLower();
        }

        public static IEnumerable<Utils.Pair<T>> SlidingWindow2<T>(this IEnumerable<T> source)
        {
            var window = new List<T>();
            foreach (T item in source)
            {
                window.Add(item);
                if (window.Count == 2)
                {
                    // Example: 1, 2, 3 yields (1, 2) then (2, 3); fewer than two items yield
                    // nothing.
                    yield return new Utils.Pair<T>(window[0], window[1]);
                    window.RemoveAt(0);
                }
            }
        }

        public static IEnumerable<T[]> SlidingWindow4<T>(this IEnumerable<T> source)
        {
            var window = new List<T>();
            foreach (T item in source)
            {
                window.Add(item);
                if (window.Count == 4)
                {
                    // ToArray copies the window, so each array stays intact after the shift; A to
                    // E yields ABCD then BCDE.
                    yield return window.ToArray();
                    window.RemoveAt(0);
                }
            }
        }
    }
}

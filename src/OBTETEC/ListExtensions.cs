/*
 * List helpers for board spaces and a generic in-place shuffle.
 */
using System.Collections.Generic;
using System.Linq;

namespace OBTETEC
{
    public static class ListExtensions
    {
        public static List<Block> ToBlocks(this List<BlockSpace> spaces)
        {
            // Skips empty spaces and drops repeats, so a block covering several spaces appears
            // once, in first-seen order.
            return spaces.Where(s => s.Content != null).Select(s => s.Content).Distinct().ToList();
        }

        public static List<T> Shuffle<T>(this List<T> list)
        {
            // Fisher–Yates shuffle: each index from the end swaps with a random index at or below
            // it; the same list is returned.
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
            return list;
        }
    }
}

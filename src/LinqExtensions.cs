/*
 * Extension methods over sequences that find the index of the largest element and produce running
 * totals, either of integers directly or of integers picked from each item by a selector.
 */
using System;
using System.Collections.Generic;

public static class LinqExtensions
{
	public static int MaxIndex<T>(this IEnumerable<T> sequence)
		where T : IComparable<T>
	{
		int maxIndex = -1;
		T maxValue = default(T);
		int i = 0;
		foreach (T item in sequence)
		{
			// The maxIndex check makes the first item win whatever default(T) is. The strict
			// comparison keeps the earliest of tied maxima, so {3,7,7} gives 1. An empty sequence
			// returns -1.
			if (item.CompareTo(maxValue) > 0 || maxIndex == -1)
			{
				maxIndex = i;
				maxValue = item;
			}
			i++;
		}
		return maxIndex;
	}

	public static IEnumerable<int> CumulativeSum(this IEnumerable<int> sequence)
	{
		// Lazily yields the total so far after each item, so {1,2,3} gives 1, 3, 6.
		int sum = 0;
		foreach (var item in sequence)
		{
			sum += item;
			yield return sum;
		}
	}

	public static IEnumerable<int> CumulativeSum<T>(this IEnumerable<T> sequence, Func<T, int> selector)
	{
		int sum = 0;
		foreach (var item in sequence)
		{
			sum += selector(item);
			yield return sum;
		}
	}
}

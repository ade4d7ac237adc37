/*
 * Turns a set of known numbers into every number lying within a radius of any of them. Both public
 * methods share MergeProximityIntervals. BuildProximityRange enumerates the merged intervals
 * lazily, while CountProximityRange sums their sizes without listing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorreVik.Addresses.Compatibility;

public sealed class ProximityNumberRanges
{
    /// <summary>
    /// Numeric range formed by proximity (±radius) around known numbers, with
    /// overlapping ranges merged.
    /// </summary>
    public IEnumerable<int> BuildProximityRange(IReadOnlyCollection<int> knownNumbers, int radius)
    {
        foreach (var (first, last) in MergeProximityIntervals(knownNumbers, radius))
        {
            for (var value = first; value <= last; value++)
            {
                yield return value;
            }
        }
    }

    public int CountProximityRange(IReadOnlyCollection<int> knownNumbers, int radius)
    {
        var count = 0;
        foreach (var (first, last) in MergeProximityIntervals(knownNumbers, radius))
        {
            count += last - first + 1;
        }

        return count;
    }

    /// <summary>
    /// Each n gives the interval [max(1, n-radius), n+radius]. After sorting by start, an interval
    /// that overlaps or touches the current one (start &lt;= last+1) is absorbed. With radius 2,
    /// {3, 7} gives [1,5] and [5,9], merged into [1,9] (9 numbers), while {3, 10} stays as [1,5]
    /// and [8,12] (10 numbers).
    /// </summary>
    private static List<(int First, int Last)> MergeProximityIntervals(IReadOnlyCollection<int> knownNumbers, int radius)
    {
        var intervals = new List<(int First, int Last)>();
        if (knownNumbers.Count == 0)
        {
            return intervals;
        }

        // The lower bound is clamped to 1, so no range reaches zero or below. Duplicate numbers
        // simply merge.
        var sorted = knownNumbers
            .Select(n => (First: Math.Max(1, n - radius), Last: n + radius))
            .OrderBy(x => x.First)
            .ToList();

        var (first, last) = sorted[0];
        for (var i = 1; i < sorted.Count; i++)
        {
            if (sorted[i].First <= last + 1)
            {
                last = Math.Max(last, sorted[i].Last);
            }
            else
            {
                intervals.Add((first, last));
                (first, last) = sorted[i];
            }
        }

        // The last open interval is added only after the loop.
        intervals.Add((first, last));
        return intervals;
    }
}

/*
 * Extracts the quarter, meaning the first three components, from cadastral numbers and filters
 * generic result lists by quarter. The caller supplies selector delegates for the number and,
 * where needed, the object type. Types that PremiseUseClassifier says to skip are excluded when
 * the building's quarter is chosen and in the premise filters.
 */
namespace DorreVik.Addresses.Compatibility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public sealed class CadastralQuarterRules
    {
        private readonly PremiseUseClassifier _premiseUse = new PremiseUseClassifier();

        public string ExtractQuarter(string cadastralNumber)
        {
            if (TextChecks.IsEmpty(cadastralNumber))
            {
                return null;
            }

            var parts = DorreVik.Addresses.Parsing.CadastralComponents.Read(cadastralNumber);
            // Numbers with fewer than three components have no quarter and yield null.
            return parts.Count >= 3 ? parts.Prefix(3) : null;
        }

        public string DetermineBuildingQuarter<T>(
            IEnumerable<T> results,
            Func<T, string> numberSelector,
            Func<T, string> typeSelector)
        {
            // Items with an empty number, a skipped type or no readable quarter are left out
            // before grouping, which uses the default ordinal string comparison.
            var groups = results
                .Where(item => !string.IsNullOrEmpty(numberSelector(item)))
                .Where(item => !_premiseUse.ShouldSkipObjectType(typeSelector(item)))
                .Select(item => ExtractQuarter(numberSelector(item)))
                .Where(quarter => quarter != null)
                .GroupBy(quarter => quarter);

            // Returns the most frequent quarter, or the first seen on a tie, or null when nothing
            // is left. For example, two items in "77:01:0001001" and one elsewhere gives
            // "77:01:0001001".
            return groups.OrderByDescending(group => group.Count()).FirstOrDefault()?.Key;
        }

        public bool BelongsToQuarter(string cadastralNumber, string quarter)
        {
            // An empty quarter means no filter, so every number passes. Otherwise the number's
            // quarter must be equal ordinally, and a missing number fails.
            return TextChecks.IsEmpty(quarter)
                || (!string.IsNullOrEmpty(cadastralNumber)
                    && string.Equals(ExtractQuarter(cadastralNumber), quarter, StringComparison.Ordinal));
        }

        /// <summary>
        /// An empty or null set accepts everything, while a non-empty set rejects numbers that are
        /// missing or have no quarter.
        /// </summary>
        public bool BelongsToQuarters(string cadastralNumber, ISet<string> quarters)
        {
            if (quarters == null || quarters.Count == 0)
            {
                return true;
            }

            if (string.IsNullOrEmpty(cadastralNumber))
            {
                return false;
            }

            string quarter = ExtractQuarter(cadastralNumber);
            return quarter != null && quarters.Contains(quarter);
        }

        public List<T> FilterByQuarter<T>(
            IEnumerable<T> results,
            string quarter,
            Func<T, string> numberSelector)
        {
            // With no quarter, every item is copied to the list unfiltered, skipped types
            // included.
            return string.IsNullOrEmpty(quarter)
                ? results.ToList()
                : results.Where(item => BelongsToQuarter(numberSelector(item), quarter)).ToList();
        }

        public List<T> FilterByQuarters<T>(
            IEnumerable<T> results,
            ISet<string> quarters,
            Func<T, string> numberSelector)
        {
            return quarters == null || quarters.Count == 0
                ? results.ToList()
                : results.Where(item => BelongsToQuarters(numberSelector(item), quarters)).ToList();
        }

        public List<T> FilterPremisesInQuarter<T>(
            IEnumerable<T> results,
            string quarter,
            Func<T, string> numberSelector,
            Func<T, string> typeSelector)
        {
            // Unlike FilterByQuarter, skipped types are removed even when the quarter is empty.
            return results.Where(item => !_premiseUse.ShouldSkipObjectType(typeSelector(item)))
                .Where(item => BelongsToQuarter(numberSelector(item), quarter))
                .ToList();
        }

        public List<T> FilterPremisesInQuarters<T>(
            IEnumerable<T> results,
            ISet<string> quarters,
            Func<T, string> numberSelector,
            Func<T, string> typeSelector)
        {
            return results.Where(item => !_premiseUse.ShouldSkipObjectType(typeSelector(item)))
                .Where(item => BelongsToQuarters(numberSelector(item), quarters))
                .ToList();
        }
    }
}

/*
 * Reads the region, meaning the text before the first colon, from cadastral numbers. It uses that
 * region to collect regions, pick a dominant one, or test numbers against an allowed set. Region
 * comparisons in the sets and groupings built here ignore case.
 */
namespace DorreVik.Addresses.Compatibility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public sealed class CadastralDistrictRules
    {
        public string ExtractRegion(string cadastralNumber)
        {
            if (TextChecks.IsBlank(cadastralNumber))
            {
                return null;
            }

            string kn = cadastralNumber.Trim();
            // A slash form with no colon has no region to read and yields null.
            if (kn.IndexOf('/') >= 0 && kn.IndexOf(':') < 0)
            {
                return null;
            }

            int colon = kn.IndexOf(':');
            // A colon at position 0 gives null, so "77:01:0001001:5" yields "77" but ":01:5"
            // yields nothing.
            return colon > 0 ? kn.Substring(0, colon) : null;
        }

        public HashSet<string> CollectRegions(IEnumerable<string> cadastralNumbers)
        {
            var regions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (cadastralNumbers == null)
            {
                return regions;
            }

            foreach (string cadastralNumber in cadastralNumbers)
            {
                string region = ExtractRegion(cadastralNumber);
                if (region != null)
                {
                    regions.Add(region);
                }
            }

            return regions;
        }

        public string DetermineDominantRegion(IEnumerable<string> cadastralNumbers, double minimumShare)
        {
            string[] regions = cadastralNumbers
                .Select(ExtractRegion)
                .Where(region => region != null)
                .Select(region => region ?? string.Empty)
                .ToArray();
            if (regions.Length == 0)
            {
                return null;
            }

            // Ties keep the region seen first, because GroupBy keeps first-appearance order and
            // OrderByDescending is stable.
            var top = regions
                .GroupBy(region => region, StringComparer.OrdinalIgnoreCase)
                .OrderByDescending(group => group.Count())
                .First();
            // For example, three "77" out of four regions gives 0.75, which is returned only when
            // minimumShare is 0.75 or less. Numbers without a region are left out of the
            // denominator.
            return (double)top.Count() / regions.Length >= minimumShare ? top.Key : null;
        }

        public bool Allows(ISet<string> allowedRegions, string cadastralNumber)
        {
            string region = ExtractRegion(cadastralNumber);
            // Numbers whose region cannot be read always pass. The case rule comes from the
            // comparer of the caller's set.
            return region == null || allowedRegions.Contains(region);
        }
    }
}

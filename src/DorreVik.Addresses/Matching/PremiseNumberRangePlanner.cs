/*
 * Computes an upper bound for premise numbers from known numbers and declared counts. Plan drops
 * out-of-range and duplicate numbers and trims unusually high ones with an interquartile fence in
 * RemoveHighOutliers. It then takes the largest of the reliable maximum and the declared counts,
 * capped by MaximumNumber. Numbers from knownWithoutCadastral that lie above that bound are listed
 * separately. AddressSearchScope, which holds trimmed search fields and compares comma-separated
 * scopes, is defined here too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorreVik.Addresses.Compatibility;
using DorreVik.Addresses.Model;
using DorreVik.Addresses.Normalization;
using DorreVik.Addresses.Rules;

namespace DorreVik.Addresses.Matching
{
    public sealed class AddressSearchScope
    {
        public AddressSearchScope(
            string region = null,
            string city = null,
            string street = null,
            string locality = null,
            string cadastralQuarter = null)
        {
            // Each field is stored trimmed, and null or blank input becomes an empty string, so
            // the properties are never null.
            Region = Normalize(region);
            City = Normalize(city);
            Street = Normalize(street);
            Locality = Normalize(locality);
            CadastralQuarter = Normalize(cadastralQuarter);
        }

        public string Region { get; }
        public string City { get; }
        public string Street { get; }
        public string Locality { get; }
        public string CadastralQuarter { get; }

        internal static bool SameComponents(string left, string right)
        {
            // Both scopes are split on commas, trimmed and cleared of blank pieces, then compared
            // as case-insensitive sets. Order and repeats therefore do not matter: "A, B" equals
            // "b,a,a". Neither argument may be null.
            HashSet<string> leftParts = Components(left);
            return leftParts.SetEquals(Components(right));
        }

        private static HashSet<string> Components(string scope)
        {
            return new HashSet<string>(
                scope.Split(',').Select(part => part.Trim()).Where(part => part.Length > 0),
                StringComparer.OrdinalIgnoreCase);
        }

        private static string Normalize(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? string.Empty : value.Trim();
        }
    }

    public sealed class PremiseNumberRangeConstraints
    {
        public PremiseNumberRangeConstraints(
            int maximumNumber,
            int minimumOutlierSampleSize,
            double minimumOutlierGap,
            double interquartileMultiplier)
        {
            // MaximumNumber and the sample size must be at least 1; the gap and the multiplier
            // must be finite and non-negative.
            if (maximumNumber < 1)
                throw new ArgumentOutOfRangeException("maximumNumber");
            if (minimumOutlierSampleSize < 1)
                throw new ArgumentOutOfRangeException("minimumOutlierSampleSize");
            if (double.IsNaN(minimumOutlierGap) || double.IsInfinity(minimumOutlierGap) ||
                minimumOutlierGap < 0)
                throw new ArgumentOutOfRangeException("minimumOutlierGap");
            if (double.IsNaN(interquartileMultiplier) ||
                double.IsInfinity(interquartileMultiplier) || interquartileMultiplier < 0)
                throw new ArgumentOutOfRangeException("interquartileMultiplier");

            MaximumNumber = maximumNumber;
            MinimumOutlierSampleSize = minimumOutlierSampleSize;
            MinimumOutlierGap = minimumOutlierGap;
            InterquartileMultiplier = interquartileMultiplier;
        }

        public int MaximumNumber { get; }
        public int MinimumOutlierSampleSize { get; }
        public double MinimumOutlierGap { get; }
        public double InterquartileMultiplier { get; }
    }

    public sealed class PremiseNumberRangePlan
    {
        public PremiseNumberRangePlan(
            int upperBound,
            IEnumerable<int> knownWithoutCadastralAbove)
        {
            UpperBound = upperBound;
            KnownWithoutCadastralAbove = new List<int>(
                knownWithoutCadastralAbove).AsReadOnly();
        }

        public int UpperBound { get; }
        public IReadOnlyList<int> KnownWithoutCadastralAbove { get; }
    }

    public sealed class PremiseNumberRangePlanner
    {
        public PremiseNumberRangePlan Plan(
            IEnumerable<int> knownNumbers,
            IEnumerable<int> knownWithoutCadastral,
            PremiseNumberRangeConstraints constraints,
            int declaredApartmentCount = 0,
            int supplementaryDeclaredCount = 0)
        {
            if (knownNumbers == null) throw new ArgumentNullException("knownNumbers");
            if (knownWithoutCadastral == null) throw new ArgumentNullException("knownWithoutCadastral");
            if (constraints == null) throw new ArgumentNullException("constraints");

            // Only numbers from 1 to MaximumNumber count, each once, in ascending order.
            List<int> candidates = knownNumbers
                .Where(number => number > 0 && number <= constraints.MaximumNumber)
                .Distinct()
                .OrderBy(number => number)
                .ToList();
            IReadOnlyList<int> reliableNumbers = RemoveHighOutliers(candidates, constraints);
            int reliableMaximum = reliableNumbers.Count == 0 ? 0 : reliableNumbers.Max();
            // The declared counts can raise the bound above the reliable maximum but never past
            // MaximumNumber. Declared 40, supplementary 0, reliable maximum 52 and MaximumNumber
            // 500 give 52, and a declared 900 would give 500. With no numbers and no counts the
            // bound is 0.
            int upperBound = Math.Min(
                Math.Max(Math.Max(declaredApartmentCount, supplementaryDeclaredCount), reliableMaximum),
                constraints.MaximumNumber);
            return new PremiseNumberRangePlan(
                upperBound,
                KnownWithoutCadastralAbove(
                    knownWithoutCadastral,
                    upperBound,
                    constraints.MaximumNumber));
        }

        public IReadOnlyList<int> KnownWithoutCadastralAbove(
            IEnumerable<int> knownWithoutCadastral,
            int upperBound,
            int maximumNumber)
        {
            if (knownWithoutCadastral == null) throw new ArgumentNullException("knownWithoutCadastral");
            if (maximumNumber < 1) throw new ArgumentOutOfRangeException("maximumNumber");

            // Only numbers strictly above upperBound and at most maximumNumber are kept,
            // deduplicated and sorted; upperBound itself is excluded.
            return knownWithoutCadastral
                .Where(number => number > upperBound && number <= maximumNumber)
                .Distinct()
                .OrderBy(number => number)
                .ToList()
                .AsReadOnly();
        }

        public IReadOnlyList<int> RemoveHighOutliers(
            IEnumerable<int> numbers,
            PremiseNumberRangeConstraints constraints)
        {
            if (numbers == null) throw new ArgumentNullException("numbers");
            if (constraints == null) throw new ArgumentNullException("constraints");

            List<int> sorted = numbers.OrderBy(number => number).ToList();
            // Too few values means no trimming. Since the sample size is at least 1, an empty list
            // always returns here and never reaches Percentile.
            if (sorted.Count < constraints.MinimumOutlierSampleSize)
                return sorted.AsReadOnly();

            double first = Percentile(sorted, 0.25);
            double third = Percentile(sorted, 0.75);
            double interquartileRange = third - first;
            // A zero spread, as when the two quartiles coincide, leaves the list untouched.
            if (interquartileRange <= 0)
                return sorted.AsReadOnly();

            // Only the high side is trimmed. For 1..8 and 100, Q1 is 3 and Q3 is 7, so the IQR is
            // 4. With multiplier 1.5 and gap 5 the fence is 7 + max(5, 6) = 13, and 100 is
            // dropped.
            double fence = third + Math.Max(
                constraints.MinimumOutlierGap,
                constraints.InterquartileMultiplier * interquartileRange);
            return sorted.Where(number => number <= fence).ToList().AsReadOnly();
        }

        private static double Percentile(IReadOnlyList<int> sorted, double percentile)
        {
            // Interpolates linearly between neighbouring ranks. For four values, p 0.25 gives
            // position 0.75, that is, the first value plus three quarters of the step to the
            // second.
            double position = (sorted.Count - 1) * percentile;
            int lowerIndex = (int)Math.Floor(position);
            int upperIndex = (int)Math.Ceiling(position);
            if (lowerIndex == upperIndex)
                return sorted[lowerIndex];
            return sorted[lowerIndex] + (sorted[upperIndex] - sorted[lowerIndex]) *
                (position - lowerIndex);
        }
    }
}

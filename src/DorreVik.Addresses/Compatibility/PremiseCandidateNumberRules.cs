/*
 * Collects normalized premise numbers found in an address. For a list of premises, it also reports
 * the numbers of premises without a cadastral number that no cadastrally registered premise
 * covers. CandidateNumbers merges numbers from PremiseCandidateRules with numbers found by a
 * regex, each reduced by CoreNumber. ComputeMissing compares rows by Key, built on
 * PremiseTextComparer normalization, and returns display texts plus a count of unnumbered rows.
 */
using DorreVik.Addresses.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DorreVik.Addresses.Compatibility
{
    public sealed class PremiseCandidateNumberRules
    {
        private readonly PremiseCandidateRules _premiseCandidates = new PremiseCandidateRules();

        /// <summary>
        /// Captures the number after a parking, apartment or premise word, with an optional "№":
        /// digits, an optional "-digits" range and one optional letter. For example, "кв. 12а"
        /// gives "12а" and "м/м 3-4" gives "3-4".
        /// </summary>
        private static readonly Regex ExtraPremiseNumberRegex = new Regex(
            @"(?:машино-?место|м/м|квартира|кв\.?|помещение|пом\.?)\s*(?:№\s*)?(\d+(?:-\d+)?[а-яa-z]?)",
            RegexOptions.IgnoreCase);

        private static readonly Regex ParkingPrefixRegex = new Regex(
            @"^\s*(?:машино-?место|м/м|мм)\s*",
            RegexOptions.IgnoreCase);

        public HashSet<string> CandidateNumbers(string address)
        {
            var numbers = new HashSet<string>(_premiseCandidates.ExtractAllPremiseNumbers(address).Select(CoreNumber));
            foreach (Match match in ExtraPremiseNumberRegex.Matches(address ?? ""))
            {
                numbers.Add(CoreNumber(match.Groups[1].Value));
            }

            // CoreNumber maps blank inputs to ""; removing that entry leaves only real numbers in
            // the set.
            numbers.Remove("");
            return numbers;
        }

        public string CoreNumber(string number)
        {
            if (TextChecks.IsBlank(number))
            {
                return "";
            }

            // Before normalization, "№" becomes a space and a leading parking prefix is stripped,
            // so "м/м № 7" reaches Normalize as "7"; all spaces are removed afterwards.
            var text = ParkingPrefixRegex.Replace(number.Replace("№", " "), "");
            return _premiseCandidates.Normalize(text).Replace(" ", "");
        }

        public MissingPremiseNumbers ComputeMissing<T>(
            IEnumerable<T> premises,
            Func<T, string> number,
            Func<T, string> cadastralNumber,
            Func<T, PremiseUse?> use)
        {
            var rows = premises.ToList();
            // Maps each non-empty key of a row with a cadastral number to the uses of those rows.
            var covered = rows
                .Where(row => !string.IsNullOrWhiteSpace(cadastralNumber(row)))
                .Select(row => new { Key = Key(number(row)), Use = use(row) })
                .Where(row => row.Key.Length > 0)
                .ToLookup(row => row.Key, row => row.Use, StringComparer.Ordinal);
            var withoutCadastralNumber = rows.Where(row => string.IsNullOrWhiteSpace(cadastralNumber(row))).ToList();
            var missing = withoutCadastralNumber
                .Select(row => new { Key = Key(number(row)), Display = number(row)?.Trim() ?? "", Use = use(row) })
                .Where(row => row.Key.Length > 0 && !covered[row.Key].Any(found =>
                    found != PremiseUse.NonResidential || row.Use != PremiseUse.Residential))
                .GroupBy(row => row.Key, StringComparer.Ordinal)
                .Select(group => group.Select(row => row.Display).OrderBy(text => text.Length).First())
                .OrderBy(text => text, PremiseTextComparer.Instance)
                .ToList();
            // Rows without a cadastral number whose number normalizes to empty are counted here
            // instead of listed.
            var withoutNumberCount = withoutCadastralNumber
                .Count(row => Key(number(row)).Length == 0);

            return new MissingPremiseNumbers(missing, withoutNumberCount);
        }

        private static string Key(string number)
        {
            var value = PremiseTextComparer.NormalizeApartmentNumber(number).Trim();
            if (value.Length == 0)
            {
                return "";
            }

            // Leading zeros are dropped, an all-zero value stays "0", and the result is
            // upper-cased, so a normalized "007а" becomes "7А" and "000" becomes "0".
            var withoutLeadingZeros = value.TrimStart('0');
            return (withoutLeadingZeros.Length == 0 ? "0" : withoutLeadingZeros).ToUpperInvariant();
        }
    }
}

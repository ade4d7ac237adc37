/*
 * Reduces a free-text address to a set of locality-name tokens and compares two addresses by those
 * sets. CoreKey splits the address on commas, folds each segment with AddressTextFolding, rewrites
 * the spelled-out urban-type settlement phrase to "пгт", and tokenizes it with
 * AddressTokenMatcher.TokenRegex. From each segment it takes the tokens that follow a locality
 * marker, up to the next marker or address-part token. A later segment with a non-empty set
 * replaces an earlier one, and scanning stops at the first segment that contains a house number.
 * HaveConflict and AreSame both treat an empty key as unknown rather than as a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorreVik.Addresses.Model;
using System.Text.RegularExpressions;

namespace DorreVik.Addresses.Compatibility
{
    public sealed class LocalityTokenMatcher
    {
        private static readonly HashSet<string> _localityMarkers = new HashSet<string>(StringComparer.Ordinal)
            { "г", "город", "с", "село", "п", "пос", "поселок", "пгт", "гп", "рп", "дер", "деревня", "аул", "хутор", "х", "станица", "ст-ца", "местечко" };

        /// <summary>
        /// Street-type and house-marker tokens end a locality name; the comparison is ordinal, so
        /// tokens must already be in folded form to match.
        /// </summary>
        private static readonly HashSet<string> _addressPartMarkers = new HashSet<string>(
            AddressTokenMatcher.StreetTypeTokens.Concat(AddressTokenMatcher.HouseMarkerTokens),
            StringComparer.Ordinal);
        private static readonly Regex HouseNumberRegex = new Regex(@"(?<![а-я0-9-])(?:дом|д)\.?\s*№?\s*[0-9]",
            RegexOptions.CultureInvariant);
        private static readonly Regex UrbanTypeSettlementRegex = new Regex(@"(?<![а-я])поселок\s+городского\s+типа(?![а-я])",
            RegexOptions.CultureInvariant);

        public bool HaveConflict(string firstAddress, string secondAddress)
        {
            var first = CoreKey(firstAddress);
            var second = CoreKey(secondAddress);
            // A conflict needs both keys to be known and to differ; if either address yields no
            // locality, the result is false.
            return first.Count > 0 && second.Count > 0 && !first.SetEquals(second);
        }

        public bool AreSame(string firstAddress, string secondAddress)
        {
            var first = CoreKey(firstAddress);
            // An empty first key gives false even when the second key is also empty.
            return first.Count > 0 && first.SetEquals(CoreKey(secondAddress));
        }

        public HashSet<string> CoreKey(string address)
        {
            var result = new HashSet<string>(StringComparer.Ordinal);
            if (TextChecks.IsBlank(address))
            {
                return result;
            }

            var parts = address.Split(new[] { ',' });
            foreach (var part in parts)
            {
                var folded = UrbanTypeSettlementRegex.Replace(AddressTextFolding.FoldKnownText(part), "пгт");
                if (folded.Length == 0)
                {
                    continue;
                }

                var tokens = AddressTokenMatcher.TokenRegex.Matches(folded).Cast<Match>().Select(match => match.Value).ToList();
                var firstStreetToken = tokens.FindIndex(AddressTokenMatcher.StreetTypeTokens.Contains);
                // A locality marker is looked for only before the first street-type token, so in
                // "г москва ул ленина" the search covers "г" and "москва".
                var localityEnd = firstStreetToken >= 0 ? firstStreetToken : tokens.Count;
                // When the segment begins with a street type, no marker is searched and the
                // segment counts as having no locality.
                var localityMarker = localityEnd == 0 ? -1 : tokens.FindIndex(0, localityEnd, _localityMarkers.Contains);
                if (localityMarker < 0)
                {
                    // A segment with no locality but with a house number ends the scan, so
                    // segments after the house cannot override the locality found so far.
                    if (HouseNumberRegex.IsMatch(folded))
                    {
                        break;
                    }

                    continue;
                }

                var locality = new HashSet<string>(StringComparer.Ordinal);
                for (var index = localityMarker + 1; index < tokens.Count; index++)
                {
                    var token = tokens[index];
                    if (_localityMarkers.Contains(token) || _addressPartMarkers.Contains(token))
                    {
                        break;
                    }

                    // Single-letter tokens are dropped unless they are a digit; longer tokens are
                    // kept.
                    if (token.Length != 1 || char.IsDigit(token[0]))
                    {
                        locality.Add(token);
                    }
                }

                if (locality.Count > 0)
                {
                    // The last segment with a locality wins: "г москва, п внуково, д 5" gives
                    // {"внуково"}, and the scan stops at "д 5".
                    result = locality;
                }

                // A house number in the same segment as the locality keeps that locality and ends
                // the scan.
                if (HouseNumberRegex.IsMatch(folded))
                {
                    break;
                }
            }

            return result;
        }
    }
}

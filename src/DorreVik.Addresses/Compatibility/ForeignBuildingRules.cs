/*
 * Decides whether an object's address and cadastral number point to the same building as a
 * reference house or to a different one. Evaluate runs a fixed ladder of checks (house, street,
 * locality, quarter) and returns the first failing verdict. Check answers the opposite question:
 * it confirms a foreign building only when quarter, street set and house digits all support it.
 * HouseNumberParts turns addresses into sets of digit runs so that house numbers compare as sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DorreVik.Addresses.Compatibility;

namespace DorreVik.Addresses.Compatibility
{
    public sealed class ForeignBuildingRules {
        /// <summary>
        /// Captures the text after a house keyword, optionally followed by №, up to the next comma.
        /// The lookbehind stops a keyword from matching inside a longer word, so the д in «Садовая»
        /// is skipped.
        /// </summary>
        private static readonly Regex HouseTokenRegex = new Regex(
            @"(?<![а-яa-zё-])(?:владение|влд\.?|вл\.?|здание|зд\.?|дом|д\.?)\s*(?:№\s*)?(?<token>\d[^,]*)",
            RegexOptions.IgnoreCase);
        private static readonly Regex DigitRunRegex = new Regex(@"\d+");
        private static readonly Regex LeadingDigitRegex = new Regex(@"^\s*\d");
        /// <summary>
        /// Matches a quarter whose third colon group is only zeros; Check treats such a quarter as
        /// no evidence.
        /// </summary>
        private static readonly Regex PlaceholderQuarterRegex = new Regex(@"^\d+:\d+:0+$");

        private readonly CadastralQuarterRules _quarters = new CadastralQuarterRules();
        private readonly PremiseCandidateRules _premiseCandidates = new PremiseCandidateRules();
        private readonly AddressTokenMatcher _tokens = new AddressTokenMatcher();
        private readonly LocalityTokenMatcher _localities = new LocalityTokenMatcher();

        /// <summary>Определяет дом объекта так, чтобы неполные данные не совпадали с другим строением.</summary>
        public BuildingIdentityResult Evaluate(
            string canonicalHouseAddress,
            ISet<string> houseQuarters,
            string objectAddress,
            string cadastralNumber,
            bool buildingProven) {
            // The order decides which verdict a caller sees: a blank address stops before any
            // comparison, and a different house wins over street, locality and quarter
            // differences.
            if (TextChecks.IsBlank(objectAddress)) {
                return BuildingIdentityResult.AddressUnknown;
            }
            if (!_premiseCandidates.IsSameHouse(canonicalHouseAddress, objectAddress)) {
                return BuildingIdentityResult.ForeignHouse;
            }
            if (!IsStreetAcceptable(canonicalHouseAddress, objectAddress, cadastralNumber,
                    houseQuarters, buildingProven)) {
                return BuildingIdentityResult.ForeignStreet;
            }
            if (!_localities.AreSame(canonicalHouseAddress, objectAddress)) {
                return BuildingIdentityResult.ForeignLocality;
            }
            // Skipped when the building is already proven or no house quarters are known, so an
            // empty set never yields ForeignQuarter.
            if (!buildingProven && houseQuarters.Count > 0 &&
                !_quarters.BelongsToQuarters(cadastralNumber, houseQuarters)) {
                return BuildingIdentityResult.ForeignQuarter;
            }
            return BuildingIdentityResult.SameHouse;
        }

        /// <summary>
        /// Same is accepted at once. Abbreviation needs extra evidence: a proven building or a
        /// cadastral number inside the house quarters. Every other comparison rejects.
        /// </summary>
        private bool IsStreetAcceptable(
            string canonicalHouse,
            string candidateAddress,
            string candidateCadastralNumber,
            ISet<string> houseQuarters,
            bool buildingProven) {
            StreetTokenComparison comparison = _tokens.CompareStreets(canonicalHouse, candidateAddress);
            if (comparison == StreetTokenComparison.Same) {
                return true;
            }
            if (comparison != StreetTokenComparison.Abbreviation) {
                return false;
            }
            return buildingProven || (houseQuarters.Count > 0 &&
                _quarters.BelongsToQuarters(candidateCadastralNumber, houseQuarters));
        }

        /// <summary>Требует номер дома и согласие всей улицы.</summary>
        public bool Check(
            IEnumerable<string> expectedAddresses,
            ISet<string> allowedQuarters,
            string objectCadastralNumber,
            string objectAddress) {
            // Returns true only when the object is shown to be a different building; without known
            // quarters there is nothing to compare against.
            if (allowedQuarters.Count == 0) {
                return false;
            }
            string quarter = _quarters.ExtractQuarter(objectCadastralNumber);
            if (TextChecks.IsEmpty(quarter) || IsPlaceholderQuarter(quarter) || allowedQuarters.Contains(quarter)) {
                return false;
            }
            HashSet<string> objectParts = HouseNumberParts(objectAddress);
            if (objectParts.Count == 0) {
                return false;
            }
            List<string> expected = expectedAddresses
                .Where(address => !TextChecks.IsBlank(address)).Select(address => address ?? "").ToList();
            // At least one non-blank expected address must name exactly the object's set of
            // streets.
            bool streetMatches = expected.Any(address => SameStreets(address, objectAddress ?? ""));
            if (!streetMatches) {
                return false;
            }
            // Example: object «ул. Ленина, д. 12к1» gives {12, 1} and expected «ул. Ленина, д. 14»
            // gives {14}. The sets are disjoint, so the result is true.
            HashSet<string> expectedParts = new HashSet<string>(expected.SelectMany(HouseNumberParts), StringComparer.Ordinal);
            return expectedParts.Count > 0 && !objectParts.Overlaps(expectedParts);
        }

        /// <summary>Извлекает числовые части номера дома из адреса.</summary>
        public HashSet<string> HouseNumberParts(string address) {
            HashSet<string> parts = new HashSet<string>(StringComparer.Ordinal);
            if (TextChecks.IsBlank(address)) {
                return parts;
            }
            // Digits come from house-keyword tokens, then from a digit-led segment right after a
            // street segment, then, only if both found nothing, from ExtractHouseNumber.
            foreach (Match m in HouseTokenRegex.Matches(address)) {
                AddDigitRuns(m.Groups["token"].Value, parts);
            }
            string[] segments = address.Split(',');
            for (int i = 0; i + 1 < segments.Length; i++) {
                if (_premiseCandidates.IsStreetSegment(segments[i]) && LeadingDigitRegex.IsMatch(segments[i + 1])) {
                    AddDigitRuns(segments[i + 1], parts);
                }
            }
            if (parts.Count == 0) {
                AddDigitRuns(_premiseCandidates.ExtractHouseNumber(address), parts);
            }
            return parts;
        }

        /// <summary>
        /// Each street on either side needs a Same counterpart on the other, so an extra street on
        /// either side fails; an address with no street segment never matches.
        /// </summary>
        private bool SameStreets(string expectedAddress, string objectAddress) {
            List<string> expectedStreets = StreetSegments(expectedAddress);
            List<string> objectStreets = StreetSegments(objectAddress);
            return expectedStreets.Count > 0 && objectStreets.Count > 0 &&
                objectStreets.All(t => expectedStreets.Any(o =>
                    _tokens.CompareStreets(o, t) == StreetTokenComparison.Same)) &&
                expectedStreets.All(o => objectStreets.Any(t =>
                    _tokens.CompareStreets(o, t) == StreetTokenComparison.Same));
        }

        private List<string> StreetSegments(string address) {
            return address.Split(',').Where(_premiseCandidates.IsStreetSegment).ToList();
        }

        private static void AddDigitRuns(string text, HashSet<string> parts) {
            if (TextChecks.IsEmpty(text)) {
                return;
            }
            foreach (Match m in DigitRunRegex.Matches(text)) {
                // Drops leading zeros so «07» equals «7»; a run of zeros becomes «0» rather than
                // empty.
                string digits = m.Value.TrimStart('0');
                parts.Add(digits.Length == 0 ? "0" : digits);
            }
        }

        public bool IsPlaceholderQuarter(string quarter) {
            return PlaceholderQuarterRegex.IsMatch(quarter);
        }
    }
}

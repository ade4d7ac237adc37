/*
 * Decides whether a house record returned by a lookup refers to the requested house, trying
 * evidence from strongest to weakest. A matching house identifier decides first. Next comes a
 * normalized cadastral number matched against the canonical record or a list of known numbers.
 * Last is a composite key of street identifier, number, part type and part, compared after token
 * normalization.
 */
using System;
using System.Collections.Generic;

namespace DorreVik.Addresses.Compatibility
{
    public sealed class HouseReferenceFields {
        public HouseReferenceFields(
            string houseIdentifier, string streetIdentifier, string number, string partType,
            string part, string cadastralNumber) {
            HouseIdentifier = houseIdentifier;
            StreetIdentifier = streetIdentifier;
            Number = number;
            PartType = partType;
            Part = part;
            CadastralNumber = cadastralNumber;
        }
        public string HouseIdentifier { get; }
        public string StreetIdentifier { get; }
        public string Number { get; }
        public string PartType { get; }
        public string Part { get; }
        public string CadastralNumber { get; }
    }

    public sealed class HouseReferenceEvidence {
        private readonly CadastralRecordMatchRules _cadastralMatch = new CadastralRecordMatchRules();

        /// <summary>Матчит по идентификатору дома, кадастровому номеру или составному ключу.</summary>
        public bool Matches(
            string requestedHouseIdentifier, IReadOnlyCollection<string> knownCadastralNumbers,
            HouseReferenceFields canonical, HouseReferenceFields response) {
            // A response identifier equal to either the requested or the canonical identifier is
            // enough.
            if (!string.IsNullOrWhiteSpace(response.HouseIdentifier) && (
                    IdentifierEquals(response.HouseIdentifier, requestedHouseIdentifier) ||
                    IdentifierEquals(response.HouseIdentifier, canonical?.HouseIdentifier))) {
                return true;
            }
            if (!string.IsNullOrWhiteSpace(response.CadastralNumber)) {
                string responseCadastral = _cadastralMatch.Normalize(response.CadastralNumber);
                if (!string.IsNullOrWhiteSpace(canonical?.CadastralNumber) &&
                        _cadastralMatch.Normalize(canonical?.CadastralNumber) == responseCadastral) {
                    return true;
                }
                if (knownCadastralNumbers != null) {
                    foreach (string cadastral in knownCadastralNumbers) {
                        if (_cadastralMatch.Normalize(cadastral) == responseCadastral) {
                            return true;
                        }
                    }
                }
            }
            // The composite fallback needs a canonical record. Blank tokens normalize to empty, so
            // two records that both lack a part still agree on it.
            return canonical != null && IdentifierEquals(response.StreetIdentifier, canonical.StreetIdentifier) &&
                NormalizeToken(response.Number) == NormalizeToken(canonical.Number) &&
                NormalizeToken(response.PartType) == NormalizeToken(canonical.PartType) &&
                NormalizeToken(response.Part) == NormalizeToken(canonical.Part);
        }

        /// <summary>
        /// Compares trimmed and case-insensitively; null or whitespace on either side never counts
        /// as equal, so two missing identifiers do not match.
        /// </summary>
        private static bool IdentifierEquals(string first, string second) {
            return first != null && second != null && !string.IsNullOrWhiteSpace(first) &&
                !string.IsNullOrWhiteSpace(second) &&
                string.Equals(first.Trim(), second.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Lowercases and drops spaces, dashes and dots, but a run of them between two digits
        /// becomes one dash. For example, «12 .3» and «12-3» both give «12-3», while «Корп. 1»
        /// gives «корп1».
        /// </summary>
        private static string NormalizeToken(string value) {
            if (TextChecks.IsBlank(value)) {
                return string.Empty;
            }
            string source = value.Trim();
            char[] result = new char[source.Length];
            int length = 0;
            for (int cursor = 0; cursor < source.Length; cursor++) {
                char ch = source[cursor];
                if (ch == ' ' || ch == '-' || ch == '.') {
                    char? after = NextMeaningful(source, cursor + 1);
                    if (length > 0 && char.IsDigit(result[length - 1]) && after != null && char.IsDigit(after.Value)) {
                        result[length++] = '-';
                    }
                } else {
                    result[length++] = char.ToLowerInvariant(ch);
                }
            }
            return new string(result, 0, length);
        }

        /// <summary>
        /// Skips separators and returns the next real character, or null when only separators
        /// remain.
        /// </summary>
        private static char? NextMeaningful(string value, int start) {
            for (int cursor = start; cursor < value.Length; cursor++) {
                char ch = value[cursor];
                if (ch != ' ' && ch != '-' && ch != '.') {
                    return value[cursor];
                }
            }
            return null;
        }
    }
}

/*
 * Decides whether a source building record matches the house and part a caller is looking for,
 * after stripping trailing letter designations from both sides. CandidateMatches checks the house
 * number first, then the normalized part value, then the part type. The house-number and
 * part-value comparisons are delegated to a BuildingEvidenceRules instance. StripLetterSuffix,
 * PartOf and NormalizePartType are also public, so callers can apply the same normalization
 * outside a match. DetectPartKind is separate: it reads free address text to tell whether a part
 * number follows a structure or a building abbreviation.
 */
namespace DorreVik.Addresses.Compatibility
{
    using DorreVik.Addresses.Model;
    using System;
    using System.Text.RegularExpressions;

    public sealed class BuildingSourceCandidateRules
    {
        private readonly BuildingEvidenceRules _evidence = new BuildingEvidenceRules();

        /// <summary>
        /// Removes a trailing "литера X" or "лит. X" token, case-insensitively, so "12 лит. А"
        /// becomes "12".
        /// </summary>
        private static readonly Regex LetterSuffixPattern =
            new Regex(@"\s*(?:литера|лит\.?)\s+\S+$", RegexOptions.IgnoreCase);

        public bool CandidateMatches(
            BuildingSourceFields data,
            string srcHouse,
            string srcCorpus,
            string srcCorpusType)
        {
            // A filter with no house left after stripping never matches, even if every other field
            // would.
            string filterHouse = StripLetterSuffix(data.House);
            if (TextChecks.IsBlank(filterHouse))
            {
                return false;
            }

            if (!_evidence.HouseNumbersMatch(srcHouse, filterHouse))
            {
                return false;
            }

            string dataPart = _evidence.NormalizeHousePartValue(
                StripLetterSuffix(srcCorpus));

            // Both sides may be null: string.Equals treats two nulls as equal, so a source without
            // a part matches only a search without a part.
            string searchedPart = PartOf(data);
            if (!string.Equals(dataPart, searchedPart, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // The type is compared only when both a part and a source type exist. The comparison
            // is ordinal and case-sensitive against the shortened name from NormalizePartType.
            if (dataPart != null && srcCorpusType != null)
            {
                string dataTypeShort = NormalizePartType(data.PartType);
                if (dataTypeShort != null && dataTypeShort != srcCorpusType)
                {
                    return false;
                }
            }

            return true;
        }

        public string StripLetterSuffix(string value)
        {
            if (TextChecks.IsBlank(value))
            {
                return value;
            }

            return LetterSuffixPattern.Replace(value.Trim(), string.Empty);
        }

        public string PartOf(BuildingSourceFields data)
        {
            string value = StripLetterSuffix(data.Part);
            if (TextChecks.IsBlank(value))
            {
                return null;
            }

            // A part recognised as a letter is not a separate part, so it yields null, the same as
            // no part.
            if (data.KnownPartType == HousePartType.Letter)
            {
                return null;
            }

            // With no stated type, a lone letter such as "А" is also treated as a letter rather
            // than a building part.
            if (TextChecks.IsBlank(data.PartType) && value.Trim().Length == 1
                && char.IsLetter(value.Trim()[0]))
            {
                return null;
            }

            return _evidence.NormalizeHousePartValue(value);
        }

        public HousePartType DetectPartKind(string address, string part)
        {
            if (string.IsNullOrWhiteSpace(address) || string.IsNullOrWhiteSpace(part))
            {
                return HousePartType.Unknown;
            }

            // The part is escaped so its characters match literally. The (?!\d) guard stops part
            // "1" from matching "стр. 12". Structure wording is tested before building wording, so
            // an address containing both reports Structure.
            string escaped = Regex.Escape(StripLetterSuffix(part) ?? string.Empty);
            if (Regex.IsMatch(address, @"\b(?:стр|строение)\.?\s*№?\s*" + escaped + @"(?!\d)",
                    RegexOptions.IgnoreCase))
            {
                return HousePartType.Structure;
            }

            if (Regex.IsMatch(address, @"\b(?:к|корп|корпус)\.?\s*№?\s*" + escaped + @"(?!\d)",
                    RegexOptions.IgnoreCase))
            {
                return HousePartType.Building;
            }

            return HousePartType.Unknown;
        }

        public string NormalizePartType(string blockType)
        {
            // Input is trimmed, stripped of trailing dots and lowercased. Building and Structure
            // become their short names, other text is returned as it now stands, and null or empty
            // input becomes null.
            string type = blockType?.Trim().TrimEnd('.').ToLowerInvariant();
            HousePartType knownType = HousePartTerminology.RecognizeExact(type);
            switch (knownType)
            {
                case HousePartType.Building:
                case HousePartType.Structure:
                    return HousePartTerminology.GetShortName(knownType);
                default:
                    return string.IsNullOrEmpty(type) ? null : type;
            }
        }
    }
}

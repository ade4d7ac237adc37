using System;
using System.Text.RegularExpressions;
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.Compatibility
{
    public sealed class HouseFieldComparison {
        /// <summary>
        /// Whitespace is listed explicitly, including no-break spaces and U+FEFF, rather than
        /// relying on \s.
        /// </summary>
        private static readonly Regex Spaces = new Regex(
            @"[\t\n\v\f\r \u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000\ufeff]+");

        /// <summary>Lowercases, collapses whitespace runs into a single space, then trims the space.</summary>
        private static string Normalize(string text) {
            string lower = (text ?? "").ToLowerInvariant().Replace("İ", "i̇");
            return Spaces.Replace(lower, " ").Trim(' ');
        }

        /// <summary>
        /// This runs on normalized text. At least one space must separate the keyword from the
        /// value, so "лит.А" is kept.
        /// </summary>
        private static readonly Regex LetterSuffix = new Regex(@"\s*(литера|лит\.?)\s+\S+$",
            RegexOptions.ECMAScript);

        /// <summary>Removes the trailing «литера Xxx» / «лит Xxx» and any whitespace preceding it.</summary>
        public string StripLetterSuffix(string text) {
            return LetterSuffix.Replace(Normalize(text), "");
        }

        /// <summary>Normalizes a part type; an unrecognized type or a structure takes its short name when there is one.</summary>
        public string NormalizePartType(string text) {
            string clean = Normalize(text);
            // Only one trailing dot is removed, so "лит." equals "лит".
            if (clean.EndsWith(".", StringComparison.Ordinal)) {
                clean = clean.Substring(0, clean.Length - 1);
            }
            HousePartType type = HousePartTerminology.RecognizeExact(clean);
            // Unknown and Structure types take the short name when GetShortName returns one.
            // Otherwise the cleaned text is kept.
            return (type != HousePartType.Unknown && type != HousePartType.Structure)
                ? clean : HousePartTerminology.GetShortName(type) ?? clean;
        }

        private static readonly Regex SingleLetter = new Regex("^[а-яa-z]$");

        /// <summary>A letter part («литера»/«лит» type, or a single letter without a type) is not treated as a building part.</summary>
        public string PartOf(BuildingSourceFields fields) {
            string part = StripLetterSuffix(fields.Part);
            string type = NormalizePartType(fields.PartType);
            if (part.Length == 0) {
                return "";
            }
            if (type == "литера" || type == "лит") {
                return "";
            }
            // The single-letter test looks at the raw Part, so "а" with no type is treated as a
            // letter, not a building part.
            return type.Length == 0 && SingleLetter.IsMatch(Normalize(fields.Part)) ? "" : part;
        }

        /// <summary>House and part identity of two objects; the part is compared only after the «литера/лит» convention.</summary>
        public bool Matches(BuildingSourceFields source, BuildingSourceFields candidate) {
            string house = StripLetterSuffix(source.House);
            // An empty house never matches, not even another empty house.
            if (house.Length == 0 || house != StripLetterSuffix(candidate.House)) {
                return false;
            }
            string part = PartOf(source);
            // Part types are compared only when there is a part. Two objects without parts match
            // on the house alone.
            return part == PartOf(candidate) &&
                (part.Length == 0 || NormalizePartType(source.PartType) == NormalizePartType(candidate.PartType));
        }
    }
}

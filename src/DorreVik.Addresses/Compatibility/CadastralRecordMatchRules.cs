/*
 * Finds cadastral numbers in free text and compares a returned number with a requested one after
 * trimming and lowercasing.
 */
namespace DorreVik.Addresses.Compatibility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    public sealed class CadastralRecordMatchRules
    {
        public IReadOnlyList<string> FindCandidates(string text, int maximumObjectDigits)
        {
            if (maximumObjectDigits < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(maximumObjectDigits));
            }

            // Whole-number matching means a tail longer than maximumObjectDigits is not cut short.
            // With 4, "…:12345" is not found at all.
            var pattern = @"\b\d{2}:\d{2}:\d{6,7}:\d{1," +
                maximumObjectDigits.ToString(System.Globalization.CultureInfo.InvariantCulture) + @"}\b";
            return Regex.Matches(text, pattern, RegexOptions.CultureInvariant)
                .Cast<Match>()
                .Select(match => match.Value)
                .ToArray();
        }

        public string Normalize(string value)
        {
            return (value ?? string.Empty).Trim().ToLowerInvariant();
        }

        public bool IsPositiveMatch(string returnedNumber, string requestedNumber)
        {
            // A blank returned number never matches. A null requested number is normalized to an
            // empty string.
            return !string.IsNullOrWhiteSpace(returnedNumber)
                && string.Equals(
                    Normalize(returnedNumber),
                    Normalize(requestedNumber),
                    StringComparison.OrdinalIgnoreCase);
        }
    }
}

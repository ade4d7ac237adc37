/*
 * Builds grouping keys for houses and strips a trailing flat segment from an address to get the
 * house address. Each key is prefixed by its source, preferring an identifier, then cadastral
 * numbers, then the address text, so keys from different sources cannot collide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.Compatibility;

public sealed class PremiseGroupingTextRules
{
    /// <summary>
    /// Example: a blank identifier and the cadastral number " 77:01:1 " give "cad:77:01:1". The
    /// identifier keeps its case here, and the address fallback is only trimmed and lowercased.
    /// </summary>
    public string BuildHouseKey(string houseFiasId, string houseCadnum, string fallbackAddress)
    {
        if (!TextChecks.IsBlank(houseFiasId))
        {
            return "fias:" + houseFiasId.Trim();
        }

        if (!TextChecks.IsBlank(houseCadnum))
        {
            return "cad:" + houseCadnum.Trim();
        }

        return "addr:" + fallbackAddress.Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Drops the last comma segment only when it contains the flat value and a flat marker: "ул
    /// Ленина, д. 5, кв. 12" with flat "12" gives "ул Ленина, д. 5". The remaining parts are
    /// rejoined with ", ", so spacing around commas can change; otherwise the input is returned
    /// unchanged.
    /// </summary>
    public string BuildHouseAddress(string resultAddress, string flatType, string flat)
    {
        if (TextChecks.IsBlank(flat))
        {
            return resultAddress;
        }

        var parts = resultAddress.Split(',').Select(part => part.Trim()).ToArray();
        if (parts.Length <= 1)
        {
            return resultAddress;
        }

        var lastPart = parts[parts.Length - 1];
        var looksLikeFlat = (!TextChecks.IsBlank(flatType)
                && lastPart.IndexOf(flatType, StringComparison.OrdinalIgnoreCase) >= 0)
            || lastPart.IndexOf("кв", StringComparison.OrdinalIgnoreCase) >= 0
            || lastPart.IndexOf("пом", StringComparison.OrdinalIgnoreCase) >= 0;

        return lastPart.IndexOf(flat, StringComparison.OrdinalIgnoreCase) >= 0
            && looksLikeFlat
            ? string.Join(", ", parts.Take(parts.Length - 1))
            : resultAddress;
    }

    /// <summary>
    /// Cadastral numbers are trimmed, lowercased, deduplicated and sorted, so ["77:01:2",
    /// "77:01:1"] and the reverse order both give "cn:77:01:1|77:01:2". Returns null when all three
    /// sources are empty.
    /// </summary>
    public string BuildHouseReferenceKey(
        string identifier, IEnumerable<string> houseCadastralNumbers, string fullAddress)
    {
        if (!TextChecks.IsBlank(identifier))
        {
            return "fias:" + identifier.Trim().ToLowerInvariant();
        }

        if (houseCadastralNumbers != null)
        {
            var cadastralNumbers = houseCadastralNumbers
                .Where(x => !TextChecks.IsBlank(x))
                .Select(x => x.Trim().ToLowerInvariant())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                .ToArray();
            if (cadastralNumbers.Length > 0)
            {
                return "cn:" + string.Join("|", cadastralNumbers);
            }
        }

        var normalizedAddress = NormalizeAddress(fullAddress);
        return normalizedAddress.Length > 0 ? "addr:" + normalizedAddress : null;
    }

    /// <summary>
    /// Keeps only the letters and digits of the folded address, so differences in punctuation and
    /// spacing do not change the key.
    /// </summary>
    private static string NormalizeAddress(string address)
    {
        if (TextChecks.IsBlank(address))
        {
            return "";
        }

        var folded = AddressTextFolding.FoldKnownText(address);

        var builder = new System.Text.StringBuilder(folded.Length);
        foreach (var ch in folded)
        {
            if (char.IsLetterOrDigit(ch))
            {
                builder.Append(ch);
            }
        }

        return builder.ToString();
    }
}

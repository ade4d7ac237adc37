/*
 * Checks run in a fixed order, and the first hit returns true: the primary and secondary FIAS ids,
 * then any of the house's cadastral numbers, then the normalized address text when the fallback is
 * allowed. NormalizeAddress produces the text used on the address side.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace DorreVik.Addresses.Compatibility;

/// <summary>
/// Decides whether a reference search result matches a target house:
/// exact house FIAS, any cadastral number of the target house, or,
/// optionally, address equality after normalization.
/// </summary>
public sealed class ReferenceCandidateMatcher
{
    private static readonly Regex Spaces = new(@"\s+");

    public bool IsMatch(
        string? resultFiasId,
        string? resultHouseCadnum,
        string? houseFiasId,
        string[]? houseCadastralNumbers,
        string? searchAddress,
        string? houseAddress,
        string? secondaryHouseFiasId = null,
        bool allowAddressFallback = true)
    {
        // Ids compare case-insensitively. An empty result id skips both id checks.
        if (!TextChecks.IsEmpty(resultFiasId))
        {
            if (!TextChecks.IsEmpty(houseFiasId)
                && string.Equals(resultFiasId, houseFiasId, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (!TextChecks.IsEmpty(secondaryHouseFiasId)
                && string.Equals(resultFiasId, secondaryHouseFiasId, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        // A null or empty cadastral list can never match.
        if (!TextChecks.IsEmpty(resultHouseCadnum)
            && houseCadastralNumbers is { Length: > 0 }
            && houseCadastralNumbers.Any(hcn =>
                string.Equals(hcn, resultHouseCadnum, StringComparison.OrdinalIgnoreCase)))
        {
            return true;
        }

        // Passing false for allowAddressFallback limits matching to an id or cadastral hit.
        if (allowAddressFallback && !TextChecks.IsBlank(searchAddress) && !TextChecks.IsBlank(houseAddress))
        {
            var normalizedSearch = NormalizeAddress(searchAddress!);
            var normalizedHouse = NormalizeAddress(houseAddress!);
            if (string.Equals(normalizedSearch, normalizedHouse, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Lowercases the address, removes common prefixes and commas, and
    /// collapses whitespace.
    /// </summary>
    public string NormalizeAddress(string address)
    {
        // Labels are removed wherever they occur, and then commas become spaces. "г. Москва, ул.
        // Ленина, д. 5" ends as "москва ленина 5", the same result as "Москва Ленина 5".
        var lowered = address.ToLowerInvariant()
            .Replace("ё", "е").Replace("г.", "")
            .Replace("ул.", "").Replace("д.", "")
            .Replace("кв.", "").Replace("квартира", "")
            .Replace("к.", "").Replace(",", " ")
            .Trim();
        return Spaces.Replace(lowered, " ");
    }
}

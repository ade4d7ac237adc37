/*
 * SameLocality accepts two addresses when the locality matcher agrees. Failing that, it accepts
 * them when the candidate has no locality of its own, the regions do not contradict, and its
 * leading segment (after an optional country) is a federal city that is the house's only core
 * locality. SameLetterOnlyHouse strips premise parts from each address and accepts the pair only
 * when both have no digits, no building marker, and the same single letter.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.Compatibility;

/// <summary>
/// Disambiguates duplicate special homes: locality agreement between two
/// addresses, and equality of houses identified by a single letter only.
/// Premise and building markers (кв., к/стр/корпус) rule out a letter-only
/// house.
/// </summary>
public sealed class SpecialHouseFormMatcher
{
    /// <summary>
    /// Removes a premise label together with its optional "№" and number, so "кв. 3" leaves no
    /// digit behind.
    /// </summary>
    private static readonly Regex PremisePartRegex = new(
        @"(?<![а-яa-z])(?:квартира|кв|помещение|помещ|пом|комната|комн|ком)\.?" +
        @"\s*(?:№\s*)?[0-9а-яa-z/-]*",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// A standalone "корпус", "корп", "строение" or "стр", a lone "с." or "к.", or "к" followed by
    /// a word marks a building part.
    /// </summary>
    private static readonly Regex BuildingPartRegex = new(
        @"(?<![а-яa-z])(?:(?:корпус|корп|строение|стр)(?![а-яa-z])|[ск]\.|к\s+[а-яa-z]+(?![а-яa-z]))",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// The atomic group keeps the longest label, so "литера а" captures "а".
    /// </summary>
    private static readonly Regex LetterPattern = new(
        @"(?<![а-яa-z])(?>литера|литер|лит)(?:\.\s*|\s+)([а-яa-z]+)(?![а-яa-z])",
        RegexOptions.CultureInvariant);

    private readonly AddressTokenMatcher _tokens = new();
    private readonly LocalityTokenMatcher _localities = new();

    public bool SameLocality(string? houseAddress, string? candidateAddress)
    {
        if (_localities.AreSame(houseAddress, candidateAddress))
        {
            return true;
        }

        // A candidate that has its own locality, which the matcher already rejected, is a
        // mismatch, and so is a region conflict.
        if (_localities.CoreKey(candidateAddress).Count > 0
            || _tokens.RegionsContradict(houseAddress, candidateAddress))
        {
            return false;
        }

        // Each comma segment is folded and re-split on spaces and dots, so names compare as
        // single-spaced words.
        var segments = candidateAddress!.Split(',')
            .Select(segment => string.Join(
                " ",
                AddressTextFolding.FoldKnownText(segment)
                    .Split(new[] { ' ', '.' }, StringSplitOptions.RemoveEmptyEntries)))
            .ToList();
        // A leading country segment is skipped, so the next segment is tested as the federal city.
        var index = segments.Count > 0 && AddressTokenMatcher.CountryPrefixes.Contains(segments[0]) ? 1 : 0;
        if (index >= segments.Count || !AddressTokenMatcher.FederalCities.Contains(segments[index]))
        {
            return false;
        }

        var core = _localities.CoreKey(houseAddress);
        // The house must name that city and no other core locality.
        return core.Count == 1 && core.Contains(segments[index]);
    }

    public bool SameLetterOnlyHouse(string? houseAddress, string? otherAddress)
    {
        // Both sides must yield a letter, and the same one. A null house letter short-circuits
        // before the other address is read.
        var letter = ReadOnlyLetter(houseAddress);
        return letter is not null && letter == ReadOnlyLetter(otherAddress);
    }

    private static string? ReadOnlyLetter(string? address)
    {
        // Text is lowercased and ё becomes е first because the regexes have no IgnoreCase. For
        // example, "ул. Садовая, литера А, кв. 3" loses "кв. 3", has no digit left, and reads "а".
        var text = PremisePartRegex.Replace(
            address!.ToLowerInvariant().Replace('ё', 'е'),
            " ");
        // Any digit left after premise removal means a numbered house, so the address has no
        // letter-only form.
        if (text.Any(char.IsDigit) || BuildingPartRegex.IsMatch(text))
        {
            return null;
        }

        // Repeats of one letter count once; two different letters give null.
        var letters = LetterPattern.Matches(text)
            .Cast<Match>()
            .Select(match => match.Groups[1].Value)
            .Distinct(StringComparer.Ordinal)
            .ToList();
        return letters.Count == 1 ? letters[0] : null;
    }
}

/*
 * Turns a house address and an optional premise number into ordered lists of search strings.
 * Address helpers strip the postal code, keep only the street and house comma segments, build
 * one-word street variants and add hyphenated house-letter spellings. ParsePremiseNumber sorts a
 * premise into apartment, non-residential or parking space, and FormatForSearch, GetSearchFormats
 * and GetIndividualSearchFormats use that type to pick the "кв", "помещение" or "машиноместо"
 * wording. The only instance state is _premiseCandidates, which ParsePremiseNumber,
 * ExtractFullNumber and GetIndividualSearchFormats use to normalize premise numbers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.Compatibility;

public sealed class AddressSearchQueries
{
    /// <summary>
    /// Caps how many one-word street variants BuildAbbreviatedStreetQueries emits, so a long street
    /// name adds at most four queries.
    /// </summary>
    private const int MaxAbbreviatedStreetQueries = 4;
    private readonly PremiseCandidateRules _premiseCandidates = new PremiseCandidateRules();

    /// <summary>
    /// Matches a six-digit code at the very start, plus an optional comma and spaces, so "123456, г
    /// Москва" becomes "г Москва".
    /// </summary>
    private static readonly Regex PostalCodeRegex = new(@"^\d{6},?\s*");
    /// <summary>
    /// Splits a street segment into words, keeping hyphenated words such as "пр-кт" whole; dots and
    /// spaces are never part of a token.
    /// </summary>
    private static readonly Regex StreetTokenRegex = new(@"[А-Яа-яЁёA-Za-z0-9]+(?:-[А-Яа-яЁёA-Za-z0-9]+)*");

    /// <summary>
    /// Lookups ignore case, so "Ул" and "УЛ" count as the type token "ул".
    /// </summary>
    private static readonly HashSet<string> StreetTypeTokens = new(StringComparer.OrdinalIgnoreCase)
    {
        "ул", "улица", "пер", "переулок",
        "пр-кт", "просп", "проспект",
        "ш", "шоссе",
        "б-р", "бульвар",
        "пл", "площадь", "проезд", "пр-д",
        "наб", "набережная", "туп", "тупик",
        "мкр", "микрорайон", "кв-л", "квартал",
        "аллея", "линия", "тракт",
    };

    private static readonly HashSet<string> NameMarkerTokens = new(StringComparer.OrdinalIgnoreCase)
    {
        "имени", "им",
    };

    /// <summary>
    /// The type word must be followed by an optional dot and then whitespace or the end, so "ул.
    /// Ленина" matches but "улица" alone does not.
    /// </summary>
    private static readonly Regex StreetSegmentRegex = new(
        @"(?:^|\s)(?:ул|пер|пр-кт|просп|проспект|ш|б-р|бульвар|пл|площадь|проезд|наб|набережная|туп|тупик|пр-д|мкр|микрорайон|кв-л|квартал|аллея|линия|тракт)\.?(?:\s|$)",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// A segment counts as a house when it has "д"/"дом" plus a digit, a building ("корп", "к")
    /// plus a digit or letter, a structure ("стр", "с") plus a digit, or "литера"/"лит" plus a
    /// letter.
    /// </summary>
    private static readonly Regex HouseSegmentRegex = new(
        @"(?:^|\s)(?:(?:д|дом)\.?\s*\d|(?:корп|корпус)\.?\s*[\dа-яa-z]|к[\s.]\s*[\dа-яa-z]|(?:стр|строение|с)\.?\s*\d|(?:литера|лит)\.?\s*[а-яa-z])",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// Matches a house number with a single letter stuck to it, such as "д 5а"; the look-arounds
    /// skip a "д" inside a longer word and letters followed by more text, so "д 5к1" is left alone.
    /// </summary>
    private static readonly Regex HouseLetterAttachedRegex = new(
        @"((?<![а-яa-zё-])(?:д\.?|дом)\s*\d+)([а-яa-z])(?![а-яa-zё0-9])",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// Keeps the first of two adjacent "г X, г X" city segments; the second city name need not
    /// equal the first.
    /// </summary>
    private static readonly Regex DuplicateCityRegex = new(@"(г\s+\w+),\s*г\s+\w+");
    private static readonly Regex CityPrefixRegex = new(@"\bг\s+");
    private static readonly Regex MultipleCommasRegex = new(@",\s*,");
    private static readonly Regex NumberRegex = new(@"\d+");
    /// <summary>
    /// Detects premise numbers ending in "н" right after a digit, with an optional hyphen, such as
    /// "12н" or "12-н".
    /// </summary>
    private static readonly Regex NonResidentialSuffixRegex = new(@"\d-?н$");
    private static readonly Regex FullNumberRegex = new(@"\d+(?:-?[а-яa-z])", RegexOptions.IgnoreCase);
    /// <summary>
    /// Splits "15-2" (hyphen or en dash) into apartment 15 and room 2; the room may end in one
    /// letter.
    /// </summary>
    private static readonly Regex RoomSubNumberRegex = new(@"^(\d+)[-–](\d+[а-яёa-z]?)$", RegexOptions.IgnoreCase);
    /// <summary>
    /// Accepts room wording such as "15 комн. 3", "15 ком 3" or "15 комната № 3a", giving apartment
    /// 15 and room 3.
    /// </summary>
    private static readonly Regex RoomWordRegex = new(@"^(\d+)\s*ком(?:\.|н(?:\.|ата)?)?\.?\s*(?:№\s*)?(\d+[а-яё]?)$", RegexOptions.IgnoreCase);
    private static readonly Regex LeadingKvRegex = new(@"^(?:кв|квартира)\.?\s*", RegexOptions.IgnoreCase);

    private enum PremiseType
    {
        Apartment,
        NonResidential,
        ParkingSpace,
    }

    public string FormatForSearch(string houseAddress, string premiseNumber)
    {
        var simplifiedHouse = SimplifyHouseAddress(houseAddress);
        var (type, number) = ParsePremiseNumber(premiseNumber);
        // A blank premise number comes back from ParsePremiseNumber as an apartment with an empty
        // number, giving a query ending in "кв ".
        var suffix = type switch
        {
            PremiseType.NonResidential => "помещение " + number,
            PremiseType.ParkingSpace => "машиноместо " + number,
            _ => "кв " + number,
        };
        return simplifiedHouse + ", " + suffix;
    }

    [return: NotNullIfNotNull("fullAddress")]
    public string? BuildShortSearchQuery(string? fullAddress)
    {
        // Blank input is returned as is, so null stays null as the attribute declares.
        if (TextChecks.IsBlank(fullAddress))
        {
            return fullAddress;
        }

        // Example: "123456, г Москва, ул Ленина, д 5" becomes the segments "г Москва", "ул Ленина"
        // and "д 5".
        var segments = PostalCodeRegex.Replace(fullAddress, "")
            .Trim()
            .Split(',')
            .Select(value => value.Trim())
            .Where(value => value.Length > 0)
            .ToList();
        if (segments.Count == 0)
        {
            return fullAddress;
        }

        var relevantSegments = new List<string>();
        foreach (var segment in segments)
        {
            // Segment order is kept; the city segment matches neither pattern and is dropped,
            // leaving "ул Ленина, д 5".
            if (IsStreetSegment(segment) || IsHouseSegment(segment))
            {
                relevantSegments.Add(segment);
            }
        }

        if (relevantSegments.Count == 0)
        {
            return fullAddress;
        }

        var hasStreet = relevantSegments.Any(IsStreetSegment);
        var hasHouse = relevantSegments.Any(IsHouseSegment);
        // The short form is returned only when a street and a house segment both survive;
        // otherwise the caller gets the input back unchanged.
        return hasStreet && hasHouse ? string.Join(", ", relevantSegments) : fullAddress;
    }

    public IReadOnlyList<string> BuildHouseQueries(string? fullAddress)
    {
        var queries = new List<string>();
        if (TextChecks.IsBlank(fullAddress))
        {
            return queries;
        }

        // The short query comes first; when it fell back to the input, it is the untrimmed input
        // and may still differ from the trimmed copy added below.
        var shortQuery = BuildShortSearchQuery(fullAddress);
        if (!TextChecks.IsBlank(shortQuery))
        {
            queries.Add(shortQuery);
        }

        var full = fullAddress.Trim();
        // The trimmed full address is added only when it is not already present, by exact ordinal
        // comparison.
        if (!TextChecks.IsBlank(full) && !queries.Any(q => string.Equals(q, full, StringComparison.Ordinal)))
        {
            queries.Add(full);
        }

        return queries;
    }

    public IReadOnlyList<string> BuildHouseCandidates(string? fullAddress)
    {
        var candidates = new List<string>();
        if (TextChecks.IsBlank(fullAddress))
        {
            return candidates;
        }

        var shortQuery = BuildShortSearchQuery(fullAddress);
        // When BuildShortSearchQuery falls back to the input, that input is used as the base here,
        // so abbreviation can still run on a full address.
        if (TextChecks.IsBlank(shortQuery))
        {
            return candidates;
        }

        candidates.Add(shortQuery);
        foreach (var variant in BuildAbbreviatedStreetQueries(shortQuery))
        {
            if (!candidates.Any(q => string.Equals(q, variant, StringComparison.OrdinalIgnoreCase)))
            {
                candidates.Add(variant);
            }
        }

        return candidates;
    }

    public IReadOnlyList<string> BuildAlternativeHouseQueries(string? fullAddress)
    {
        var queries = new List<string>();
        if (TextChecks.IsBlank(fullAddress))
        {
            return queries;
        }

        // Unlike BuildHouseCandidates, abbreviations here are built from the whole trimmed
        // address, not from the short query.
        var full = fullAddress.Trim();
        AddSpellings(full);
        foreach (var abbreviated in BuildAbbreviatedStreetQueries(full))
        {
            AddSpellings(abbreviated);
        }

        // Local helper that appends every spelling of an address not yet present, ignoring case,
        // so order follows first appearance.
        void AddSpellings(string address)
        {
            foreach (var spelling in BuildHouseAddressSpellings(address))
            {
                if (!queries.Any(q => string.Equals(q, spelling, StringComparison.OrdinalIgnoreCase)))
                {
                    queries.Add(spelling);
                }
            }
        }

        return queries;
    }

    private static List<string> BuildAbbreviatedStreetQueries(string shortQuery)
    {
        var queries = new List<string>();
        var segments = shortQuery
            .Split(',')
            .Select(value => value.Trim())
            .Where(value => value.Length > 0)
            .ToList();

        // Only the first street-like segment is abbreviated; an address with no such segment
        // yields no variants.
        var streetSegmentIndex = segments.FindIndex(IsStreetSegment);
        if (streetSegmentIndex < 0)
        {
            return queries;
        }

        var tokens = StreetTokenRegex.Matches(segments[streetSegmentIndex])
            .Cast<Match>()
            .Select(m => m.Value)
            .ToList();
        // The first token found in StreetTypeTokens becomes the type, so "ул." is used as "ул"
        // without the dot.
        var typeToken = tokens.FirstOrDefault(t => StreetTypeTokens.Contains(t.ToLowerInvariant()));
        if (typeToken is null)
        {
            return queries;
        }

        // Type words, "им"/"имени", one-letter tokens and tokens starting with a digit are
        // dropped; for "ул Маршала Жукова" this leaves "Маршала" and "Жукова".
        var nameTokens = tokens
            .Where(t => !StreetTypeTokens.Contains(t.ToLowerInvariant()))
            .Where(t => !NameMarkerTokens.Contains(t.ToLowerInvariant()))
            .Where(t => t.Length > 1 && !char.IsDigit(t[0]))
            .ToList();
        // A street name of a single word is already as short as it gets, so nothing is produced.
        if (nameTokens.Count < 2)
        {
            return queries;
        }

        foreach (var nameToken in nameTokens.Take(MaxAbbreviatedStreetQueries))
        {
            // Each variant copies the segments and replaces only the street one, giving "ул
            // Маршала, д 5" and then "ул Жукова, д 5"; the copy keeps segments unchanged between
            // iterations.
            var segmentsVariant = new List<string>(segments) { [streetSegmentIndex] = typeToken + " " + nameToken };
            queries.Add(string.Join(", ", segmentsVariant));
        }

        return queries;
    }

    public IReadOnlyList<string> BuildExpandedHouseQueries(string? fullAddress)
    {
        var queries = new List<string>();
        // Every house query is expanded into its spellings, with duplicates removed by exact
        // ordinal comparison.
        foreach (var query in BuildHouseQueries(fullAddress))
        {
            foreach (var spelling in BuildHouseAddressSpellings(query))
            {
                if (!queries.Any(q => string.Equals(q, spelling, StringComparison.Ordinal)))
                {
                    queries.Add(spelling);
                }
            }
        }

        return queries;
    }

    public IReadOnlyList<string> BuildHouseAddressSpellings(string? address)
    {
        var spellings = new List<string>();
        if (TextChecks.IsBlank(address))
        {
            return spellings;
        }

        var trimmed = address.Trim();
        // The trimmed address is always the first spelling; a second one is added only when the
        // hyphen rewrite changed something.
        spellings.Add(trimmed);
        // Example: "ул Ленина, д 5а" gives "ул Ленина, д 5-а".
        var hyphenated = HouseLetterAttachedRegex.Replace(trimmed, "$1-$2");
        if (!string.Equals(hyphenated, trimmed, StringComparison.Ordinal))
        {
            spellings.Add(hyphenated);
        }

        return spellings;
    }

    private static bool IsStreetSegment(string segment) => StreetSegmentRegex.IsMatch(segment);
    private static bool IsHouseSegment(string segment) => HouseSegmentRegex.IsMatch(segment);

    [return: NotNullIfNotNull("fullAddress")]
    public string? SimplifyHouseAddress(string? fullAddress)
    {
        if (TextChecks.IsBlank(fullAddress))
        {
            return fullAddress;
        }

        var result = fullAddress;
        // Example: "123456, г Москва, г Москва, ул Ленина, д. 5" becomes "Москва, ул Ленина, д 5"
        // through these steps in order.
        result = PostalCodeRegex.Replace(result, "");
        result = DuplicateCityRegex.Replace(result, "$1");
        result = CityPrefixRegex.Replace(result, "");
        // Plain substring replace, so every "д." in the text loses its dot, not only the house
        // marker.
        result = result.Replace("д.", "д");
        result = MultipleCommasRegex.Replace(result, ", ");
        // Trimming spaces and commas removes separators left at either end after the removals
        // above.
        return result.Trim(' ', ',');
    }

    private (PremiseType type, string number) ParsePremiseNumber(string premiseNumber)
    {
        if (TextChecks.IsBlank(premiseNumber))
        {
            return (PremiseType.Apartment, "");
        }

        var lower = premiseNumber.ToLowerInvariant();
        // Parking is checked before "пом", so a text containing both a parking marker and "пом" is
        // treated as a parking space.
        if (lower.Contains("машино") || lower.Contains("м/м") || lower.Contains("мм"))
        {
            return (PremiseType.ParkingSpace, ExtractNumber(premiseNumber));
        }

        // Any text containing "пом" is non-residential unless it contains "помещение жилое", which
        // falls through to the later checks.
        if (lower.Contains("пом") && !lower.Contains("помещение жилое"))
        {
            return (PremiseType.NonResidential, ExtractNumber(premiseNumber));
        }

        // Example: "12-Н" is lowercased to "12-н", matches the suffix, and FullNumberRegex returns
        // "12-н".
        if (NonResidentialSuffixRegex.IsMatch(lower))
        {
            return (PremiseType.NonResidential, ExtractFullNumber(premiseNumber));
        }

        // All other inputs are treated as apartments, with the number passed through
        // PremiseCandidateRules.Normalize.
        var normalized = _premiseCandidates.Normalize(premiseNumber);
        return (PremiseType.Apartment, normalized!);
    }

    private static string ExtractNumber(string input)
    {
        var match = NumberRegex.Match(input);
        // Returns the first run of digits, so "м/м 7" gives "7"; text without a digit is returned
        // unchanged.
        return match.Success ? match.Value : input;
    }

    private string ExtractFullNumber(string input)
    {
        var match = FullNumberRegex.Match(input);
        return match.Success ? match.Value.ToLowerInvariant() : _premiseCandidates.Normalize(input)!;
    }

    public List<string> GetSearchFormats(string? houseAddress, string? premiseNumber)
        => GetSearchFormats(houseAddress, premiseNumber, null);

    public List<string> GetSearchFormats(string? houseAddress, string? premiseNumber, PremiseKind? premiseKindHint)
    {
        var simplifiedHouse = SimplifyHouseAddress(houseAddress);
        var (type, number) = ParsePremiseNumber(premiseNumber ?? string.Empty);
        // Example: "12/3" has base number "12", so hasSlash is true and the formats are repeated
        // for "12".
        var baseNumber = ExtractBaseNumber(number);
        var hasSlash = baseNumber != number;

        var formats = new List<string>();
        // The parking hint overrides the parsed type and tries the parking, non-residential and
        // apartment wordings in that order.
        if (premiseKindHint == PremiseKind.ParkingSpace)
        {
            formats.Add(simplifiedHouse + ", машиноместо " + number);
            formats.Add(simplifiedHouse + ", помещение " + number);
            formats.Add(simplifiedHouse + ", кв " + number);
            if (hasSlash)
            {
                formats.Add(simplifiedHouse + ", машиноместо " + baseNumber);
                formats.Add(simplifiedHouse + ", помещение " + baseNumber);
                formats.Add(simplifiedHouse + ", кв " + baseNumber);
            }

            return formats;
        }

        // The non-residential hint likewise overrides the parsed type, even for a number parsed as
        // a parking space.
        if (premiseKindHint == PremiseKind.NonResidential)
        {
            AddNonResidentialFormats(formats, simplifiedHouse, number, baseNumber, hasSlash);
            return formats;
        }

        switch (type)
        {
            case PremiseType.NonResidential:
                AddNonResidentialFormats(formats, simplifiedHouse, number, baseNumber, hasSlash);
                break;
            case PremiseType.ParkingSpace:
                formats.Add(simplifiedHouse + ", машиноместо " + number);
                formats.Add(simplifiedHouse + ", кв " + number);
                if (hasSlash)
                {
                    formats.Add(simplifiedHouse + ", машиноместо " + baseNumber);
                    formats.Add(simplifiedHouse + ", кв " + baseNumber);
                }

                break;
            default:
                formats.Add(simplifiedHouse + ", кв " + number);
                if (hasSlash)
                {
                    formats.Add(simplifiedHouse + ", кв " + baseNumber);
                }

                break;
        }

        return formats;
    }

    private static void AddNonResidentialFormats(List<string> formats, string baseAddress, string number, string baseNumber, bool hasSlash)
    {
        formats.Add(baseAddress + ", помещение " + number);
        formats.Add(baseAddress + ", кв " + number);
        // Example: "12-н" adds "помещение 12н" and "кв 12н" after the hyphenated forms.
        var hyphenless = number.Replace("-", "");
        if (hyphenless != number)
        {
            formats.Add(baseAddress + ", помещение " + hyphenless);
            formats.Add(baseAddress + ", кв " + hyphenless);
        }

        if (hasSlash)
        {
            formats.Add(baseAddress + ", помещение " + baseNumber);
            formats.Add(baseAddress + ", кв " + baseNumber);
        }
    }

    public List<string> GetIndividualSearchFormats(string? houseAddress, string? premiseNumber, PremiseKind? premiseKindHint)
    {
        premiseNumber ??= string.Empty;
        var simplifiedHouse = SimplifyHouseAddress(houseAddress);
        var trimmed = premiseNumber.Trim();
        // A leading "кв", "кв." or "квартира" is stripped before the room patterns are tried.
        var bare = LeadingKvRegex.Replace(trimmed, "").Trim();
        var roomMatch = RoomSubNumberRegex.Match(bare);
        var roomWordMatch = RoomWordRegex.Match(bare);
        if (roomMatch.Success || roomWordMatch.Success)
        {
            // When both patterns match, the room-word match wins; either way group 1 is the
            // apartment and group 2 the room.
            var match = roomWordMatch.Success ? roomWordMatch : roomMatch;
            var apartment = match.Groups[1].Value;
            var room = match.Groups[2].Value;
            // A room address gives three queries only: with "ком", with "комната", and with the
            // apartment alone.
            return new List<string>
            {
                simplifiedHouse + ", кв " + apartment + ", ком " + room,
                simplifiedHouse + ", кв " + apartment + ", комната " + room,
                simplifiedHouse + ", кв " + apartment,
            };
        }

        // The untrimmed premise number is passed on, and GetSearchFormats does its own parsing.
        var result = GetSearchFormats(houseAddress, premiseNumber, premiseKindHint);
        var normalized = _premiseCandidates.Normalize(premiseNumber);
        if (!TextChecks.IsEmpty(normalized))
        {
            // The normalized number is appended without any "кв" or "помещение" prefix, as a last
            // attempt.
            result.Add(simplifiedHouse + ", " + normalized);
        }

        return result;
    }

    [return: NotNullIfNotNull("number")]
    private static string? ExtractBaseNumber(string? number)
    {
        if (TextChecks.IsEmpty(number))
        {
            return number;
        }

        var slashIndex = number.IndexOf('/');
        // Only text before the first slash is kept, and only when the slash is not the first
        // character, so "/3" stays "/3".
        return slashIndex > 0 ? number.Substring(0, slashIndex) : number;
    }
}

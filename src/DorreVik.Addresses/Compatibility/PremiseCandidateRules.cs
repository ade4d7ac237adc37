/*
 * Parses premise numbers, house numbers and building, structure and letter parts out of free-text
 * Russian addresses, and uses them to match premise candidates and to decide whether two addresses
 * name the same house. Regular expressions pull out the raw tokens. Normalize and NormalizeNumber
 * bring them to one form (lowercase, no hyphen between a digit and a letter, no leading zeros) so
 * that plain string equality can compare them. ExtractPremiseNumber and ExtractAllPremiseNumbers
 * feed candidate matching. ExtractBuildingNumberParts, IsSameHouse and BuildingNumberParts.Matches
 * decide house identity, and corner addresses are split on a slash and checked segment by segment.
 * The only instance state is a StreetNameRules object used by the corner check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.Compatibility;

public sealed class PremiseCandidateRules
{
    /// <summary>
    /// Strips a leading premise marker from a number that Normalize has already lowercased. Each
    /// full word comes before its abbreviation in the alternation, so "квартира 5" loses the whole
    /// word and not just "кв".
    /// </summary>
    private static readonly Regex PrefixRegex = new(
        @"^(квартира|помещение|офис|кв\.?|помещ\.?|пом\.?|оф\.?)\s*",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// Shared by the premise regexes below; "кв", "пом" and "оф" may carry a trailing dot.
    /// </summary>
    internal const string PremiseMarkerPattern = @"кв\.?|квартира|помещ\.?|помещение|пом\.?|оф\.?|офис";
    /// <summary>
    /// House marker with a lookbehind, so a letter or hyphen just before it rules out a match
    /// inside a longer word.
    /// </summary>
    internal const string HouseMarkerPrefixPattern =
        @"(?<![а-яa-zё-])(?:владение|влд\.?|вл\.?|здание|зд\.?|дом|д\.?)\s*(?:№\s*)?";

    /// <summary>
    /// Captures the first number after a premise marker: digits with an optional "/N" part and a
    /// letter suffix (a hyphen is allowed), or a Roman numeral not followed by a letter. Example:
    /// "пом. №12-а" captures "12-а", which Normalize turns into "12а".
    /// </summary>
    private static readonly Regex PremiseExtractRegex = new(
        @$"(?:{PremiseMarkerPattern})\s*(?:№\s*)?(\d+(?:/\d+)?(?:-?[а-яa-z])?|[IVXLCDM]+(?![a-zа-я]))",
        RegexOptions.IgnoreCase);

    // Position where a number runs straight into an object description,
    // e.g. "кв.5двухкомнатная".
    private static readonly Regex GluedObjectNameRegex = new(
        @"(?<=\d[а-яa-z]?)(?=(?:квартир|жил|одно|двух|тр[её]х|четыр[её]х|пяти|шести|много)[а-яё])",
        RegexOptions.IgnoreCase);

    // Several premise numbers after one marker: "кв. 22, 22а", "оф. 1,1а,1б".
    private static readonly Regex MultiPremiseExtractRegex = new(
        @$"(?:{PremiseMarkerPattern})\s*(?:№\s*)?(\d+[а-яa-z]?(?:\s*,\s*\d+[а-яa-z]?)+)",
        RegexOptions.IgnoreCase);

    // Room marker ("ком", "комн.", "комната") with an optional "№" before the
    // number; the lookbehind keeps it from matching inside a longer word.
    private static readonly Regex RoomNumberRegex = new(
        @"(?<![а-яa-zё])ком(?:н(?:ата)?)?\.?\s*(?:№\s*)?(\d+[а-яa-zё]?)",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// Inserts a space at each glued position, so "кв.5двухкомнатная" becomes "кв.5 двухкомнатная".
    /// Without it, the premise regex would read "5д" as a number with a letter suffix.
    /// </summary>
    private static string SeparateGluedObjectName(string address)
        => GluedObjectNameRegex.Replace(address, " ");

    /// <summary>
    /// Normalizes the wanted number, then keeps candidates whose selected number equals it exactly
    /// and case-sensitively, so the selector must already return numbers in normalized form. A
    /// blank premise number yields an empty list rather than every candidate.
    /// </summary>
    public List<T> FindMatches<T>(string premiseNumber, IEnumerable<T> candidates, Func<T, string> numberSelector)
    {
        var normalized = Normalize(premiseNumber);
        if (string.IsNullOrEmpty(normalized))
        {
            return new List<T>();
        }

        return candidates
            .Where(item => !string.IsNullOrEmpty(numberSelector(item)) && numberSelector(item) == normalized)
            .ToList();
    }

    /// <summary>
    /// Maps each premise id to the reference of the candidate whose number equals the premise's
    /// normalized number. Premises without a match are left out of the result. If an id repeats,
    /// the later premise's match overwrites the earlier one.
    /// </summary>
    public Dictionary<Guid, string> FindMatchesMany<T>(
        IEnumerable<(Guid, string)> premises,
        IEnumerable<T> candidates,
        Func<T, string> numberSelector,
        Func<T, string> referenceSelector)
    {
        // Candidates with an empty number are dropped before grouping. When several candidates
        // share a number, only the first in enumeration order is kept.
        var byNumber = candidates
            .Where(item => !string.IsNullOrEmpty(numberSelector(item)))
            .GroupBy(item => numberSelector(item))
            .ToDictionary(group => group.Key ?? string.Empty, group => group.First());

        var result = new Dictionary<Guid, string>();
        foreach (var premise in premises)
        {
            var number = Normalize(premise.Item2);
            if (!string.IsNullOrEmpty(number) && byNumber.TryGetValue(number, out var candidate))
            {
                result[premise.Item1] = referenceSelector(candidate);
            }
        }

        return result;
    }

    /// <summary>
    /// Without a usable house number in the search address there is nothing to filter on, so all
    /// candidates are returned; otherwise each candidate address must pass IsSameHouse.
    /// </summary>
    public List<T> FilterByHouse<T>(string houseAddress, IEnumerable<T> candidates, Func<T, string> addressSelector)
    {
        if (string.IsNullOrWhiteSpace(houseAddress)
            || string.IsNullOrEmpty(ExtractBuildingNumberParts(houseAddress).HouseNumber))
        {
            return candidates.ToList();
        }

        return candidates
            .Where(item => IsSameHouse(houseAddress, addressSelector(item)))
            .ToList();
    }

    /// <summary>
    /// Example: " Кв. 007-Б" becomes "кв. 007-б", then "007-б", then "007б", then "7б". A value
    /// that zero trimming empties, such as "000", becomes "0". Blank input gives an empty string,
    /// which FindMatches and FindMatchesMany treat as no match.
    /// </summary>
    public string Normalize(string premiseNumber)
    {
        if (TextChecks.IsBlank(premiseNumber))
        {
            return "";
        }

        var normalized = premiseNumber.Trim().ToLowerInvariant();
        normalized = PrefixRegex.Replace(normalized, "");
        normalized = HyphenBetweenDigitAndLetterRegex.Replace(normalized, "$1$2");
        normalized = normalized.TrimStart('0');
        if (TextChecks.IsEmpty(normalized))
        {
            normalized = "0";
        }

        return normalized.Trim();
    }

    /// <summary>
    /// Returns the normalized number after the first premise marker, joined with a room number when
    /// one appears anywhere in the address: "д. 5, кв. 12, комн. 03" gives "12-3". Returns null for
    /// blank input or when no premise marker is found.
    /// </summary>
    public string ExtractPremiseNumber(string address)
    {
        if (TextChecks.IsBlank(address))
        {
            return null;
        }

        address = SeparateGluedObjectName(address);
        var premiseMatch = PremiseExtractRegex.Match(address);
        if (!premiseMatch.Success)
        {
            return null;
        }

        var roomMatch = RoomNumberRegex.Match(address);
        var number = Normalize(premiseMatch.Groups[1].Value);
        if (TextChecks.IsEmpty(number))
        {
            return null;
        }

        return roomMatch.Success ? number + "-" + RoomNumber(roomMatch) : number;
    }

    /// <summary>
    /// Falls back to the room number alone when the address has a room marker but no premise
    /// marker, so "комн. 7" yields ["7"]. A blank address yields an empty list.
    /// </summary>
    public IReadOnlyList<string> ExtractRoomPremiseNumbers(string address)
    {
        var numbers = ExtractAllPremiseNumbers(address);
        if (numbers.Count > 0 || TextChecks.IsBlank(address))
        {
            return numbers;
        }

        var roomMatch = RoomNumberRegex.Match(address);
        return roomMatch.Success ? new[] { RoomNumber(roomMatch) } : Array.Empty<string>();
    }

    /// <summary>
    /// Same leading-zero rule as Normalize, but without prefix or hyphen handling: "07" gives "7"
    /// and "00" gives "0".
    /// </summary>
    private static string RoomNumber(Match roomMatch)
    {
        var number = roomMatch.Groups[1].Value.Trim().ToLowerInvariant().TrimStart('0');
        return TextChecks.IsEmpty(number) ? "0" : number;
    }

    /// <summary>
    /// The order of checks matters. A room marker wins and yields one combined "premise-room"
    /// value. Next, a list after one marker is split. Only then is the single-number form tried.
    /// Example: "кв. 22, 022а, 22" gives ["22", "22а"] after normalization and duplicate removal.
    /// </summary>
    public IReadOnlyList<string> ExtractAllPremiseNumbers(string address)
    {
        if (TextChecks.IsBlank(address))
        {
            return Array.Empty<string>();
        }

        address = SeparateGluedObjectName(address);

        if (RoomNumberRegex.IsMatch(address))
        {
            var withRoom = ExtractPremiseNumber(address);
            return withRoom != null ? new[] { withRoom } : Array.Empty<string>();
        }

        var multiMatch = MultiPremiseExtractRegex.Match(address);
        if (multiMatch.Success)
        {
            var numbers = multiMatch.Groups[1].Value
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(value => value.Trim())
                .Select(Normalize)
                .Where(s => !TextChecks.IsEmpty(s))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            // If every listed value normalized to nothing, control falls through to the
            // single-number path.
            if (numbers.Count > 0)
            {
                return numbers;
            }
        }

        var single = ExtractPremiseNumber(address);
        return single != null ? new[] { single } : Array.Empty<string>();
    }

    /// <summary>
    /// Compares the normalized expected number with the number extracted from the candidate
    /// address, including any "-room" suffix. So "12" does not match "кв. 12, комн. 3", which
    /// extracts as "12-3". Returns false when either side is empty.
    /// </summary>
    public bool IsExactMatch(string expectedNumber, string candidateAddress)
    {
        var expected = Normalize(expectedNumber);
        var actual = ExtractPremiseNumber(candidateAddress);
        if (TextChecks.IsEmpty(expected) || TextChecks.IsEmpty(actual))
        {
            return false;
        }

        return expected == actual;
    }

    /// <summary>
    /// Building, structure and letter are matched on the lowercased address, and the house number
    /// on the original text, since its regex ignores case. Each part is null when absent, and a
    /// blank address gives parts that are all null.
    /// </summary>
    public BuildingNumberParts ExtractBuildingNumberParts(string address)
    {
        if (TextChecks.IsBlank(address))
        {
            return new BuildingNumberParts(null);
        }

        var lower = address.ToLowerInvariant();
        var houseNumber = ExtractHouseNumber(address);

        string building = null;
        var buildingMatch = BuildingExtractRegex.Match(lower);
        if (buildingMatch.Success)
        {
            building = NormalizeNumber(buildingMatch.Groups["v"].Value);
        }

        string structure = null;
        var structureMatch = StructureExtractRegex.Match(lower);
        if (structureMatch.Success)
        {
            structure = NormalizeNumber(structureMatch.Groups["v"].Value);
        }

        string letter = null;
        var letterMatch = LetterExtractRegex.Match(lower);
        if (letterMatch.Success)
        {
            letter = letterMatch.Groups[1].Value.Trim().ToLowerInvariant();
        }

        // A second house marker in the address stands for the structure.
        var houseMatches = HouseNumberExtractRegex.Matches(address);
        // Example: "д. 5, д. 2" gives house "5" and structure "2"; an explicit structure marker
        // takes precedence over this.
        if (structure == null && houseMatches.Count > 1)
        {
            structure = NormalizeNumber(houseMatches[1].Groups[1].Value);
        }

        return new BuildingNumberParts(houseNumber, building, structure, letter);
    }

    /// <summary>
    /// Uses the first house-marker match, normalized by NormalizeNumber: "дом № 05 А" gives "5а".
    /// </summary>
    public string ExtractHouseNumber(string address)
    {
        if (TextChecks.IsBlank(address))
        {
            return null;
        }

        var match = HouseNumberExtractRegex.Match(address);
        if (!match.Success)
        {
            // No house marker: fall back to a bare number right after the street.
            return BareHouseNumberAfterStreet(address);
        }

        return NormalizeNumber(match.Groups[1].Value);
    }

    /// <summary>
    /// Street-name parsing used only by the corner-address check.
    /// </summary>
    private readonly StreetNameRules _streets = new();

    // A segment holding nothing but a house number, as in "ул Ленина, 5"
    // written without a "д."/"дом" marker.
    private static readonly Regex BareHouseNumberSegmentRegex = new(
        @"^\s*(\d+(?:/\d+)?(?:[\s-]?[а-яa-z])?)\s*$",
        RegexOptions.IgnoreCase);

    // Takes the number segment that directly follows a street segment.
    private static string BareHouseNumberAfterStreet(string address)
    {
        // Example: "г Москва, ул Ленина, 5а, кв. 3" splits into four segments. "ул Ленина" matches
        // the street regex, and the next segment, "5а", is taken whole. The last segment is never
        // tested as a street because nothing follows it, and the first qualifying pair wins.
        var segments = address.Split(',');
        for (var i = 0; i < segments.Length - 1; i++)
        {
            if (StreetSegmentRegex.IsMatch(segments[i]))
            {
                var match = BareHouseNumberSegmentRegex.Match(segments[i + 1]);
                if (match.Success)
                {
                    return NormalizeNumber(match.Groups[1].Value);
                }
            }
        }

        return null;
    }

    public bool IsStreetSegment(string segment) => StreetSegmentRegex.IsMatch(segment);

    /// <summary>
    /// Unlike Normalize, it removes inner spaces and strips no premise prefix: "12 - Б" becomes
    /// "12-б" and then "12б". Returns null for blank input and "0" when only zeros remain.
    /// </summary>
    internal static string NormalizeNumber(string value)
    {
        if (TextChecks.IsBlank(value))
        {
            return null;
        }

        var normalized = value.Trim().ToLowerInvariant();
        normalized = normalized.Replace(" ", "");
        normalized = HyphenBetweenDigitAndLetterRegex.Replace(normalized, "$1$2");
        normalized = normalized.TrimStart('0');
        if (TextChecks.IsEmpty(normalized))
        {
            normalized = "0";
        }

        return normalized;
    }

    /// <summary>
    /// Example of the lookahead: in "д. 5 к 2" the suffix " к" is refused because a digit follows,
    /// and in "д. 5 стр 1" the " с" is refused because a letter follows, so both give "5"; "д. 5а"
    /// keeps "5а".
    /// </summary>
    private static readonly Regex HouseNumberExtractRegex = new(
        // Digits with an optional fraction and letter suffix. The lookahead keeps
        // the suffix from taking the first letter of a following word or number.
        @"(?<![а-яa-zё-])(?:владение|влд\.?|вл\.?|здание|зд\.?|дом|д\.?)\s*(?:№\s*)?" +
        @"(\d+(?:/\d+)?(?:[\s-]?[а-яa-z](?![а-яa-zё]|\s*\d|[\s.]+[а-яa-z](?![а-яa-zё])))?)",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// Street-type words, full or abbreviated, must stand alone: no Cyrillic letter before and no
    /// Cyrillic letter or hyphen after. So the "пл" at the start of "плотина" is not taken as a
    /// street type.
    /// </summary>
    private static readonly Regex StreetSegmentRegex = new(
        @"(?<![а-яё])(?:улица|ул|проспект|пр-кт|переулок|пер|шоссе|ш|бульвар|б-р|набережная|наб|проезд|пр-д|площадь|пл|микрорайон|мкр|тупик|туп|аллея|линия|тракт|квартал|кв-л)(?![а-яё-])",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// House numbers made of hyphen-joined parts, such as "д. 10-12" or "д. 5-1а", that are not
    /// followed by more digits or letters.
    /// </summary>
    private static readonly Regex CompositeHouseTokenRegex = new(
        @"(?<![а-яa-zё-])(?:владение|влд\.?|вл\.?|здание|зд\.?|дом|д\.?)\s*(?:№\s*)?(\d+[а-яa-z]?(?:-\d+[а-яa-z]?)+)(?![0-9а-яa-zё])",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// A whole trailing segment that is only "к", with an optional dot, and a number, as in ", к.3"
    /// or ", к 3а".
    /// </summary>
    private static readonly Regex TrailingKSegmentRegex = new(
        @"^\s*к\.?\s*(\d+[а-яa-z]?)\s*$",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// Building value after "корпус"/"корп" (a number or up to three letters), or after a short "к"
    /// followed by a dot, a space or directly by a digit; both branches capture into the group
    /// named v.
    /// </summary>
    private static readonly Regex BuildingExtractRegex = new(
        @"(?:(?<![а-яa-zё])(?:корпус|корп)(?![а-яa-zё])\.?\s*(?<v>\d+[а-яa-z]?|[а-яa-z]{1,3}(?![а-яa-zё]))|(?<![а-яa-z])к(?:\.|\s|(?=\d))\s*(?<v>\d+[а-яa-z]?|[а-яa-z](?![а-яa-zё])))",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// Structure after "строение"/"стр", or after "с." where the dot is required, so a lone "с" is
    /// not read as a structure.
    /// </summary>
    private static readonly Regex StructureExtractRegex = new(
        @"(?:(?<![а-яa-zё])(?:строение|стр)(?![а-яa-zё])\.?\s*(?<v>\d+[а-яa-z]?|[а-яa-z]{1,3}(?![а-яa-zё]))|(?<![а-яa-z])с\.\s*(?<v>\d+[а-яa-z]?))",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// Letter designation after "литера", "литер" or "лит", which must be followed by a dot or
    /// whitespace; the captured letters must end the word.
    /// </summary>
    private static readonly Regex LetterExtractRegex = new(
        @"(?<![а-яa-zё])(?>литера|литер|лит)(?:\.\s*|\s+)([а-яa-z]+)(?![а-яa-zё])",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// Removes a hyphen between a digit and a letter: "12-а" becomes "12а". Hyphens between digits,
    /// as in "10-12", are kept.
    /// </summary>
    private static readonly Regex HyphenBetweenDigitAndLetterRegex = new(
        @"(\d)-([а-яa-z])",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// A slash followed by a letter marks a corner address. A slash between digits, as in "5/2", is
    /// a fractional house number and does not match.
    /// </summary>
    private static readonly Regex CornerSlashRegex = new(
        @"/(?=\s*[А-Яа-яЁё])",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// Checks whether two addresses point at the same house.
    /// House number, building, structure and letter must match exactly (both may be absent).
    /// </summary>
    public bool IsSameHouse(string searchAddress, string resultAddress)
    {
        // Composite hyphen numbers are compared first: when either address has one, both must have
        // it and the two must be equal, so "д. 10-12" never matches "д. 10".
        var searchComposite = CompositeHouseToken(searchAddress);
        var resultComposite = CompositeHouseToken(resultAddress);
        if (searchComposite != null || resultComposite != null)
        {
            if (searchComposite == null
                || resultComposite == null
                || NormalizeNumber(searchComposite) != NormalizeNumber(resultComposite))
            {
                return false;
            }
        }

        // A corner house written as two street segments separated by "/" matches
        // when one of its segments carries the searched street and house number.
        if (!TextChecks.IsBlank(resultAddress) && CornerSlashRegex.IsMatch(resultAddress))
        {
            // Only the result address is tested for a corner slash, and this outcome is final; the
            // part comparison below is skipped.
            return MatchesDualCornerSegment(searchAddress, resultAddress);
        }

        // Example: "д. 5а" and "д. 5 корп. а" both reduce to house "5" and building "а" in
        // Matches, and so count as the same house.
        var searchParts = ExtractBuildingNumberParts(searchAddress);
        var resultParts = ExtractBuildingNumberParts(resultAddress);

        return searchParts.Matches(resultParts);
    }

    /// <summary>
    /// Rewrites a trailing ", к.N" of the premise address as ", комн. N"
    /// when the house itself has no building or structure.
    /// </summary>
    public string TrailingRoomMarkerAsRoom(string houseAddress, string premiseAddress)
    {
        var houseParts = ExtractBuildingNumberParts(houseAddress);
        if (!TextChecks.IsEmpty(houseParts.Building)
            || !TextChecks.IsEmpty(houseParts.Structure))
        {
            // With a real building or structure the trailing "к." stays a building.
            return premiseAddress;
        }

        // With no comma, or a comma at index 0, there is no house part before the last segment.
        var commaIndex = premiseAddress.LastIndexOf(',');
        if (commaIndex <= 0)
        {
            return premiseAddress;
        }

        // Example: house "ул Ленина, д. 5" and premise "ул Ленина, д. 5, к. 3" give "ул Ленина, д.
        // 5, комн. 3", which RoomNumberRegex then reads as a room, where the building regex would
        // have read "к. 3" as a building. The text before the last comma must still carry a house
        // number.
        var match = TrailingKSegmentRegex.Match(premiseAddress.Substring(commaIndex + 1));
        var houseTail = premiseAddress.Substring(0, commaIndex);
        if (!match.Success || ExtractHouseNumber(houseTail) is null)
        {
            return premiseAddress;
        }

        return $"{houseTail}, комн. {match.Groups[1].Value}";
    }

    /// <summary>
    /// Returns the raw hyphen-joined number, such as "10-12", or null; IsSameHouse normalizes it
    /// before comparing.
    /// </summary>
    private static string CompositeHouseToken(string address)
    {
        if (TextChecks.IsBlank(address))
        {
            return null;
        }

        var match = CompositeHouseTokenRegex.Match(address);
        if (!match.Success)
        {
            return null;
        }

        return match.Groups[1].Value;
    }

    private static string NormalizeStreet(string street)
    {
        // Blank streets become empty so callers can refuse to compare them.
        return TextChecks.IsBlank(street)
            ? ""
            : AddressTextFolding.FoldKnownText(street);
    }

    // Both street name and house number of the anchor must agree with one
    // of the corner segments of the result address.
    private bool MatchesDualCornerSegment(string anchorAddress, string resultAddress)
    {
        if (TextChecks.IsBlank(anchorAddress))
        {
            return false;
        }

        // The anchor must yield both a folded street name and a house number; otherwise no segment
        // can match.
        var anchorStreet = NormalizeStreet(_streets.ExtractStreetNameFromAddress(anchorAddress));
        var anchorNumber = ExtractHouseNumber(anchorAddress);
        if (anchorStreet.Length == 0 || TextChecks.IsEmpty(anchorNumber))
        {
            return false;
        }

        // Example: "ул А, д. 1 / ул Б, д. 3" splits into two segments, and an anchor on "ул Б"
        // with house 3 matches the second. The first segment that passes every check ends the
        // search.
        foreach (var segment in CornerSlashRegex.Split(resultAddress))
        {
            var segStreet = NormalizeStreet(_streets.ExtractStreetNameFromAddress(segment));
            var segNumber = ExtractHouseNumber(segment);
            if (segStreet.Length > 0
                && segStreet == anchorStreet
                && !TextChecks.IsEmpty(segNumber)
                && segNumber == anchorNumber
                && _streets.StreetNameNumbersMatch(anchorAddress, segment))
            {
                return true;
            }
        }

        return false;
    }

}

/// <summary>
/// Holds the normalized house, building, structure and letter of one address; Matches compares two
/// of them part by part.
/// </summary>
public sealed class BuildingNumberParts
{
    public BuildingNumberParts(
        string houseNumber, string building = null, string structure = null, string letter = null)
    {
        HouseNumber = houseNumber;
        Building = building;
        Structure = structure;
        Letter = letter;
    }

    public string HouseNumber { get; }

    public string Building { get; }

    public string Structure { get; }

    public string Letter { get; }
    
    /// <summary>
    /// Both sides need a house number, and the house numbers must be equal. Every other part must
    /// be equal or absent on both sides, so "д. 5" does not match "д. 5 корп. 1".
    /// </summary>
    public bool Matches(BuildingNumberParts other)
    {
        var left = WithLetterAsBuilding();
        var right = other.WithLetterAsBuilding();

        if (TextChecks.IsEmpty(left.HouseNumber) || TextChecks.IsEmpty(right.HouseNumber))
        {
            return false;
        }

        if (left.HouseNumber != right.HouseNumber)
        {
            return false;
        }

        if (!ComponentsMatch(left.Building, right.Building))
        {
            return false;
        }

        if (!ComponentsMatch(left.Structure, right.Structure))
        {
            return false;
        }

        if (!ComponentsMatch(left.Letter, right.Letter))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Example: a house "12б" with no other parts becomes house "12" with building "б". "б" alone
    /// and "12" are left unchanged, because the letter must follow a digit.
    /// </summary>
    private BuildingNumberParts WithLetterAsBuilding()
    {
        // Only promote a trailing letter of the house number to a building
        // when no building, structure or letter is given.
        if (!TextChecks.IsEmpty(Building) || !TextChecks.IsEmpty(Structure) || !TextChecks.IsEmpty(Letter))
        {
            return this;
        }

        if (TextChecks.IsEmpty(HouseNumber) || HouseNumber.Length < 2)
        {
            return this;
        }

        var lastChar = HouseNumber[HouseNumber.Length - 1];
        if (!char.IsLetter(lastChar) || !char.IsDigit(HouseNumber[HouseNumber.Length - 2]))
        {
            return this;
        }

        return new BuildingNumberParts(HouseNumber.Substring(0, HouseNumber.Length - 1), lastChar.ToString());
    }

    /// <summary>
    /// Null and empty both count as absent. Two missing parts match, one missing part does not, and
    /// present parts compare by ordinal equality.
    /// </summary>
    private static bool ComponentsMatch(string left, string right)
    {
        var leftEmpty = TextChecks.IsEmpty(left);
        var rightEmpty = TextChecks.IsEmpty(right);

        if (leftEmpty && rightEmpty)
        {
            return true;
        }

        if (leftEmpty != rightEmpty)
        {
            return false;
        }

        return left == right;
    }
}

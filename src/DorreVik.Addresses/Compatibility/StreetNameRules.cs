using System;
using System.Collections.Generic;
using System.Linq;

using System.Text.RegularExpressions;

using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.Compatibility;

/// <summary>
/// Holds no instance state: every table and regex is static.
/// </summary>
public sealed class StreetNameRules
{
    // Street-type markers, each full form before its abbreviations; a marker matches only as a whole word.
    private static readonly string[] StreetTypeMarkersLongFirst =
        ["проспект", "пр-кт", "пр-т", "просп", "переулок", "пер", "бульвар", "б-р", "бул", "шоссе", "ш",
            "проезд", "пр-д", "площадь", "пл", "набережная", "наб", "тупик", "туп", "аллея", "ал",
            "микрорайон", "мкр", "квартал", "кв-л", "улица", "ул"];

    // Full forms of title abbreviations in street names ("ак." → "академика"), so that both spellings
    // compare as the same street.
    private static readonly Dictionary<string, string> TitleAbbreviations = new(StringComparer.Ordinal)
    {
        ["ак"] = "академика",
        ["акад"] = "академика",
        ["ген"] = "генерала",
        ["марш"] = "маршала",
        ["адм"] = "адмирала",
        ["проф"] = "профессора",
    };

    // Words that open a premise part of the address ("кв. 5", "этаж 2") — not part of a street name.
    private static readonly HashSet<string> PremiseWords = new(StringComparer.Ordinal)
    {
        "кв", "квартира", "квартиры", "пом", "помещ", "помещение", "помещения", "помещений", "ком", "комн",
        "комната", "комнаты", "оф", "офис", "к", "корп", "корпус", "стр", "строение", "лит", "литер", "литера",
        "гараж", "гаражный", "бокс", "этаж", "подвал", "техподполье", "нежилое", "нежилые", "нежилых", "жилое",
        "жилые", "машино-место"
    };

    /// <summary>
    /// Matches "д"/"дом" at the start of the text, but only as a whole word, then an optional dot
    /// and "№", then a digit. For example "д. 5" and "дом №12" match, while "дорога" does not.
    /// </summary>
    private static readonly Regex HouseMarkerAheadRegex = new(
        @"^(?:дом|д)(?![а-яё])\.?\s*№?\s*[0-9]", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
    /// <summary>
    /// Letters followed by digits, optionally joined by a dash. Such a token counts as a street
    /// number and also as a name word.
    /// </summary>
    private static readonly Regex LetteredNumberRegex = new(@"^[а-я]+-?[0-9]+$", RegexOptions.CultureInvariant);

    // A house marker glued to its number ("дом129", "к1", "стр4") — part of the house part.
    private static readonly Regex GluedHouseMarkerRegex = new(
        @"^(?:дом|д|корпус|корп|к|строение|стр|влд|вл|зд)[0-9]", RegexOptions.CultureInvariant);

    // A number joined by a dash to a word ("1-столетия"): such a token is kept whole as the name.
    private static readonly Regex NumberedWordRegex = new(@"^[0-9]+-[а-яё]{4,}$", RegexOptions.CultureInvariant);

    /// <summary>
    /// Read-only view, so callers cannot reorder the markers that decide which one wins.
    /// </summary>
    public static IReadOnlyList<string> StreetMarkers => Array.AsReadOnly(StreetTypeMarkersLongFirst);

    /// <summary>
    /// A comma is not a separator, because segments are already split on commas.
    /// </summary>
    private static readonly char[] StreetNameSeparators = [' ', '.', '\t'];

    /// <summary>
    /// Null when no segment reads as a street.
    /// </summary>
    public string? ExtractStreetNameFromAddress(string fullAddress)
    {
        string? segment = FindStreetSegment(fullAddress);
        return segment is null ? null : ExtractStreetNameFromSegment(segment);
    }

    public bool? CompareStreetNames(string expectedAddress, string actualAddress)
    {
        string? expectedSegment = FindStreetSegment(expectedAddress);
        string? actualSegment = FindStreetSegment(actualAddress);
        // && binds tighter than ||, so this reads as: cores match, or else the names match and the
        // street-number sets are equal. Null means one address has no street segment at all.
        return expectedSegment is null || actualSegment is null
            ? null
            : StreetCoresMatch(expectedSegment, actualSegment)
              || StreetNamesMatch(ExtractStreetNameFromSegment(expectedSegment), ExtractStreetNameFromSegment(actualSegment))
              && StreetNameNumbers(expectedSegment).SetEquals(StreetNameNumbers(actualSegment));
    }

    /// <summary>
    /// Whether the street segments of the two addresses carry the same street numbers.
    /// </summary>
    internal bool StreetNameNumbersMatch(string expectedAddress, string actualAddress) =>
        StreetNameNumbers(FindStreetSegment(expectedAddress)).SetEquals(StreetNameNumbers(FindStreetSegment(actualAddress)));

    /// <summary>
    /// The street segment of an address: the first comma-separated part that reads as a street named by a
    /// word, otherwise the first part that reads as a street at all (one named by a number).
    /// </summary>
    private string? FindStreetSegment(string fullAddress)
    {
        if (TextChecks.IsBlank(fullAddress))
        {
            return null;
        }
        // Empty parts, as from ",," or a trailing comma, are dropped before matching.
        List<string> segments = fullAddress.Split(',').Select(raw => raw.Trim()).Where(segment => segment.Length != 0).ToList();
        // A street named by a word is preferred even when it comes in a later segment than one
        // named only by a number. In "ул 5, пр-кт Мира", the second segment is chosen.
        return segments.FirstOrDefault(segment => ReadStreetName(segment) is { ByNumber: false })
               ?? segments.FirstOrDefault(segment => ReadStreetName(segment) is not null);
    }

    /// <summary>
    /// The street a segment names, read at the first marker that yields one: a name word after it, an
    /// ordinal (or a number right before a house marker) after it, a name word before it, then any number
    /// after or before it. <c>ByNumber</c> is set when the street is named by a number.
    /// </summary>
    private (string Word, bool ByNumber, bool IsSuffix, string Before, string After)? ReadStreetName(string segment)
    {
        // Markers are tried in list order, not by their position in the segment, so the earliest
        // listed marker present wins. If that marker yields no name or number, the next marker is
        // tried.
        foreach (string marker in StreetTypeMarkersLongFirst)
        {
            int markerIndex = FindMarkerWithWordBoundary(segment, marker);
            if (markerIndex < 0)
            {
                continue;
            }
            int after = markerIndex + marker.Length;
            // A dot right after the marker belongs to the abbreviation, not to the text that
            // follows.
            if (after < segment.Length && segment[after] == '.')
            {
                after++;
            }
            string following = after < segment.Length ? segment[after..] : string.Empty;
            string preceding = markerIndex > 0 ? segment[..markerIndex] : string.Empty;

            string? word = TakeFirstStreetNameToken(following);
            if (!TextChecks.IsBlank(word))
            {
                return (word, false, false, preceding, following);
            }
            // The explicit number is tried before the suffix word. Otherwise, in "ул 23 д 5" with
            // text before the marker, that earlier word would be taken as the name.
            word = FirstStreetNameNumber(following, explicitOnly: true);
            if (word is not null)
            {
                return (word, true, false, preceding, following);
            }

            // Suffix form: the name is the last word before the marker ("Пушкина ул.").
            word = TakeLastStreetNameToken(preceding);
            if (!TextChecks.IsBlank(word))
            {
                return (word, false, true, preceding, following);
            }
            // A street named by its number alone, after or before the marker.
            word = FirstStreetNameNumber(following, explicitOnly: false);
            if (word is not null)
            {
                return (word, true, false, preceding, following);
            }
            word = LastStreetNameNumber(preceding);
            if (word is not null)
            {
                return (word, true, true, preceding, following);
            }
        }
        return null;
    }

    /// <summary>
    /// Two renderings naming the same street: both carry the same street type, and their core words are
    /// identical after reduction ("Пушкинская" = "Пушкина"), or one core lacks a single word whose first
    /// letter stands alone in its own segment.
    /// </summary>
    private bool StreetCoresMatch(string expectedSegment, string actualSegment)
    {
        HashSet<string> expected = NamedStreetCore(expectedSegment);
        // When neither segment has a marker, both sides are null and the types count as equal. An
        // empty expected core never matches.
        if (expected.Count == 0 || ExtractWholeStreetName(expectedSegment)?.Name != ExtractWholeStreetName(actualSegment)?.Name)
        {
            return false;
        }
        HashSet<string> actual = NamedStreetCore(actualSegment);
        return expected.SetEquals(actual) || InitialReplacesName(expectedSegment, expected, actualSegment, actual);
    }

    private static HashSet<string> NamedStreetCore(string segment) => new(
        AddressTokenMatcher.StreetCoreKeyOf(segment).Select(token => TitleAbbreviations.TryGetValue(token, out string? full) ? full : token),
        StringComparer.Ordinal);

    /// <summary>
    /// The shorter core is a proper subset of the longer one; the single word missing from it is not a
    /// number, and its first letter stands as a one-letter token (not a street type) in the shorter core's
    /// own segment ("Б" of "Б Жарковская").
    /// </summary>
    private static bool InitialReplacesName(string firstSegment, HashSet<string> firstCore, string secondSegment, HashSet<string> secondCore)
    {
        (string shorter, HashSet<string> smaller, HashSet<string> larger) = firstCore.Count < secondCore.Count
            ? (firstSegment, firstCore, secondCore)
            : (secondSegment, secondCore, firstCore);
        // With equal counts, the second segment is taken as the shorter. A proper subset then
        // fails for equal sets.
        if (!smaller.IsProperSubsetOf(larger))
        {
            return false;
        }
        List<string> missing = larger.Except(smaller).ToList();
        // A missing number is never replaced by an initial. Street-type tokens are excluded, so a
        // one-letter marker such as "ш" is not taken as an initial.
        return missing.Count == 1
            && !char.IsDigit(missing[0][0])
            && AddressTokenMatcher.StreetSegmentTokens(shorter).Any(token =>
                token.Length == 1 && token[0] == missing[0][0] && !AddressTokenMatcher.StreetTypeTokens.Contains(token));
    }

    /// <summary>
    /// Numbers sitting on the NAME side of the segment, plus the ordinals standing right next to the marker
    /// on its other side: "проезд Боярский 2-й" and "проезд Боярский 1-й" name different streets. Without
    /// a type marker the whole segment is read.
    /// </summary>
    private HashSet<string> StreetNameNumbers(string? segment)
    {
        // A missing segment gives an empty set, so two addresses without a street segment have
        // equal numbers.
        if (segment is null)
        {
            return new(StringComparer.Ordinal);
        }
        (string Word, bool ByNumber, bool IsSuffix, string Before, string After)? reading = ReadStreetName(segment);
        if (reading is null)
        {
            return NameTextNumbers(segment, fromLeft: false);
        }
        bool isSuffix = reading.Value.IsSuffix;
        // The name side is read for numbers, and the opposite side only for ordinals touching the
        // marker. For "2-й проезд Боярский", the name side after the marker gives nothing and the
        // text before it gives {"2"}, so it differs from "1-й".
        HashSet<string> numbers = NameTextNumbers(isSuffix ? reading.Value.Before : reading.Value.After, fromLeft: isSuffix);
        numbers.UnionWith(OrdinalsNextToMarker(isSuffix ? reading.Value.After : reading.Value.Before, fromStart: isSuffix));
        return numbers;
    }

    private static HashSet<string> NameTextNumbers(string nameText, bool fromLeft)
    {
        HashSet<string> numbers = new(StringComparer.Ordinal);
        // Only the part before a line break counts: a second address after it must not add its numbers.
        int lineBreak = nameText.IndexOf('·');
        List<string> tokens = AddressTokenMatcher.TokenRegex.Matches((lineBreak < 0 ? nameText : nameText[..lineBreak]).FoldKnownText()).Cast<Match>().Select(match => match.Value).ToList();
        bool nameWordSeen = false;
        for (int index = 0; index < tokens.Count; index++)
        {
            string token = tokens[index];
            // A house marker followed by a number, or glued to it, starts the house part.
            if (AddressTokenMatcher.HouseMarkerTokens.Contains(token) && index + 1 < tokens.Count && char.IsDigit(tokens[index + 1][0])
                || GluedHouseMarkerRegex.IsMatch(token))
            {
                break;
            }
            Match ordinal = AddressTokenMatcher.OrdinalRegex.Match(token);
            if (ordinal.Success)
            {
                numbers.Add(ordinal.Groups[1].Value);
            }
            else if (token.All(char.IsDigit))
            {
                // Past a name word, a bare number not followed by another name word starts the house
                // part when the name stands after the marker.
                if (nameWordSeen && !fromLeft && (index + 1 >= tokens.Count || !IsNameWord(tokens[index + 1])))
                {
                    break;
                }
                numbers.Add(token);
            }
            else if (LetteredNumberRegex.IsMatch(token))
            {
                numbers.Add(token);
                nameWordSeen = true;
            }
            else if (token.Length > 1 && !StreetTypeByMarker.ContainsKey(token) && !AddressTokenMatcher.StreetTypeTokens.Contains(token))
            {
                nameWordSeen = true;
            }
        }
        return numbers;
    }

    /// <summary>
    /// The ordinals standing right next to the marker, read outward from it; the first token that is not
    /// an ordinal ends the run.
    /// </summary>
    private static IEnumerable<string> OrdinalsNextToMarker(string text, bool fromStart)
    {
        List<string> tokens = AddressTokenMatcher.TokenRegex.Matches(text.FoldKnownText()).Cast<Match>().Select(match => match.Value).ToList();
        // Text before the marker is reversed so the run is read outward from the marker.
        if (!fromStart)
        {
            tokens.Reverse();
        }
        foreach (string token in tokens)
        {
            Match ordinal = AddressTokenMatcher.OrdinalRegex.Match(token);
            if (!ordinal.Success)
            {
                yield break;
            }
            yield return ordinal.Groups[1].Value;
        }
    }

    /// <summary>
    /// The name of the street the segment carries: the word right after the first street-type marker
    /// that is followed by a NAME — or, when no word follows it, the last word BEFORE it (suffix
    /// form: "Пушкина ул.", "Аэропорт ул"); failing both, the street's number. The marker matches only
    /// as a whole word so ordinary words that merely contain a marker are skipped. Without a marker
    /// the segment names no street.
    /// </summary>
    public string? ExtractStreetNameFromSegment(string segment) => ReadStreetName(segment)?.Word;

    public int FindMarkerWithWordBoundary(string text, string marker)
    {
        int position = 0;
        // When the marker is longer than the text, the loop is skipped and -1 is returned.
        while (position <= text.Length - marker.Length)
        {
            int index = text.IndexOf(marker, position, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
            {
                return -1;
            }
            bool startsAWord = index == 0 || !IsRussianWordChar(text[index - 1]);
            int afterMarker = index + marker.Length;
            bool endsAWord = afterMarker >= text.Length || !IsRussianWordChar(text[afterMarker]);
            if (startsAWord && endsAWord)
            {
                return index;
            }
            // Advancing by one keeps searching after an embedded hit. An "ул" inside "Кулибина" is
            // rejected and a standalone "ул" later in the text is still found.
            position = index + 1;
        }
        return -1;
    }

    // Letters, digits and a hyphen belong to a word, so a marker joined to another word by a dash does not match.
    private static bool IsRussianWordChar(char c) => char.IsLetterOrDigit(c) || c == '-';

    /// <summary>
    /// The first word that is actually a NAME after the marker; a house marker ahead ends the run —
    /// "ул Новая 15" names "Новая"; "ул 1-я Пятигорская" ("1-я") names "Пятигорская"; "ул Соболева 47"
    /// names "Соболева". A bare number names no street here.
    /// </summary>
    private static string? TakeFirstStreetNameToken(string text)
    {
        foreach ((string token, int start) in StreetNameTokens(text))
        {
            // A house marker at this position means the text after the street type is already the
            // house part, so it names no street.
            if (HouseMarkerAheadRegex.IsMatch(text[start..]))
            {
                return null;
            }
            if (StreetNameWord(token, fromEnd: false) is string name)
            {
                return name;
            }
        }
        return null;
    }

    /// <summary>
    /// The last word before a street-type marker that carries a name: the suffix reading for
    /// "<c>Пушкина ул.</c>"-style spellings where the marker comes last.
    /// </summary>
    private static string? TakeLastStreetNameToken(string text)
    {
        List<(string Token, int Start)> tokens = StreetNameTokens(text);
        for (int index = tokens.Count - 1; index >= 0; index--)
        {
            if (StreetNameWord(tokens[index].Token, fromEnd: true) is string name)
            {
                return name;
            }
        }
        return null;
    }

    /// <summary>
    /// The first number after the marker, before any house marker. With <paramref name="explicitOnly"/>
    /// only an ordinal counts, or a bare number directly followed by a house marker ("ул 23 д 5").
    /// </summary>
    private static string? FirstStreetNameNumber(string text, bool explicitOnly)
    {
        List<(string Token, int Start)> tokens = StreetNameTokens(text);
        for (int index = 0; index < tokens.Count; index++)
        {
            if (HouseMarkerAheadRegex.IsMatch(text[tokens[index].Start..]))
            {
                return null;
            }
            if (StreetNameNumber(tokens[index].Token) is string number)
            {
                // An ordinal is always accepted. A bare number counts only when the next token
                // opens a house part. Either way, the first number found decides, and later tokens
                // are not tried.
                if (!explicitOnly || AddressTokenMatcher.OrdinalRegex.IsMatch(tokens[index].Token.FoldKnownText()))
                {
                    return number;
                }
                return index + 1 < tokens.Count && HouseMarkerAheadRegex.IsMatch(text[tokens[index + 1].Start..])
                    ? number
                    : null;
            }
        }
        return null;
    }

    private static string? LastStreetNameNumber(string text)
    {
        List<(string Token, int Start)> tokens = StreetNameTokens(text);
        for (int index = tokens.Count - 1; index >= 0; index--)
        {
            if (StreetNameNumber(tokens[index].Token) is string number)
            {
                return number;
            }
        }
        return null;
    }

    private static string? StreetNameNumber(string token)
    {
        string bare = token.FoldKnownText();
        if (bare.Length > 0 && bare.All(char.IsDigit))
        {
            return bare;
        }
        Match ordinal = AddressTokenMatcher.OrdinalRegex.Match(bare);
        return ordinal.Success ? ordinal.Groups[1].Value : null;
    }

    private static List<(string Token, int Start)> StreetNameTokens(string text)
    {
        List<(string Token, int Start)> tokens = [];
        int start = -1;
        // The loop runs one past the end so the last token is flushed. Starts are offsets into the
        // original text, and callers slice it from there for the house-marker lookahead.
        for (int index = 0; index <= text.Length; index++)
        {
            if (index < text.Length && Array.IndexOf(StreetNameSeparators, text[index]) < 0)
            {
                start = start < 0 ? index : start;
                continue;
            }
            if (start >= 0)
            {
                tokens.Add((text[start..index], start));
            }
            start = -1;
        }
        return tokens;
    }

    /// <summary>The word carrying the name, or <c>null</c> when the token carries none (numbers, "<c>1-й</c>").</summary>
    private static string? StreetNameWord(string token, bool fromEnd)
    {
        string folded = token.FoldKnownText();
        // Numbers and ordinals carry no name.
        if (folded.Length == 0 || folded.All(char.IsDigit) || AddressTokenMatcher.OrdinalRegex.IsMatch(folded))
        {
            return null;
        }
        // A numbered word is returned as the original token. FirstLetterRun would strip its
        // leading number.
        if (NumberedWordRegex.IsMatch(folded))
        {
            return token;
        }
        return fromEnd ? LastLetterRun(token) : FirstLetterRun(token);
    }

    /// <summary>From the first letter on: a digit- or dash-prefixed token yields its word ("152ГРЭС" → "ГРЭС");
    /// a hyphen keeps compound names together ("Ново-Садовая" stays whole).</summary>
    private static string? FirstLetterRun(string token)
    {
        int start = 0;
        while (start < token.Length && !char.IsLetter(token[start]))
        {
            start++;
        }
        int end = start;
        while (end < token.Length && ((char.IsLetter(token[end]) || token[end] == '-')))
        {
            end++;
        }
        // Trailing dashes are trimmed, so "Садовая-" yields "Садовая".
        while (end > start && token[end - 1] == '-')
        {
            end--;
        }
        return end > start ? token[start..end] : null;
    }

    /// <summary>From the last letter backwards: the word preceding the marker when name and number touch.</summary>
    private static string? LastLetterRun(string token)
    {
        int end = token.Length;
        while (end > 0 && !char.IsLetter(token[end - 1]))
        {
            end--;
        }
        int start = end;
        while (start > 0 && ((char.IsLetter(token[start - 1]) || token[start - 1] == '-')))
        {
            start--;
        }
        while (start < end && token[start] == '-')
        {
            start++;
        }
        return end > start ? token[start..end] : null;
    }

    /// <summary>
    /// Whether the token is a name word: letters only, longer than one letter, neither a premise word nor
    /// a house marker.
    /// </summary>
    private static bool IsNameWord(string token) => token.Length > 1 && token.All(char.IsLetter)
        && !PremiseWords.Contains(token) && !AddressTokenMatcher.HouseMarkerTokens.Contains(token);

    /// <summary>
    /// Whether the record segment carries the expected STREET: its core matches the street segment of the
    /// whole expected address, or its name and street numbers match the expected ones, or its whole name
    /// matches the expected address's whole street name.
    /// </summary>
    public bool PositionalStreetMatches(string expectedFullAddress, string expectedStreet, string recordSegment)
    {
        string? wholeExpected = FindStreetSegment(expectedFullAddress);
        // The core comparison applies only when the record segment is a single comma-free part.
        if (wholeExpected is not null && recordSegment.IndexOf(',') < 0 && StreetCoresMatch(wholeExpected, recordSegment))
        {
            return true;
        }
        return StreetNamesMatch(expectedStreet, ExtractStreetNameFromSegment(recordSegment))
               && StreetNameNumbers(wholeExpected).SetEquals(StreetNameNumbers(recordSegment))
            || StreetWholeNamesMatch(expectedFullAddress, recordSegment);
    }

    /// <summary>
    /// Whether the record segment's whole street name equals that of the first part of the expected
    /// address that carries a street marker.
    /// </summary>
    public bool StreetWholeNamesMatch(string expectedFullAddress, string recordSegment)
    {
        (string Name, string Core)? recordStreet = ExtractWholeStreetName(recordSegment);
        if (recordStreet is null)
        {
            return false;
        }
        foreach (string source in expectedFullAddress.Split(','))
        {
            // Only the first part that carries a marker is compared. A mismatch there returns
            // false without trying later parts.
            if (ExtractWholeStreetName(source.Trim()) is (string name, string core) expectedStreet)
            {
                return name == recordStreet.Value.Name && core == recordStreet.Value.Core;
            }
        }
        return false;
    }

    /// <summary>
    /// The street type and the lower-cased rest of the segment around the first marker:
    /// "ул Алексея Толстого" → ("улица", "алексея толстого"). Nothing besides the marker gives no whole name.
    /// </summary>
    public (string Name, string Core)? ExtractWholeStreetName(string segment)
    {
        foreach (string marker in StreetTypeMarkersLongFirst)
        {
            int index = FindMarkerWithWordBoundary(segment, marker);
            if (index >= 0)
            {
                // The marker is cut out and the text on both sides is joined. Dots, spaces and
                // tabs fall away, so "ул. Ленина" and "Ленина ул" give the same core.
                string[] whole = (segment[..index] + " " + segment[(index + marker.Length)..])
                    .Split(StreetNameSeparators, StringSplitOptions.RemoveEmptyEntries);
                // Every marker in the list needs an entry in StreetTypeByMarker; the indexer
                // throws for a missing key. A segment that holds only the marker, with nothing
                // else besides it, gives null.
                return whole.Length == 0 ? null : (StreetTypeByMarker[marker], string.Join(" ", whole).ToLowerInvariant().Replace('ё', 'е'));
            }
        }
        return null;
    }

    public bool StreetNamesMatch(string? expected, string? actual)
    {
        if (TextChecks.IsBlank(expected))
        {
            return false;
        }
        if (TextChecks.IsBlank(actual))
        {
            return false;
        }
        // Case is ignored but "ё" and "е" still differ here.
        return string.Equals(expected.Trim(), actual.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Keys must cover every entry of StreetTypeMarkersLongFirst, since ExtractWholeStreetName
    /// indexes this map by the matched marker. Values are the full forms, so "пр-кт" and "проспект"
    /// compare as the same type.
    /// </summary>
    private static readonly Dictionary<string, string> StreetTypeByMarker = new(StringComparer.OrdinalIgnoreCase)
    {
        ["проспект"] = "проспект",
        ["пр-кт"] = "проспект",
        ["пр-т"] = "проспект",
        ["просп"] = "проспект",
        ["переулок"] = "переулок",
        ["пер"] = "переулок",
        ["бульвар"] = "бульвар",
        ["б-р"] = "бульвар",
        ["бул"] = "бульвар",
        ["шоссе"] = "шоссе",
        ["ш"] = "шоссе",
        ["проезд"] = "проезд",
        ["пр-д"] = "проезд",
        ["площадь"] = "площадь",
        ["пл"] = "площадь",
        ["набережная"] = "набережная",
        ["наб"] = "набережная",
        ["тупик"] = "тупик",
        ["туп"] = "тупик",
        ["аллея"] = "аллея",
        ["ал"] = "аллея",
        ["микрорайон"] = "микрорайон",
        ["мкр"] = "микрорайон",
        ["квартал"] = "квартал",
        ["кв-л"] = "квартал",
        ["улица"] = "улица",
        ["ул"] = "улица",
    };
}

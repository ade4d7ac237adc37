/*
 * Pulls street, house, apartment and entrance values out of free-form Russian address text, where
 * numbers may be digits or number words. Parse first rewrites the text: a name placed before its
 * street kind, a comma before a building part, a "не …, а …" correction and a number placed before
 * its keyword. It then walks the keyword matches and reads the span up to the next keyword as that
 * field's value. ReadNumber is the shared core that the other helpers reuse for their checks on
 * house numbers. The only instance state is _premiseKeys, which Parse uses to normalize apartment
 * numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DorreVik.Addresses.Normalization;
using DorreVik.Addresses.Parsing;

namespace DorreVik.Addresses.Compatibility;

public sealed class SpokenAddressParser
{
    private const string BuildingMarkerPattern = "корпус|корп\\.?|к|строение|стр\\.?";

    /// <summary>
    /// Used only by Parse, to normalize an apartment number once it has been read.
    /// </summary>
    private readonly CompactPremiseKey _premiseKeys = new();
    /// <summary>
    /// The trailing \s* is part of each match, so match.Index + match.Length points at the first
    /// character of the field's value; the lookahead stops a keyword from matching inside a longer
    /// word.
    /// </summary>
    private static readonly Regex Marker = Syntax.Pattern(@"\b(?<field>улица|улице|ул\.|проспект|пр-т|переулок|пер\.|шоссе|бульвар|набережная|проезд|микрорайон|квартал|квартала|дом|д\.|квартира+|квартиру|квартиры|кв\.|подъезд|подьезд)(?=\s|\d|,|$)\s*");
    /// <summary>
    /// Matches a name written before its kind, e.g. "Мира проспект, 5". Parse rewrites that to
    /// "проспект Мира, дом 5"; the lookahead leaves the digit in place for the inserted "дом ".
    /// </summary>
    private static readonly Regex StreetBeforeKind = Syntax.Pattern(@"^\s*(?<name>[\p{L}][\p{L} -]{0,80}?)\s+(?<kind>проспект|пр-т|переулок|пер\.|шоссе|бульвар|набережная)\s*,?\s*(?:дом\s+)?(?=\d)");
    /// <summary>
    /// Turns "12, корпус 3" into "12 корпус 3", so the comma cut in Parse does not split a house
    /// from its building part.
    /// </summary>
    private static readonly Regex BuildingComma = Syntax.Pattern(@"(?<=\d),\s*(?=(?:корпус|корп\.?|строение|стр\.?)\s*\d)");
    /// <summary>
    /// Captures everything after "а" in "не X, а Y", so the whole tail of the text becomes the
    /// corrected value.
    /// </summary>
    private static readonly Regex Correction = Syntax.Pattern(@"\bне\s+.+?\s*,?\s+а\s+(?<value>.+)");
    private static readonly Regex NumberBeforeField = Syntax.Pattern(@"\b(?<value>[\p{L}\d/-]+(?:\s+[\p{L}\d/-]+)*)\s+(?<field>дом|квартира+|подъезд|подьезд)\b");
    private static readonly Regex NumberToken = Syntax.Pattern(@"[\p{L}\d/-]+");
    private static readonly Regex Alternative = Syntax.Pattern(@"\b(?:или|не)\b");
    /// <summary>
    /// Accepts 1 to 9999 with an optional letter or "/"/"-" second part, then an optional building
    /// part of up to three digits, e.g. "5а корп 2". An ordinal ending such as "-й" is consumed but
    /// kept out of the number group, and the final lookahead rejects longer tokens.
    /// </summary>
    private static readonly Regex Digits = Syntax.Pattern(@"^\s*(?<number>[1-9]\d{0,3}(?:[а-яa-z]|[/-][1-9]\d{0,3}[а-яa-z]?)?(?:\s+(?:корпус|корп\.?|к|строение|стр\.?)\s*[1-9]\d{0,2}[а-яa-z]?)?)(?:-(?:й|ый|ой|я|ая))?(?![\p{L}\d/-])");
    /// <summary>
    /// Catches a building word left after the Digits match, for example a building number longer
    /// than three digits, so ReadNumber can reject the whole value.
    /// </summary>
    private static readonly Regex BuildingSuffix = Syntax.Pattern(@"^(?:корпус|корп\.?|к\b|строение|стр\.?)");
    private static readonly Regex BuildingKind = Syntax.Pattern(@"\b(?:корпус|корп\.?|к|строение|стр\.?)(?=\s|\d)");
    private static readonly Regex Words = Syntax.Pattern(@"[\p{L}]+");
    private static readonly Regex Spaces = Syntax.Pattern(@"\s+");
    private static readonly Regex ScopedHouseStart = Syntax.Pattern(@"^\s*[\p{L}][\p{L} -]{1,70}?\s+(?<number>[1-9]\d*)");
    private static readonly Regex HousePartKind = new(@"^,?\s*(?<kind>корпус|строение|дробь)\s+", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
    private static readonly Regex StreetKindFirst = new(@"^(?<kind>проспект|переулок|шоссе|бульвар|набережная)\s+(?<name>.+)$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
    private static readonly Regex InflectedAvenue = new(@"\b(?:на\s+)?(?<name>[\p{L}-]+ом)\s+проспекте\b", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
    /// <summary>
    /// Runs of more than four digits split into several matches, e.g. "12345" gives "1234" and "5",
    /// so such text never counts as a single number.
    /// </summary>
    private static readonly Regex ShortNumbers = new(@"\d{1,4}");

    public bool HasAddressMarker(string text) => Marker.IsMatch(text);
    public bool HasAlternative(string text) => Alternative.IsMatch(text);

    /// <summary>
    /// Returns the house number only when the text is a street name followed by a number. The
    /// number is found either as the first integer after a run of letters, or as the first readable
    /// number token preceded by letters and no digits.
    /// </summary>
    public string? ScopedHouse(string text)
    {
        text = NormalizeNumberOrder(text);
        text = BuildingComma.Replace(text, " ");
        var start = ScopedHouseStart.Match(text);
        var numberIndex = start.Success ? start.Groups["number"].Index : -1;
        if (numberIndex < 0)
            foreach (Match candidate in NumberToken.Matches(text))
                if (candidate.Index != 0 && text[..candidate.Index].Any(char.IsLetter) && !text[..candidate.Index].Any(char.IsDigit) &&
                    ReadNumber(text[candidate.Index..]).Value is not null)
                {
                    numberIndex = candidate.Index;
                    break;
                }
        if (numberIndex < 0) return null;
        // A house, apartment or entrance keyword before the number means this is not a bare street
        // plus number.
        if (MarkedFields(text[..numberIndex]).Any(field => field is "house" or "apartment" or "entrance")) return null;
        var (number, consumed) = ReadNumber(text[numberIndex..]);
        var rest = text[(numberIndex + consumed)..].TrimStart();
        var part = HousePartKind.Match(rest);
        // A spelled-out part is appended: "12 дробь 3" gives "12/3", and "12 корпус 3" stays in
        // that form.
        if (number is not null && part.Success)
        {
            var (extra, extraConsumed) = ReadNumber(rest[part.Length..]);
            if (extra is null) return null;
            var kind = part.Groups["kind"].Value.ToLowerInvariant();
            number += kind == "дробь" ? "/" + extra : " " + kind + " " + extra;
            rest = rest[(part.Length + extraConsumed)..].TrimStart();
        }
        // The number is accepted only if nothing follows it, or what follows starts with
        // punctuation or with a keyword.
        return number is null ||
            (rest.Length > 0 && !char.IsPunctuation(rest[0]) && Marker.Match(rest) is not { Success: true, Index: 0 }) ? null : number;
    }

    /// <summary>
    /// Moves a leading kind word to the end after the nominative fix, so "проспект Мира" becomes
    /// "Мира проспект".
    /// </summary>
    public string CanonicalStreet(string value)
    {
        value = NominativeStreet(value.Trim());
        var first = StreetKindFirst.Match(value);
        if (!first.Success) return value;
        var kind = first.Groups["kind"].Value.ToLowerInvariant();
        return first.Groups["name"].Value.Trim() + " " + kind;
    }

    /// <summary>
    /// Swaps only the final two letters, e.g. "Садовой" gives "Садовая" and "Верхней" gives
    /// "Верхняя"; other endings are returned unchanged.
    /// </summary>
    public string NominativeStreet(string value) =>
        value.EndsWith("ой", StringComparison.OrdinalIgnoreCase) && value.Length > 2
            ? value[..^2] + "ая"
            : value.EndsWith("ей", StringComparison.OrdinalIgnoreCase) && value.Length > 2
                ? value[..^2] + "яя" : value;

    /// <summary>
    /// Distinct keeps first-appearance order, so the array lists field kinds in the order they
    /// occur in the text.
    /// </summary>
    public string[] MarkedFields(string text) =>
        Marker.Matches(text).Cast<Match>().Select(match => match.Groups["field"].Value.ToLowerInvariant()).Select(FieldKind)
            .Distinct(StringComparer.Ordinal).ToArray();

    /// <summary>
    /// Any keyword that is not an apartment, house or entrance keyword falls back to "street".
    /// </summary>
    private static string FieldKind(string field) =>
        field.StartsWith("кв", StringComparison.Ordinal) ? "apartment" :
        field is "дом" or "д." ? "house" :
        field is "подъезд" or "подьезд" ? "entrance" : "street";

    /// <summary>
    /// Apartments and entrances count as multiple only when they carry more than one distinct
    /// readable number, so repeating the same number is fine. Street and house keywords count as
    /// multiple on any repeat.
    /// </summary>
    public bool HasMultipleAddresses(string text)
    {
        text = NormalizeNumberOrder(text);
        return Parse(text).HasMultipleHouses || Marker.Matches(text).Cast<Match>()
            .Select(match => (
                field: match.Groups["field"].Value.ToLowerInvariant(),
                value: ReadNumber(text[(match.Index + match.Length)..]).Value))
            .GroupBy(item => FieldKind(item.field))
            .Any(group => group.Key is "apartment" or "entrance"
                ? group.Select(item => item.value).Where(value => value is not null).Distinct(StringComparer.Ordinal).Count() > 1
                : group.Count() > 1);
    }

    /// <summary>
    /// Moves a number written before its keyword to after it. For example, "Мира 3 подъезд" becomes
    /// "Мира подъезд 3": "Мира" is not a number, but "3" is, so the keyword is inserted before it.
    /// </summary>
    private string NormalizeNumberOrder(string text) => NumberBeforeField.Replace(text, match =>
    {
        var value = match.Groups["value"].Value;
        // If a number already follows the keyword, the words before it belong to something else.
        if (ReadNumber(text[(match.Index + match.Length)..].TrimStart()).Value is not null) return match.Value;
        if (Marker.IsMatch(value) || Alternative.IsMatch(value)) return match.Value;
        foreach (Match number in NumberToken.Matches(value))
            if (Number(value[number.Index..]) is not null) return value[..number.Index] + match.Groups["field"].Value + " " + value[number.Index..];
        return match.Value;
    });

    public Parts Parse(string text)
    {
        // Checked before the rewrite, because the rewrite puts the kind first and the original
        // order is needed later to format the street.
        var hasStreetKindFirst = StreetBeforeKind.IsMatch(text);
        text = StreetBeforeKind.Replace(text, "${kind} ${name}, дом ");
        text = BuildingComma.Replace(text, " ");
        var correction = Correction.Match(text);
        if (correction.Success)
        {
            var value = correction.Groups["value"].Value;
            var previous = Marker.Matches(text[..correction.Index]).LastOrDefault() ?? Match.Empty;
            // For "улица Мира, дом не 5, а 7" the value "7" lacks a keyword, so it becomes "улица
            // Мира, дом 7" from the text before the last keyword plus that keyword. A value that
            // is not adopted leaves the text unchanged.
            if (Marker.Match(value) is not { Success: true, Index: 0 } && previous.Success) value = text[..previous.Index] + previous.Groups["field"].Value + " " + value;
            if (Marker.IsMatch(value)) text = value;
        }
        text = NormalizeNumberOrder(text);
        var matches = Marker.Matches(text);
        bool hasStreet = false, hasHouse = false, hasApartment = false, hasEntrance = false;
        string? street = null, house = null, apartment = null, entrance = null;
        int houseCount = 0;
        // A copy that is blanked wherever a keyword and its consumed value were used; what
        // survives becomes Remainder.
        var chars = text.ToCharArray();
        for (var index = 0; index < matches.Count; index++)
        {
            var match = matches[index];
            var start = match.Index + match.Length;
            // A value runs up to the next keyword and is then cut at the first comma, semicolon,
            // "!" or "?".
            var end = index + 1 < matches.Count ? matches[index + 1].Index : text.Length;
            var value = text[start..end];
            var comma = value.IndexOfAny([',', ';', '!', '?']);
            if (comma >= 0) value = value[..comma];
            var field = match.Groups["field"].Value.ToLowerInvariant();
            var consumed = value.Length;
            if (field is "дом" or "д.")
            {
                houseCount++;
                hasHouse = true;
                (house, consumed) = ReadNumber(value);
            }
            else if (field is "подъезд" or "подьезд")
            {
                hasEntrance = true;
                (entrance, consumed) = ReadNumber(value);
            }
            else if (field.StartsWith("кв", StringComparison.Ordinal))
            {
                (apartment, consumed) = ReadNumber(value);
                var before = text[..match.Index].TrimEnd();
                // A numberless "квартира" that comes before any other field and does not follow a
                // separator is treated as an ordinary word. The continue leaves it unblanked in
                // the remainder.
                if (apartment is null && !hasStreet && !hasHouse && !hasApartment && before.Length > 0 && before[^1] is not (',' or '-' or '.' or ':' or ';' or '—')) continue;
                hasApartment = true;
                if (apartment is not null) apartment = _premiseKeys.Normalize(apartment);
            }
            else
            {
                hasStreet = true;
                // A street value ends at its first dot, which keeps a following sentence out of
                // the name.
                var dot = value.IndexOf('.');
                if (dot >= 0) value = value[..dot];
                consumed = value.Length;
                street = Street(value);
                // Kinds other than "улица" stay in the street. Input "Мира проспект" was rewritten
                // to kind-first, so it yields "Мира проспект" again.
                if (street is not null && field is not ("улица" or "улице" or "ул."))
                    street = hasStreetKindFirst ? street + " " + field : field + " " + street;
            }
            var following = value[Math.Min(consumed, value.Length)..].TrimStart();
            // "или" or "не" in the value makes the field ambiguous, so it is cleared and its whole
            // value consumed. A number field is spared only when a dot right after its read number
            // shows the alternative belongs to a later sentence.
            if (Alternative.IsMatch(value) && ((field is not ("дом" or "д." or "подъезд" or "подьезд") &&
                !field.StartsWith("кв", StringComparison.Ordinal)) || !following.StartsWith(".", StringComparison.Ordinal)))
            {
                if (field is "подъезд" or "подьезд") entrance = null;
                else if (hasApartment && field.StartsWith("кв", StringComparison.Ordinal)) apartment = null;
                else if (field is "дом" or "д.") house = null;
                else street = null;
                consumed = value.Length;
            }
            // When ReadNumber fails it reports the whole value as consumed, so an unreadable value
            // is blanked along with its keyword.
            for (var charIndex = match.Index; charIndex < match.Index + match.Length + consumed; charIndex++) chars[charIndex] = ' ';
        }
        return new Parts(hasStreet, street, hasHouse, house, hasApartment, apartment,
            Spaces.Replace(new string(chars), " ").Trim(' ', ',', '.', ';', '!', '?'), hasEntrance, entrance, houseCount > 1);
    }

    /// <summary>
    /// Turns "на Ленинском проспекте" into the stem "Ленинск", then into "Ленинский проспект";
    /// stems not ending in "ск" get "ый". The quote is the exact matched text.
    /// </summary>
    public bool TryInflectedAvenue(string text, out string street, out string quote)
    {
        street = ""; quote = "";
        var match = InflectedAvenue.Match(text);
        if (!match.Success) return false;
        var name = match.Groups["name"].Value;
        var stem = name.EndsWith("ом", StringComparison.OrdinalIgnoreCase) ? name[..^2] : name;
        var nominative = stem.EndsWith("ск", StringComparison.OrdinalIgnoreCase) ? stem + "ий" : stem + "ый";
        street = nominative + " проспект";
        quote = match.Value;
        return quote.Length > 0 && text.IndexOf(quote, StringComparison.Ordinal) >= 0;
    }

    public string? SingleApartmentNumber(string text)
    {
        // Needs the substring "квартир", so a bare "кв." gives null. Any text with two or more
        // digit runs is treated as not naming a single number.
        if (!Marker.IsMatch(text) || text.IndexOf("квартир", StringComparison.OrdinalIgnoreCase) < 0) return null;
        var numbers = ShortNumbers.Matches(text);
        return numbers.Count == 1 ? numbers[0].Value : null;
    }
    public string? Street(string value)
    {
        value = Spaces.Replace(value, " ").Trim(' ', ',', '.', ';', '!', '?');
        // Accepted only at 1 to 100 characters after trimming, with at least one letter and no
        // "или" or "не".
        return value.Length is > 0 and <= 100 && value.Any(char.IsLetter) && !Alternative.IsMatch(value) ? value : null;
    }

    public string? Number(string value)
    {
        value = BuildingComma.Replace(value, " ");
        value = value.Trim(' ', ',', '.', ';', '!', '?');
        var (number, consumed) = ReadNumber(value);
        // The whole trimmed string must be one number: "12, корпус 3." gives "12 корпус 3", but
        // "12 и 3" gives null.
        return consumed == value.Length ? number : null;
    }

    public bool TryLeadingNumber(string text, out string number, out int consumed)
    {
        number = ""; consumed = 0;
        var start = 0;
        while (start < text.Length && char.IsWhiteSpace(text[start])) start++;
        if (start >= text.Length) return false;
        var (value, length) = ReadNumber(text[start..]);
        // consumed counts from the first non-whitespace character, not from the start of text.
        if (value is null || length <= 0) return false;
        number = value;
        consumed = length;
        return true;
    }

    public bool MentionsNumber(string text, string value)
    {
        var expected = Number(value);
        if (expected is null) return false;
        text = BuildingComma.Replace(text, " ");
        var searchFrom = 0;
        foreach (Match candidate in NumberToken.Matches(text))
        {
            if (candidate.Index < searchFrom) continue;
            var (found, consumed) = ReadNumber(text[candidate.Index..]);
            if (found is null) continue;
            // Tokens inside a number already read are skipped, so in "12 корпус 3" the "3" is not
            // tested on its own.
            searchFrom = candidate.Index + consumed;
            if (SameHouse(found, expected)) return true;
        }
        return false;
    }

    public bool IsAddressOnly(string text, IEnumerable<string> knownValues)
    {
        text = BuildingComma.Replace(text, " ");
        // Longest values are removed first, so removing "12" cannot break up "12 корпус 3" before
        // it is matched.
        foreach (var value in knownValues.Distinct(StringComparer.OrdinalIgnoreCase).OrderByDescending(item => item.Length))
        {
            // With an empty value, IndexOf would keep returning the same index and
            // RemoveKnownValue would never end.
            if (value.Length == 0) throw new ArgumentException("Пустое адресное значение.", nameof(knownValues));
            text = RemoveKnownValue(text, value);
        }
        text = Marker.Replace(text, "");
        return text.All(item => char.IsWhiteSpace(item) || char.IsPunctuation(item));
    }

    /// <summary>
    /// Removes every non-overlapping case-insensitive occurrence, scanning left to right.
    /// </summary>
    private static string RemoveKnownValue(string text, string value)
    {
        var builder = new System.Text.StringBuilder();
        var index = 0;
        while (true)
        {
            var found = text.IndexOf(value, index, StringComparison.OrdinalIgnoreCase);
            if (found < 0) break;
            builder.Append(text, index, found - index);
            index = found + value.Length;
        }
        return builder.Append(text, index, text.Length - index).ToString();
    }

    public bool SameHouse(string spoken, string proposed)
    {
        // Expands building abbreviations (those starting with "с" become "строение", the rest
        // "корпус") and drops all whitespace, so "12 к3" and "12 корпус 3" both become
        // "12корпус3".
        string Identity(string value) => Spaces.Replace(
            BuildingKind.Replace(value.ToLowerInvariant(),
                match => match.Value.StartsWith("с", StringComparison.Ordinal) ? "строение" : "корпус"), "");
        // Only the proposed value has to be one well-formed number; the spoken value is compared
        // as written.
        var expected = Number(proposed);
        return expected is not null && Identity(spoken) == Identity(expected);
    }

    public string? BareStreet(string value)
    {
        // Any digit, or any word the lexicon reads as a number, means this is not a bare street
        // name.
        if (value.Any(char.IsDigit) || Words.Matches(value.Replace('ё', 'е')).Cast<Match>().Any(word =>
            RussianNumberLexicon.Find(word.Value.ToLowerInvariant(), SpokenNumberGrammar.AddressPrefix) is not null)) return null;
        return Street(value);
    }

    /// <summary>
    /// On failure Consumed is the full length, which callers rely on to blank or skip the whole
    /// value.
    /// </summary>
    private static (string? Value, int Consumed) ReadNumber(string value)
    {
        var digits = Digits.Match(value);
        if (digits.Success)
        {
            if (BuildingSuffix.IsMatch(value[digits.Length..].TrimStart())) return (null, value.Length);
            return (Spaces.Replace(digits.Groups["number"].Value.Trim(), " ").ToLowerInvariant(), digits.Length);
        }
        // In the word path a later word must have a strictly lower rank: hundreds and scale words
        // are 3, round tens 2, the rest 1. So "сто двадцать три" is read, but two round tens in a
        // row reject the whole value.
        var total = 0; var end = 0; var rank = 4;
        foreach (Match word in Words.Matches(value))
        {
            // Only whitespace may separate number words; anything else ends the number at the last
            // word read.
            if (word.Index != end && !string.IsNullOrWhiteSpace(value[end..word.Index])) break;
            var parsedWord = RussianNumberLexicon.Find(word.Value.ToLowerInvariant().Replace('ё', 'е'), SpokenNumberGrammar.AddressPrefix);
            if (parsedWord is null) break;
            var currentRank = parsedWord.Form == SpokenNumberForm.Scale || parsedWord.Value >= 100 ? 3 :
                parsedWord.Value >= 20 && parsedWord.Value % 10 == 0 ? 2 : 1;
            if (currentRank >= rank) return (null, value.Length);
            total += parsedWord.Value; rank = currentRank; end = word.Index + word.Length;
        }
        return total > 0 ? (total.ToString(System.Globalization.CultureInfo.InvariantCulture), end) : (null, value.Length);
    }

    /// <summary>
    /// Splits on "/" into at most two parts, each read by ParseSingle; three or more parts give
    /// null.
    /// </summary>
    public SpokenNumber? ParseNumber(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        var fraction = (text ?? "").Trim().Split('/');
        var main = ParseSingle(fraction[0]);
        if (main is null) return null;
        int? extra = null;
        if (fraction.Length == 2)
        {
            extra = ParseSingle(fraction[1]);
            if (extra is null) return null;
        }
        else if (fraction.Length > 2) return null;
        return new SpokenNumber(main.Value, extra, text ?? "");
    }

    private static int? ParseSingle(string text)
    {
        var words = text.Split([' ', '\t', '\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
        // rank records the slot just filled: 100 after hundreds, 10 after tens, 0 after a teen or
        // "десять", so nothing may follow those, and 1 after units. "двести сорок пять" gives 245.
        int total = 0, rank = 1000;
        var any = false;
        foreach (var word in words)
        {
            var parsedWord = RussianNumberLexicon.Find(word.Trim().TrimEnd(',', '.', ';', ':', '!', '?'), SpokenNumberGrammar.CompleteNumber);
            if (parsedWord is null) return null;
            if (parsedWord.Value >= 100)
            {
                if (rank <= 100) return null;
                rank = 100;
                total += parsedWord.Value; any = true;
            }
            else if (parsedWord.Value == 10 || parsedWord.Value >= 20)
            {
                if (rank <= 10) return null;
                rank = parsedWord.Value == 10 ? 0 : 10;
                total += parsedWord.Value; any = true;
            }
            else if (parsedWord.Value >= 11)
            {
                if (rank <= 10) return null;
                rank = 0;
                total += parsedWord.Value; any = true;
            }
            else
            {
                // Zero is allowed only as the sole word.
                if (rank <= 1 || (parsedWord.Value == 0 && (any || words.Length != 1))) return null;
                rank = 1;
                total += parsedWord.Value; any = true;
            }
        }
        return any ? total : null;
    }

    /// <summary>
    /// The result of Parse. A Has flag is true when its keyword was seen, even if the value is null
    /// because it was ambiguous or unreadable; Remainder is the text left after those spans were
    /// blanked.
    /// </summary>
    public sealed class Parts(bool hasStreet, string? street, bool hasHouse, string? house, bool hasApartment, string? apartment, string remainder, bool hasEntrance = false, string? entrance = null, bool hasMultipleHouses = false)
    {
        public bool HasStreet { get; } = hasStreet; public string? Street { get; } = street;
        public bool HasHouse { get; } = hasHouse; public string? House { get; } = house;
        public bool HasApartment { get; } = hasApartment; public string? Apartment { get; } = apartment;
        public string Remainder { get; } = remainder;
        public bool HasEntrance { get; } = hasEntrance; public string? Entrance { get; } = entrance;
        public bool HasMultipleHouses { get; } = hasMultipleHouses;
    }
}

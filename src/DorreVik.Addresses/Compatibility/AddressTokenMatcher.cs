/*
 * Compares two free-text addresses by street, house and region. For the street,
 * StreetSegmentTokens picks the first comma segment that has both a street-type token and a real
 * value. StreetCoreKeyOf turns that segment into a set of core tokens, and CompareStreets sorts
 * the two sets into Same, Abbreviation, Conflict or Unknown. Region checks read the first comma
 * segment after an optional country prefix. The house check is passed to the one instance field,
 * and every other piece of state is a static read-only token table or regex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.Compatibility;

/// <summary>Token-aware address matching used to avoid substring false positives.</summary>
public sealed class AddressTokenMatcher
{
    /// <summary>
    /// A comma segment counts as a street only if it contains one of these tokens, and
    /// StreetCoreKeyOf drops them from the core key.
    /// </summary>
    internal static readonly HashSet<string> StreetTypeTokens =
    [
        "проезд", "пр-д", "пр-кт", "проспект", "улица", "ул", "переулок", "пер", "шоссе", "ш",
        "бульвар", "б-р", "набережная", "наб", "тупик", "туп", "аллея", "линия", "тракт",
        "микрорайон", "мкр", "квартал", "кв-л", "площадь", "пл", "проулок",
        // дачные/некоммерческие товарищества указываются перед названием («снт штурвал-2»)
        "снт",
        // "ТЕР.СНТ/ТЕР.РАЗ" — территория товарищества/разъезда: сокращение несёт тип,
        // а не предшествующее имя
        "тер",
    ];

    /// <summary>
    /// In StreetSegmentTokens a marker followed by a token that starts with a digit ends the
    /// street. With tokens "ул", "ленина", "д", "5" the street keeps only "ул" and "ленина".
    /// </summary>
    internal static readonly HashSet<string> HouseMarkerTokens =
        ["д", "дом", "к", "корп", "корпус", "стр", "строение", "вл", "влд", "зд"];

    // «имени Ю.А.Гагарина»: «им» до инициалов — не сокращение, а часть имени.
    private static readonly HashSet<string> NameMarkerTokens =
        ["имени", "им"];

    /// <summary>
    /// These words are skipped when picking the region name, so "г москва" yields "москва".
    /// </summary>
    private static readonly HashSet<string> RegionNoiseTokens =
    [
        "область", "обл", "край", "республика", "респ", "автономный", "округ", "ао",
        "г", "город", "федерального", "значения",
    ];

    /// <summary>
    /// Checked against the first comma segment after NormalizeSegment, so "Российская Федерация."
    /// matches "российская федерация" and is skipped.
    /// </summary>
    internal static readonly HashSet<string> CountryPrefixes =
        ["российская федерация", "рф", "россия"];

    /// <summary>
    /// Unlike RegionNoiseTokens, this set has "автономная" and has no city words. ExplicitRegionKey
    /// needs one of these tokens or a federal city name.
    /// </summary>
    private static readonly HashSet<string> SubjectMarkerTokens =
    [
        "область", "обл", "край", "республика", "респ", "автономный", "автономная", "округ", "ао",
    ];

    internal static readonly HashSet<string> FederalCities = ["москва", "санкт-петербург", "севастополь"];
    /// <summary>
    /// Matches runs of lowercase а–я and digits joined by single hyphens, so "пр-кт" and
    /// "штурвал-2" each stay one token. Uppercase letters, Latin letters and ё are not matched.
    /// </summary>
    internal static readonly Regex TokenRegex = new(@"[а-я0-9]+(?:-[а-я0-9]+)*", RegexOptions.CultureInvariant);

    /// <summary>
    /// Group 1 holds the bare number, so "1-я" and "2й" reduce to "1" and "2". "1-я линия" and "1
    /// линия" then share the same core.
    /// </summary>
    internal static readonly Regex OrdinalRegex = new(@"^(\d+)-?(?:й|я|е|го|ый|ой|ая|ое)$", RegexOptions.CultureInvariant);

    /// <summary>
    /// Matches a slash followed either directly by a street type or by one to four words and then a
    /// street type, as in "Строительная/ Уральская ул". IgnoreCase lets it run on raw text.
    /// </summary>
    private static readonly Regex CornerSlashStreetRegex = new(
        @"/\s*(?:(?:ул|улица|пер|переулок|пр-кт|пр-д|проспект|проезд|б-р|бульвар|наб|набережная|ш|шоссе|туп|тупик|пл|площадь|аллея|линия|тракт|мкр|кв-л)\b|(?:[а-яё0-9][а-яё0-9-]*\s+){1,4}(?:ул|улица|пер|переулок|пр-кт|пр-д|проспект|проезд|б-р|бульвар|наб|набережная|ш|шоссе|туп|тупик|пл|площадь|аллея|линия|тракт)\b)",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    /// <summary>
    /// The only instance state; it supplies the house comparison used by IsSameStreetAndHouse.
    /// </summary>
    private readonly PremiseCandidateRules _premiseCandidates = new();

    /// <summary>Проверяет обязательные признаки адреса с учетом сокращений и области.</summary>
    /// <param name="expectedAddress">Ожидаемый адрес.</param>
    /// <param name="candidateAddress">Кандидат для сравнения.</param>
    /// <returns>True, если улица, дом и область не противоречат друг другу.</returns>
    public bool IsSameStreetAndHouse(string expectedAddress, string candidateAddress) =>
        _premiseCandidates.IsSameHouse(expectedAddress, candidateAddress)
            && SameStreetCore(expectedAddress, candidateAddress);

    /// <summary>Сравнивает улицы только по ordinal-ядру и названию.</summary>
    /// <param name="a">Первый адрес.</param>
    /// <param name="b">Второй адрес.</param>
    /// <returns>True, если ядра улиц совместимы.</returns>
    public bool SameStreetCore(string a, string b) =>
        CompareStreets(a, b) == StreetTokenComparison.Same;

    /// <summary>Распознаёт сокращённую запись названия улицы.</summary>
    public bool IsStreetAbbreviation(string a, string b) =>
        CompareStreets(a, b) == StreetTokenComparison.Abbreviation;

    /// <summary>
    /// Example: core {"гагарина"} against {"юрия", "гагарина"} is a proper subset with one word. It
    /// yields Abbreviation only if the short text has an initial right before "гагарина" (tokens
    /// "ул", "ю", "гагарина") or the long text has "им"/"имени" right before it. Otherwise it
    /// yields Conflict.
    /// </summary>
    public StreetTokenComparison CompareStreets(string a, string b)
    {
        var ka = StreetCoreKey(a);
        var kb = StreetCoreKey(b);
        // An empty key means no street segment qualified on that side, so nothing can be said
        // either way.
        if (ka.Count == 0 || kb.Count == 0)
        {
            return StreetTokenComparison.Unknown;
        }

        // Set equality ignores word order and repeated tokens.
        if (ka.SetEquals(kb))
        {
            return StreetTokenComparison.Same;
        }

        // «Строительная/ Уральская ул» — угловой слэш=«угол»: ядро после слэша —
        // кросс-улица, а не другой вариант написания.
        if (IsCornerSlashAddress(a) || IsCornerSlashAddress(b))
        {
            return StreetTokenComparison.Unknown;
        }

        // Одно ядро — строгое подмножество другого: допустимо только однословное
        // короткое ядро без лишних номеров в длинном.
        HashSet<string> shorter, longer; string shorterText, longerText;
        // Partial overlap, where neither set contains the other, falls through to Conflict.
        if (ka.IsProperSubsetOf(kb))
        {
            (shorter, shorterText, longer, longerText) = (ka, a, kb, b);
        }
        else if (kb.IsProperSubsetOf(ka))
        {
            (shorter, shorterText, longer, longerText) = (kb, b, ka, a);
        }
        else
        {
            return StreetTokenComparison.Conflict;
        }

        // {"ленина"} against {"ленина", "2"} is a Conflict, because an extra numeric token marks a
        // different street, not a longer spelling.
        if (shorter.Count != 1 || longer.Except(shorter).Any(token => char.IsDigit(token[0])))
        {
            return StreetTokenComparison.Conflict;
        }

        var word = shorter.First();
        // Инициал перед словом в короткой записи или «имени/им» перед ним в длинной.
        if (!HasInitialBefore(shorterText, word) && !FollowsNameMarker(longerText, word))
        {
            return StreetTokenComparison.Conflict;
        }
        return StreetTokenComparison.Abbreviation;
    }

    /// <summary>
    /// Scans the chosen street segment for the word directly after a one-character token that is
    /// not a digit.
    /// </summary>
    private static bool HasInitialBefore(string address, string word)
    {
        var tokens = StreetSegmentTokens(address);
        for (var i = 1; i < tokens.Count; i++)
        {
            if (tokens[i] == word && tokens[i - 1].Length == 1 && !char.IsDigit(tokens[i - 1][0]))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Scans the chosen street segment for the word directly after "им" or "имени".
    /// </summary>
    private static bool FollowsNameMarker(string address, string word)
    {
        var tokens = StreetSegmentTokens(address);
        for (var i = 1; i < tokens.Count; i++)
        {
            if (tokens[i] == word && NameMarkerTokens.Contains(tokens[i - 1]))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>Обнаруживает противоречивый или полностью неразрешимый разбор сторон.</summary>
    public bool StreetsConflict(string a, string b) =>
        CompareStreets(a, b) is StreetTokenComparison.Conflict or StreetTokenComparison.Unknown;

    /// <summary>Проверяет явный регион в двух адресах.</summary>
    public bool RegionsMatch(string a, string b)
    {
        // A missing region on either side gives false, so two addresses without regions never
        // match.
        var left = RegionKey(a);
        var right = RegionKey(b);
        return left is not null && right is not null && string.Equals(left, right, StringComparison.Ordinal);
    }

    /// <summary>Обнаруживает противоречие только при явном регионе с субъектной меткой и на обеих сторонах.</summary>
    public bool RegionsContradict(string a, string b)
    {
        // Needs an explicit region on both sides; a side with only a bare city name cannot
        // contradict.
        var left = ExplicitRegionKey(a);
        var right = ExplicitRegionKey(b);
        return left is not null && right is not null &&
               !string.Equals(left, right, StringComparison.Ordinal);
    }

    private static string? ExplicitRegionKey(string? address)
    {
        if (TextChecks.IsBlank(address))
        {
            return null;
        }

        var segments = address!.Split(',');
        // For an address that is only a country, start is 1 and there is one segment, so null is
        // returned.
        var start = CountryPrefixes.Contains(NormalizeSegment(segments[0])) ? 1 : 0;
        if (start >= segments.Length)
        {
            return null;
        }

        // The segment goes through lowercasing and ё→е only, not FoldKnownText, and is split on
        // spaces and dots.
        var tokens = segments[start].ToLowerInvariant().Replace('ё', 'е')
            .Split([' ', '.'], StringSplitOptions.RemoveEmptyEntries).ToList();
        var name = tokens.FirstOrDefault(t => !RegionNoiseTokens.Contains(t));
        if (name is null)
        {
            return null;
        }

        // Федеральный город (москва/санкт-петербург/севастополь) является валидным основанием
        // и без явной субъектной метки ("г москва").
        if (!tokens.Any(SubjectMarkerTokens.Contains) && !FederalCities.Contains(name))
        {
            // "Свердловская обл" gives "свердловская" and "г Москва" gives "москва", but "г
            // Екатеринбург" gives null because it has neither a marker nor a federal city.
            return null;
        }

        return name;
    }

    /// <summary>
    /// Same segment choice as ExplicitRegionKey but with no marker rule, so "г Екатеринбург" yields
    /// "екатеринбург".
    /// </summary>
    private static string? RegionKey(string? address)
    {
        if (TextChecks.IsBlank(address))
        {
            return null;
        }

        var segments = address!.Split(',');
        var start = CountryPrefixes.Contains(NormalizeSegment(segments[0])) ? 1 : 0;
        if (start >= segments.Length)
        {
            return null;
        }

        // Регион — первое слово сегмента, не являющееся словом обозначения.
        var nameTokens = segments[start].ToLowerInvariant().Replace('ё', 'е').Split([' ', '.'], StringSplitOptions.RemoveEmptyEntries)
            .Where(t => !RegionNoiseTokens.Contains(t)).ToList();
        if (nameTokens.Count == 0)
        {
            return null;
        }

        return nameTokens[0];
    }

    /// <summary>
    /// Lowercases and joins the space- and dot-separated parts with single spaces, for comparison
    /// with CountryPrefixes.
    /// </summary>
    private static string NormalizeSegment(string value) => string.Join(" ",
        value.ToLowerInvariant().Split([' ', '.'], StringSplitOptions.RemoveEmptyEntries));

    private static bool IsCornerSlashAddress(string? address)
    {
        return !TextChecks.IsBlank(address) && CornerSlashStreetRegex.IsMatch(address!);
    }

    /// <summary>Возвращает ядро улицы: значимые токены без типа и маркеров имени.</summary>
    public HashSet<string> StreetCoreKey(string? address) => StreetCoreKeyOf(address);

    /// <summary>
    /// The key uses ordinal comparison. Ordinal tokens shrink to their number, and single letters
    /// are left out while single digits are kept.
    /// </summary>
    internal static HashSet<string> StreetCoreKeyOf(string? address)
    {
        var tokens = StreetSegmentTokens(address);
        var key = new HashSet<string>(StringComparer.Ordinal);
        if (tokens.Count == 0)
        {
            return key;
        }

        foreach (var token in tokens)
        {
            if (StreetTypeTokens.Contains(token) || NameMarkerTokens.Contains(token))
            {
                continue;
            }

            var ordinalMatch = OrdinalRegex.Match(token);
            if (ordinalMatch.Success)
            {
                // Only the digits go in, so "3-й" and "3" give the same key entry.
                key.Add(ordinalMatch.Groups[1].Value);
            }
            else if (token.Length != 1 || char.IsDigit(token[0]))
            {
                // Однобуквенные инициалы в ядро не входят.
                key.Add(token);
            }
        }

        return key;
    }

    /// <summary>
    /// Returns the tokens of the first qualifying comma segment, or an empty list if none
    /// qualifies.
    /// </summary>
    internal static List<string> StreetSegmentTokens(string? address)
    {
        var result = new List<string>();
        if (TextChecks.IsBlank(address))
        {
            return result;
        }

        foreach (var segment in address!.Split(','))
        {
            // A segment that folds to empty text is skipped.
            var folded = AddressTextFolding.FoldKnownText(segment);
            if (folded.Length == 0)
            {
                continue;
            }

            var tokens = TokenRegex.Matches(folded).Cast<Match>().Select(m => m.Value).ToList();
            // Сегмент без типа улицы улицей не считается.
            if (!tokens.Any(StreetTypeTokens.Contains))
            {
                continue;
            }

            // «вн тер» — внутригородская территория, а не улица.
            if (tokens.Count >= 2 && tokens[0] == "вн" && tokens[1] == "тер")
            {
                continue;
            }

            // Токены после маркера дома — «корп 1», «стр 1» — относятся к дому, а не к улице.
            var meaningful = new List<string>();
            var hasStreetType = false;
            var hasStreetValue = false;
            for (var index = 0; index < tokens.Count; index++)
            {
                var token = tokens[index];

                if (StreetTypeTokens.Contains(token))
                {
                    hasStreetType = true;
                    meaningful.Add(token);
                    continue;
                }

                // A house marker not followed by a digit-led token stays in the street, as in "к"
                // before a name.
                if (HouseMarkerTokens.Contains(token) && index + 1 < tokens.Count && IsNumberToken(tokens[index + 1]))
                {
                    break;
                }

                // Initials and "им"/"имени" alone do not make the segment a street value, but a
                // digit-led token or any longer word does.
                if (!NameMarkerTokens.Contains(token) && (char.IsDigit(token[0]) || token.Length > 1))
                {
                    hasStreetValue = true;
                }

                meaningful.Add(token);
            }

            // A segment with a type but no value, such as "ул" alone, is passed over in favour of
            // later segments.
            if (hasStreetType && hasStreetValue)
            {
                return meaningful;
            }
        }

        return result;
    }

    /// <summary>
    /// True for digit-led tokens such as "5а", which counts as a house number.
    /// </summary>
    private static bool IsNumberToken(string token) =>
        token.Length > 0 && char.IsDigit(token[0]);

}

/*
 * Parses and compares free-form Russian address strings with regular expressions.
 * AddressLabelMatcher takes a house number from a label, either after a д/дом marker or as the
 * trailing number once a city segment and a trailing bracket block are removed. It reduces the
 * rest of the label to a sorted set of street words. Matches accepts two labels when their house
 * numbers agree and every street word of the left label appears among the right label's words.
 * ParseCatalogQuery instead peels building, house and place markers off one address to build an
 * AddressCatalogQuery, and AddressPatternRules tests an address against pattern lists by substring
 * and house range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DorreVik.Addresses.Compatibility;

/// <summary>Нормализованный номер дома, выделенный из сырой адресной строки.</summary>
public sealed class ExtractedHouseNumber
{
    /// <summary>
    /// Raw is the fragment as found, which StreetWords cuts out of the label, while Number is the
    /// compact form produced by HouseNumber.
    /// </summary>
    internal ExtractedHouseNumber(string number, string raw)
    { Number = number; Raw = raw; }
    /// <summary>Нормализованный номер без пробелов.</summary>
    public string Number { get; }
    /// <summary>Исходный найденный фрагмент.</summary>
    public string Raw { get; }
}

/// <summary>Описание запроса к каталогу адресов.</summary>
public sealed class AddressCatalogQuery
{
    /// <summary>
    /// The prefixes are copied into a new list, so later changes to the caller's sequence do not
    /// reach LocalityPrefixes; Raw keeps the address exactly as passed to ParseCatalogQuery.
    /// </summary>
    internal AddressCatalogQuery(string type, string? keyword, string? microdistrict, IEnumerable<string> prefixes, string? house, string? building, string raw)
    { Type = type; Keyword = keyword; Microdistrict = microdistrict; LocalityPrefixes = new List<string>(prefixes).AsReadOnly(); House = house; Building = building; Raw = raw; }
    /// <summary>Вид запроса: <c>street</c> или <c>mkr</c>.</summary>
    public string Type { get; }
    /// <summary>Ключевое слово улицы.</summary>
    public string? Keyword { get; }
    /// <summary>Название микрорайона.</summary>
    public string? Microdistrict { get; }
    /// <summary>Допустимые префиксы населённого пункта.</summary>
    public IReadOnlyList<string> LocalityPrefixes { get; }
    /// <summary>Дом из запроса.</summary>
    public string? House { get; }
    /// <summary>Корпус из запроса.</summary>
    public string? Building { get; }
    /// <summary>Исходная адресная строка.</summary>
    public string Raw { get; }
}

/// <summary>
/// Every field is static, so an instance holds no state of its own. SameHouseNumber treats 'к' and
/// '/' as the same separator, so catalog '12к3' equals title '12/3'; an empty title number never
/// matches, and a null catalog number throws.
/// </summary>
public sealed class AddressLabelMatcher
{
    /// <summary>
    /// Digits come first, then an optional letter other than к or k, so '12к3' reads as house 12
    /// with building 3 rather than house '12к'. An optional '/number' part may follow, then an
    /// optional building written as корпус or корп with a number or single letter, or as к with a
    /// number.
    /// </summary>
    private const string HousePattern = @"[0-9]+(?:(?![кk])[а-я])?(?:\s*/\s*[0-9]+[а-я]?)?(?:\s*,?\s*(?:(?:корпус|корп)\.?\s*(?:[0-9]+[а-я]?|[а-я](?![а-я]))|к\.?\s*[0-9]+[а-я]?))?";
    /// <summary>
    /// The locality regexes below stop before the first of these words that is preceded by a space
    /// and followed by a space or dot, so in 'г Томск ул Ленина' only 'г Томск' is removed.
    /// </summary>
    private const string StreetMarkers = "ул|улица|пер|переулок|проезд|пр|пр-т|прт|проспект|б-р|бульвар|ш|шоссе|мкр|микрорайон|пл|площадь|наб|набережная|туп|тупик";
    /// <summary>
    /// The final lookahead rejects a match when a корпус/корп word follows that HousePattern could
    /// not absorb, as in 'д 5 корпус бв'; ReadRaw then falls through to the trailing-number search.
    /// </summary>
    private static readonly Regex HouseMarker = LabelText.Pattern(@"(?:^|[\s,.])(?:д|дом)\.?\s*(" + HousePattern + @")(?!\s*,?\s*(?:корпус|корп)\.?\s*[а-я0-9])", true);
    private static readonly Regex TrailingNumber = LabelText.Pattern(@"(" + HousePattern + @")\s*$", true);
    private static readonly Regex BuildingSuffix = LabelText.Pattern(@",?\s*(?:(?:корпус|корп)\.?\s*([0-9]+[а-я]?|[а-я])|к\.?\s*([0-9]+[а-я]?))\s*$", true);
    /// <summary>
    /// A bracketed block at the very end of the text is dropped by TailText, so a number inside it
    /// is not taken as the house.
    /// </summary>
    private static readonly Regex BlockList = LabelText.Pattern(@"\s*\([^)]*\)\s*$", true);
    /// <summary>
    /// This matches a locality segment at the start or after ',' or ';', running up to the next
    /// street word, separator or end. StreetWords removes it unless cityOnly selects CitySegment,
    /// which covers only г/город.
    /// </summary>
    private static readonly Regex LocalitySegment = LabelText.Pattern(@"(?:^|[,;])\s*(?:г|город|п|пос|поселок|пгт|село|деревня)\.?\s+[^,;]*?(?=\s(?:" + StreetMarkers + @")[\s.]|[,;]|$)", true);
    private static readonly Regex CitySegment = LabelText.Pattern(@"(?:^|[,;])\s*(?:г|город)\.?\s+[^,;]*?(?=\s(?:" + StreetMarkers + @")[\s.]|[,;]|$)", true);
    /// <summary>
    /// After Normalize, 'г-к' would split into the noise tokens 'г' and 'к' and vanish. Expanded to
    /// 'городок', it survives as a street word, and the locality patterns do not match it.
    /// </summary>
    private static readonly Regex PlaceAbbreviation = LabelText.Pattern(@"(?<![а-яё])г-к(?![а-яё])\.?", true);
    /// <summary>
    /// This pattern is case-sensitive, so Normalize lowers the text first. 'ё' lies outside а-я and
    /// would become a space, so it is replaced with 'е' beforehand.
    /// </summary>
    private static readonly Regex Symbols = new(@"[^0-9a-zа-я/]+", RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));
    private static readonly Regex Spaces = LabelText.Pattern(@"\s+", true);
    #region State
    /// <summary>Нормализует текст адресной разметки: нижний регистр, ё/е, дефисы, слэши.</summary>
    public string Normalize(string text)
    { return LabelText.Trim(Spaces.Replace(Symbols.Replace(LabelText.Lower(text ?? "").Replace("ё", "е"), " "), " ")); }
    /// <summary>Остаток после удаления города и круглых скобок (для поиска дома и улицы).</summary>
    public string TailText(string text) { return LabelText.Trim(CitySegment.Replace(BlockList.Replace(LabelText.Trim(text ?? ""), ""), "")); }
    #endregion
    #region Position
    /// <summary>Номер и сырой фрагмент дома после позиционного разбора свободного адреса.</summary>
    public ExtractedHouseNumber HouseParts(string text) { var raw = ReadRaw(text, false); return new ExtractedHouseNumber(HouseNumber(text)!, string.IsNullOrEmpty(raw) ? null! : LabelText.Trim(raw ?? "")); }
    /// <summary>Номер дома в нормализованном виде или <see langword="null" />.</summary>
    public string? HouseNumber(string text) { var raw = ReadRaw(text, true); if (raw == null) return null; var normalized = Normalize(raw); var suffix = BuildingSuffix.Match(normalized); var building = suffix.Success ? suffix.Groups[1].Success ? suffix.Groups[1].Value : suffix.Groups[2].Value : null; if (suffix.Success) normalized = normalized.Substring(0, suffix.Index); var number = Spaces.Replace(normalized, "").Trim('.'); return number.Length == 0 ? null : number + (string.IsNullOrEmpty(building) ? "" : "к" + building); }
    /// <summary>
    /// A д/дом marker in the original text wins; otherwise the trailing number of TailText is used,
    /// normalized only when normalizeTail is set, so HouseParts keeps the original spelling as Raw.
    /// HouseNumber then normalizes the fragment, splits off a building and rejoins it with 'к': 'ул
    /// мира, д. 12 к 3' gives raw '12 к 3' and number '12к3'.
    /// </summary>
    private string? ReadRaw(string? text, bool normalizeTail)
    { var marked = HouseMarker.Match(text ?? ""); if (marked.Success) return marked.Groups[1].Value; var tail = TailText(text!); var trailing = TrailingNumber.Match(normalizeTail ? Normalize(tail) : tail); return !trailing.Success ? null : trailing.Groups[1].Value; }
    #endregion
    #region Words
    /// <summary>Возвращает все значимые алфавитно-цифровые токены улицы в порядковой сортировке.</summary>
    public IReadOnlyList<string> StreetWords(string text, string houseRaw, bool title, bool cityOnly)
    {
        var street = PlaceAbbreviation.Replace(text ?? "", "городок ");
        // With cityOnly set, only г/город segments are removed; otherwise settlement and village
        // segments go too, so their names never become street words.
        street = (cityOnly ? CitySegment : LocalitySegment).Replace(street, " ");
        // The house fragment is removed twice, once together with its д/дом marker and once at the
        // end of the text. Regex.Escape makes characters such as '.' match literally, and a null
        // or empty houseRaw leaves the text unchanged.
        if (!string.IsNullOrEmpty(houseRaw)) { street = LabelText.Pattern(@"(?:^|[\s,.])(?:д|дом)\.?\s*" + Regex.Escape(houseRaw), true).Replace(street, " "); street = LabelText.Pattern(Regex.Escape(houseRaw) + @"\s*$", true).Replace(street, " "); }
        var tokens = Normalize(street).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries); var words = new HashSet<string>(StringComparer.Ordinal);
        // Noise words are dropped; all-digit tokens and tokens longer than two characters are
        // kept. A short token that starts with a digit, such as '5а', is always kept for a catalog
        // label, but for a title only next to a microdistrict marker. That check reads the
        // unfiltered tokens, so the noise word 'мкр' still counts: 'мкр 5а' keeps '5а'.
        for (var index = 0; index < tokens.Length; index++) { var word = tokens[index]; if (Noise.Contains(word)) continue; if (word.All(char.IsDigit) || word.Length > 2) { words.Add(word); continue; } if (char.IsDigit(word[0]) && (!title || index > 0 && MicrodistrictMarkers.Contains(tokens[index - 1]) || index + 1 < tokens.Length && MicrodistrictMarkers.Contains(tokens[index + 1]))) words.Add(word); }
        // Ordinal sorting of the set gives a result independent of word order and culture.
        return words.OrderBy(word => word, StringComparer.Ordinal).ToList().AsReadOnly(); }
    #endregion
    #region Compare
    /// <summary>Сравнивает каталогный номер дома с заголовком, учитывая, что корпуса записываются через '/' и 'к'.</summary>
    public bool SameHouseNumber(string catalogNumber, string titleNumber) { if (string.IsNullOrEmpty(titleNumber)) return false; if (catalogNumber == null) throw new ArgumentNullException("catalogNumber"); return catalogNumber.Replace("к", "/") == (titleNumber ?? "").Replace("к", "/"); }
    /// <summary>Слово обозначает какой-либо населённый пункт, кроме города.</summary>
    public bool IsSettlementStreetPrefix(string prefix) { return prefix != null && SettlementPrefixes.Contains(prefix); }
    /// <summary>Каталожная метка (слева) и заголовок (справа) называют один дом на одной улице.</summary>
    public bool Matches(string left, string right)
    { var catalog = HouseParts(left); var title = HouseParts(right); if (catalog.Number == null || !SameHouseNumber(catalog.Number, title.Number)) return false; var words = StreetWords(left, catalog.Raw, false, false); var titleWords = StreetWords(right, title.Raw, true, false); return words.Count > 0 && words.All(titleWords.Contains); }
    #endregion
    #region Parse
    /// <summary>Разбирает адресную строку в запрос к каталогу.</summary>
    public AddressCatalogQuery ParseCatalogQuery(string address)
    {
        // An empty address matches no marker pattern and so ends as a street query.
        if (address == null) throw new ArgumentNullException("address");
        // Only a leading 'г. Name, ' is removed; without the comma the city stays in the text.
        var text = QueryCityPrefix.Replace(LabelText.Trim(address), "");
        string? building = null;
        // The building is cut before the house because cutting at 'д.' removes everything after
        // it, building included. The marker must have a dot and follow a space or comma, so 'к.',
        // 'кор.' and 'корп.' qualify.
        var match = QueryBuilding.Match(text);
        if (match.Success) { building = match.Groups[1].Value.TrimEnd('.', ','); text = text.Substring(0, match.Index).TrimEnd(' ', ',', '.'); }
        string? house = null;
        // The first 'д.' in the text starts the house, and the next non-space token, stripped of
        // trailing dots and commas, becomes the house.
        match = QueryHouse.Match(text);
        if (match.Success) { house = match.Groups[1].Value.TrimEnd('.', ','); text = text.Substring(0, match.Index).TrimEnd(' ', ',', '.'); }
        var head = LabelText.Trim(text).TrimEnd(',', '.');
        // 'Name мкр' yields a microdistrict query named by the first token, with prefix 'мкр'
        // only.
        match = QueryMicrodistrictAfterName.Match(head);
        if (match.Success) return new AddressCatalogQuery("mkr", null, match.Groups[1].Value, new[] { "мкр" }, house, building, address);
        // 'мкр. Name' or 'п. Name' must be exactly a marker, a dot and one token; мкр or
        // микрорайон maps to prefix мкр, while п or пос maps to the pair п and пос.
        match = QueryPlaceBeforeName.Match(head);
        if (match.Success)
        { var markerName = match.Groups[1].Value.ToLowerInvariant(); return new AddressCatalogQuery("mkr", null, match.Groups[2].Value, markerName == "мкр" || markerName == "микрорайон" ? new[] { "мкр" } : new[] { "п", "пос" }, house, building, address); }
        // For example, 'г. Томск, ул. Ленина, д. 5, корп. 2' loses its city, building '2' and
        // house '5', leaving 'ул. Ленина', which becomes keyword 'Ленина'. After a hyphen only the
        // last piece is kept, and only the text before the first comma remains.
        var keyword = QueryShortStreetPrefix.Replace(head, "");
        if (keyword.IndexOf('-') >= 0) keyword = keyword.Split('-').Last();
        keyword = LabelText.Trim(keyword.Split(',')[0]);
        return new AddressCatalogQuery("street", keyword, null, Array.Empty<string>(), house, building, address);
    }
    #endregion

    #region Constants
    /// <summary>
    /// These are street-type, locality and house words that StreetWords never keeps, compared
    /// ordinally against normalized tokens.
    /// </summary>
    private static readonly HashSet<string> Noise = new(new[] { "ул", "улица", "пер", "переулок", "пр", "прт", "проспект", "пл", "площадь", "б-р", "бульвар", "проезд", "ш", "шоссе", "мкр", "микрорайон", "г", "город", "п", "посёлок", "поселок", "д", "дом", "корп", "корпус", "к" }, StringComparer.Ordinal);
    /// <summary>
    /// A short digit-led token counts as a street word in a title only beside one of these words.
    /// </summary>
    private static readonly HashSet<string> MicrodistrictMarkers = new(new[] { "мкр", "мкрн", "микрорайон", "квартал" }, StringComparer.Ordinal);
    private static readonly HashSet<string> SettlementPrefixes = new(new[] { "п", "пос", "поселок", "посёлок", "пгт" }, StringComparer.Ordinal);
    private static readonly Regex QueryCityPrefix; 
    private static readonly Regex QueryBuilding;
    private static readonly Regex QueryHouse;
    private static readonly Regex QueryMicrodistrictAfterName;
    private static readonly Regex QueryPlaceBeforeName;
    private static readonly Regex QueryShortStreetPrefix;
    /// <summary>
    /// The query regexes are built here; the other static fields are set by their initializers,
    /// which run before this body.
    /// </summary>
    static AddressLabelMatcher()
    {
        // This matches 'г.' or 'Г.' at the very start, the city name up to the first comma, and
        // the comma with any following spaces.
        QueryCityPrefix = LabelText.Pattern(@"^[гГ]\.\s*[^,]+,\s*", false);
        QueryBuilding = LabelText.Pattern(@"(?<=[\s,])(?:корп?|к)\.\s*(\S+)", true);
        QueryHouse = LabelText.Pattern(@"д\.\s*(\S+)", true);
        QueryMicrodistrictAfterName = LabelText.Pattern(@"^(\S+)\s+(?:мкр|микрорайон)\.?", true);
        QueryPlaceBeforeName = LabelText.Pattern(@"^(мкр|микрорайон|пос|п)\.\s*(\S+)$", true);
        // Up to three letters followed by a dot at the start, such as 'ул.' or 'пр.', are dropped
        // as the street type; longer or undotted prefixes stay.
        QueryShortStreetPrefix = LabelText.Pattern(@"^[А-ЯЁа-яёA-Za-z]{1,3}\.\s*", false);
    }
    #endregion
}

/// <summary>Проверяет адрес на соответствие правилам шаблонов интегратора: номера домов, диапазоны и ключевые слова.</summary>
public sealed class AddressPatternRules
{
    /// <summary>
    /// Both patterns are case-sensitive and run on text already lowered by Normalize; HouseNumber
    /// takes the first 'д' followed by digits.
    /// </summary>
    private static readonly Regex HouseRange = new(@"д\.?\s*(\d+)\s*-\s*(\d+)");
    private static readonly Regex HouseNumber = new(@"д\.?\s*(\d+)");
    /// <summary>Истинно, если адрес подпадает под хотя бы один элемент списка (вхождение, обратное вхождение или попадание в диапазон дома).</summary>
    public bool MatchesAny(string address, IEnumerable<string> patterns)
    { if (TextChecks.IsBlank(address)) return false; var normalized = Normalize(address); return patterns.Any(pattern => { var normalizedPattern = Normalize(pattern); return normalized.Contains(normalizedPattern) || normalizedPattern.Contains(normalized) || MatchesRange(normalized, normalizedPattern); }); }

    #region Helpers
    /// <summary>
    /// MatchesAny passes both the address and each pattern through this method, then accepts
    /// containment in either direction or a house range. Replacements act on plain substrings, not
    /// whole words: 'Улица Мира дом 7' becomes 'ул. мира д. 7'.
    /// </summary>
    private static string Normalize(string address) { return address.ToLowerInvariant().Replace("улица", "ул.").Replace("ул ", "ул.").Replace("дом", "д.").Replace("д ", "д.").Replace("корпус", "к.").Replace("корп.", "к.").Replace("квартира", "кв.").Replace("кв ", "кв.").Trim(); }
    /// <summary>
    /// Pattern 'д.1-10' accepts an address whose first 'д' number lies in 1..10 inclusive. A
    /// pattern without a range, an address without a number, or a number too large for int gives
    /// false.
    /// </summary>
    private static bool MatchesRange(string address, string pattern)
    { var range = HouseRange.Match(pattern); if (!range.Success) return false; var house = HouseNumber.Match(address); return house.Success && int.TryParse(range.Groups[1].Value, out int min) && int.TryParse(range.Groups[2].Value, out int max) && int.TryParse(house.Groups[1].Value, out int number) && number >= min && number <= max; }
    #endregion
}

/// <summary>Адресные части запроса (топонимы и доля владения), передаваемые источнику АС ПЗК.</summary>
public sealed record AddressQueryComponents(string? RegionName, string? RegionType, string? HouseNumber, string? LandPlotNumber, string? BuildingPartType, string? BuildingPart, string? City, string? Settlement, string? Area, string? Street);

/// <summary>Упрощённый structured-запрос, используемый как safe fallback'ы.</summary>
public sealed record StructuredAddressQuery(string Region, string? City, string? Settlement, string? Street, string House, string? Apartment);

/// <summary>Оставшаяся после разбора часть structured-запроса.</summary>
public sealed class AddressQuerySuffix
{
    public AddressQuerySuffix(string marker, string text)
    { Marker = marker; Text = text; }
    public string Marker { get; }
    public string Text { get; }
}

/// <summary>Варианты structured-fallback'ов и признак нераспознанной части запроса.</summary>
public sealed class StructuredQueryVariants
{
    /// <summary>
    /// ToArray copies the queries, so the caller's list can change later without affecting Queries.
    /// </summary>
    public StructuredQueryVariants(IReadOnlyList<StructuredAddressQuery> queries, bool incomplete)
    { Queries = Array.AsReadOnly(queries.ToArray()); Incomplete = incomplete; }
    public IReadOnlyList<StructuredAddressQuery> Queries { get; }
    public bool Incomplete { get; }
    /// <summary>Пустой результат с пометой неполного разбора.</summary>
    public static StructuredQueryVariants None { get; } = new(Array.Empty<StructuredAddressQuery>(), true);
}

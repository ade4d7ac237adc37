/*
 * Reads house numbers and building qualifiers out of free address text, builds catalog search
 * queries, and picks the matching catalog candidate. Free text is read with ExtractHouseReadings
 * and ExtractQualifiers, and mapped input with ParseMappedAddress. Their house, building,
 * structure and letter are what the query builders and SelectCandidate take. SelectReading and
 * SelectCandidate both compare houses through SameHouseCandidates, which rests on NormalizeHouse
 * and HouseWithPart, so a change to normalization changes every comparison.
 */
using System.Numerics;
using System.Text.RegularExpressions;

namespace DorreVik.Addresses.Compatibility;

public sealed class SearchBuildingQualifiers
{
    public SearchBuildingQualifiers(string? building, string? structure, string? letter)
    {
        Building = building;
        Structure = structure;
        Letter = letter;
    }

    public string? Building { get; }

    public string? Structure { get; }

    public string? Letter { get; }
}

public sealed class MappedHouseInput
{
    public MappedHouseInput(string streetAlias, string house, string? building, string? structure)
    {
        StreetAlias = streetAlias;
        House = house;
        Building = building;
        Structure = structure;
    }

    public string StreetAlias { get; }

    public string House { get; }

    public string? Building { get; }

    public string? Structure { get; }
}

public sealed class CatalogSearchInputRules
{
    /// <summary>
    /// Matches a bare range such as "12-14", which ParseMappedAddress keeps whole instead of
    /// reading the second number as a building.
    /// </summary>
    private static readonly Regex HOUSE_DASH_RANGE = Pattern(@"^(\d+-\d+)$", false);
    private static readonly Regex FULL_ADDRESS_MARKERS = Pattern(
        @"\b(?:г\.|г\s|пос(?:\.|ёлок|елок)?\s|с\.|пгт\.?|ул\.|ул\s|улица|пр-кт|пр\.|пр-д|просп|пер\.|переулок|шоссе|бульвар|бул\.|б-р|наб\.|набережная|проезд|тупик|микрорайон|мкр\.|кв-л|квартал)",
        true);
    /// <summary>
    /// Pattern puts this in place of every \b: a boundary built from lookarounds over Unicode
    /// letters, digits and underscore, so Cyrillic words get boundaries too.
    /// </summary>
    private const string WordBoundary =
        @"(?:(?<![\p{L}\p{N}_])(?=[\p{L}\p{N}_])|(?<=[\p{L}\p{N}_])(?![\p{L}\p{N}_]))";
    /// <summary>
    /// The long form also accepts a lone letter ("корп Б"), while the short "к" form needs a digit;
    /// the trailing lookahead rejects forms such as "к 2/3".
    /// </summary>
    private static readonly Regex KORP_IN_TEXT = Pattern(
        @"(?<![а-яёa-z])(?:(?:корпус|корп)\.?\s*(?:№\s*)?(?<long>\d+[а-яё]?|[а-яё])|к\.?\s*(?:№\s*)?(?<short>\d+[а-яё]?))(?![а-яёa-z\d/])",
        true);
    private static readonly Regex STR_IN_TEXT = Pattern(
        @"(?<![а-яёa-z])(?:строение|стр)\.?\s*(?:№\s*)?(\d+[а-яё]?)(?![а-яёa-z\d/])",
        true);
    private static readonly Regex LITERA_IN_TEXT = Pattern(
        @"(?<![а-яёa-z])(?:литера|лит)\.?\s*([а-яё])(?![а-яёa-z\d])",
        true);
    /// <summary>
    /// The number group takes digits with an optional glued or quoted letter and an optional "/n"
    /// or "-n" tail, as in "22/3" or "5 «а»". The letter group takes one separate letter after
    /// whitespace, like the "б" in "д 40 б".
    /// </summary>
    private static readonly Regex HOUSE_MARKED_IN_TEXT = Pattern(
        @"(?<![а-яёa-z-])(?:дом|д)\.?\s*(?:№\s*)?(?<number>\d+(?:[а-яё]|\s*[""'«][а-яё][""'»])?(?:[/-]\d+[а-яё]?)?)(?![а-яёa-z\d])(?:\s+(?<letter>[а-яё])(?![а-яёa-z\d""'»]))?",
        true);
    /// <summary>
    /// Anchored at the end, so an unmarked house is found only as the last token after the start, a
    /// comma, or a word or dot plus whitespace, as in "ул. Новая, 40".
    /// </summary>
    private static readonly Regex HOUSE_TRAILING_IN_TEXT = Pattern(
        @"(?:^|,\s*|[а-яёa-z.]\s+)(?<number>\d+(?:[а-яё]|\s*[""'«][а-яё][""'»])?(?:[/-]\d+[а-яё]?)?)(?:\s+(?<letter>[а-яё])(?![а-яёa-z\d""'»]))?$",
        true);
    private static readonly Regex HOUSE_MARKER_IN_TEXT = Pattern(
        @"(?<![а-яёa-z-])(?:дом|д)\.?\s*(?:№\s*)?\d",
        true);
    /// <summary>
    /// Tested right after the number: a slash, dash or further number, as in "12 - 14" or "5 6",
    /// means the house goes on in a form no reading can express.
    /// </summary>
    private static readonly Regex NUMBER_GOES_ON = Pattern(
        @"\s*[/\\–—-]|\s+\d",
        false);
    private static readonly Regex SEPARATOR_AHEAD = Pattern(
        @"\s*[/\\–—-]",
        false);
    private static readonly Regex FLAT_IN_TEXT = Pattern(
        @"(?<![а-яёa-z])(?:квартира|кв|офис|оф|помещение|пом)\.?\s*(?:№\s*)?\d+\S*",
        true);
    /// <summary>
    /// Bracketed text and standalone six-digit numbers are blanked before the trailing search so
    /// they can't be taken as the house.
    /// </summary>
    private static readonly Regex NOT_A_HOUSE_IN_TEXT = Pattern(
        @"\([^)]*\)|(?<!\d)\d{6}(?!\d)",
        false);
    private static readonly Regex Spaces = Pattern(@"\s+", false);
    private static readonly Regex HouseNoise = Pattern(@"[\s""'«»]+", false);
    private static readonly Regex ParenthesizedBuilding = Pattern(@"\(\s*к\.?\s*(\d+)\s*\)", false);
    private static readonly Regex RemoveParenthesizedBuilding = Pattern(@"\s*\(\s*к\.?\s*\d+\s*\)", false);
    private static readonly Regex LeadingHouse = Pattern(@"^д\.?\s*", false);
    /// <summary>
    /// Group 1 is the house, group 2 a building after a separator and optional "к", group 3 a
    /// structure after optional "стр": "12/2 стр 1" gives 12, 2 and 1.
    /// </summary>
    private static readonly Regex MappedHouse = Pattern(
        @"^(\d+(?:[А-Яа-я])?)(?:[/\-,\s]+(?:к\.?\s*)?(\d+(?:[А-Яа-я])?))?(?:[/\-,\s]+(?:стр\.?\s*)?(\d+))?\s*$",
        false);
    private static readonly Regex CityMarker = Pattern(@"\bг\s*\.?\s*[А-ЯA-Z]", false);

    /// <summary>
    /// Keeps only readings that match at least one candidate, each with the set of those
    /// candidates' identities. Only the first two surviving sets are compared: "40" matching {A}
    /// and "40б" matching {B} is a conflict with no target, while both matching {A} gives target
    /// "40". With nothing surviving, the first reading is the target, or null if there are none.
    /// </summary>
    public CatalogReadingSelection SelectReading(
        IReadOnlyList<CatalogHouseCandidate> candidates,
        IReadOnlyList<string> readings,
        IReadOnlyList<string> identities)
    {
        if (candidates.Count != identities.Count)
        {
            throw new ArgumentException("Число идентификаторов должно совпадать с числом кандидатов.", nameof(identities));
        }

        List<string> surviving = [];
        List<HashSet<string>> sets = [];
        foreach (string reading in readings)
        {
            HashSet<string> set = new(
                SameHouseCandidates(candidates, reading).Select(index => identities[index]),
                StringComparer.Ordinal);
            if (set.Count > 0)
            {
                surviving.Add(reading);
                sets.Add(set);
            }
        }

        bool conflictFound = sets.Count > 1 && !sets[0].SetEquals(sets[1]);
        string? target = conflictFound
            ? null
            : surviving.FirstOrDefault() ?? readings.FirstOrDefault();

        return new CatalogReadingSelection(surviving, conflictFound, target);
    }

    /// <summary>
    /// Null becomes empty, and whitespace, quotes and guillemets are removed before folding, so "22
    /// «а»" becomes "22а"; ё is then written as е.
    /// </summary>
    public string NormalizeHouse(string value) => UnicodeTextRules.Fold(HouseNoise.Replace(value ?? "", "")).Replace("ё", "е");

    /// <summary>
    /// Only the first token of the part counts: a "литера" part is glued on ("22" + "А"), a "к"
    /// part follows a slash ("22/3"), and any other type or an empty part leaves the bare house.
    /// </summary>
    public string HouseWithPart(string house, string partType, string part)
    {
        string normalized = NormalizeHouse(house);
        string[] tokens = Spaces
            .Split(LabelText.Trim(part ?? ""))
            .Where(value => value.Length > 0)
            .ToArray();
        if (tokens.Length == 0)
        {
            return normalized;
        }

        string type = NormalizeHouse(partType);
        if (type == "литера")
        {
            return normalized + NormalizeHouse(tokens[0]);
        }

        if (type == "к")
        {
            return normalized + "/" + NormalizeHouse(tokens[0]);
        }

        return normalized;
    }

    /// <summary>
    /// Bare houses are tried first; only when none match is each house combined with its part, so
    /// "22/3" still finds a candidate stored as house 22 with part type "к" and part 3.
    /// </summary>
    public IReadOnlyList<int> SameHouseCandidates(IReadOnlyList<CatalogHouseCandidate> candidates, string wantedHouse)
    {
        string wanted = NormalizeHouse(wantedHouse);
        int[] byHouse = [.. Enumerable.Range(0, candidates.Count).Where(index => NormalizeHouse(candidates[index].House) == wanted)];
        return byHouse.Length > 0
            ? byHouse
            : [.. Enumerable.Range(0, candidates.Count)
                .Where(index => HouseWithPart(candidates[index].House, candidates[index].PartType, candidates[index].Part) == wanted)];
    }

    /// <summary>
    /// A house with a separate letter yields two readings, bare and lettered: "д 40 б" gives ["40",
    /// "40б"], and SelectReading decides between them.
    /// </summary>
    public IReadOnlyList<string> ExtractHouseReadings(string raw)
    {
        string searchText = raw;
        Match? match = null;
        // Помеченный дом стоит после местности, улицы и кавычечного наименования:
        // «с. Останино ул. Новая д 40» и «д. «СВЕТЛЫЙ ГОРОД» 22/3». Самый правый
        // явный маркер не даёт промежуточному «ул.» определить дом. Номер
        // привязывается лишь к маркеру дома; квартира и внутренний код не съедаются.
        foreach (Match markedHouse in HOUSE_MARKED_IN_TEXT.Matches(raw))
        {
            match = markedHouse;
        }

        if (match == null)
        {
            // Явный, но неполный маркер дома нельзя спасать завершающим номером.
            if (HOUSE_MARKER_IN_TEXT.IsMatch(raw))
            {
                return [];
            }

            // Replacing with a space rather than nothing keeps neighbouring tokens apart for the
            // trailing pattern.
            foreach (Regex noise in (Regex[])[NOT_A_HOUSE_IN_TEXT, KORP_IN_TEXT, STR_IN_TEXT, LITERA_IN_TEXT, FLAT_IN_TEXT])
            {
                searchText = noise.Replace(searchText, " ");
            }

            searchText = searchText.TrimEnd(' ', ',', '.');
            Match trailing = HOUSE_TRAILING_IN_TEXT.Match(searchText);
            if (trailing.Success)
            {
                match = trailing;
            }
        }

        if (match == null)
        {
            return [];
        }

        Group numberGroup = match.Groups["number"];
        Group letterGroup = match.Groups["letter"];

        // Group positions refer to searchText, which equals raw when the marked pattern matched,
        // so each check looks at the text its match came from.
        if (MatchAt(NUMBER_GOES_ON, searchText, numberGroup.Index + numberGroup.Length))
        {
            return [];
        }

        // A separator after the loose letter, as in "д 40 б/1", makes the letter part of a longer
        // form, so no reading is given.
        if (letterGroup.Success && MatchAt(SEPARATOR_AHEAD, searchText, letterGroup.Index + letterGroup.Length))
        {
            return [];
        }

        if (!letterGroup.Success)
        {
            return [numberGroup.Value];
        }

        return [numberGroup.Value, numberGroup.Value + letterGroup.Value];
    }

    public string? ExtractHouseNumber(string raw) => ExtractHouseReadings(raw).FirstOrDefault();

    /// <summary>
    /// Only the first match of each pattern is used; "корп Б" gives building "Б" through the long
    /// group, "к.2" gives "2" through the short one.
    /// </summary>
    public SearchBuildingQualifiers ExtractQualifiers(string raw)
    {
        Match korp = KORP_IN_TEXT.Match(raw);
        Match str = STR_IN_TEXT.Match(raw);
        Match litera = LITERA_IN_TEXT.Match(raw);
        return new SearchBuildingQualifiers(
            korp.Success ? korp.Groups["long"].Success ? korp.Groups["long"].Value : korp.Groups["short"].Value : null,
            str.Success ? str.Groups[1].Value : null,
            litera.Success ? litera.Groups[1].Value : null);
    }

    public string? ExtractBuilding(string raw) => ExtractQualifiers(raw).Building;

    public bool LooksStructured(string raw) => FULL_ADDRESS_MARKERS.IsMatch(raw);

    /// <summary>
    /// The first alias in enumeration order whose lowercase form starts the text wins, so a shorter
    /// alias listed first takes the match. An empty alias matches anything and ends the search,
    /// after which null is returned; null also comes back when no alias fits or the rest doesn't
    /// parse.
    /// </summary>
    public MappedHouseInput? ParseMappedAddress(string raw, IEnumerable<string> streetAliases)
    {
        string cleaned = Spaces.Replace(LabelText.Trim(raw).Replace("д.", "").Replace("корп.", "к."), " ");
        string? alias = null;
        string remainder = cleaned;
        string lower = UnicodeTextRules.Lower(cleaned);
        foreach (string candidate in streetAliases)
        {
            if (lower.StartsWith(UnicodeTextRules.Lower(candidate), StringComparison.Ordinal))
            {
                alias = candidate;
                remainder = LabelText.Trim(cleaned.Substring(candidate.Length));
                break;
            }
        }

        if (alias == null || alias.Length == 0)
        {
            return null;
        }

        // A bracketed building takes precedence over one written inline after the house.
        Match building = ParenthesizedBuilding.Match(remainder);
        string? buildingValue = building.Success ? building.Groups[1].Value : null;
        string house = LeadingHouse.Replace(
            LabelText.Trim(RemoveParenthesizedBuilding.Replace(remainder, "")),
            "");
        // Without this check "12-14" would parse as house 12 with building 14.
        if (buildingValue == null && HOUSE_DASH_RANGE.IsMatch(house))
        {
            return new MappedHouseInput(alias, house, null, null);
        }

        Match parsed = MappedHouse.Match(house);
        return parsed.Success
            ? new MappedHouseInput(
                alias,
                parsed.Groups[1].Value,
                buildingValue ?? (parsed.Groups[2].Success ? parsed.Groups[2].Value : null),
                parsed.Groups[3].Success ? parsed.Groups[3].Value : null)
            : null;
    }

    /// <summary>
    /// Queries run from most to least specific, and structure is used only together with a
    /// building. House 5, building 2, no structure and one suffix V give "…, д 5, к 2, V", "…, д 5,
    /// к 2", "…, д 5, V" and "…, д 5".
    /// </summary>
    public IReadOnlyList<string> BuildMappedQueries(string city, string fullStreet, string? locality, string house, string? building, string? structure, IReadOnlyList<AddressQuerySuffix> variants)
    {
        List<string> location = [city];
        if (!string.IsNullOrEmpty(locality))
        {
            location.Add(locality ?? "");
        }

        location.Add(fullStreet);
        List<string> queries = [];
        if (!string.IsNullOrEmpty(building) && !string.IsNullOrEmpty(structure))
        {
            queries.Add(Join(location, $"д {house}", $"к {building}", $"стр {structure}"));
        }

        if (!string.IsNullOrEmpty(building))
        {
            foreach (AddressQuerySuffix variant in variants)
            {
                queries.Add(Join(location, $"д {house}", $"к {building}", variant.Text));
            }

            queries.Add(Join(location, $"д {house}", $"к {building}"));
        }

        foreach (AddressQuerySuffix variant in variants)
        {
            queries.Add(Join(location, $"д {house}", variant.Text));
        }

        queries.Add(Join(location, $"д {house}"));
        return queries.AsReadOnly();
    }

    /// <summary>
    /// The city is prefixed unless CityMarker finds one (it needs an uppercase letter after "г"); a
    /// suffix variant is added only if its marker isn't already in the lowercased text.
    /// </summary>
    public IReadOnlyList<string> BuildTextQueries(string raw, string city, IReadOnlyList<AddressQuerySuffix> variants)
    {
        string baseQuery = CityMarker.IsMatch(raw) ? raw : $"{city}, {raw}";
        List<string> result = [baseQuery];
        string lower = UnicodeTextRules.Lower(raw);
        foreach (AddressQuerySuffix variant in variants)
        {
            if (lower.IndexOf(UnicodeTextRules.Lower(variant.Marker), StringComparison.Ordinal) < 0)
            {
                result.Add($"{baseQuery} {variant.Text}");
            }
        }

        return result.AsReadOnly();
    }

    /// <summary>
    /// Narrows by house, then keeps candidates whose text matches every qualifier pattern, ranked
    /// by descending priority; the sort is stable, so equal priorities keep catalog order. In
    /// strict mode a failed step returns no index and the unsorted pool. MutatesInput is true only
    /// on the final fallback, and there only when the house didn't narrow the pool.
    /// </summary>
    public CatalogCandidateSelection SelectCandidate(IReadOnlyList<CatalogHouseCandidate> candidates, string? wantedBuilding, bool strict, string? wantedStructure, string? wantedLetter, string? wantedHouse)
    {
        if (candidates == null || candidates.Count == 0)
        {
            return new CatalogCandidateSelection(null, [], false);
        }

        List<int> pool = [.. Enumerable.Range(0, candidates.Count)];
        bool narrowed = false;
        if (!string.IsNullOrEmpty(wantedHouse))
        {
            IReadOnlyList<int> sameHouse = SameHouseCandidates(candidates, wantedHouse ?? "");
            if (sameHouse.Count > 0)
            {
                pool = [.. sameHouse];
                narrowed = true;
            }
            else if (strict)
            {
                return new CatalogCandidateSelection(null, pool, false);
            }
        }

        List<Regex> patterns = [];
        if (!string.IsNullOrEmpty(wantedBuilding))
        {
            // The wanted value is escaped, and the lookahead stops building 1 from matching "к
            // 12", "к 1а" or "к 1/2".
            patterns.Add(Pattern($@"\bк\s*{Regex.Escape(wantedBuilding ?? "")}(?![\dа-яё/])", true));
        }

        if (!string.IsNullOrEmpty(wantedStructure))
        {
            patterns.Add(Pattern($@"\bстр\s*{Regex.Escape(wantedStructure ?? "")}(?![\dа-яё/])", true));
        }

        if (!string.IsNullOrEmpty(wantedLetter))
        {
            patterns.Add(Pattern($@"\bлит(?:ера)?\.?\s*{Regex.Escape(wantedLetter ?? "")}(?![\dа-яё])", true));
        }

        if (patterns.Count > 0)
        {
            List<int> matching = [.. pool.Where(index => patterns.All(pattern => pattern.IsMatch(candidates[index].Text)))];
            if (matching.Count > 0)
            {
                int[] ordered = [.. matching.OrderByDescending(index => candidates[index].Priority)];
                return new CatalogCandidateSelection(ordered[0], ordered, false);
            }

            if (strict)
            {
                return new CatalogCandidateSelection(null, pool, false);
            }
        }

        int[] all = [.. pool.OrderByDescending(index => candidates[index].Priority)];
        return new CatalogCandidateSelection(all[0], all, !narrowed);
    }

    private static string Join(IEnumerable<string> parts, params string[] tail)
    {
        return string.Join(", ", parts.Concat(tail));
    }

    /// <summary>
    /// In case-insensitive patterns each a-z and A-Z range also gets İ, ı, ſ and the Kelvin sign,
    /// so the letter guards cover them.
    /// </summary>
    private static Regex Pattern(string pattern, bool ignoreCase)
    {
        if (ignoreCase)
        {
            pattern = pattern.Replace("a-z", "a-zİıſK").Replace("A-Z", "A-ZİıſK");
        }

        return LabelText.Pattern(pattern.Replace(@"\b", WordBoundary), ignoreCase);
    }

    /// <summary>
    /// Searches from position onward but accepts only a match that starts exactly there, which acts
    /// as an anchored test at that point.
    /// </summary>
    private static bool MatchAt(Regex pattern, string text, int position)
    {
        Match match = pattern.Match(text, position);
        return match.Success && match.Index == position;
    }
}

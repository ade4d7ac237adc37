using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.Parsing;

public sealed class ParseResult<T> where T : class
{
    public ParseResult(string sourceText, T? value, ParseStatus status, int consumedLength)
    {
        if (sourceText is null)
            throw new ArgumentNullException(nameof(sourceText));
        // Keeping consumedLength within 0..Length means Remainder never throws.
        if (consumedLength < 0 || consumedLength > sourceText.Length)
            throw new ArgumentOutOfRangeException(nameof(consumedLength));
        SourceText = sourceText;
        Value = value;
        Status = status;
        ConsumedLength = consumedLength;
    }

    public string SourceText { get; }
    public T? Value { get; }
    public ParseStatus Status { get; }
    public int ConsumedLength { get; }
    public string Remainder => SourceText.Substring(ConsumedLength);
}

public sealed class AddressTextSpan
{
    public AddressTextSpan(string source, int start, int length)
    {
        if (source is null)
            throw new ArgumentNullException(nameof(source));
        // Written as start > Length - length so that start + length cannot overflow int.
        if (start < 0 || length < 0 || start > source.Length - length)
            throw new ArgumentOutOfRangeException(nameof(start));
        Start = start;
        Length = length;
        Text = source.Substring(start, length);
    }

    public int Start { get; }
    public int Length { get; }
    public string Text { get; }
}

public sealed class AddressDocument
{
    public AddressDocument(string sourceText, RussianAddress address, ParseStatus status, IEnumerable<AddressTextSpan> unread)
    {
        SourceText = sourceText ?? throw new ArgumentNullException(nameof(sourceText));
        Address = address ?? throw new ArgumentNullException(nameof(address));
        Status = status;
        // The spans are copied, so later changes to the caller's sequence do not show here.
        Unread = new List<AddressTextSpan>(unread ?? throw new ArgumentNullException(nameof(unread))).AsReadOnly();
    }

    public string SourceText { get; }
    public RussianAddress Address { get; }
    public ParseStatus Status { get; }
    public IReadOnlyList<AddressTextSpan> Unread { get; }
}

public sealed class AddressMention
{
    public AddressMention(AddressTextSpan span, AddressDocument document)
    {
        Span = span ?? throw new ArgumentNullException(nameof(span));
        Document = document ?? throw new ArgumentNullException(nameof(document));
    }

    public AddressTextSpan Span { get; }
    public AddressDocument Document { get; }
}

// A comma-segment address parser: type-then-name and name-then-type order both parse; planning
// structures fill the street only when no street is named, otherwise the locality or additional area.
public sealed class RussianAddressParser
{
    private const string LeadingTypes =
        "республика|респ|область|обл|край|автономный округ|район|р-н|город|г|деревня|д|посёлок|поселок|пос|пгт|п|рп|дп|село|станица|ст-ца|с|хутор|х|снт|" +
        "улица|ул|проспект|пр-кт|пр-т|переулок|пер|проезд|пр-д|бульвар|б-р|набережная|наб|шоссе|ш|площадь|пл|микрорайон|мкр|квартал|кв-л|ж/р|аллея|ал|тупик|туп|линия|тракт|просека|пр-ка|территория|тер";

    private const string TrailingTypes =
        "республика|респ|область|обл|край|район|р-н|улица|ул|проспект|пр-кт|пр-т|переулок|пер|проезд|пр-д|бульвар|б-р|набережная|наб|шоссе|площадь|пл|микрорайон|мкр|квартал|кв-л|аллея|тупик|линия|тракт|просека|пр-ка|территория|тер";

    private static readonly HashSet<string> PlanningTypes = new(new[] { "микрорайон", "мкр", "квартал", "кв-л", "ж/р" }, StringComparer.Ordinal);
    private static readonly HashSet<string> FederalCities = new(new[] { "москва", "санкт-петербург", "севастополь" }, StringComparer.Ordinal);

    /// <summary>
    /// TrailingTypes omits one-letter and settlement types, so "г", "д" and the like are recognised
    /// only before the name. A space after the type is required.
    /// </summary>
    private static readonly Regex Node = Syntax.Pattern(
        @"^\s*(?:(?<type>" + LeadingTypes + @")\.?\s+(?<name>.+?)|(?<name>.+?)\s+(?<type>" + TrailingTypes + @")\.?)\s*$");
    /// <summary>
    /// The whole text, alias included, becomes the region name; the type comes from the kind word
    /// alone.
    /// </summary>
    private static readonly Regex RegionWithAlias = Syntax.Pattern(@"^\s*(?<name>.+?\s+(?<kind>область|республика|край|автономный округ)\s+-\s+\S.*?)\s*$");
    private static readonly Regex Country = Syntax.Pattern(@"^\s*(?:россия|российская федерация|рф)\s*$");
    private static readonly Regex House = Syntax.Pattern(@"^\s*(?:домовладение|владение|двлд|влд|дом|вл|д)\.?(?=\s*(?:№\s*)?[0-9])");
    private static readonly Regex HousePart = Syntax.Pattern(@"^\s*(?:корпус|строение|литера|литер|сооружение|корп|стр|лит|соор|к)(?![а-яё])\.?\s*");
    private static readonly Regex Premise = Syntax.Pattern(@"^\s*(?:" + PremiseDesignationParser.KindNames + @")\.?(?=\s*(?:№\s*)?[0-9IVXLCDM])");
    /// <summary>
    /// Segments split on commas only. The one-second timeout makes a runaway match throw
    /// RegexMatchTimeoutException.
    /// </summary>
    private static readonly Regex CommaSegments = new("[^,]+", RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));
    /// <summary>
    /// Mentions split on ";" and line breaks, so commas stay inside one address.
    /// </summary>
    private static readonly Regex MentionSegments = new(@"[^;\r\n]+", RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));

    private readonly HouseDesignationParser _houseParser = new();
    private readonly PremiseDesignationParser _premiseParser = new();

    /// <summary>
    /// Null reads as empty text and gives NoAddress rather than throwing.
    /// </summary>
    public AddressDocument Parse(string? text)
    {
        string value = text ?? string.Empty;
        Dictionary<AddressField, AddressComponent<string>> components = new();
        Dictionary<AddressField, string> types = new();
        List<AddressTextSpan> unread = [];
        List<string> houses = [];
        string premise = string.Empty;
        bool premiseConflict = false;
        bool componentConflict = false;
        List<(string Name, string Type, int Start, int Length)> planning = [];

        foreach (Match segment in CommaSegments.Matches(value))
        {
            string part = segment.Value;
            // Blank segments and the country name are skipped without being recorded as unread.
            if (string.IsNullOrWhiteSpace(part) || Country.IsMatch(part))
                continue;

            // The order of checks matters: house, then premise, then house part, then place node.
            // A house part joins only after a house; before one, it falls through to node
            // matching.
            if (House.IsMatch(part))
            {
                // Only consecutive repeats of the same house text are collapsed; any other second
                // house makes the result Ambiguous.
                if (houses.Count == 0 || !SameText(houses[houses.Count - 1], part))
                    houses.Add(part);
                continue;
            }

            if (Premise.IsMatch(part))
            {
                // A following room segment ("кв 5" then "ком 2") is merged into one designation
                // when the joined text parses with a room.
                if (premise.Length > 0)
                {
                    PremiseDesignation? joined = _premiseParser.Parse(premise + ", " + part);
                    if (joined is not null && joined.RoomNumber is not null)
                    {
                        premise = premise + ", " + part;
                        continue;
                    }
                }
                // A repeat of the same premise is ignored; a different one replaces it and marks a
                // conflict.
                if (premise.Length == 0 || !SameText(premise, part))
                {
                    if (premise.Length > 0)
                        premiseConflict = true;
                    premise = part;
                }
                continue;
            }

            if (houses.Count > 0 && HousePart.IsMatch(part))
            {
                // The raw segment keeps its leading space. The house parser's \s* absorbs the
                // extra spacing.
                houses[houses.Count - 1] = houses[houses.Count - 1] + " " + part;
                continue;
            }

            Match region = RegionWithAlias.Match(part);
            Match node = region.Success ? region : Node.Match(part);
            if (!node.Success)
            {
                // Unmatched segments are kept as spans in the coordinates of the full text.
                unread.Add(new AddressTextSpan(value, segment.Index, segment.Length));
                continue;
            }

            // Lowercasing lets NodeField and the ordinal PlanningTypes set match regardless of
            // case.
            string type = region.Success ? ShortRegionType(region.Groups["kind"].Value) : node.Groups["type"].Value.ToLowerInvariant();
            AddressField field = region.Success ? AddressField.Region : NodeField(type);
            string name = node.Groups["name"].Value;
            // Planning structures are held back until every segment is read, because only then is
            // it known whether a street was named.
            if (field == AddressField.Street && PlanningTypes.Contains(type))
            {
                planning.Add((name, type, segment.Index, segment.Length));
                continue;
            }
            // The same field with the same folded name is a duplicate, not a conflict.
            if (components.TryGetValue(field, out AddressComponent<string> existing) && SameText(existing.Value, name))
                continue;

            // A further city after a federal city with no region: the federal city becomes the region.
            if (field == AddressField.City && components.ContainsKey(field) && !components.ContainsKey(AddressField.Region)
                && FederalCities.Contains(AddressTextFolding.FoldText(components[field].Value) ?? string.Empty))
            {
                components[AddressField.Region] = components[field];
                types[AddressField.Region] = types[field];
                components.Remove(field);
                types.Remove(field);
            }
            if (components.ContainsKey(field))
                componentConflict = true;
            // Checked before the assignment: a replaced value is marked Ambiguous and the last one
            // wins.
            components[field] = new AddressComponent<string>(name, components.ContainsKey(field) ? ComponentState.Ambiguous : ComponentState.Known);
            types[field] = type;
        }

        // The last planning structure becomes the street. Earlier ones fill Locality, then
        // AdditionalArea, and any left over are recorded as unread.
        if (planning.Count > 0 && !components.ContainsKey(AddressField.Street))
        {
            (string Name, string Type, int Start, int Length) last = planning[planning.Count - 1];
            planning.RemoveAt(planning.Count - 1);
            components[AddressField.Street] = new AddressComponent<string>(last.Name);
            types[AddressField.Street] = last.Type;
        }
        foreach ((string Name, string Type, int Start, int Length) structure in planning)
        {
            AddressField? target = null;
            if (!components.ContainsKey(AddressField.Locality))
                target = AddressField.Locality;
            else if (!components.ContainsKey(AddressField.AdditionalArea))
                target = AddressField.AdditionalArea;

            if (target is null)
            {
                unread.Add(new AddressTextSpan(value, structure.Start, structure.Length));
            }
            else
            {
                components[target.Value] = new AddressComponent<string>(structure.Name);
                types[target.Value] = structure.Type;
            }
        }

        bool severalHouses = houses.Count > 1;
        // Only the last house is parsed. When it is uncertain the address gets no house, and the
        // selector keeps every house joined by ", ".
        ParseResult<HouseDesignation> house = _houseParser.ParseDetailed(houses.Count == 0 ? string.Empty : houses[houses.Count - 1]);
        bool houseUncertain = severalHouses || house.Status == ParseStatus.Partial || house.Status == ParseStatus.Ambiguous;
        ParseResult<PremiseDesignation> premiseResult = _premiseParser.ParseDetailed(premise);
        PremiseDesignation? premiseValue = premiseResult.Value;
        // With a premise conflict the last premise is kept, but its number is marked Ambiguous.
        if (premiseConflict && premiseValue is not null)
        {
            premiseValue = new PremiseDesignation(
                new AddressComponent<string>(premiseValue.Number.Value, ComponentState.Ambiguous),
                premiseValue.Kind,
                premiseValue.RoomNumber,
                premiseValue.Purpose);
        }
        // A partial or ambiguous house, or an invalid premise, marks the whole input as unread.
        if (house.Status == ParseStatus.Partial || house.Status == ParseStatus.Ambiguous || premiseResult.Status == ParseStatus.Invalid)
            unread.Add(new AddressTextSpan(value, 0, value.Length));

        RussianAddress address = new(
            Get(components, AddressField.Region),
            Get(types, AddressField.Region),
            Get(components, AddressField.AdministrativeArea),
            Get(types, AddressField.AdministrativeArea),
            null,
            Get(components, AddressField.AdditionalArea),
            Get(components, AddressField.City),
            Get(types, AddressField.City),
            Get(components, AddressField.Locality),
            Get(types, AddressField.Locality),
            Get(components, AddressField.Street),
            Get(types, AddressField.Street),
            !houseUncertain && house.Status == ParseStatus.Parsed ? house.Value : null,
            premiseValue,
            houseUncertain ? HouseSelector.Uncertain(string.Join(", ", houses.Select(item => item.Trim()))) : null);

        // A parsed house or premise counts as found even when it was withheld from the address as
        // uncertain.
        bool found = components.Count > 0 || house.Value is not null || premiseResult.Value is not null;
        // Precedence is Ambiguous, then NoAddress, then Partial, then Parsed, so a conflicting
        // input is Ambiguous whatever else it holds.
        ParseStatus status =
            componentConflict || severalHouses || premiseConflict || house.Status == ParseStatus.Ambiguous ? ParseStatus.Ambiguous :
            !found ? ParseStatus.NoAddress :
            unread.Count > 0 ? ParseStatus.Partial :
            ParseStatus.Parsed;
        return new AddressDocument(value, address, status, unread);
    }

    public IReadOnlyList<AddressMention> ExtractMentions(string? text)
    {
        string value = text ?? string.Empty;
        List<AddressMention> result = [];
        foreach (Match segment in MentionSegments.Matches(value))
        {
            // Each segment is parsed alone, but the mention span points into the full text.
            // Segments with no address are dropped.
            AddressDocument document = Parse(segment.Value);
            if (document.Status != ParseStatus.NoAddress)
                result.Add(new AddressMention(new AddressTextSpan(value, segment.Index, segment.Length), document));
        }
        return result.AsReadOnly();
    }

    private static T? Get<T>(IDictionary<AddressField, T> values, AddressField key) where T : class =>
        values.TryGetValue(key, out T value) ? value : null;

    private static bool SameText(string left, string right) =>
        string.Equals(AddressTextFolding.FoldText(left), AddressTextFolding.FoldText(right), StringComparison.Ordinal);

    /// <summary>
    /// RegionWithAlias allows only four kinds, so the fallback is reached only for "край".
    /// </summary>
    private static string ShortRegionType(string kind) => kind.ToLowerInvariant() switch
    {
        "область" => "обл",
        "республика" => "респ",
        "автономный округ" => "ао",
        _ => "край",
    };

    /// <summary>
    /// Any type not listed, planning types included, maps to Street; the planning check in Parse
    /// relies on this.
    /// </summary>
    private static AddressField NodeField(string prefix) => prefix switch
    {
        "республика" or "респ" or "край" or "область" or "обл" or "автономный округ" => AddressField.Region,
        "р-н" or "район" => AddressField.AdministrativeArea,
        "город" or "г" => AddressField.City,
        "село" or "деревня" or "посёлок" or "поселок" or "станица" or "пос" or "пгт" or "снт" or "ст-ца" or "хутор"
            or "рп" or "дп" or "д" or "п" or "с" or "х" => AddressField.Locality,
        "территория" or "тер" => AddressField.AdditionalArea,
        _ => AddressField.Street,
    };
}

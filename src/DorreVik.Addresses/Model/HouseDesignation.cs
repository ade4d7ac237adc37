/*
 * Models a house as a number component, an optional type label and an ordered list of parts such
 * as building or structure, and maps part labels to part types. HousePartTerminology builds a
 * case-insensitive name table from its definitions, and recognition reads that table. A part with
 * Unknown type can still be read semantically through its source label.
 */
using System;
using System.Collections.Generic;

namespace DorreVik.Addresses.Model;

public sealed class HouseDesignation
{
    private static readonly HousePart[] EmptyParts = new HousePart[0];
    public HouseDesignation() : this(null, null, EmptyParts) { }
    public HouseDesignation(AddressComponent<string>? number) : this(number, null, EmptyParts) { }
    public HouseDesignation(AddressComponent<string>? number, string? houseType, IEnumerable<HousePart>? parts)
    {
        // A missing number becomes a component with a null value, which counts as confirmed
        // absent.
        Number = number ?? new AddressComponent<string>(null);
        HouseType = houseType;
        var items = new List<HousePart>();
        // Null parts are dropped, and the rest keep their order.
        if (parts != null) { foreach (HousePart part in parts) if (part != null) { items.Add(part); } }
        Parts = items.AsReadOnly();
    }

    public AddressComponent<string> Number { get; }
    public string? HouseType { get; }
    public IList<HousePart> Parts { get; }
    /// <summary>
    /// Compares the stored Type only, so an Unknown part labelled "корп" is not found when asking
    /// for Building. The first match wins.
    /// </summary>
    public HousePart? FindPart(HousePartType type)
    {
        for (int i = 0; i < Parts.Count; i++) { if (Parts[i].Type == type) { return Parts[i]; } }
        return null;
    }
}

public sealed class HousePart
{
    public HousePart(HousePartType type, string? value) : this(type, value, null) { }
    public HousePart(HousePartType type, string? value, string? sourceType)
    { Type = type; Value = value; SourceType = sourceType; }
    public HousePartType Type { get; }
    public string? Value { get; }
    /// <summary>Метка типа из источника; сохраняется и для нераспознанных частей.</summary>
    public string? SourceType { get; }
}

/// <summary>Полные и краткие названия частей дома; синонимы служат только для распознавания.</summary>
public static class HousePartTerminology
{
    /// <summary>
    /// Each Definition gives a full name, a short name, an embedded fragment and any extra aliases.
    /// The embedded fragment is used only for substring checks and is not put in the name table.
    /// </summary>
    private static readonly IReadOnlyDictionary<HousePartType, Definition> Definitions = new Dictionary<HousePartType, Definition>
    { [HousePartType.Building] = new Definition("корпус", "к", "корп", "корп"),[HousePartType.Structure] = new Definition("строение", "стр", "стро"),[HousePartType.Letter] = new Definition("литера", "лит", "литер", "литер"),[HousePartType.Estate] = new Definition("владение", "вл", "влад", "влд") };
    private static readonly IReadOnlyDictionary<string, HousePartType> Names = CreateNames();

    /// <summary>
    /// Trims and drops trailing dots first, so "Корп." is recognized as Building, whereas
    /// RecognizeExact needs the bare name.
    /// </summary>
    public static HousePartType Recognize(string? sourceType)
        => RecognizeExact(sourceType?.Trim().TrimEnd('.'));
    public static HousePartType RecognizeExact(string? sourceType)
        => sourceType != null && Names.TryGetValue(sourceType, out HousePartType type) ? type : HousePartType.Unknown;
    /// <summary>
    /// An explicit type wins; only Unknown falls back to the source label.
    /// </summary>
    internal static HousePartType SemanticType(HousePart part)
        => part.Type == HousePartType.Unknown ? Recognize(part.SourceType) : part.Type;
    internal static string? NormalizeUnknownLabel(string? label)
    {
        string? value = label?.Trim().TrimEnd('.').ToLowerInvariant();
        // Trims, drops trailing dots and lowercases the label; "соор" is the only label that gets
        // expanded.
        return value == "соор" ? "сооружение" : value;
    }
    public static bool MatchesEmbeddedLabel(string? sourceType, HousePartType type)
    {
        Definition? definition = GetDefinition(type);
        // True for an exact name of the type, or for any label that contains its embedded fragment
        // in any case, such as "корп.2" for Building. Always false for Unknown.
        return definition != null && sourceType != null
            && (RecognizeExact(sourceType) == type || sourceType.IndexOf(definition.Value.Embedded, StringComparison.OrdinalIgnoreCase) >= 0);
    }
    // null only for Unknown; an invalid out-of-range type is a programming bug and is not mapped to Unknown.
    public static string? GetFullName(HousePartType type) => GetDefinition(type)?.Full;
    // null only for Unknown; an invalid out-of-range type is a programming bug and is not mapped to Unknown.
    public static string? GetShortName(HousePartType type) => GetDefinition(type)?.Short;

    private static Definition? GetDefinition(HousePartType type)
    {
        if (type == HousePartType.Unknown) { return null; }
        if (!Definitions.TryGetValue(type, out Definition definition))
            throw new ArgumentOutOfRangeException(nameof(type));
        return definition;
    }
    private static IReadOnlyDictionary<string, HousePartType> CreateNames()
    {
        // Names compare ignoring case. Add throws if two definitions share any full name, short
        // name or alias.
        var result = new Dictionary<string, HousePartType>(StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<HousePartType, Definition> item in Definitions)
        {
            result.Add(item.Value.Full, item.Key);
            result.Add(item.Value.Short, item.Key);
            foreach (string alias in item.Value.Aliases) { result.Add(alias, item.Key); }
        }
        return result;
    }

    /// <summary>
    /// Because this is a struct, a missing definition is a Nullable&lt;Definition&gt;, which is why
    /// MatchesEmbeddedLabel reads .Value.
    /// </summary>
    private readonly struct Definition
    {
        public Definition(string full, string @short, string embedded, params string[] aliases)
        { Full = full; Short = @short; Embedded = embedded; Aliases = aliases; }
        public string Full { get; }
        public string Short { get; }
        public string Embedded { get; }
        public string[] Aliases { get; }
    }
}

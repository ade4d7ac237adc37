/*
 * Describes which house an address points to: one designation, a range of numbers, or uncertain
 * text kept as written. Instances come only from the three factory methods, each filling just the
 * members for its kind, and Format turns the selector back into Russian display text.
 */
using System.Globalization;
using System.Linq;
using System.Text;

namespace DorreVik.Addresses.Model;

public sealed class HouseSelector
{
    private HouseSelector(HouseSelectorKind kind, HouseDesignation single, HouseNumberRange range, string source)
    {
        Kind = kind;
        Single = single;
        Range = range;
        Source = source;
    }
    public HouseSelectorKind Kind { get; }
    public HouseDesignation Single { get; }
    public HouseNumberRange Range { get; }
    public string Source { get; }
    public static HouseSelector ForSingle(HouseDesignation single, string source = "") => new(HouseSelectorKind.Single, single ?? throw new System.ArgumentNullException(nameof(single)), null, source);
    public static HouseSelector ForRange(HouseNumberRange range) => new(HouseSelectorKind.Range, null, range ?? throw new System.ArgumentNullException(nameof(range)), string.Empty);
    public static HouseSelector Uncertain(string source) => new(HouseSelectorKind.Ambiguous, null, null, source ?? throw new System.ArgumentNullException(nameof(source)));
    /// <summary>
    /// A range renders as "дома first–last", and an ambiguous selector returns its source text
    /// unchanged. A single house uses "д." when its normalized type is null or "дом", then adds
    /// each part with a short label. For example, house 5 with building 2 and no type gives "д. 5
    /// корп. 2". Part types without a short label fall back to their source label, or "?".
    /// </summary>
    public string Format()
    {
        if (Kind == HouseSelectorKind.Range && Range is { } range)
            return string.Format(CultureInfo.InvariantCulture, "дома {0}–{1}", range.First, range.Last);
        if (Kind == HouseSelectorKind.Ambiguous) return Source;
        var house = Single ?? throw new System.InvalidOperationException("Не задано единое обозначение дома.");
        var type = AddressTypeTerminology.Normalize(AddressField.HouseType, house.HouseType);
        var text = new StringBuilder((type is null or "дом" ? "д." : type) + " " + house.Number.Value);
        foreach (var part in house.Parts)
            text.Append(' ').Append(part.Type switch { HousePartType.Building => "корп.", HousePartType.Structure => "стр.", HousePartType.Letter => "лит.", _ => part.SourceType ?? "?" }).Append(' ').Append(part.Value);
        return text.ToString();
    }
}

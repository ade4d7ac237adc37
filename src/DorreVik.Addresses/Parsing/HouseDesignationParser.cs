/*
 * Matches Head at the start for an optional type word and the number, then applies Part again and
 * again from where the last match ended, keeping one value per part key. A repeated key with
 * another value, or a second type word with a digit right after the parts, gives Ambiguous with no
 * value. Otherwise the status is Parsed when only spaces, commas and periods remain, and Partial,
 * with the consumed length, when other text follows.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.Parsing;

// Reads a house designation: an optional type, the number, then labelled parts («д. 5А корп. 2 стр. 1», «5к2»).
public sealed class HouseDesignationParser
{
    private const string TypeNames = "домовладение|владение|двлд|влд|дом|вл|д";
    private const string PartNames = "корпус|корп|строение|стро|стр|литера|литер|лит|сооружение|соор|владение|влад|влд|вл|к";
    /// <summary>
    /// For "5к2" the letter step is refused because "к" is followed by a digit, so the number is
    /// "5" and "к2" is left for Part.
    /// </summary>
    private const string NumberToken = @"[0-9]+(?:\s*/\s*[0-9]+)?(?:-[0-9]+)?(?:-?[а-яёa-z](?![а-яёa-z0-9]))?";

    private static readonly Regex Head = Syntax.Pattern(
        @"^\s*(?:(?<type>" + TypeNames + @")\.?\s*(?:№\s*)?)?(?<number>" + NumberToken + ")");
    /// <summary>
    /// \G ties each part to the end of the previous match. The lookahead after the label keeps "к"
    /// from reading the start of "кв", so "д 5 корп 1 кв 3" stops after "корп 1".
    /// </summary>
    private static readonly Regex Part = Syntax.Pattern(
        @"\G\s*,?\s*(?<label>" + PartNames + @")(?![а-яёa-z])\.?\s*(?:№\s*)?(?<value>[0-9]+(?:[а-яёa-z](?![а-яёa-z0-9]))?|[а-яёa-z]{1,3}(?![а-яёa-z]))");
    private static readonly Regex SecondHouse = Syntax.Pattern(@"\G\s*,?\s*(?:" + TypeNames + @")\.?\s*(?:№\s*)?[0-9]");
    private static readonly Regex Rest = Syntax.Pattern(@"\G[\s,.]*$");

    public ParseResult<HouseDesignation> ParseDetailed(string? text)
    {
        string value = text ?? string.Empty;
        if (string.IsNullOrWhiteSpace(value))
            return new ParseResult<HouseDesignation>(value, null, ParseStatus.NoAddress, 0);
        Match head = Head.Match(value);
        if (!head.Success)
            return new ParseResult<HouseDesignation>(value, null, ParseStatus.Invalid, 0);

        List<HousePart> parts = [];
        Dictionary<string, string> values = new(StringComparer.Ordinal);
        bool ambiguous = false;
        int end = head.Length;
        for (Match part = Part.Match(value, end); part.Success; part = Part.Match(value, end))
        {
            end += part.Length;
            string label = part.Groups["label"].Value;
            HousePartType type = HousePartTerminology.Recognize(label);
            // Recognized labels are keyed by type, so two spellings of one type collide; other
            // labels are keyed by their normalized form.
            string key = type == HousePartType.Unknown ? HousePartTerminology.NormalizeUnknownLabel(label)! : type.ToString();
            if (values.TryGetValue(key, out string? known))
            {
                ambiguous |= !string.Equals(known, part.Groups["value"].Value, StringComparison.OrdinalIgnoreCase);
                continue;
            }
            values.Add(key, part.Groups["value"].Value);
            parts.Add(new HousePart(type, part.Groups["value"].Value, label));
        }
        if (ambiguous || SecondHouse.IsMatch(value, end))
            return new ParseResult<HouseDesignation>(value, null, ParseStatus.Ambiguous, 0);

        HouseDesignation house = new(
            new AddressComponent<string>(Syntax.SlashSpacing.Replace(head.Groups["number"].Value, "/")),
            head.Groups["type"].Success ? head.Groups["type"].Value.ToLowerInvariant() : null,
            parts);
        return Rest.IsMatch(value, end)
            ? new ParseResult<HouseDesignation>(value, house, ParseStatus.Parsed, value.Length)
            : new ParseResult<HouseDesignation>(value, house, ParseStatus.Partial, end);
    }
}

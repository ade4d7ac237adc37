/*
 * Parses a Russian premise designation such as «кв. 5/2, ком. 3» into a PremiseDesignation by
 * matching the whole text against one anchored regex. ParseDetailed does the work, Parse returns
 * only its value, and ParseList splits text on separators and runs ParseDetailed on each segment.
 * The kind word sets PremiseKind and PremisePurpose, and the number and room groups become
 * components.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.Parsing;

public sealed class PremiseDesignationParser
{
    /// <summary>
    /// Longer names come before their own prefixes («апартаменты» before «апарт», «квартира» before
    /// «кв»), so the kind group takes the whole word when both fit.
    /// </summary>
    internal const string KindNames =
        "нежилое помещение|жилое помещение|" +
        "апартаменты|апарт|квартира|кв|офис|оф|машино-место|машиноместо|м/м|м-м|мм|мпс|помещение|помещ|пом|комната|комн|ком";

    private const string RoomNames = "комната|комн|ком";
    private const string NumberSign = @"(?:№\s*)?";
    /// <summary>
    /// The lookahead needs at least one numeral letter, so the all-optional numeral cannot match
    /// empty; IgnoreCase from Syntax.Pattern lets lowercase through.
    /// </summary>
    private const string Roman = "(?=[IVXLCDM])M{0,3}(?:CM|CD|D?C{0,3})(?:XC|XL|L?X{0,3})(?:IX|IV|V?I{0,3})";
    /// <summary>
    /// Accepts a number with a letter suffix, an optional slash part and an optional hyphen tail,
    /// as in «12а/3-б», or a Roman numeral.
    /// </summary>
    private const string NumberToken = @"(?:[0-9]+[А-Яа-яЁёA-Za-z]*(?:\s*/\s*[0-9]+[А-Яа-яЁёA-Za-z]*)?(?:-(?:[0-9]+|[А-Яа-яЁёA-Za-z]+))?|" + Roman + ")";

    private static readonly Regex Pattern = Syntax.Pattern(
        // The kind and «№» are independently optional: «кв.5», «5».
        "^\\s*(?:(?<kind>" + KindNames + @")\.?\s*(?:№\s*)?)?" +
        @"(?<number>" + NumberToken + @")" +
        @"(?:\s*[,;]?\s*(?:комната|комн|ком)\.?\s*(?:№\s*)?(?<room>" + NumberToken + @"))?\s*$");

    // A comma followed by a room prefix continues the same designation («1/35, ком. 4»).
    private static readonly Regex ListSeparator = Syntax.Pattern(@";|,(?!\s*(?:комната|комн|ком)\.?\s*(?:№\s*)?(?=[0-9IVXLCDM]))");

    public PremiseDesignation? Parse(string? text) => ParseDetailed(text).Value;

    public ParseResult<PremiseDesignation> ParseDetailed(string? text)
    {
        string value = text ?? string.Empty;
        if (string.IsNullOrWhiteSpace(value))
            return new ParseResult<PremiseDesignation>(value, null, ParseStatus.NoAddress, 0);
        Match match = Pattern.Match(value);
        if (!match.Success)
            return new ParseResult<PremiseDesignation>(value, null, ParseStatus.Invalid, 0);

        string kindText = match.Groups["kind"].Value.ToLowerInvariant();
        // The checks run in order and the first hit wins, so «апарт» is tested before «кв». The
        // «помещение» phrases fall to Premise by suffix, and a missing kind gives Unknown. For
        // example, «Кв» lowers to «кв», which gives Apartment.
        PremiseKind kind =
            kindText.StartsWith("апарт", StringComparison.Ordinal) ? PremiseKind.Apartments :
            kindText.StartsWith("кв", StringComparison.Ordinal) ? PremiseKind.Apartment :
            kindText.StartsWith("оф", StringComparison.Ordinal) ? PremiseKind.Office :
            kindText is "мм" or "мпс" or "машино-место" or "машиноместо" or "м/м" or "м-м" ? PremiseKind.ParkingSpace :
            kindText.StartsWith("ком", StringComparison.Ordinal) ? PremiseKind.Room :
            kindText.StartsWith("пом", StringComparison.Ordinal) || kindText.EndsWith(" помещение", StringComparison.Ordinal) ? PremiseKind.Premise :
            PremiseKind.Unknown;
        PremisePurpose purpose = kindText is "жилое помещение" ? PremisePurpose.Living :
            kindText is "нежилое помещение" ? PremisePurpose.NonLiving : PremisePurpose.Unknown;
        Group roomGroup = match.Groups["room"];
        PremiseDesignation result = new(
            new AddressComponent<string>(Syntax.SlashSpacing.Replace(match.Groups["number"].Value, "/")),
            kind,
            roomGroup.Success ? new AddressComponent<string>(roomGroup.Value) : null,
            purpose);
        return new ParseResult<PremiseDesignation>(value, result, ParseStatus.Parsed, value.Length);
    }

    public IReadOnlyList<ParseResult<PremiseDesignation>> ParseList(string? text)
    {
        // Null gives an empty list, but an empty string gives one NoAddress entry, because Split
        // returns one empty segment. For example, «кв 1, кв 2; ком. 3» yields three entries.
        List<ParseResult<PremiseDesignation>> result = [];
        if (text is null)
            return result.AsReadOnly();
        foreach (string segment in ListSeparator.Split(text))
            result.Add(ParseDetailed(segment));
        return result.AsReadOnly();
    }
}

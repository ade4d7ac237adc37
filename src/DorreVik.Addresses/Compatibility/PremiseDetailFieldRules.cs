/*
 * Turns the raw text columns of one premise row into typed detail data, whose meaning depends on
 * whether the premise is residential or not. PremiseDetailFields carries the strings as read,
 * PremiseDetailFieldRules.Read trims, parses and filters them, and PremiseDetailData holds the
 * result. ReadReadable checks the address and number of a simpler row.
 */
using System;
using System.Globalization;
using System.Linq;
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.Compatibility;

/// <summary>
/// Raw column strings of one premise row, stored as given without validation.
/// </summary>
public sealed class PremiseDetailFields
{
    public PremiseDetailFields(
        string number,
        string cadastralNumber,
        string previousCadastralNumber,
        string totalArea,
        string auxiliary,
        string roomCount,
        string entranceNumber)
    {
        Number = number;
        CadastralNumber = cadastralNumber;
        PreviousCadastralNumber = previousCadastralNumber;
        TotalArea = totalArea;
        Auxiliary = auxiliary;
        RoomCount = roomCount;
        EntranceNumber = entranceNumber;
    }

    public string Number { get; }

    public string CadastralNumber { get; }

    public string PreviousCadastralNumber { get; }

    public string TotalArea { get; }

    public string Auxiliary { get; }

    public string RoomCount { get; }

    public string EntranceNumber { get; }
}

/// <summary>
/// Parsed premise details; the residential-only values are null for other uses.
/// </summary>
public sealed class PremiseDetailData
{
    public PremiseDetailData(
        PremiseUse use,
        string number,
        string cadastralNumber,
        string previousCadastralNumber,
        decimal? totalArea,
        decimal? livingArea,
        string roomCount,
        string entranceNumber,
        bool? isCommonProperty,
        string isCommonPropertyRaw)
    {
        Use = use;
        Number = number;
        CadastralNumber = cadastralNumber;
        PreviousCadastralNumber = previousCadastralNumber;
        TotalArea = totalArea;
        LivingArea = livingArea;
        RoomCount = roomCount;
        EntranceNumber = entranceNumber;
        IsCommonProperty = isCommonProperty;
        IsCommonPropertyRaw = isCommonPropertyRaw;
    }

    public PremiseUse Use { get; }

    public string Number { get; }

    public string CadastralNumber { get; }

    public string PreviousCadastralNumber { get; }

    public decimal? TotalArea { get; }

    public decimal? LivingArea { get; }

    public string RoomCount { get; }

    public string EntranceNumber { get; }

    public bool? IsCommonProperty { get; }

    public string IsCommonPropertyRaw { get; }
}

// Reads the detail columns of a premise row: the list number with a fallback to
// the number column, the cadastral numbers, the areas, the residential-only
// columns and the common-property flag of non-residential premises.
public sealed class PremiseDetailFieldRules
{
    /// <summary>
    /// The list number takes precedence over the number column. A row with no number, no cadastral
    /// number and no positive total area returns null. A total area of 0, or one that does not
    /// parse, does not keep a row alive.
    /// </summary>
    public PremiseDetailData Read(PremiseUse use, PremiseDetailFields fields, string listNumber)
    {
        var number = (listNumber ?? "").Trim();
        if (number.Length == 0)
        {
            number = (fields.Number ?? "").Trim();
        }

        var cadastral = (fields.CadastralNumber ?? "").Trim();
        var totalArea = Decimal(fields.TotalArea);
        if (number.Length == 0 && cadastral.Length == 0 && !(totalArea > 0))
        {
            return null;
        }

        // The auxiliary column is read as the common-property flag for non-residential premises
        // and as the living area for residential ones. Recognized yes/no words, such as "Да" or
        // "0", set the flag and clear the raw text. Any other value leaves the flag null and keeps
        // the trimmed text in IsCommonPropertyRaw.
        string auxiliary = use == PremiseUse.NonResidential ? NonEmpty(fields.Auxiliary) : null;
        bool? isCommonProperty = null;
        if (auxiliary is not null)
        {
            switch (auxiliary.ToLowerInvariant())
            {
                case "да" or "true" or "1": isCommonProperty = true; break;
                case "нет" or "false" or "0": isCommonProperty = false; break;
            }
        }

        return new PremiseDetailData(
            use,
            number,
            cadastral,
            NonEmpty(fields.PreviousCadastralNumber),
            totalArea,
            use == PremiseUse.Residential ? Decimal(fields.Auxiliary) : null,
            use == PremiseUse.Residential ? NonEmpty(fields.RoomCount) : null,
            use == PremiseUse.Residential ? NonEmpty(fields.EntranceNumber) : null,
            isCommonProperty,
            isCommonProperty is null ? auxiliary : null);
    }

    /// <summary>
    /// Returns null for a blank address, but throws FormatException when the address is present and
    /// the number is blank.
    /// </summary>
    public ReadablePremiseFields ReadReadable(string address, string number, string kindText)
    {
        if (string.IsNullOrWhiteSpace(address))
        {
            return null;
        }

        if (string.IsNullOrWhiteSpace(number))
        {
            throw new FormatException("Без номера помещения.");
        }

        return new ReadablePremiseFields(address ?? "", number ?? "", kindText);
    }

    private static string NonEmpty(string value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Commas become dots before parsing with the invariant culture, so "45,5" gives 45.5. A value
    /// with both separators, such as "1,234.5", becomes "1.234.5" and yields null.
    /// </summary>
    private static decimal? Decimal(string value)
        => string.IsNullOrWhiteSpace(value)
            || !decimal.TryParse(value.Trim().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var s)
            ? null
            : s;
}

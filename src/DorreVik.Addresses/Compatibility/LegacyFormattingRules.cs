/*
 * Turns separate address columns into one comma-joined line, strips apartment parts from address
 * text, joins postal fields, and pulls cadastral numbers out of premise fields. Column and postal
 * formatting skip blank values. Cadastral extraction needs the number to pass strict validation,
 * and an optional bracketed number becomes a premise hint.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;

using DorreVik.Addresses.Parsing;

namespace DorreVik.Addresses.Compatibility;

public sealed class AddressColumns
{
    public AddressColumns(
        string region,
        string oblast,
        string city,
        string settlement,
        string street,
        string house,
        string building)
    {
        Region = region;
        Oblast = oblast;
        City = city;
        Settlement = settlement;
        Street = street;
        House = house;
        Building = building;
    }

    public string Region { get; }

    public string Oblast { get; }

    public string City { get; }

    public string Settlement { get; }

    public string Street { get; }

    public string House { get; }

    public string Building { get; }
}

public sealed class ColumnAddressFormattingRules
{
    /// <summary>
    /// Each pattern needs a leading comma and digits, and every occurrence is removed
    /// case-insensitively: "ул. Мира, д. 5, кв. 12" becomes "ул. Мира, д. 5".
    /// </summary>
    private static readonly string[] ApartmentPatterns =
    [
        @",\s*кв\.\s*\d+",
        @",\s*кв\s+\d+",
        @",\s*квартира\s+\d+"
    ];

    /// <summary>
    /// Non-blank columns are trimmed and joined from region down to building. A house gets a "д. "
    /// prefix unless it already starts with "д." or "д ". A building gets "корп. " only when it
    /// parses as an integer under the given culture, so "2" becomes "корп. 2" and "2А" stays as it
    /// is.
    /// </summary>
    public string BuildAddressFromContext(AddressColumns ctx, CultureInfo culture)
    {
        List<string> parts = [];
        if (!TextChecks.IsBlank(ctx.Region)) parts.Add(ctx.Region.Trim());
        if (!TextChecks.IsBlank(ctx.Oblast)) parts.Add(ctx.Oblast.Trim());
        if (!TextChecks.IsBlank(ctx.City)) parts.Add(ctx.City.Trim());
        if (!TextChecks.IsBlank(ctx.Settlement)) parts.Add(ctx.Settlement.Trim());
        if (!TextChecks.IsBlank(ctx.Street)) parts.Add(ctx.Street.Trim());

        if (!TextChecks.IsBlank(ctx.House))
        {
            string house = ctx.House.Trim();
            if (!house.StartsWith("д.", StringComparison.OrdinalIgnoreCase)
                && !house.StartsWith("д ", StringComparison.OrdinalIgnoreCase))
            {
                house = "д. " + house;
            }

            parts.Add(house);
        }

        if (!TextChecks.IsBlank(ctx.Building))
        {
            string building = ctx.Building.Trim();
            if (int.TryParse(
                    building,
                    NumberStyles.Integer,
                    culture,
                    out _))
            {
                building = "корп. " + building;
            }

            parts.Add(building);
        }

        return string.Join(", ", parts);
    }

    [return: NotNullIfNotNull(nameof(address))]
    public string? RemoveApartmentFromAddress(string? address)
    {
        // Values that TextChecks.IsBlank treats as blank come back unchanged.
        if (TextChecks.IsBlank(address))
        {
            return address;
        }

        string result = address;
        foreach (string pattern in ApartmentPatterns)
        {
            result = Regex.Replace(
                result,
                pattern,
                "",
                RegexOptions.IgnoreCase);
        }

        return result.Trim();
    }

    public string FormatPostal(
        string? line1,
        string? line2,
        string? city,
        string? region,
        string? province,
        string? postalCode,
        string? country)
    {
        string?[] parts = [line1, line2, city, region, province, postalCode, country];
        // Fields that are null or whitespace are dropped; the others are kept untrimmed.
        return string.Join(", ", parts.Where(value => !string.IsNullOrWhiteSpace(value)));
    }
}

public sealed class EmbeddedCadastralRules
{
    /// <summary>
    /// Four colon-separated digit groups with an optional bracketed number: "10:20:0001001:15 (7)"
    /// yields "10:20:0001001:15" and the hint from normalizing "7".
    /// </summary>
    private static readonly Regex EmbeddedCadastralRegex = new(
        @"^\s*(\d{2}:\d{2}:\d{6,7}:\d+)\s*(?:\((\d+)\))?\s*$",
        RegexOptions.Compiled);

    private readonly CadastralInputValidator _input = new();
    private readonly PremiseCandidateRules _premiseCandidates = new();

    public bool TryExtractEmbeddedCadastral(
        string? premiseNumber,
        out string cadastralNumber,
        out string? numberHint)
    {
        // The outputs are reset first, so every false return leaves an empty number and no hint.
        cadastralNumber = "";
        numberHint = null;

        if (TextChecks.IsBlank(premiseNumber))
        {
            return false;
        }

        Match match = EmbeddedCadastralRegex.Match(premiseNumber);
        if (!match.Success)
        {
            return false;
        }

        string candidate = match.Groups[1].Value;
        if (!_input.Validate(candidate, CadastralInputMode.Strict).IsValid)
        {
            return false;
        }

        cadastralNumber = candidate;
        numberHint = match.Groups[2].Success
            ? _premiseCandidates.Normalize(match.Groups[2].Value)
            : null;
        return true;
    }

    /// <summary>
    /// Needs at least four components; the last is parsed as an int, and null is returned when it
    /// isn't one or doesn't fit.
    /// </summary>
    public int? ExtractCadastralTail(string? cadastralNumber)
    {
        if (TextChecks.IsBlank(cadastralNumber))
        {
            return null;
        }

        CadastralComponents components = CadastralComponents.Read(cadastralNumber);
        if (components.Count < 4)
        {
            return null;
        }

        return int.TryParse(components.Last, out int value) ? value : null;
    }
}

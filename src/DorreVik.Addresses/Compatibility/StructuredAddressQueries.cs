/*
 * Builds structured address query variants from address components and an apartment. Region and
 * house are formatted first, and when either is blank no variants are produced. The remaining
 * fields are then formatted into a full query, with extra variants that drop the house letter or,
 * in a region whose type is "город", the locality. Names are compared trimmed and
 * case-insensitively, so a city equal to the region, or a locality equal to the city, is left
 * empty rather than repeated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.Compatibility;

public sealed class StructuredAddressQueries
{
    public StructuredQueryVariants Build(AddressQueryComponents address, string apartment)
    {
        string region = FormatRegion(address.RegionName, address.RegionType);
        string house = FormatHouse(address.HouseNumber, address.LandPlotNumber, address.BuildingPartType, address.BuildingPart);
        if (TextChecks.IsBlank(region) || TextChecks.IsBlank(house))
        {
            return StructuredQueryVariants.None;
        }
        // City comes from address.City, falling back to the settlement; locality is formatted
        // after it because it is cleared when it equals the computed city.
        string city = FormatCity(address.City, address.Settlement, address.RegionName);
        string locality = FormatLocality(address.Area, address.City, address.Settlement, city);
        string street = address.Street?.Trim() ?? "";
        string premise = apartment.Trim();

        StructuredAddressQuery full = Query(region, city, locality, street, house, premise);
        List<StructuredAddressQuery> queries = [full];

        // A house with a letter is also queried without it.
        string withoutLetter = StripLetter(house);
        // Ordinal comparison: the letterless variant is added only when StripLetter actually
        // removed something, so houses without a letter get no duplicate query.
        if (!string.Equals(withoutLetter, house, StringComparison.Ordinal))
        {
            queries.Add(Query(region, city, locality, street, withoutLetter, premise));
        }
        // In a city region the address is also queried without the locality.
        if (IsRegionCity(address.RegionType) && !TextChecks.IsEmpty(locality))
        {
            // The non-empty locality check keeps this variant from repeating the full query.
            queries.Add(Query(region, city, "", street, house, premise));
        }
        return new StructuredQueryVariants(queries, false);
    }

    private static StructuredAddressQuery Query(string region, string city, string locality, string street, string house, string premise) =>
        new(region, city, locality, street, house, premise);

    private static string FormatRegion(string region, string regionType)
    {
        if (TextChecks.IsBlank(region))
        {
            return "";
        }
        // A city region carries no type suffix.
        if (IsRegionCity(regionType))
        {
            return region.Trim();
        }
        return TextChecks.IsBlank(regionType) ? region.Trim() : region.Trim() + " " + regionType.Trim();
    }

    private static bool IsRegionCity(string? regionType) =>
        string.Equals(regionType?.Trim(), "город", StringComparison.OrdinalIgnoreCase);

    private static string FormatCity(string? city, string? locality, string region)
    {
        // A blank city falls back to the settlement; a result equal to the region becomes empty.
        string? raw = TextChecks.IsBlank(city) ? locality?.Trim() : city.Trim();
        if (TextChecks.IsBlank(raw))
        {
            return "";
        }
        return Same(raw, region) ? "" : raw;
    }

    private static string FormatLocality(string? area, string? city, string? locality, string computedCity)
    {
        // The area is used unless it is blank or equals the raw city; otherwise the settlement is
        // used.
        string? raw = !TextChecks.IsBlank(area) && !Same(area, city) ? area.Trim() : locality?.Trim();
        return TextChecks.IsBlank(raw) || Same(raw, computedCity) ? "" : raw;
    }

    private static string FormatHouse(string? house, string? stead, string? blockType, string? block)
    {
        // The house number takes priority; the land plot number is used only when the house number
        // is blank.
        string? number = !TextChecks.IsBlank(house) ? house.Trim() : stead?.Trim();
        if (TextChecks.IsBlank(number))
        {
            return "";
        }
        string blockFull = FormatBlock(blockType, block);
        return TextChecks.IsEmpty(blockFull) ? number : number + " " + blockFull;
    }

    private static string FormatBlock(string? blockType, string? block)
    {
        List<string> tokens = [];
        if (!TextChecks.IsBlank(blockType))
        {
            tokens.Add(blockType.Trim());
        }
        if (!TextChecks.IsBlank(block))
        {
            tokens.AddRange(block.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }
        List<string> parts = [];
        string? kind = null;
        // A kind word sets the prefix for the next token only; a token with no kind word before it
        // gets "корп.", so block "1 2" gives "корп. 1 корп. 2". A trailing kind word with no token
        // after it is dropped.
        foreach (string token in tokens)
        {
            if (BlockKind(token) is string abbreviation)
            {
                kind = abbreviation;
                continue;
            }
            parts.Add((kind ?? "корп.") + " " + token);
            kind = null;
        }
        return string.Join(" ", parts);
    }

    // The abbreviation of a known house-part kind word, or null for any other token.
    private static string? BlockKind(string token) => HousePartTerminology.RecognizeExact(token.Trim().TrimEnd('.').ToLowerInvariant().Replace('ё', 'е')) switch
    {
        HousePartType.Building => "корп.",
        HousePartType.Structure => "стр.",
        HousePartType.Letter => "лит.",
        _ => null
    };

    // Drops every "лит." together with the letter that follows it.
    private static string StripLetter(string house)
    {
        string[] parts = house.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        List<string> kept = [];
        for (int index = 0; index < parts.Length; index++)
        {
            // A trailing "лит." with nothing after it is kept, so "12 лит." stays unchanged.
            if (parts[index] == "лит." && index + 1 < parts.Length)
            {
                index++;
                continue;
            }
            kept.Add(parts[index]);
        }
        return string.Join(" ", kept);
    }

    private static bool Same(string? left, string? right) =>
        string.Equals(left?.Trim(), right?.Trim(), StringComparison.OrdinalIgnoreCase);
}

/*
 * Renders a RussianAddress as one text line, with a layout chosen by the style: street only, house
 * parts only, or the full line from region down to office. Each part is appended only when it has
 * non-blank text. The full layout puts separators after every part and removes doubled or trailing
 * ones at the end.
 */
namespace DorreVik.Addresses.Formatting;

using System.Text;
using Model;

/// <summary>
/// Внутренний источник заранее нормализованной разметки для адреса без изменения его данных.
/// </summary>
internal sealed class LabeledAddressFormattingStrategy(AddressLabelStyle style) : IFormattingStrategy
{
    /// <inheritdoc />
    public string Format(RussianAddress address, AddressFormatOptions options)
    {
        var text = new StringBuilder();
        var house = address.House;
        if (style == AddressLabelStyle.Street)
        {
            // The city goes in without a separator because AppendStreetPart adds ', ' only when
            // text already exists; house data is ignored in this style.
            if (options.ShowCity && !string.IsNullOrWhiteSpace(address.City.Value))
                _ = text.Append(address.City.Value);
            AppendStreetPart(text, address.Locality.Value);
            AppendStreetPart(text, address.Street.Value);
            return text.ToString().Trim();
        }
        if (style == AddressLabelStyle.HouseParts)
        {
            if (!string.IsNullOrWhiteSpace(house?.Number.Value))
                _ = text.Append(house?.Number.Value);
            AppendPart(text, ", к. ", house?.FindPart(HousePartType.Building)?.Value);
            AppendPart(text, ", строение ", house?.FindPart(HousePartType.Structure)?.Value);
            AppendPart(text, ", лит. ", house?.FindPart(HousePartType.Letter)?.Value?.ToUpper());
            // TrimStart covers a house with no number: building 2 alone gives ', к. 2', which ends
            // as 'к. 2'.
            return text.ToString().TrimStart(',').Trim();
        }
        if (options.ShowRegion)
            AppendPart(text, "", address.Region.Value, ", ");
        if (options.ShowCity)
        {
            AppendPart(text, "", address.AdministrativeArea.Value, ", ");
            // A city equal to its region is written once, under the region.
            if (address.City.Value != address.Region.Value)
                AppendPart(text, "", address.City.Value, ", ");
        }
        AppendPart(text, "", address.Locality.Value, ", ");
        AppendPart(text, "", address.Street.Value, ", ");
        if (!string.IsNullOrWhiteSpace(house?.Number.Value))
            _ = text.Append(style != AddressLabelStyle.InvertedDefaultType && !string.IsNullOrEmpty(house?.HouseType) ? house!.HouseType : "дом").Append(' ').Append(house?.Number.Value);
        AppendPart(text, ", к. ", house?.FindPart(HousePartType.Building)?.Value);
        AppendPart(text, ", строение ", house?.FindPart(HousePartType.Structure)?.Value);
        AppendPart(text, ", лит. ", house?.FindPart(HousePartType.Letter)?.Value?.ToUpper());
        AppendPart(text, ", офис ", address.Premise?.Number.Value);
        // The cleanup joins parts around missing values: street plus building only gives 'Улица, ,
        // к. 2', which becomes 'Улица,, к. 2' and then 'Улица, к. 2'. The final TrimEnd drops the
        // separator left after the last part.
        return text.ToString().Replace("  ", " ").Replace(" ,", ",").Replace(",,", ",").Trim().TrimEnd(',');
    }
    private static void AppendPart(StringBuilder text, string prefix, string? value, string suffix = "")
    {
        // A whitespace-only value skips its prefix and suffix too, so no stray label is written.
        if (!string.IsNullOrWhiteSpace(value))
            _ = text.Append(prefix).Append(value).Append(suffix);
    }
    private static void AppendStreetPart(StringBuilder text, string value)
    {
        // Части улицы соединяются явной пунктуацией без изменения названия.
        if (string.IsNullOrWhiteSpace(value))
            return;
        // The separator goes only between parts, so the result never starts with a comma.
        if (text.Length > 0)
            _ = text.Append(", ");
        _ = text.Append(value);
    }
}

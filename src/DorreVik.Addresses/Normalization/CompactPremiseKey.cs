/*
 * Reduces a premise designation to a compact key by removing a leading apartment label, a "№" sign
 * and commas; Create also uppercases the result.
 */
using System;

namespace DorreVik.Addresses.Normalization;

public sealed class CompactPremiseKey
{
    private static readonly string[] ApartmentLabels = { "квартира", "кв" };

    public string Normalize(string? value)
    {
        string text = StripApartmentLabel((value ?? string.Empty).Trim());
        if (text.Length > 0 && text[0] == '№') { text = text.Substring(1).TrimStart(); }
        return text.Replace(",", string.Empty).Trim();
    }

    public string Create(string? value) => Normalize(value).ToUpperInvariant();

    private static string StripApartmentLabel(string value)
    {
        foreach (string label in ApartmentLabels)
        {
            if (!value.StartsWith(label, StringComparison.OrdinalIgnoreCase)) { continue; }
            int end = label.Length;
            // A label followed directly by a letter is part of a longer word and is kept. For
            // example, "кв. № 12,а" becomes "12а", and Create gives "12А".
            if (end < value.Length && char.IsLetter(value[end])) { continue; }
            while (end < value.Length && !char.IsLetterOrDigit(value[end])) { end++; }
            return value.Substring(end);
        }

        return value;
    }
}

using System;
using System.Globalization;
using System.Text.RegularExpressions;
using DorreVik.Addresses.Parsing;

namespace DorreVik.Addresses.Compatibility;

/// <summary>
/// Source/cadastral adapter rules: flat-number shape, house identity
/// matching by identifier or cadastral number, quarter/object number from a
/// cadastral number, and Russian area parsing (",").
/// </summary>
public sealed class SourceCadastralFieldRules
{
    public bool IsPlainFlatNumber(string? premiseNumber)
    {
        if (TextChecks.IsBlank(premiseNumber))
        {
            return false;
        }

        var normalized = premiseNumber!.Trim();
        // This must run first, because "12н" and "12-н" would otherwise pass as a digit plus a
        // letter suffix.
        if (Regex.IsMatch(normalized, @"^\d+-?н$", RegexOptions.IgnoreCase))
        {
            return false;
        }

        // Digits with at most one letter suffix, e.g. "12" or "12а".
        return Regex.IsMatch(normalized, @"^\d+[а-яa-zё]?$", RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// True when a raw result identifies the canonical house by its identifier
    /// or cadastral number. Textual addresses never enter this decision.
    /// </summary>
    public bool HouseIdentityMatches(
        ExternalHouseReferences canon,
        string? responseIdentifier,
        string? responseCadastralNumber)
    {
        // A blank value on either side skips that reference. Values are trimmed and compared
        // ignoring case.
        if (!TextChecks.IsBlank(canon.Identifier)
            && !TextChecks.IsBlank(responseIdentifier)
            && string.Equals(canon.Identifier!.Trim(), responseIdentifier!.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (!TextChecks.IsBlank(canon.CadastralNumber)
            && !TextChecks.IsBlank(responseCadastralNumber)
            && string.Equals(
                canon.CadastralNumber!.Trim(),
                responseCadastralNumber!.Trim(),
                StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return false;
    }

    /// <summary>All but the last component: the quarter of a four-part number.</summary>
    public string? ExtractQuarter(string? cadastralNumber)
    {
        var components = CadastralComponents.Read(cadastralNumber);
        // Only a four-part number yields a quarter; any other component count gives null.
        return components.Count == 4 ? components.Prefix(3) : null;
    }

    /// <summary>The trailing number component of a four-part cadastral number.</summary>
    public int? ExtractObjectNumber(string? cadastralNumber)
    {
        var components = CadastralComponents.Read(cadastralNumber);
        if (components.Count != 4)
        {
            return null;
        }

        // A non-numeric last component, or one that overflows int, gives null.
        return int.TryParse(components[3], out var n) ? n : null;
    }

    /// <summary>Russian-comma-tolerant decimal parse; null on blank or invalid.</summary>
    public decimal? ParseArea(string? areaStr)
    {
        if (TextChecks.IsBlank(areaStr))
        {
            return null;
        }

        // The comma becomes a dot, so "12,5" parses as 12.5 under the invariant culture.
        return decimal.TryParse(
                   areaStr!.Replace(',', '.'),
                   NumberStyles.Any,
                   CultureInfo.InvariantCulture,
                   out var result)
            ? result
            : null;
    }
}

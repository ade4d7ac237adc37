/*
 * Validates cadastral numbers and cadastral quarters with anchored regular expressions and keeps
 * them as strings compared ordinally. A full number is the quarter syntax followed by ":" and an
 * object number, so the number's quarter is built from its first three components.
 */
using System;
using System.Text.RegularExpressions;
using DorreVik.Addresses.Parsing;

namespace DorreVik.Addresses.Model;

/// <summary>Синтаксически проверенный кадастровый объект. Он не сопоставляется молча с ГАР.</summary>
public sealed class CadastralNumber : IEquatable<CadastralNumber>
{
    /// <summary>
    /// \A and \z anchor the whole string, rejecting a trailing newline that $ would allow. For
    /// example, "77:01:0001001:15" matches, with quarter groups of 2, 2 and 7 digits. A match that
    /// runs longer than a second throws RegexMatchTimeoutException.
    /// </summary>
    private static readonly Regex Pattern = new Regex(
        @"\A" + CadastralQuarter.Syntax + @":[0-9]+\z",
        RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));

    private CadastralNumber(string value, CadastralComponents components)
    {
        Value = value;
        Quarter = new CadastralQuarter(components.Prefix(3), components);
        ObjectNumber = components[3];
    }

    public string Value { get; }
    public CadastralQuarter Quarter { get; }
    public string ObjectNumber { get; }

    public static bool TryParse(string? text, out CadastralNumber? value)
    {
        value = null;
        // Outer whitespace is trimmed before matching, and the trimmed text becomes Value; null
        // fails.
        string number = text?.Trim() ?? string.Empty;
        if (!Pattern.IsMatch(number)) { return false; }
        value = new CadastralNumber(number, CadastralComponents.Read(number));
        return true;
    }

    /// <summary>
    /// Comparison is on the exact text, so leading zeros count: an object number "015" differs from
    /// "15".
    /// </summary>
    public bool Equals(CadastralNumber other)
        => other != null && string.Equals(Value, other.Value, StringComparison.Ordinal);
    public override bool Equals(object obj) => obj is CadastralNumber other && Equals(other);
    public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(Value);
    public override string ToString() => Value;
}

/// <summary>Кадастровый квартал; не имя объекта ГАР.</summary>
public sealed class CadastralQuarter : IEquatable<CadastralQuarter>
{
    /// <summary>
    /// Shared with CadastralNumber's pattern; the third group accepts six or seven digits.
    /// </summary>
    internal const string Syntax = "[0-9]{2}:[0-9]{2}:[0-9]{6,7}";
    private static readonly Regex Pattern = new Regex(
        @"\A" + Syntax + @"\z", RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));

    internal CadastralQuarter(string value, CadastralComponents components)
    {
        Value = value;
        // DistrictCode is taken from the first two components.
        DistrictCode = components.Prefix(2);
    }

    public string Value { get; }
    public string DistrictCode { get; }

    public static bool TryParse(string? text, out CadastralQuarter? value)
    {
        value = null;
        string quarter = text?.Trim() ?? string.Empty;
        if (!Pattern.IsMatch(quarter)) { return false; }
        value = new CadastralQuarter(quarter, CadastralComponents.Read(quarter));
        return true;
    }

    public bool Equals(CadastralQuarter other)
        => other != null && string.Equals(Value, other.Value, StringComparison.Ordinal);
    public override bool Equals(object obj) => obj is CadastralQuarter other && Equals(other);
    public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(Value);
    public override string ToString() => Value;
}

/*
 * Parses and canonicalizes identifiers from three separate systems: GUIDs for Fias, positive
 * integers for Gars, and cadastral numbers. An AddressReference pairs a raw value with its system
 * and object level, and AddressIdentitySet keeps references together with supporting evidence.
 * AddressIdentifierParser decides whether a reference yields a canonical official value. Values
 * are checked when they are canonicalized, not when a reference is built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DorreVik.Addresses.Parsing;

namespace DorreVik.Addresses.Model;

/// <summary>Пустой GUID отличается от missing и invalid.</summary>
public enum AddressGuidStatus
{
    /// <summary>
    /// Null, empty or whitespace-only text.
    /// </summary>
    Missing,
    Invalid,
    /// <summary>
    /// The text parses as a GUID but equals Guid.Empty.
    /// </summary>
    Empty,
    Valid,
}

/// <summary>Формат идентификатора определяется его системой; это контрактный парсер.</summary>
public sealed class AddressIdentifierParser
{
    public bool TryParseGarGuid(string? text, out Guid value)
        => ReadGarGuid(text, out value) == AddressGuidStatus.Valid;

    public AddressGuidStatus ReadGarGuid(string? text, out Guid value)
    {
        // The out value is set before the early returns so that it is defined on every path.
        value = Guid.Empty;
        if (string.IsNullOrWhiteSpace(text)) { return AddressGuidStatus.Missing; }
        if (!Guid.TryParse(text, out value)) { return AddressGuidStatus.Invalid; }
        return value == Guid.Empty ? AddressGuidStatus.Empty : AddressGuidStatus.Valid;
    }

    /// <summary>
    /// NumberStyles.None admits digits only, with no sign, spaces or separators. Zero, null and
    /// values that overflow long all fail, so "007" yields 7 while "+7" and "0" fail.
    /// </summary>
    public bool TryParseGarObjectId(string? text, out long value)
        => long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value) && value > 0;

    public bool TryParseCadastralNumber(string? text, out string? value)
    {
        // The trimmed text is handed back even when parsing fails, and a null input becomes an
        // empty string.
        value = text?.Trim() ?? string.Empty;
        return CadastralNumber.TryParse(value, out _);
    }

    /// <summary>
    /// Checks for null itself because CanonicalOfficialValue throws on a null reference.
    /// </summary>
    public bool IsOfficial(AddressReference? reference) => reference != null && CanonicalOfficialValue(reference) != null;

    /// <summary>Каноническое значение идентификатора в его системе;
    /// три системы остаются раздельными и никогда не объединяются.</summary>
    internal string? CanonicalOfficialValue(AddressReference? reference)
    {
        if (reference == null)
        {
            throw new ArgumentNullException(nameof(reference));
        }

        // A reference whose level is Unknown or not a defined enum value is never official,
        // however well-formed its value.
        if (reference.Level == AddressObjectLevel.Unknown
            || !Enum.IsDefined(typeof(AddressObjectLevel), reference.Level))
        {
            return null;
        }

        // Each system uses only its own parser, so a GUID filed under Gars yields null rather than
        // being tried as Fias. GUIDs come back in the hyphenated "D" form, whatever format was
        // parsed.
        switch (reference.System)
        {
            case AddressIdentifierSystem.Fias:
                return TryParseGarGuid(reference.Value, out Guid guid)
                    ? guid.ToString("D") : null;
            case AddressIdentifierSystem.Gars:
                return TryParseGarObjectId(reference.Value, out long objectId)
                    ? objectId.ToString(CultureInfo.InvariantCulture) : null;
            case AddressIdentifierSystem.Cadastral:
                return TryParseCadastralNumber(reference.Value, out string? cadastral)
                    ? cadastral : null;
            default:
                return null;
        }
    }
}

/// <summary>
/// Only blank values are rejected; the value is stored untrimmed and is not checked against its
/// system.
/// </summary>
public sealed class AddressReference
{
    public AddressReference(AddressIdentifierSystem system, AddressObjectLevel level, string value,
        AddressReferenceSource source = AddressReferenceSource.Unknown)
    {
        if (string.IsNullOrWhiteSpace(value)) { throw new ArgumentException("Идентификатор не может быть пустым.", nameof(value)); }
        System = system;
        Level = level;
        Value = value;
        Source = source;
    }

    public AddressIdentifierSystem System { get; }
    public AddressObjectLevel Level { get; }
    public string Value { get; }
    public AddressReferenceSource Source { get; }
}

public sealed class AddressEvidence
{
    public AddressEvidence(string fact, AddressReferenceSource source,
        AddressObjectLevel level = AddressObjectLevel.Unknown, DateTimeOffset? observedAt = null, string? rule = null)
    {
        if (string.IsNullOrWhiteSpace(fact)) { throw new ArgumentException("Факт не может быть пустым.", nameof(fact)); }
        Fact = fact;
        Source = source;
        Level = level;
        ObservedAt = observedAt;
        Rule = rule;
    }

    public string Fact { get; }
    public AddressReferenceSource Source { get; }
    public AddressObjectLevel Level { get; }
    public DateTimeOffset? ObservedAt { get; }
    public string? Rule { get; }
}

public sealed class AddressIdentitySet
{
    public AddressIdentitySet()
    { References = new List<AddressReference>().AsReadOnly(); Evidence = new List<AddressEvidence>().AsReadOnly(); }

    /// <summary>
    /// Inputs are copied into read-only lists, so later changes to the source collections do not
    /// show here. A null sequence gives an empty list.
    /// </summary>
    public AddressIdentitySet(IEnumerable<AddressReference>? references,
        IEnumerable<AddressEvidence>? evidence)
    {
        var referenceItems = new List<AddressReference>();
        if (references != null) { referenceItems.AddRange(references); }
        var evidenceItems = new List<AddressEvidence>();
        if (evidence != null) { evidenceItems.AddRange(evidence); }
        References = referenceItems.AsReadOnly();
        Evidence = evidenceItems.AsReadOnly();
    }

    public IList<AddressReference> References { get; }
    public IList<AddressEvidence> Evidence { get; }

    /// <summary>
    /// Returns the first match in insertion order, or null if there is none; later duplicates for
    /// the same system and level are never returned.
    /// </summary>
    public AddressReference? Find(AddressIdentifierSystem system, AddressObjectLevel level)
    {
        foreach (AddressReference reference in References)
        {
            if (reference.System == system && reference.Level == level) { return reference; }
        }

        return null;
    }
}

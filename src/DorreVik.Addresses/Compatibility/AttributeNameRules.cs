using System;
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.Compatibility;

/// <summary>Помощник сравнения названий атрибутов с учётом token и сокращений.</summary>
public sealed class AttributeNameRules
{
    /// <summary>Приводит существующий формат к нормализованному имени без разделителей.</summary>
    /// <param name="name">Нормализуемое значение.</param>
    /// <returns>Текст в совместимом нормализованном формате.</returns>
    public string NormalizeName(string? name)
    {
        if (TextChecks.IsBlank(name))
        {
            return "";
        }

        // A null separator splits on any whitespace, so whitespace runs and the ends collapse to
        // single spaces.
        var tokens = AddressTextFolding.FoldKnownText(name!)
            .Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        return string.Join(" ", tokens);
    }

    /// <summary>Проверяет, может ли метка содержать кадастровый номер здания, а не участка.</summary>
    /// <param name="label">Метка атрибута.</param>
    /// <returns>True, если метка указывает на здание/сооружение или на кадастровый номер без упоминания участка.</returns>
    public bool MayContainBuildingCadastralNumber(string? label)
    {
        // Lower-casing lets the ordinal searches match capitalised labels. A null label becomes
        // empty and returns false.
        var normalized = label?.ToLowerInvariant() ?? string.Empty;
        var refersToBuilding = normalized.IndexOf("кадастр", StringComparison.Ordinal) >= 0 &&
                               (normalized.IndexOf("здан", StringComparison.Ordinal) >= 0 ||
                                normalized.IndexOf("сооружен", StringComparison.Ordinal) >= 0);
        // Any label with "кадастровый номер" and no "участ" counts, even without a building word,
        // so a bare "Кадастровый номер" returns true.
        var unlabeledCadastralNumber = normalized.IndexOf("кадастровый номер", StringComparison.Ordinal) >= 0 &&
                                      normalized.IndexOf("участ", StringComparison.Ordinal) < 0;
        return refersToBuilding || unlabeledCadastralNumber;
    }

    /// <summary>Проверяет, что метка называет кадастровый номер здания, сооружения или дома, но не участка.</summary>
    public bool NamesBuildingCadastralNumber(string? label)
    {
        var normalized = label?.ToLowerInvariant() ?? string.Empty;
        // This check is stricter than MayContainBuildingCadastralNumber: "участ" rejects the label
        // even when a building word is present, and "дом" also counts as a building word.
        return normalized.IndexOf("кадастров", StringComparison.Ordinal) >= 0 &&
               (normalized.IndexOf("здан", StringComparison.Ordinal) >= 0 ||
                normalized.IndexOf("сооружен", StringComparison.Ordinal) >= 0 ||
                normalized.IndexOf("дом", StringComparison.Ordinal) >= 0) &&
               normalized.IndexOf("участ", StringComparison.Ordinal) < 0;
    }
}

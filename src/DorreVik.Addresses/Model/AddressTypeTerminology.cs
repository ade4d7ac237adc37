/*
 * Maps abbreviated or variant type labels for houses, cities, localities and streets to one full
 * canonical name per field, using a table built once when the type loads. Keys carry the field
 * name, so one abbreviation can mean different things in different fields: "д" is "дом" for
 * HouseType but "деревня" for LocalityType.
 */
using System;
using System.Collections.Generic;

namespace DorreVik.Addresses.Model;

public static class AddressTypeTerminology
{
    private static readonly IReadOnlyDictionary<string, string> Aliases = CreateAliases();

    public static string? Normalize(AddressField field, string? label)
    {
        if (label == null) { return null; }
        // Trimming happens before trailing dots are stripped, so "Ул. " becomes "ул". ё is not
        // folded here, which is why both spellings of посёлок are listed.
        string key = label.Trim().TrimEnd('.').ToLowerInvariant();
        // An unlisted label is returned cleaned rather than null: "Проезжая." gives "проезжая",
        // while "пр-т" with StreetType gives "проспект".
        return Aliases.TryGetValue(field + ":" + key, out string canonical) ? canonical : key;
    }

    private static IReadOnlyDictionary<string, string> CreateAliases()
    {
        // Ordinal comparison is enough because Normalize lowercases keys before the lookup.
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        Add(result, AddressField.HouseType, "дом", "д");
        Add(result, AddressField.HouseType, "владение", "вл", "влд");
        Add(result, AddressField.HouseType, "домовладение", "двлд");
        Add(result, AddressField.CityType, "город", "г");
        Add(result, AddressField.LocalityType, "город", "г");
        Add(result, AddressField.LocalityType, "деревня", "д");
        Add(result, AddressField.LocalityType, "посёлок", "п", "поселок", "пос");
        Add(result, AddressField.LocalityType, "посёлок городского типа", "пгт", "поселок городского типа");
        Add(result, AddressField.LocalityType, "рабочий посёлок", "рп", "рабочий поселок");
        Add(result, AddressField.LocalityType, "дачный посёлок", "дп", "дачный поселок");
        Add(result, AddressField.LocalityType, "село", "с");
        Add(result, AddressField.LocalityType, "станица", "ст-ца");
        Add(result, AddressField.LocalityType, "хутор", "х");
        Add(result, AddressField.StreetType, "улица", "ул");
        Add(result, AddressField.StreetType, "проспект", "пр-т", "пр-кт");
        Add(result, AddressField.StreetType, "переулок", "пер");
        Add(result, AddressField.StreetType, "проезд", "пр-д");
        Add(result, AddressField.StreetType, "бульвар", "б-р");
        Add(result, AddressField.StreetType, "площадь", "пл");
        Add(result, AddressField.StreetType, "набережная", "наб");
        Add(result, AddressField.StreetType, "шоссе", "ш");
        Add(result, AddressField.StreetType, "микрорайон", "мкр");
        Add(result, AddressField.StreetType, "квартал", "кв-л");
        Add(result, AddressField.StreetType, "аллея", "ал");
        Add(result, AddressField.StreetType, "тупик", "туп");
        Add(result, AddressField.StreetType, "просека", "пр-ка");
        Add(result, AddressField.StreetType, "тракт");
        Add(result, AddressField.StreetType, "территория", "тер");
        return result;
    }

    private static void Add(IDictionary<string, string> target, AddressField field, string canonical, params string[] aliases)
    {
        // Each canonical name is also registered as its own alias. Dictionary.Add throws on a
        // repeated key, so a duplicate label within one field makes the type fail to initialize.
        target.Add(field + ":" + canonical, canonical);
        foreach (string alias in aliases) { target.Add(field + ":" + alias, canonical); }
    }
}

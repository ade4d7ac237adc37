namespace DorreVik.Addresses.Rules;

/// <summary>Типы поселений, заменяющих город, в том виде, в каком их сохраняет разбор адреса.</summary>
internal static class LocalityPrefixes
{
    /// <summary>
    /// Lowercase, with short and full forms, spelled both with and without ё.
    /// </summary>
    internal static readonly string[] Values =
        { "д", "деревня", "с", "село", "п", "пос", "поселок", "посёлок", "пгт", "рп", "дп", "снт", "ст-ца", "станица", "х", "хутор" };
}

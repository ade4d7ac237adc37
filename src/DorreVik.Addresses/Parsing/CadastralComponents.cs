namespace DorreVik.Addresses.Parsing;

/// <summary>Части кадастрового номера между двоеточиями, как они записаны; проверяют их вызывающие.</summary>
internal sealed class CadastralComponents
{
    private readonly string[] _parts;

    private CadastralComponents(string[] parts) => _parts = parts;

    /// <summary>
    /// Null or empty text gives zero parts. Otherwise Split keeps empty parts, so "1::2" has three.
    /// </summary>
    internal static CadastralComponents Read(string? text) => new(string.IsNullOrEmpty(text) ? [] : text.Split(':'));

    internal int Count => _parts.Length;

    internal string this[int index] => _parts[index];

    /// <summary>
    /// Throws when Count is zero.
    /// </summary>
    internal string Last => _parts[^1];

    /// <summary>Первые <paramref name="count"/> частей через двоеточие: 3 — квартал, 2 — код округа.</summary>
    internal string Prefix(int count) => string.Join(":", _parts, 0, count);
}

/*
 * IsBlank also counts whitespace-only text as blank, while IsEmpty does not; a false result from
 * either proves non-null.
 */
using System.Diagnostics.CodeAnalysis;

namespace DorreVik.Addresses.Compatibility;

internal static class TextChecks
{
    internal static bool IsBlank([NotNullWhen(false)] string? value) => string.IsNullOrWhiteSpace(value);

    internal static bool IsEmpty([NotNullWhen(false)] string? value) => string.IsNullOrEmpty(value);
}

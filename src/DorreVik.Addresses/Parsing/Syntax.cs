/*
 * Shared regex helpers: a factory for culture-invariant, case-insensitive patterns with a
 * one-second timeout, plus a slash-spacing pattern.
 */
using System;
using System.Text.RegularExpressions;

namespace DorreVik.Addresses.Parsing;

internal static class Syntax
{
    internal static Regex Pattern(string pattern) => new(pattern, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1));

    internal static readonly Regex SlashSpacing = new(@"\s*/\s*");
}

/*
 * Folds text for comparison: trims it, lowercases it invariantly and turns ё into е. Designations
 * also replace Latin letters that look like Cyrillic ones with those Cyrillic letters.
 */
using System;

namespace DorreVik.Addresses.Model;

internal static class AddressTextFolding
{
    /// <summary>
    /// The two strings are aligned by position: the Latin letter at each index becomes the Cyrillic
    /// letter at that index.
    /// </summary>
    private const string LatinLookalikes = "abcehkmoptxy";
    private const string CyrillicLookalikes = "авсенкмортху";

    internal static string? FoldText(string? value) =>
        value == null ? null : FoldKnownText(value);

    internal static string FoldKnownText(this string value) =>
        value.Trim().ToLowerInvariant().Replace('ё', 'е');

    internal static string? FoldDesignation(string? value)
    {
        string? text = FoldText(value);
        if (text == null) { return null; }
        char[] chars = text.ToCharArray();
        for (int i = 0; i < chars.Length; i++)
        {
            int latinIndex = LatinLookalikes.IndexOf(chars[i]);
            if (latinIndex >= 0) { chars[i] = CyrillicLookalikes[latinIndex]; }
        }

        return new string(chars);
    }
}

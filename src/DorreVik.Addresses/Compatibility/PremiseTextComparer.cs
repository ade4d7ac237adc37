/*
 * Orders premise and house numbers the way people read them: text runs compare ordinal-ignore-case
 * and digit runs compare as numbers, so "2" sorts before "10" and "кв 9" before "кв 10". The same
 * type holds static helpers that strip label words from apartment numbers and rank premises into
 * display groups, either from a known PremiseUse or, when that is missing, from the label text.
 * One shared Instance can serve all callers because the comparer keeps no state and its regexes
 * and prefix table are static and read-only.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DorreVik.Addresses.Compatibility;

public sealed class PremiseTextComparer : IComparer<string?>
{
    /// <summary>
    /// Null sorts before any string, and two nulls or the same reference are equal.
    /// </summary>
    public int Compare(string? x, string? y)
    {
        if (ReferenceEquals(x, y))
        {
            return 0;
        }

        if (x is null)
        {
            return -1;
        }

        if (y is null)
        {
            return 1;
        }

        // Digit runs are found up front. xIndex and yIndex walk the strings, while xMatch and
        // yMatch point at the next unconsumed digit run in each.
        var xMatches = NumberRegex.Matches(x);
        var yMatches = NumberRegex.Matches(y);
        var xIndex = 0;
        var yIndex = 0;
        var xMatch = 0;
        var yMatch = 0;

        while (xIndex < x.Length && yIndex < y.Length)
        {
            // With no digit run left, the text part stretches to the end of the string.
            var nextX = xMatch < xMatches.Count ? xMatches[xMatch] : null;
            var nextY = yMatch < yMatches.Count ? yMatches[yMatch] : null;
            var xNumber = nextX?.Index ?? x.Length;
            var yNumber = nextY?.Index ?? y.Length;
            var xText = x.Substring(xIndex, xNumber - xIndex);
            var yText = y.Substring(yIndex, yNumber - yIndex);
            // Each pass compares the text before the next digit run. For "12a" against "12b", the
            // first pass compares two empty prefixes and the numbers 12 and 12 tie, so the second
            // pass decides on "a" against "b".
            var result = string.Compare(xText, yText, StringComparison.OrdinalIgnoreCase);
            if (result != 0)
            {
                return result;
            }

            xIndex = xNumber;
            yIndex = yNumber;
            // Both strings stand at a digit run only when their text prefixes matched and both
            // still have numbers left.
            if (nextX is not null && nextX.Index == xIndex && nextY is not null && nextY.Index == yIndex)
            {
                // A run too long for long fails TryParse, so such runs fall back to an ordinal
                // comparison of the digits.
                if (long.TryParse(nextX.Value, out var xNumeric)
                    && long.TryParse(nextY.Value, out var yNumeric))
                {
                    result = xNumeric.CompareTo(yNumeric);
                    if (result != 0)
                    {
                        return result;
                    }
                }
                else
                {
                    result = string.Compare(nextX.Value, nextY.Value, StringComparison.OrdinalIgnoreCase);
                    if (result != 0)
                    {
                        return result;
                    }
                }

                // Equal numbers skip past both runs and go on with the following text. For
                // example, "007" and "7" tie here.
                xIndex = nextX.Index + nextX.Length;
                yIndex = nextY.Index + nextY.Length;
                xMatch++;
                yMatch++;
                continue;
            }

            // The text matched, but only x continues with a number while y has ended, so x sorts
            // after: "А" comes before "А1". The next check is the mirror case.
            if (nextX is not null && nextX.Index == xIndex)
            {
                return 1;
            }

            if (nextY is not null && nextY.Index == yIndex)
            {
                return -1;
            }
        }

        // The loop stops when either string is used up, and the shorter one then sorts first. For
        // example, "5" comes before "5 корп", and "7" comes before "007".
        return x.Length.CompareTo(y.Length);
    }

    /// <summary>
    /// Strips the "квартира/помещение/комната/..." noise that cadastral road
    /// addresses carry (upstream GetActualApartmentNumber), so "кв. 290" label-
    /// matches catalog premise "290". Does NOT strip the letter of "литера А"
    /// groups: normalized keys keep it.
    /// </summary>
    public static string NormalizeApartmentNumber(string? apartmentNumber)
    {
        // Blank input yields an empty string, not null.
        if (TextChecks.IsBlank(apartmentNumber))
        {
            return string.Empty;
        }

        var value = apartmentNumber!.Trim();
        // Each pass strips leading '№', '.' and ',' and then at most one label prefix. Passes
        // repeat until one removes nothing, so "кв. № 290" goes to "№ 290" and then to "290".
        while (true)
        {
            var previous = value.Length;
            while (value.Length > 0 && (value[0] == '№' || value[0] == '.' || value[0] == ','))
            {
                value = value.Substring(1).TrimStart();
            }

            // The first matching prefix wins and the loop breaks, so any leftover label is handled
            // by the next pass.
            foreach (var prefix in ApartmentNumberPrefixes)
            {
                if (value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    value = value.Substring(prefix.Length).TrimStart();
                    break;
                }
            }

            if (value.Length == previous)
            {
                return value;
            }
        }
    }

    /// <summary>
    /// Ranks premises for grouping: 1 for apartments, 2 for non-residential, 3 for parking and
    /// storage, and 4 for everything else. A parking or storage word in the number outranks even a
    /// known purpose.
    /// </summary>
    public static int GetPremiseGroupOrder(PremiseUse? purpose, string? premiseNumber)
    {
        if (!TextChecks.IsBlank(premiseNumber) && MachinePlaceRegex.IsMatch(premiseNumber!))
        {
            return 3;
        }

        // Any other purpose value, including null, falls through to the label-prefix checks.
        switch (purpose)
        {
            case PremiseUse.Residential:
                return 1; // apartments
            case PremiseUse.NonResidential:
                return 2; // non-residential premises
            case PremiseUse.Other:
                return 4; // parking/storage/offices/other
        }

        if (HasApartmentPrefix(premiseNumber))
        {
            return 1;
        }

        if (HasNonResidentialPrefix(premiseNumber))
        {
            return 2;
        }

        return 4;
    }

    /// <summary>
    /// Ranks by purpose alone. Unlike GetPremiseGroupOrder, Other is 3 here, null or any other
    /// value is 4, and the number text is never consulted.
    /// </summary>
    public static int GetPurposeSortOrder(PremiseUse? purpose)
    {
        return purpose switch
        {
            PremiseUse.Residential => 1,
            PremiseUse.NonResidential => 2,
            PremiseUse.Other => 3,
            _ => 4
        };
    }

    /// <summary>
    /// Accepts "кв" followed by the end of the text or a non-letter, as in "кв5" or "кв.", or the
    /// full word "квартира". A word such as "квартал" is therefore not taken for an apartment
    /// label.
    /// </summary>
    private static bool HasApartmentPrefix(string? value)
    {
        if (TextChecks.IsBlank(value))
        {
            return false;
        }

        var t = value!.TrimStart();
        return t.StartsWith("кв", StringComparison.OrdinalIgnoreCase) &&
               (t.Length == 2 || !char.IsLetter(t[2]) || t.StartsWith("квартира", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// These are plain prefix tests on the text after leading whitespace is trimmed, so only the
    /// start is inspected.
    /// </summary>
    private static bool HasNonResidentialPrefix(string? value)
    {
        if (TextChecks.IsBlank(value))
        {
            return false;
        }

        var t = value!.TrimStart();
        return t.StartsWith("пом", StringComparison.OrdinalIgnoreCase)
               || t.StartsWith("оф", StringComparison.OrdinalIgnoreCase)
               || t.StartsWith("комн", StringComparison.OrdinalIgnoreCase)
               || t.StartsWith("ком.", StringComparison.OrdinalIgnoreCase)
               || t.StartsWith("нежил", StringComparison.OrdinalIgnoreCase)
               || t.StartsWith("неж.", StringComparison.OrdinalIgnoreCase)
               || t.StartsWith("обособлен", StringComparison.OrdinalIgnoreCase)
               || t.StartsWith("лит", StringComparison.OrdinalIgnoreCase)
               || t.StartsWith("номер на этаже", StringComparison.OrdinalIgnoreCase);
    }

    public static readonly PremiseTextComparer Instance = new();

    private static readonly Regex NumberRegex = new(@"\d+");
    private static readonly Regex MachinePlaceRegex = new(
        @"м/?м|мм\s?\d|\d\s?мм|машино[\s\-]?мест|бокс|гараж|парков|кладов|пгак|пгк",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    /// <summary>
    /// Prefixes are tried in order and the first hit is taken, so a longer spelling must come
    /// before any shorter spelling it starts with, as "квартира. " does before "квартира".
    /// </summary>
    private static readonly string[] ApartmentNumberPrefixes =
    {
        "квартира. ", "квартира.", "квартира ", "квартира",
        "кв.. ", "кв..", "кв. ", "кв.", "кв ",
        "обособленные нежилые помещения ", "обособленные нежилые помещения",
        "обособленное нежилое помещение ", "обособленное нежилое помещение",
        "нежилое помещение № ", "нежилое помещение №", "нежилое помещение ", "нежилое помещение", "нежилое ",
        "неж.пом. № ", "неж.пом. №", "неж.пом. ", "неж.пом.",
        "неж. пом. ", "неж. пом.", "неж. пом ", "неж. пом", "неж. ", "неж.",
        "помещение. ", "помещение.", "помещение ", "помещение",
        "пом. ", "пом.", "пом ",
        "офис ", "офис", "оф. ", "оф.", "оф ",
        "комната ", "комната", "комн. ", "комн.", "комн ",
        "ком. ", "ком.", "ком ",
        "литер ", "литер", "лит. ", "лит.", "лит ",
        "номер на этаже ", "номер на этаже",
        "машино-место. ", "машино-место.", "машино-место ", "машино-место",
        "машино место. ", "машино место.", "машино место ", "машино место",
        "машиноместо. ", "машиноместо.", "машиноместо ", "машиноместо",
        "м/место ", "м/место", "м/м. ", "м/м.", "м/м ", "м/м", "м-м. ", "м-м.", "м-м ", "м-м",
        "мм ",
        "парковочное место ", "парковочное место", "парковочное ", "парковка ", "парковка", "п/м ", "п/м",
        "бокс № ", "бокс №", "бокс ", "бокс",
        "кладовая ", "кладовая", "кладовка ", "кладовка",
        "гараж ", "гараж",
    };
}

/*
 * Describes an inclusive range of plain house numbers within a scope, optionally limited to even
 * or odd numbers, and tests houses against it.
 */
using System;
using System.Globalization;
using DorreVik.Addresses.Matching;

namespace DorreVik.Addresses.Model;

public sealed class HouseNumberRange
{
    public HouseNumberRange(long first, long last, string scope,
        HouseNumberParity parity = HouseNumberParity.Any)
    {
        // First must be at least 1 and Last must not be below it; a single-number range is
        // allowed.
        if (first < 1 || last < first) { throw new ArgumentOutOfRangeException(nameof(first)); }
        if (string.IsNullOrWhiteSpace(scope)) { throw new ArgumentException("Область диапазона обязательна.", nameof(scope)); }
        First = first;
        Last = last;
        Scope = scope;
        Parity = parity;
    }

    public long First { get; }
    public long Last { get; }
    public string Scope { get; }
    public HouseNumberParity Parity { get; }

    public bool Contains(HouseDesignation house, string? scope)
    {
        if (house == null) { throw new ArgumentNullException(nameof(house)); }
        // A house is covered only if it has no parts and a digits-only number. For example, range
        // 1..9 Odd in the same scope contains "7" but not "8" or "7а". A null scope is compared as
        // empty.
        return AddressSearchScope.SameComponents(Scope, scope ?? string.Empty)
            && house.Parts.Count == 0
            && long.TryParse(house.Number.Value, NumberStyles.None, CultureInfo.InvariantCulture, out long value)
            && value >= First && value <= Last
            && (Parity == HouseNumberParity.Any || value % 2 == (Parity == HouseNumberParity.Even ? 0 : 1));
    }
}

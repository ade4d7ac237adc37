using System;
using System.Collections.Generic;
using System.Linq;

namespace DorreVik.Addresses.Compatibility;

/// <summary>
/// Minimal street model: a street name with its house numbers.
/// </summary>
public sealed class CatalogStreet
{
    public CatalogStreet(string name, IEnumerable<string> houses)
    {
        Name = name ?? throw new ArgumentNullException(nameof(name));
        // The houses are copied into a read-only array, so later changes to the caller's sequence
        // never show here.
        Houses = Array.AsReadOnly((houses ?? throw new ArgumentNullException(nameof(houses))).ToArray());
    }

    public string Name { get; }
    public System.Collections.Generic.IReadOnlyList<string> Houses { get; }
}

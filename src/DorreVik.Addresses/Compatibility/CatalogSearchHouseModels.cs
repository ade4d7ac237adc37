/*
 * Holds catalog search data: a candidate keeps its full text, house, part type, part and ranking
 * priority, and a selection keeps the chosen index, the ranked index order and a flag.
 */
using System.Numerics;

namespace DorreVik.Addresses.Compatibility;

public sealed class CatalogHouseCandidate
{
    public CatalogHouseCandidate(
        string text,
        string house,
        string partType,
        string part,
        BigInteger priority)
    {
        Text = text ?? throw new ArgumentNullException(nameof(text));
        House = house;
        PartType = partType;
        Part = part;
        Priority = priority;
    }

    public string Text { get; }

    public string House { get; }

    public string PartType { get; }

    public string Part { get; }

    public BigInteger Priority { get; }
}

public sealed class CatalogCandidateSelection
{
    public CatalogCandidateSelection(
        int? index,
        IEnumerable<int> order,
        bool mutatesInput)
    {
        Index = index;
        // The sequence is copied into an array once, so later changes to the caller's collection
        // don't show through Order.
        Order = Array.AsReadOnly(order.ToArray());
        MutatesInput = mutatesInput;
    }

    public int? Index { get; }

    public IReadOnlyList<int> Order { get; }

    public bool MutatesInput { get; }
}

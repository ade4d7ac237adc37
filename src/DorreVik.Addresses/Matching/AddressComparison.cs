/*
 * Holds the result of comparing two addresses: a verdict, a read-only list of reason objects, and
 * a matching list of their legacy string codes. Both public entry points go through the private
 * constructor, so Reasons is always built from Details and the two lists stay in the same order
 * and length.
 */
using System.Linq;

namespace DorreVik.Addresses.Matching;

public sealed class AddressComparison
{
    /// <summary>
    /// Converts each legacy code into a reason object for the given verdict. A null sequence throws
    /// before any conversion, and the lazy projection runs when the private constructor copies it.
    /// </summary>
    public AddressComparison(AddressComparisonVerdict verdict, System.Collections.Generic.IEnumerable<string> reasons)
        : this((reasons ?? throw new System.ArgumentNullException(nameof(reasons))).Select(code => AddressComparisonReason.FromLegacyCode(code, verdict)), verdict)
    {
    }

    private AddressComparison(System.Collections.Generic.IEnumerable<AddressComparisonReason> details, AddressComparisonVerdict verdict)
    {
        Verdict = verdict;
        Details = new System.Collections.Generic.List<AddressComparisonReason>(details).AsReadOnly();
        Reasons = Details.Select(reason => reason.LegacyCode).ToList().AsReadOnly();
    }

    public static AddressComparison FromDetails(
        AddressComparisonVerdict verdict,
        System.Collections.Generic.IEnumerable<AddressComparisonReason> details) =>
        new(details ?? throw new System.ArgumentNullException(nameof(details)), verdict);

    public AddressComparisonVerdict Verdict { get; }
    public System.Collections.Generic.IReadOnlyList<string> Reasons { get; }
    public System.Collections.Generic.IReadOnlyList<AddressComparisonReason> Details { get; }
}

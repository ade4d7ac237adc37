/*
 * Value holders for premise-list checks: an imported premise number with its residential flag, and
 * the numbers missing from a list plus a count of missing premises that have no number.
 */
using System.Collections.Generic;
using System.Linq;

namespace DorreVik.Addresses.Compatibility;

public sealed class ImportedPremiseNumber
{
    public ImportedPremiseNumber(string number, bool isResidential)
    {
        Number = number;
        IsResidential = isResidential;
    }

    public string Number { get; }

    public bool IsResidential { get; }
}

public sealed class MissingPremiseNumbers
{
    public MissingPremiseNumbers(IEnumerable<string> numbers, int withoutNumberCount)
    {
        // ToArray copies the numbers, so later changes to the source sequence do not show here.
        Numbers = System.Array.AsReadOnly(numbers.ToArray());
        WithoutNumberCount = withoutNumberCount;
    }

    public IReadOnlyList<string> Numbers { get; }

    public int WithoutNumberCount { get; }

    /// <summary>
    /// Total missing: the numbered entries plus those without a number.
    /// </summary>
    public int Count => Numbers.Count + WithoutNumberCount;
}

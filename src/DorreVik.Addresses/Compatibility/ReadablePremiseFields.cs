/*
 * Holds a premise's address, number and kind text, with MissingKind set when the kind is null,
 * empty or whitespace.
 */
namespace DorreVik.Addresses.Compatibility;

public sealed class ReadablePremiseFields
{
    public ReadablePremiseFields(string address, string number, string? kindText)
    {
        Address = address;
        Number = number;
        KindText = kindText;
        MissingKind = string.IsNullOrWhiteSpace(kindText);
    }

    public string Address { get; }
    public string Number { get; }
    public string? KindText { get; }
    public bool MissingKind { get; }
}

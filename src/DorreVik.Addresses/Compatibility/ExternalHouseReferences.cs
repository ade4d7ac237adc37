namespace DorreVik.Addresses.Compatibility;

/// <summary>
/// A house's external identity references - object identifier and cadastral
/// number - used to match houses by id instead of text.
/// </summary>
public sealed class ExternalHouseReferences
{
    /// <summary>
    /// Either reference may be null; identity matching skips a blank reference instead of counting
    /// it as a mismatch.
    /// </summary>
    public ExternalHouseReferences(string? identifier, string? cadastralNumber)
    {
        Identifier = identifier;
        CadastralNumber = cadastralNumber;
    }

    public string? Identifier { get; }
    public string? CadastralNumber { get; }
}

namespace DorreVik.Addresses.Parsing;

/// <summary>Итог разбора текста.</summary>
public enum ParseStatus
{
    NoAddress,
    Parsed,
    Partial,
    Ambiguous,
    Invalid,
}

/// <summary>Форма числительного в словаре чисел.</summary>
public enum SpokenNumberForm
{
    Cardinal,
    Ordinal,
    Scale,
    Ambiguous,
}

/// <summary>Где слово словаря может стоять как число.</summary>
[System.Flags]
public enum SpokenNumberGrammar
{
    CompleteNumber = 1,
    GenitiveNumberType = 2,
    /// <summary>
    /// AddressPrefix is both flags together (3), not a third separate place.
    /// </summary>
    AddressPrefix = CompleteNumber | GenitiveNumberType,
}

namespace DorreVik.Addresses.Compatibility
{
    /// <summary>Сравнение ядер улиц.</summary>
    public enum StreetTokenComparison
    {
        /// <summary>
        /// Zero is the default, so an unset comparison reads as Unknown.
        /// </summary>
        Unknown = 0,
        Same,
        Abbreviation,
        Conflict,
    }

    /// <summary>Чьё строение описывает объект.</summary>
    public enum BuildingIdentityResult
    {
        /// <summary>
        /// Zero is the default, so without evidence the address counts as unknown.
        /// </summary>
        AddressUnknown = 0,
        SameHouse,
        ForeignHouse,
        ForeignStreet,
        ForeignLocality,
        ForeignQuarter,
    }

    /// <summary>Допустимы ли пустой номер и прочерк.</summary>
    public enum CadastralInputMode
    {
        Strict,
        AllowEmpty,
        AllowEmptyOrDash,
    }

    /// <summary>Жилое, нежилое или иное помещение.</summary>
    public enum PremiseUse
    {
        Unknown,
        Residential,
        NonResidential,
        Other,
    }

    /// <summary>Поле иерархического адреса.</summary>
    public enum HierarchicalAddressFieldKind
    {
        /// <summary>
        /// ToSourceName must map every member. A new member without a case throws there.
        /// </summary>
        Region,
        City,
        Street,
        HouseLevel1,
        HouseLevel2,
        HouseLevel3,
        Premise,
        Note,
    }

    /// <summary>Замечание при восстановлении помещения из примечания.</summary>
    public enum HierarchicalAddressDiagnostic
    {
        HouseAddressMismatch,
        MissingPremiseNumber,
        UnrecognizedPremiseKind,
    }

    /// <summary>Читать ли помещение из примечания.</summary>
    public enum NotePremiseReading
    {
        /// <summary>
        /// Zero is the default, so the note is read for a premise only when RecoverAndValidate is
        /// requested.
        /// </summary>
        None = 0,
        RecoverAndValidate,
    }
}

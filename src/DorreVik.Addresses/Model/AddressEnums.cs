namespace DorreVik.Addresses.Model;

/// <summary>Состояние компонента адреса; номер входит в канонический ключ.</summary>
public enum ComponentState
{
    /// <summary>
    /// The numbers feed the canonical key, so new states must be appended, not inserted.
    /// </summary>
    Unknown = 0,
    Known,
    Ambiguous,
    ConfirmedAbsent,
}

/// <summary>Вид части дома.</summary>
public enum HousePartType
{
    Unknown = 0,
    Building,
    Structure,
    Letter,
    Estate,
}

/// <summary>Вид помещения: квартира, апартаменты, комната, офис, машино-место, помещение без уточнения, нежилое.</summary>
public enum PremiseKind
{
    Unknown = 0,
    Apartment,
    Apartments,
    Room,
    Office,
    ParkingSpace,
    Premise,
    NonResidential,
}

/// <summary>Назначение помещения.</summary>
public enum PremisePurpose
{
    Unknown = 0,
    Living,
    NonLiving,
}

/// <summary>Поле адреса: в причинах сравнения и в справочнике типов.</summary>
public enum AddressField
{
    Unknown,
    Region,
    AdministrativeArea,
    SubAdministrativeArea,
    AdditionalArea,
    City,
    CityType,
    Locality,
    LocalityType,
    Street,
    StreetType,
    House,
    HouseNumber,
    HouseType,
    HousePart,
    Premise,
    PremiseKind,
    PremiseNumber,
    PremisePurpose,
    Room,
    Identifier,
}

/// <summary>Одиночный дом, диапазон номеров или неоднозначное указание.</summary>
public enum HouseSelectorKind
{
    /// <summary>
    /// Single is the default (zero), so an unset kind means a single house.
    /// </summary>
    Single,
    Range,
    Ambiguous,
}

/// <summary>Чётность номеров в диапазоне.</summary>
public enum HouseNumberParity
{
    /// <summary>
    /// Any is the default, meaning no parity filter.
    /// </summary>
    Any = 0,
    Even,
    Odd,
}

/// <summary>Уровень адресного объекта; Unknown не считается официальным.</summary>
public enum AddressObjectLevel
{
    Unknown = 0,
    House,
}

/// <summary>Система официального идентификатора; системы не смешиваются.</summary>
public enum AddressIdentifierSystem
{
    Fias,
    Gars,
    Cadastral,
}

/// <summary>Источник идентификатора или факта.</summary>
public enum AddressReferenceSource
{
    Unknown,
}

/// <summary>Откуда взяты настройки форматирования.</summary>
public enum SettingsOrigin
{
    /// <summary>
    /// LegacyMissing is the default (zero). FullAddressStrategy applies options only for Explicit.
    /// </summary>
    LegacyMissing,
    Explicit,
}

/// <summary>С какого уровня начинается форматированный адрес.</summary>
public enum AddressFormatMode
{
    /// <summary>
    /// FromRegion is the default (zero) mode.
    /// </summary>
    FromRegion,
    FromCity,
    FromStreet,
    RegionAndCityAndLocalityOnly,
}

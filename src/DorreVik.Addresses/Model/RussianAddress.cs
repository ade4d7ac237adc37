/*
 * Immutable structured Russian address in which every constructor argument is optional. Null
 * component arguments are replaced with new components so readers can check State without null
 * tests, while prefixes, house and premise may stay null. House and HouseSelector are reconciled,
 * so supplying either one fills both when a single house is involved.
 */
namespace DorreVik.Addresses.Model;

public sealed class RussianAddress
{
    public RussianAddress(
        AddressComponent<string> region = null!,
        string regionPrefix = null,
        AddressComponent<string> administrativeArea = null!,
        string administrativeAreaPrefix = null,
        AddressComponent<string> subAdministrativeArea = null!,
        AddressComponent<string> additionalArea = null!,
        AddressComponent<string> city = null!,
        string cityPrefix = null,
        AddressComponent<string> locality = null!,
        string localityPrefix = null,
        AddressComponent<string> street = null!,
        string streetPrefix = null,
        HouseDesignation house = null,
        PremiseDesignation premise = null,
        HouseSelector houseSelector = null)
    {
        Region = region ?? new(null);
        RegionPrefix = regionPrefix;
        AdministrativeArea = administrativeArea ?? new(null);
        AdministrativeAreaPrefix = administrativeAreaPrefix;
        SubAdministrativeArea = subAdministrativeArea ?? new(null);
        AdditionalArea = additionalArea ?? new(null);
        City = city ?? new(null);
        CityPrefix = cityPrefix;
        Locality = locality ?? new(null);
        LocalityPrefix = localityPrefix;
        Street = street ?? new(null);
        StreetPrefix = streetPrefix;
        // Both may be given only when the selector's Single is the very same instance as house. An
        // equal but separate object throws.
        if (house is not null && houseSelector is not null && !ReferenceEquals(house, houseSelector.Single))
            throw new System.ArgumentException("Одновременно заданы разные обозначения дома.", nameof(houseSelector));
        // A house given alone is wrapped in a single selector. A range or uncertain selector
        // leaves House null because its Single is null, so the comparer reports such an address as
        // having no house and returns InsufficientData.
        HouseSelector = houseSelector ?? (house is null ? null : DorreVik.Addresses.Model.HouseSelector.ForSingle(house));
        House = house ?? houseSelector?.Single;
        Premise = premise;
    }

    public AddressComponent<string> Region { get; }

    public string RegionPrefix { get; }

    public AddressComponent<string> AdministrativeArea { get; }

    public string AdministrativeAreaPrefix { get; }

    public AddressComponent<string> SubAdministrativeArea { get; }

    public AddressComponent<string> AdditionalArea { get; }

    public AddressComponent<string> City { get; }

    public string CityPrefix { get; }

    public AddressComponent<string> Locality { get; }

    public string LocalityPrefix { get; }

    public AddressComponent<string> Street { get; }

    public string StreetPrefix { get; }

    public HouseDesignation House { get; }

    public HouseSelector HouseSelector { get; }

    public PremiseDesignation Premise { get; }
}

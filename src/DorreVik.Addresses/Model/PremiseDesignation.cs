/*
 * Premise part of an address, with number, kind, purpose and an optional room number. The shorter
 * constructors chain to the full one, defaulting to Unknown kind, a null room and Unknown purpose.
 */
namespace DorreVik.Addresses.Model;

public sealed class PremiseDesignation
{
    public PremiseDesignation(AddressComponent<string> number)
        : this(number, PremiseKind.Unknown, null!) { }

    public PremiseDesignation(AddressComponent<string> number, PremiseKind kind, AddressComponent<string> roomNumber)
        : this(number, kind, roomNumber, PremisePurpose.Unknown) { }

    public PremiseDesignation(
        AddressComponent<string> number,
        PremiseKind kind,
        AddressComponent<string> roomNumber,
        PremisePurpose purpose)
    {
        // A purpose value outside the enum throws. A null number becomes a new component, while a
        // null room number is stored as null and replaced only by the comparer.
        if (!System.Enum.IsDefined(typeof(PremisePurpose), purpose)) throw new System.ArgumentOutOfRangeException(nameof(purpose));
        Number = number ?? new(null);
        Kind = kind;
        RoomNumber = roomNumber;
        Purpose = purpose;
    }

    public AddressComponent<string> Number { get; }

    public PremiseKind Kind { get; }
    public PremisePurpose Purpose { get; }
    /// <summary>Номер комнаты в квартире или адресуемом жилом помещении.</summary>
    public AddressComponent<string> RoomNumber { get; }
}

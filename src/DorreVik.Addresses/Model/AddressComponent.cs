/*
 * Pairs an optional value with a ComponentState, so a null value can still be marked either
 * unknown or confirmed absent.
 */
namespace DorreVik.Addresses.Model;

public sealed class AddressComponent<T>
    where T : class
{
    /// <summary>
    /// With no state given, null counts as confirmed absent and any other value as known.
    /// </summary>
    public AddressComponent(T? value)
        : this(value, value == null ? ComponentState.ConfirmedAbsent : ComponentState.Known) { }

    public AddressComponent(T? value, ComponentState state)
    {
        Value = value;
        State = state;
    }

    public T? Value { get; }
    public ComponentState State { get; }
    public bool HasValue => Value != null;
    public static AddressComponent<T> Absent => new AddressComponent<T>(null, ComponentState.ConfirmedAbsent);

    public override string ToString() => Value?.ToString() ?? string.Empty;
}

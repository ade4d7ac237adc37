/*
 * Holds display flags and a format mode that are fixed at construction, plus a SettingsOrigin that
 * records whether they were stored explicitly or are the legacy default.
 */
namespace DorreVik.Addresses.Model;

/// <summary>Неизменяемые настройки форматирования адреса.</summary>
public sealed class AddressFormatOptions
{
    /// <summary>
    /// Arguments are stored as given, with no checks.
    /// </summary>
    public AddressFormatOptions(SettingsOrigin settingsOrigin, AddressFormatMode formatMode,
        bool showRegion, bool showCity, bool showLocality, bool showHouse, bool isResidential)
    {
        SettingsOrigin = settingsOrigin;
        FormatMode = formatMode;
        ShowRegion = showRegion;
        ShowCity = showCity;
        ShowLocality = showLocality;
        ShowHouse = showHouse;
        IsResidential = isResidential;
    }

    /// <summary>
    /// LegacyMissing has every show flag false, just as an explicit all-false setting can, so
    /// callers must read SettingsOrigin rather than the flags to tell the two apart. Both factories
    /// build a new instance on every call.
    /// </summary>
    public SettingsOrigin SettingsOrigin { get; }
    public AddressFormatMode FormatMode { get; }
    public bool ShowRegion { get; }
    public bool ShowCity { get; }
    public bool ShowLocality { get; }
    public bool ShowHouse { get; }
    public bool IsResidential { get; }

    /// <summary>Настройки не сохранены: все флаги показа выключены.</summary>
    public static AddressFormatOptions LegacyMissing =>
        new AddressFormatOptions(SettingsOrigin.LegacyMissing, AddressFormatMode.FromRegion,
            false, false, false, false, true);

    /// <summary>Все поля значимы. explicit False — иное, чем legacy absent.</summary>
    public static AddressFormatOptions Explicit(AddressFormatMode formatMode, bool showRegion, bool showCity,
        bool showLocality, bool showHouse, bool isResidential)
        => new AddressFormatOptions(SettingsOrigin.Explicit, formatMode, showRegion, showCity, showLocality, showHouse, isResidential);
}

/*
 * Builds a short one-line address from region, city, locality, street and house, joining the
 * pieces with ", " and skipping blank ones. Format first decides whether the locality must replace
 * the city, then builds each piece with the static helpers. Two of those helpers are also called
 * by other strategies: IsSameAddressPart by DetailedHouseAddressStrategy and
 * BuildStructDescription by FullAddressStrategy. The region name comes before its prefix, except
 * for republics. A region equal to the city is dropped.
 */
using System.Linq;
using DorreVik.Addresses.Compatibility;
using DorreVik.Addresses.Model;
using DorreVik.Addresses.Rules;

namespace DorreVik.Addresses.Formatting
{
    /// <summary>
    /// Повторяет старый адрес до жилого дома включительно.
    /// </summary>
    internal sealed class CompactHouseAddressStrategy : IFormattingStrategy
    {
        public string Format(
            RussianAddress address,
            AddressFormatOptions options)
        {
            // When the locality has text and its prefix is one of LocalityPrefixes.Values, the
            // locality is always written and the city is suppressed, whatever ShowCity and
            // ShowLocality say.
            bool localityRequired = IsLegacyLocalityRequired(address);
            string region = BuildRegion(address.Region.Value, address.RegionPrefix);
            string city = options.ShowCity && !localityRequired
                ? address.City.Value
                : null;
            // A region equal to the city, ignoring case and outer spaces, is written only once, as
            // the city.
            if (!options.ShowRegion || IsSameAddressPart(region, city))
                region = null;

            string[] parts =
            {
                region,
                city,
                options.ShowLocality || localityRequired
                    ? BuildPrefixedPart(address.LocalityPrefix, address.Locality.Value)
                    : null,
                BuildPrefixedPart(address.StreetPrefix, address.Street.Value),
                BuildHouseNumber(address)
            };
            return string.Join(", ", parts.Where(part => !string.IsNullOrWhiteSpace(part)));
        }

        internal static bool IsLegacyLocalityRequired(RussianAddress address)
        {
            // Normalizing first lets a prefix such as " x. " match the stored value "x"; the
            // comparison also ignores case.
            string prefix = NormalizeAddressPrefix(address.LocalityPrefix);
            return !string.IsNullOrWhiteSpace(address.Locality.Value) &&
                   prefix != null &&
                   LocalityPrefixes.Values.Contains(
                       prefix,
                       System.StringComparer.OrdinalIgnoreCase);
        }

        internal static string NormalizeAddressPrefix(string prefix)
        {
            // A blank prefix becomes null; otherwise outer whitespace and then trailing dots are
            // removed, so " x.. " becomes "x".
            return TextChecks.IsBlank(prefix) ? null : prefix.Trim().TrimEnd('.');
        }

        internal static string BuildRegion(string region, string regionPrefix)
        {
            if (string.IsNullOrWhiteSpace(region))
                return null;
            // Null, empty and "г" prefixes leave the region bare. "Респ" in any case is written
            // before the name as "Респ". Any other prefix follows the name, so ("Тверская", "обл")
            // gives "Тверская обл".
            if (regionPrefix == null || regionPrefix == "" || regionPrefix == "г")
                return region;
            if (string.Equals(regionPrefix, "Респ", System.StringComparison.OrdinalIgnoreCase))
                return "Респ " + region;
            return region + " " + regionPrefix;
        }

        internal static bool IsSameAddressPart(string first, string second)
        {
            return first != null && second != null &&
                   !string.IsNullOrWhiteSpace(first) &&
                   !string.IsNullOrWhiteSpace(second) &&
                   System.StringComparer.OrdinalIgnoreCase.Equals(
                       first.Trim(),
                       second.Trim());
        }

        internal static string BuildPrefixedPart(string prefix, string value)
        {
            // A blank value drops the part entirely even when a prefix is present; a blank prefix
            // leaves the value bare.
            if (string.IsNullOrWhiteSpace(value))
                return null;
            return string.IsNullOrWhiteSpace(prefix) ? value : prefix + " " + value;
        }

        internal static string BuildHouseNumber(RussianAddress address)
        {
            HouseDesignation house = address.House;
            if (house == null)
                return null;
            string number = house.Number.Value;
            if (string.IsNullOrWhiteSpace(number))
                return null;
            HousePart building = house.FindPart(HousePartType.Building);
            // Number 5 with building 2 and a structure 1 that has no SourceType gives "д. 5 к 2
            // стр 1"; a house with a blank number gives null even if it has parts.
            string[] parts =
            {
                "д. " + number,
                building != null && building.Value != null ? "к " + building.Value : null,
                BuildStructDescription(house)
            };
            return string.Join(" ", parts.Where(part => !string.IsNullOrWhiteSpace(part)));
        }

        internal static string BuildStructDescription(HouseDesignation house)
        {
            HousePart part = house.FindPart(HousePartType.Structure);
            if (part == null || string.IsNullOrWhiteSpace(part.Value))
                return null;
            // A non-blank SourceType replaces the default "стр" label in front of the structure
            // value.
            return string.IsNullOrWhiteSpace(part.SourceType)
                ? "стр " + part.Value
                : part.SourceType + " " + part.Value;
        }
    }
}

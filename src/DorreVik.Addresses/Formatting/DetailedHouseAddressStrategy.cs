/*
 * Builds a longer address from administrative area, sub-area, city, locality, additional area,
 * street and house, joined with ", " and skipping blank parts. It reuses
 * CompactHouseAddressStrategy.IsSameAddressPart so that a region equal to the city is not
 * repeated.
 */
using System.Linq;
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.Formatting
{
    /// <summary>
    /// Воспроизводит структурированный ручной адрес до жилого строения.
    /// </summary>
    internal sealed class DetailedHouseAddressStrategy : IFormattingStrategy
    {
        public string Format(RussianAddress address, AddressFormatOptions options)
        {
            // The region slot here takes AdministrativeArea rather than Region, and the street and
            // area values are written without their prefixes.
            string region = options.ShowRegion ? address.AdministrativeArea.Value : null;
            string city = options.ShowCity ? address.City.Value : null;
            if (CompactHouseAddressStrategy.IsSameAddressPart(region, city))
                region = null;

            string[] parts =
            {
                region,
                address.SubAdministrativeArea.Value,
                city,
                options.ShowLocality ? address.Locality.Value : null,
                address.AdditionalArea.Value,
                address.Street.Value,
                BuildManualHouseNumber(address)
            };
            return string.Join(", ", parts.Where(part => !string.IsNullOrWhiteSpace(part)));
        }

        internal static string BuildManualHouseNumber(RussianAddress address)
        {
            HouseDesignation house = address.House;
            if (house == null)
                return null;
            string number = house.Number.Value;
            HousePart building = house.FindPart(HousePartType.Building);
            HousePart structure = house.FindPart(HousePartType.Structure);
            HousePart letter = house.FindPart(HousePartType.Letter);
            // Unlike the compact form, a blank number does not drop the rest. Building 3 and
            // letter "А" alone give "корп. 3 А", and with number 10 they give "д. 10 корп. 3 А".
            string[] parts =
            {
                string.IsNullOrWhiteSpace(number) ? null : "д. " + number,
                building != null && building.Value != null ? "корп. " + building.Value : null,
                structure != null && structure.Value != null ? "стр. " + structure.Value : null,
                letter == null ? null : letter.Value
            };
            return string.Join(" ", parts.Where(part => !string.IsNullOrWhiteSpace(part)));
        }
    }
}

/*
 * Exposes the fixed set of address formatting profiles and the strategy behind the full-address
 * one. Each FormattingProfile pairs an identifier and display name with an IFormattingStrategy;
 * its Format checks the arguments and then hands them to that strategy. FormattingProfileCatalog
 * holds the seven profiles in one array and returns them by named property, by identifier or as a
 * read-only list. FullAddressStrategy builds a comma-separated address from region down to
 * premise, and applies the options only when they were set explicitly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DorreVik.Addresses.Model;
using DorreVik.Addresses.Rules;

namespace DorreVik.Addresses.Formatting
{
    /// <summary>
    /// Открытый неизменяемый вариант форматирования.
    /// </summary>
    public sealed class FormattingProfile
    {
        /// <summary>
        /// The constructor is internal, so code outside the assembly cannot create profiles and
        /// gets them from FormattingProfileCatalog.
        /// </summary>
        internal FormattingProfile(
            string profileId,
            string displayName,
            IFormattingStrategy strategy)
        {
            ProfileId = profileId;
            DisplayName = displayName;
            Strategy = strategy;
        }

        public string ProfileId { get; }
        public string DisplayName { get; }

        internal IFormattingStrategy Strategy { get; }

        public string Format(
            RussianAddress address,
            AddressFormatOptions formatOptions)
        {
            if (address == null)
                throw new ArgumentNullException("address");
            if (formatOptions == null)
                throw new ArgumentNullException("formatOptions");
            // A house selector other than Single is rejected only when the house is to be shown; a
            // null selector passes. With ShowHouse off, any selector is accepted.
            if (formatOptions.ShowHouse &&
                address.HouseSelector != null &&
                address.HouseSelector.Kind != HouseSelectorKind.Single)
                throw new ArgumentException(
                    "Старый профиль форматирует только одиночный дом.",
                    "address");

            return Strategy.Format(address, formatOptions);
        }
    }

    /// <summary>
    /// Неизменяемый каталог профилей форматирования.
    /// </summary>
    public static class FormattingProfileCatalog
    {
        /// <summary>
        /// The named properties below read this array by position, so inserting, removing or
        /// reordering entries changes which profile each property returns.
        /// </summary>
        private static readonly FormattingProfile[] Profiles =
        {
            new FormattingProfile(
                "full-address",
                "FullAddress",
                new FullAddressStrategy()),
            new FormattingProfile(
                "compact-house-address",
                "CompactHouseAddress",
                new CompactHouseAddressStrategy()),
            new FormattingProfile(
                "detailed-house-address",
                "DetailedHouseAddress",
                new DetailedHouseAddressStrategy()),
            new FormattingProfile(
                "inverted-house-labels",
                "InvertedHouseLabels",
                new LabeledAddressFormattingStrategy(
                    AddressLabelStyle.Inverted)),
            new FormattingProfile(
                "inverted-default-house-labels",
                "InvertedDefaultHouseLabels",
                new LabeledAddressFormattingStrategy(
                    AddressLabelStyle.InvertedDefaultType)),
            new FormattingProfile(
                "house-number-and-parts",
                "HouseNumberAndParts",
                new LabeledAddressFormattingStrategy(
                    AddressLabelStyle.HouseParts)),
            new FormattingProfile(
                "city-locality-street",
                "CityLocalityStreet",
                new LabeledAddressFormattingStrategy(
                    AddressLabelStyle.Street))
        };

        /// <summary>
        /// Every caller of All gets this one wrapper over the private array. Writes through its
        /// list interfaces throw NotSupportedException.
        /// </summary>
        private static readonly ReadOnlyCollection<FormattingProfile> ReadOnlyProfiles =
            Array.AsReadOnly(Profiles);

        public static FormattingProfile FullAddress
        {
            get { return Profiles[0]; }
        }

        public static FormattingProfile CompactHouseAddress
        {
            get { return Profiles[1]; }
        }

        public static FormattingProfile DetailedHouseAddress
        {
            get { return Profiles[2]; }
        }

        public static FormattingProfile InvertedHouseLabels
        {
            get { return Profiles[3]; }
        }

        public static FormattingProfile InvertedDefaultHouseLabels
        {
            get { return Profiles[4]; }
        }

        public static FormattingProfile HouseNumberAndParts
        {
            get { return Profiles[5]; }
        }

        public static FormattingProfile CityLocalityStreet
        {
            get { return Profiles[6]; }
        }

        /// <summary>
        /// Все профили в виде представления только для чтения.
        /// </summary>
        public static IReadOnlyList<FormattingProfile> All
        {
            get { return ReadOnlyProfiles; }
        }

        /// <summary>
        /// Ищет профиль по его идентификатору.
        /// </summary>
        public static FormattingProfile Find(string profileId)
        {
            // Matching is ordinal and case-sensitive, so "Full-Address" finds nothing. Null and
            // unknown identifiers both give null.
            return profileId == null
                ? null
                : Profiles.FirstOrDefault(item => string.Equals(
                    item.ProfileId,
                    profileId,
                    StringComparison.Ordinal));
        }

        public static FormattingProfile Get(string profileId)
        {
            // Unlike Find, an unknown or null identifier throws an ArgumentException whose message
            // includes the identifier.
            FormattingProfile profile = Find(profileId);
            if (profile != null)
                return profile;
            throw new ArgumentException(
                "Профиль форматирования '" + profileId + "' не поддерживается.",
                "profileId");
        }
    }

    /// <summary>
    /// Writes every part it has, from region through premise, when the options are not explicit.
    /// With SettingsOrigin.Explicit, the format mode and the Show flags choose which parts appear.
    /// </summary>
    internal sealed class FullAddressStrategy : IFormattingStrategy
    {
        public string Format(RussianAddress address, AddressFormatOptions options)
        {
            string region = BuildFullRegion(address.Region.Value, address.RegionPrefix);
            string city = address.City.Value;
            string locality = JoinPrefixed(
                address.LocalityPrefix,
                address.Locality.Value);
            string street = JoinPrefixed(address.StreetPrefix, address.Street.Value);
            HouseDesignation house = address.House;
            // House type, number, building, structure and premise are all read up front; the later
            // steps only null them out and never add them back.
            string houseType = house?.HouseType;
            string houseNumber = house?.Number.Value;
            string building = house == null ? null : FindPartValue(house, HousePartType.Building);
            string structure = house == null
                ? null
                : CompactHouseAddressStrategy.BuildStructDescription(house);
            string premise = address.Premise?.Number.Value;
            bool regionAllowed = true;
            bool cityAllowed = true;
            bool includeLocality = false;
            // These defaults apply when the options were not set explicitly: region and city are
            // written, the locality is not, and premises are labelled residential. In that path
            // the Show flags and FormatMode are never read.
            bool isResidential = true;
            if (options.SettingsOrigin == SettingsOrigin.Explicit)
            {
                bool original_city = options.ShowCity;
                bool original_locality = options.ShowLocality;
                // Outside the region-city-locality mode, a blank city or a locality prefix listed
                // in LocalityPrefixes.Values makes the locality stand in for the city. This match
                // is exact and case-sensitive, unlike the normalized one in
                // CompactHouseAddressStrategy. A blank raw street also forces the locality in.
                if (options.FormatMode != AddressFormatMode.RegionAndCityAndLocalityOnly)
                {
                    bool locality_as_city = IsLocalityInsteadOfCity(
                        city,
                        address.LocalityPrefix);
                    original_city = original_city && !locality_as_city;
                    original_locality = original_locality ||
                                        locality_as_city ||
                                        string.IsNullOrWhiteSpace(address.Street.Value);
                }
                // Region starts disallowed, so any FormatMode not handled below writes no region
                // at all.
                regionAllowed = false;
                cityAllowed = original_city;
                includeLocality = original_locality;
                switch (options.FormatMode)
                {
                    case AddressFormatMode.FromRegion:
                        regionAllowed = options.ShowRegion;
                        break;
                    case AddressFormatMode.RegionAndCityAndLocalityOnly:
                        regionAllowed = options.ShowRegion;
                        street = null;
                        houseNumber = null;
                        building = null;
                        structure = null;
                        premise = null;
                        break;
                    case AddressFormatMode.FromCity:
                        region = null;
                        break;
                    // FromStreet starts the address at the street. The locality is kept only when
                    // there is no prefixed street to write.
                    case AddressFormatMode.FromStreet:
                        cityAllowed = false;
                        includeLocality = string.IsNullOrWhiteSpace(street);
                        region = null;
                        city = null;
                        break;
                }
                isResidential = options.IsResidential;
                // Turning ShowHouse off removes the premise together with the house number,
                // building and structure.
                if (!options.ShowHouse)
                {
                    building = null;
                    houseNumber = null;
                    structure = null;
                    premise = null;
                }
            }
            var builder = new System.Text.StringBuilder();
            // This comparison is ordinal and case-sensitive, so "Москва" and "москва" are both
            // written, while the compact strategy would merge them.
            if (regionAllowed && !string.Equals(region, city, StringComparison.Ordinal))
                AddNext(builder, region);
            if (cityAllowed)
                AddNext(builder, city);
            if (includeLocality)
                AddNext(builder, locality);
            AddNext(builder, street);
            AddHouseNumberParts(
                builder,
                houseNumber,
                houseType,
                building,
                structure);
            // IsResidential chooses "кв." over "пом."; outside explicit settings the label is
            // always "кв.".
            if (!string.IsNullOrWhiteSpace(premise))
                AddNext(builder, (isResidential ? "кв." : "пом.") + " " + premise);
            return builder.ToString();
        }

        internal static string BuildFullRegion(string region, string regionPrefix)
        {
            if (string.IsNullOrWhiteSpace(region))
                return null;

            // Unlike BuildRegion, an empty prefix is not special here: it gives the region
            // followed by one space. A republic keeps the prefix as passed, so "респ" stays
            // lowercase.
            if (regionPrefix == null || regionPrefix == "г")
                return region;
            if (string.Equals(regionPrefix, "Респ", StringComparison.OrdinalIgnoreCase))
                return regionPrefix + " " + region;

            return region + " " + regionPrefix;
        }

        internal static string JoinPrefixed(string prefix, string value)
        {
            // string.Join writes null as empty, so after Trim a missing prefix leaves just the
            // value. Two missing parts give "", which AddNext skips, and a prefix without a value
            // gives the prefix alone.
            return string.Join(" ", new[] { prefix, value }).Trim();
        }

        internal static bool IsLocalityInsteadOfCity(string city, string localityPrefix)
        {
            // A blank city always counts as replaced by the locality.
            if (string.IsNullOrWhiteSpace(city))
                return true;
            return Array.IndexOf(LocalityPrefixes.Values, localityPrefix) >= 0;
        }

        internal static string FindPartValue(
            HouseDesignation house,
            HousePartType type)
        {
            HousePart part = house.FindPart(type);
            return part == null ? null : part.Value;
        }

        internal static void AddNext(
            System.Text.StringBuilder builder,
            string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return;
            // The first non-blank value opens the text, and each later one is preceded by ", ".
            builder.Append(builder.Length == 0 ? value : ", " + value);
        }

        private static void AddHouseNumberParts(
            System.Text.StringBuilder builder,
            string houseNumber,
            string houseType,
            string building,
            string structure)
        {
            // With a number, the type (default "д.") and number form one comma-separated item, and
            // building and structure are glued onto it. Number 7, building 2 and structure "стр 1"
            // give the item "д. 7 к 2 стр 1".
            if (!string.IsNullOrWhiteSpace(houseNumber))
            {
                AddNext(
                    builder,
                    (!string.IsNullOrWhiteSpace(houseType) ? houseType : "д.") +
                    " " + houseNumber);
                if (!string.IsNullOrWhiteSpace(building))
                    builder.Append(" к " + building);
                if (!string.IsNullOrWhiteSpace(structure))
                    builder.Append(" " + structure);
                return;
            }

            // Without a number the order flips: structure "стр 1" and building 2 give ", стр 1 к
            // 2", and a building alone gives ", к 2".
            if (!string.IsNullOrWhiteSpace(structure))
            {
                builder.Append(", " + structure);
                if (!string.IsNullOrWhiteSpace(building))
                    builder.Append(" к " + building);
                return;
            }

            if (!string.IsNullOrWhiteSpace(building))
                builder.Append(", к " + building);
        }
    }
}

/*
 * Serializes a RussianAddress into one comparison key by writing named fields in a fixed order:
 * area levels, city, locality and street, then the house selector and range, the house and its
 * parts, and finally the premise. Every value passes through the same folding. Presence flags and
 * component states are written too, so an absent house and a house with an unknown number give
 * different keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using DorreVik.Addresses.Matching;
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.Normalization;

/// <summary>
/// Детерминированно приводит адрес к каноническому ключу из именованных полей.
/// Длина в Unicode code unit входит в поле, чтобы границы были однозначны.
/// </summary>
public sealed class AddressNormalizer
{
    public string Normalize(RussianAddress address)
    {
        if (address == null) { throw new ArgumentNullException("address"); }
        StringBuilder result = new StringBuilder();
        Component(result, "region", address.Region, address.RegionPrefix);
        Component(result, "administrative", address.AdministrativeArea, address.AdministrativeAreaPrefix);
        Component(result, "district", address.SubAdministrativeArea);
        Component(result, "area", address.AdditionalArea);
        // City, locality and street type labels go through AddressTypeTerminology, so "ул." and
        // "улица" give the same key. Region and administrative prefixes are only folded.
        Component(result, "city", address.City, AddressTypeTerminology.Normalize(AddressField.CityType, address.CityPrefix));
        Component(result, "locality", address.Locality, AddressTypeTerminology.Normalize(AddressField.LocalityType, address.LocalityPrefix));
        Component(result, "street", address.Street, AddressTypeTerminology.Normalize(AddressField.StreetType, address.StreetPrefix));
        Field(result, "house-selector", address.HouseSelector?.Kind.ToString());
        // The raw selector source is written only for ambiguous selectors.
        if (address.HouseSelector?.Kind == HouseSelectorKind.Ambiguous)
        {
            Field(result, "house-ambiguous", address.HouseSelector.Source);
        }
        if (address.HouseSelector?.Range != null)
        {
            HouseNumberRange range = address.HouseSelector.Range;
            Field(result, "range.first", range.First.ToString(CultureInfo.InvariantCulture));
            Field(result, "range.last", range.Last.ToString(CultureInfo.InvariantCulture));
            Field(result, "range.scope", range.Scope);
            Field(result, "range.parity", range.Parity.ToString());
        }
        // The presence flag keeps a missing house distinct from a house whose number is absent.
        Field(result, "house-present", address.House == null ? "0" : "1");
        if (address.House != null)
        {
            Component(result, "house", address.House.Number, AddressTypeTerminology.Normalize(AddressField.HouseType, address.House.HouseType), true);
            List<string> parts = new List<string>();
            foreach (HousePart part in address.House.Parts)
            {
                StringBuilder item = new StringBuilder();
                // Using the semantic type makes an Unknown part labelled "корп" produce the same
                // key as a Building part.
                HousePartType partType = HousePartTerminology.SemanticType(part);
                Field(item, "kind", partType.ToString());
                Field(item, "value", AddressTextFolding.FoldDesignation(part.Value));
                if (partType == HousePartType.Unknown)
                {
                    Field(item, "type", HousePartTerminology.NormalizeUnknownLabel(part.SourceType));
                }
                parts.Add(item.ToString());
            }
            // Each part is keyed on its own and the results are sorted ordinally, so the input
            // order of parts does not change the key.
            parts.Sort(StringComparer.Ordinal);
            foreach (string part in parts)
            {
                Field(result, "part", part);
            }
        }
        Field(result, "premise-present", address.Premise == null ? "0" : "1");
        if (address.Premise != null)
        {
            Field(result, "premise-kind", address.Premise.Kind.ToString());
            // An Unknown purpose writes no line at all.
            if (address.Premise.Purpose != PremisePurpose.Unknown)
            {
                Field(result, "premise-purpose", address.Premise.Purpose.ToString());
            }
            Component(result, "premise", address.Premise.Number, null, true);
            // A null room becomes a null-valued component, which counts as confirmed absent.
            Component(result, "room", address.Premise.RoomNumber ?? new AddressComponent<string>(null), null, true);
        }
        return result.ToString();
    }

    private static void Component(StringBuilder target, string name, AddressComponent<string> part, string prefix = null, bool designation = false)
    {
        // The state is written as its numeric value, so renumbering ComponentState changes every
        // key.
        Field(target, name + ".state", ((int)part.State).ToString(CultureInfo.InvariantCulture));
        Field(target, name + ".type", prefix);
        Field(target, name, designation ? AddressTextFolding.FoldDesignation(part.Value) : part.Value);
    }

    private static void Field(StringBuilder target, string name, string value)
    {
        string text = AddressTextFolding.FoldText(value);
        // For example, the value "Москва" under "city" gives "city=6:москва;", and null gives
        // "city=-1:;".
        target.Append(name).Append('=').Append(text == null ? "-1" : text.Length.ToString(CultureInfo.InvariantCulture))
            .Append(':').Append(text).Append(';');
    }
}

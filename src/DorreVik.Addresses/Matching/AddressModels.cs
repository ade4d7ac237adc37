/*
 * Describes why two addresses were judged equal or different, and converts between that
 * description and a short string code. The public constructor derives the code from the kind, the
 * field and the house part. FromLegacyCode goes the other way: it uses FieldCode and the
 * house-part names to find the field, and keeps codes it does not recognize as external reasons.
 */
using System;
using DorreVik.Addresses.Model;
using DorreVik.Addresses.Normalization;

namespace DorreVik.Addresses.Matching
{
    public sealed class AddressComparisonReason
    {
        public AddressComparisonReason(
            ComparisonReasonKind kind,
            AddressField field,
            HousePartType? partType = null)
        {
            Kind = kind;
            Field = field;
            PartType = partType;
            // Earlier tests win. An OfficialIdentifier or PartialMatch kind gets a fixed code
            // whatever the field, and an Identifier field becomes "identifier-conflict". A
            // HousePart with a part type uses the enum name, so Building gives
            // "house-part-Building". Everything else gets the field's code.
            LegacyCode = kind == ComparisonReasonKind.OfficialIdentifier
                ? "official-identifier"
                : kind == ComparisonReasonKind.PartialMatch
                    ? "partial-house-number"
                    : field == AddressField.Identifier
                        ? "identifier-conflict"
                        : field == AddressField.HousePart && partType.HasValue
                            ? "house-part-" + partType.Value
                            : FieldCode(field);
        }

        /// <summary>
        /// Used for unrecognized codes: the reason keeps the raw code, with External kind and
        /// Unknown field.
        /// </summary>
        private AddressComparisonReason(string code)
            : this(ComparisonReasonKind.External, AddressField.Unknown, code)
        {
        }

        /// <summary>
        /// Sets LegacyCode directly instead of deriving it, so a parsed code survives unchanged;
        /// PartType stays null.
        /// </summary>
        private AddressComparisonReason(
            ComparisonReasonKind kind,
            AddressField field,
            string code)
        {
            Kind = kind;
            Field = field;
            LegacyCode = code;
        }

        public ComparisonReasonKind Kind { get; }
        public AddressField Field { get; }
        public HousePartType? PartType { get; }
        public string LegacyCode { get; }

        internal static AddressComparisonReason FromLegacyCode(
            string code,
            AddressComparisonVerdict verdict)
        {
            if (code == "official-identifier")
            {
                return new AddressComparisonReason(
                    ComparisonReasonKind.OfficialIdentifier,
                    AddressField.Identifier);
            }
            if (code == "partial-house-number")
            {
                return new AddressComparisonReason(
                    ComparisonReasonKind.PartialMatch,
                    AddressField.HouseNumber);
            }

            // For plain field and house-part codes the kind cannot be read from the code, so it
            // comes from the verdict: Different gives NormalizedDifference, and any other verdict
            // gives CompatibleDifference.
            var reasonKind = verdict == AddressComparisonVerdict.Different
                ? ComparisonReasonKind.NormalizedDifference
                : ComparisonReasonKind.CompatibleDifference;
            // Fields are tried in enum order, so "unknown" resolves to the first field whose
            // FieldCode is "unknown". The code "house-part" matches the HousePart field with no
            // part type.
            foreach (AddressField field in Enum.GetValues(typeof(AddressField)))
            {
                if (FieldCode(field) == code)
                {
                    return new AddressComparisonReason(reasonKind, field, code);
                }
            }
            foreach (HousePartType partType in Enum.GetValues(typeof(HousePartType)))
            {
                if ("house-part-" + partType == code)
                {
                    return new AddressComparisonReason(
                        reasonKind,
                        AddressField.HousePart,
                        partType);
                }
            }
            // This is checked after the loops, and no field or part code equals it. It maps to a
            // Conflict on the Identifier field, and the public constructor gives back the same
            // code for that reason.
            return code == "identifier-conflict"
                ? new AddressComparisonReason(
                    ComparisonReasonKind.Conflict,
                    AddressField.Identifier)
                : new AddressComparisonReason(code);
        }

        private static string FieldCode(AddressField field)
        {
            switch (field)
            {
                case AddressField.Region: return "region";
                case AddressField.AdministrativeArea: return "administrative";
                case AddressField.SubAdministrativeArea: return "district";
                case AddressField.AdditionalArea: return "area";
                case AddressField.City: return "city";
                case AddressField.Locality: return "locality";
                case AddressField.Street: return "street";
                case AddressField.House: return "house";
                case AddressField.HouseNumber: return "house-number";
                case AddressField.HouseType: return "house-type";
                case AddressField.HousePart: return "house-part";
                case AddressField.Premise: return "premise";
                case AddressField.PremiseNumber: return "premise-number";
                case AddressField.PremiseKind: return "premise-kind";
                case AddressField.PremisePurpose: return "premise-purpose";
                case AddressField.Room: return "room";
                case AddressField.StreetType: return "street-type";
                case AddressField.CityType: return "city-type";
                case AddressField.LocalityType: return "locality-type";
                case AddressField.Identifier: return "identifier";
                // Any field without its own case, Unknown included, maps to "unknown".
                default: return "unknown";
            }
        }
    }
}

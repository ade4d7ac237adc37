/*
 * Decides whether two structured addresses describe the same place, from their field values and,
 * optionally, their official reference identifiers. Compare first asks CompareIdentity for an
 * identifier relation. It then collects field outcomes into a conflict list and a missing list,
 * using Component for stateful values and Prefix for type labels. Any conflict makes the verdict
 * Different. Matching identifiers make it Equivalent. Otherwise the verdict is ProbablySame only
 * when both house numbers are present, the address is located on both sides and nothing was
 * reported missing.
 */
using System;
using System.Linq;
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.Matching;

public sealed class StructuredAddressComparer
{
    /// <summary>
    /// Produces the canonical official value for a reference; Canonical discards references for
    /// which this returns null.
    /// </summary>
    private readonly AddressIdentifierParser _identifiers = new();

    public AddressComparison Compare(RussianAddress left, RussianAddress right,
        AddressComparisonPolicy policy = AddressComparisonPolicy.Strict,
        System.Collections.Generic.IEnumerable<AddressReference> leftReferences = null,
        System.Collections.Generic.IEnumerable<AddressReference> rightReferences = null,
        AddressObjectLevel level = AddressObjectLevel.House)
    {
        if (left is null) throw new ArgumentNullException(nameof(left));
        if (right is null) throw new ArgumentNullException(nameof(right));
        var conflicts = new System.Collections.Generic.List<AddressComparisonReason>();
        var missing = new System.Collections.Generic.List<AddressComparisonReason>();
        // Identifiers are checked before the fields so that a conflicting identifier ends in
        // Different even when every field agrees. A matching identifier only wins later if no
        // field conflicts.
        var identity = CompareIdentity(leftReferences, rightReferences, level);
        if (identity == AddressIdentityRelation.Conflicting)
            conflicts.Add(new(ComparisonReasonKind.Conflict, AddressField.Identifier));
        Component(AddressField.Region, left.Region, right.Region, conflicts, missing);
        Component(AddressField.AdministrativeArea, left.AdministrativeArea, right.AdministrativeArea, conflicts, missing);
        Component(AddressField.SubAdministrativeArea, left.SubAdministrativeArea, right.SubAdministrativeArea, conflicts, missing);
        Component(AddressField.AdditionalArea, left.AdditionalArea, right.AdditionalArea, conflicts, missing);
        Component(AddressField.City, left.City, right.City, conflicts, missing);
        Component(AddressField.Locality, left.Locality, right.Locality, conflicts, missing);
        Component(AddressField.Street, left.Street, right.Street, conflicts, missing);
        Prefix(AddressField.StreetType, left.StreetPrefix, right.StreetPrefix, conflicts, missing);
        Prefix(AddressField.LocalityType, left.LocalityPrefix, right.LocalityPrefix, conflicts, missing);
        Prefix(AddressField.CityType, left.CityPrefix, right.CityPrefix, conflicts, missing);
        // A house absent on either side is reported as missing, and its number, type and parts are
        // then not compared at all.
        if (left.House is null || right.House is null)
            missing.Add(new(ComparisonReasonKind.Missing, AddressField.House));
        else
        {
            // Under AllowFractionSuffix, left "12" against right "12/3" is reported as a partial
            // match instead of a conflict, but only if the left house has no parts. It only works
            // in this direction, and it tests the raw values with a case-insensitive prefix. The
            // entry goes to the missing list, so the verdict cannot reach ProbablySame.
            if (policy == AddressComparisonPolicy.AllowFractionSuffix &&
                left.House.Number.Value is not null && right.House.Number.Value?.StartsWith(left.House.Number.Value + "/", StringComparison.OrdinalIgnoreCase) == true &&
                left.House.Parts.Count == 0)
                missing.Add(new(ComparisonReasonKind.PartialMatch, AddressField.HouseNumber));
            else Component(AddressField.HouseNumber, left.House.Number, right.House.Number, conflicts, missing);
            Prefix(AddressField.HouseType, left.House.HouseType, right.House.HouseType, conflicts, missing);
            // For each part type, both sides' encoded keys are sorted and must match exactly, so
            // order does not matter. A part present on only one side, such as building 2 on the
            // left and none on the right, counts as a conflict, not as missing.
            foreach (HousePartType type in System.Enum.GetValues(typeof(HousePartType)))
            {
                var a = left.House.Parts.Where(part => HousePartTerminology.SemanticType(part) == type).Select(part => PartKey(part)).OrderBy(value => value, System.StringComparer.Ordinal).ToArray();
                var b = right.House.Parts.Where(part => HousePartTerminology.SemanticType(part) == type).Select(part => PartKey(part)).OrderBy(value => value, System.StringComparer.Ordinal).ToArray();
                if (!a.SequenceEqual(b, System.StringComparer.Ordinal))
                    conflicts.Add(new(ComparisonReasonKind.Conflict, AddressField.HousePart, type));
            }
        }
        // A premise given on only one side is missing information, not a conflict.
        if ((left.Premise is null) != (right.Premise is null))
            missing.Add(new(ComparisonReasonKind.Missing, AddressField.Premise));
        if (left.Premise is not null && right.Premise is not null)
        {
            Component(AddressField.PremiseNumber, left.Premise.Number, right.Premise.Number, conflicts, missing);
            // Unknown or the generic Premise kind on either side only counts as missing. Two
            // different specific kinds conflict.
            if (left.Premise.Kind != right.Premise.Kind)
            {
                if (UnspecifiedKind(left.Premise.Kind) || UnspecifiedKind(right.Premise.Kind))
                    missing.Add(new(ComparisonReasonKind.Missing, AddressField.PremiseKind));
                else conflicts.Add(new(ComparisonReasonKind.Conflict, AddressField.PremiseKind));
            }
            if (left.Premise.Purpose != right.Premise.Purpose)
            {
                var kind = left.Premise.Purpose == PremisePurpose.Unknown || right.Premise.Purpose == PremisePurpose.Unknown
                    ? ComparisonReasonKind.Missing : ComparisonReasonKind.Conflict;
                (kind == ComparisonReasonKind.Conflict ? conflicts : missing).Add(
                    new(kind, AddressField.PremisePurpose));
            }
            // A null room number is replaced by a new component so Component can read its State.
            Component(AddressField.Room, left.Premise.RoomNumber ?? new(null), right.Premise.RoomNumber ?? new(null), conflicts, missing);
        }
        // Conflicts that share a legacy code are reduced to the first one, so each code is
        // reported at most once.
        if (conflicts.Count > 0)
            return AddressComparison.FromDetails(AddressComparisonVerdict.Different, conflicts
                .GroupBy(reason => reason.LegacyCode).Select(group => group.First()));
        // Equivalent carries only the identifier reason; field entries in the missing list are
        // dropped.
        if (identity == AddressIdentityRelation.Matching)
            return AddressComparison.FromDetails(AddressComparisonVerdict.Equivalent, new[]
            {
                new AddressComparisonReason(ComparisonReasonKind.OfficialIdentifier, AddressField.Identifier)
            });
        // Covers a null House as well as an empty number on either side.
        if (left.House?.Number.HasValue != true || right.House?.Number.HasValue != true)
            return AddressComparison.FromDetails(AddressComparisonVerdict.InsufficientData, missing);
        // Requires a located region, a city or locality located on both sides, and a street that
        // is located on both sides or confirmed absent on both. Without this, equal house numbers
        // alone could match houses in different places.
        var rangeSafe =
            (Located(left.Region) && Located(right.Region) &&
             ((Located(left.City) && Located(right.City)) || (Located(left.Locality) && Located(right.Locality))) &&
             ((Located(left.Street) && Located(right.Street)) ||
              (left.Street.State == ComponentState.ConfirmedAbsent && right.Street.State == ComponentState.ConfirmedAbsent)));
        return AddressComparison.FromDetails(rangeSafe && missing.Count == 0 ? AddressComparisonVerdict.ProbablySame : AddressComparisonVerdict.InsufficientData, missing);
    }

    /// <summary>
    /// Compares every pair of canonical references that share a system and level. Any differing
    /// value at any level returns Conflicting, even at levels other than the requested one.
    /// Matching needs at least one equal pair at the requested level. Null or empty inputs, or no
    /// shared system and level, give Unrelated.
    /// </summary>
    public AddressIdentityRelation CompareIdentity(
        System.Collections.Generic.IEnumerable<AddressReference> left,
        System.Collections.Generic.IEnumerable<AddressReference> right,
        AddressObjectLevel level = AddressObjectLevel.House)
    {
        var canonicalLeft = Canonical(left);
        var canonicalRight = Canonical(right);
        var comparable = false;
        foreach (var a in canonicalLeft)
            foreach (var b in canonicalRight)
                if (a.Reference.System == b.Reference.System && a.Reference.Level == b.Reference.Level)
                {
                    if (!string.Equals(a.Value, b.Value, StringComparison.Ordinal)) return AddressIdentityRelation.Conflicting;
                    if (a.Reference.Level == level) comparable = true;
                }
        return comparable ? AddressIdentityRelation.Matching : AddressIdentityRelation.Unrelated;
    }

    /// <summary>
    /// A null sequence is treated as empty. The later string.Empty fallback never applies because
    /// null values are filtered out first.
    /// </summary>
    private (AddressReference Reference, string Value)[] Canonical(
        System.Collections.Generic.IEnumerable<AddressReference> references) =>
        (references ?? System.Array.Empty<AddressReference>())
        .Select(reference => (Reference: reference, Value: _identifiers.CanonicalOfficialValue(reference)))
        .Where(item => item.Value is not null)
        .Select(item => (item.Reference, Value: item.Value ?? string.Empty))
        .ToArray();

    /// <summary>
    /// A component counts as located only if it has a value that is not blank.
    /// </summary>
    private static bool Located(AddressComponent<string> component) =>
        component.HasValue && !string.IsNullOrWhiteSpace(component.Value);

    /// <summary>
    /// Unknown and the generic Premise kind both say nothing about the actual kind of premise.
    /// </summary>
    private static bool UnspecifiedKind(PremiseKind kind) =>
        kind == PremiseKind.Unknown || kind == PremiseKind.Premise;

    /// <summary>
    /// For parts of Unknown type, the normalized source label is added to the key, so two unknown
    /// parts with the same value but different labels do not match.
    /// </summary>
    private static string PartKey(HousePart part)
    {
        var type = HousePartTerminology.SemanticType(part);
        return type + ":" + Encode(part.Value) + (type == HousePartType.Unknown ? ":" + Encode(HousePartTerminology.NormalizeUnknownLabel(part.SourceType)) : string.Empty);
    }
    /// <summary>
    /// Each folded value is prefixed with its length, and null becomes "-1:". This keeps keys
    /// unambiguous: folded value "a:b" with no label encodes as "3:a:b", while value "a" with label
    /// "b" encodes as "1:a:1:b".
    /// </summary>
    private static string Encode(string value)
    {
        var folded = AddressTextFolding.FoldDesignation(value);
        return folded is null ? "-1:" : folded.Length.ToString(System.Globalization.CultureInfo.InvariantCulture) + ":" + folded;
    }

    /// <summary>
    /// If both labels are null, nothing is reported; if only one is null, the field is missing.
    /// Otherwise both are normalized for the field and compared with text folding.
    /// </summary>
    private static void Prefix(AddressField field, string a, string b, System.Collections.Generic.ICollection<AddressComparisonReason> conflicts, System.Collections.Generic.ICollection<AddressComparisonReason> missing)
    {
        if (a is null && b is null) return;
        if (a is null || b is null) { missing.Add(new(ComparisonReasonKind.Missing, field)); return; }
        if (!Equal(AddressTypeTerminology.Normalize(field, a), AddressTypeTerminology.Normalize(field, b), false))
            conflicts.Add(new(ComparisonReasonKind.Conflict, field));
    }

    /// <summary>
    /// Outcomes by state: both ConfirmedAbsent or both Unknown report nothing. Known against
    /// ConfirmedAbsent is a conflict. Both Known compare their folded values. Any other mix, such
    /// as Known with Unknown, is reported as missing.
    /// </summary>
    private static void Component(AddressField field, AddressComponent<string> a, AddressComponent<string> b,
        System.Collections.Generic.ICollection<AddressComparisonReason> conflicts,
        System.Collections.Generic.ICollection<AddressComparisonReason> missing)
    {
        if (a.State == ComponentState.ConfirmedAbsent && b.State == ComponentState.ConfirmedAbsent)
            return;
        if (a.State == ComponentState.Known && b.State == ComponentState.ConfirmedAbsent ||
            b.State == ComponentState.Known && a.State == ComponentState.ConfirmedAbsent)
            conflicts.Add(new(ComparisonReasonKind.Conflict, field));
        else if (a.State == ComponentState.Known && b.State == ComponentState.Known)
        { if (!Equal(a.Value, b.Value, IsDesignation(field))) conflicts.Add(new(ComparisonReasonKind.Conflict, field)); }
        else if (a.State != ComponentState.Unknown || b.State != ComponentState.Unknown)
            missing.Add(new(ComparisonReasonKind.Missing, field));
    }
    /// <summary>
    /// House number, premise number and room are compared with designation folding; every other
    /// field uses text folding.
    /// </summary>
    private static bool IsDesignation(AddressField field) => field is AddressField.HouseNumber or AddressField.PremiseNumber or AddressField.Room;
    private static bool Equal(string a, string b, bool designation = false) =>
        designation ? string.Equals(AddressTextFolding.FoldDesignation(a), AddressTextFolding.FoldDesignation(b), StringComparison.Ordinal)
            : string.Equals(AddressTextFolding.FoldText(a), AddressTextFolding.FoldText(b), StringComparison.Ordinal);
}

/*
 * Classifies reestr object-type labels by case-insensitive substring tests. ShouldSkipObjectType
 * filters out buildings, land plots, structures and unfinished construction, and IsPremise is its
 * negation. DeterminePremiseType maps the label to residential, non-residential or unknown. The
 * two-argument overload runs the label rule first and then lets the object name downgrade a
 * residential result.
 */
using System;
using System.Linq;
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.Compatibility;

/// <summary>
/// Decides from the reestr ОбъектНедвижимости/Тип label whether a cadastral
/// object counts as a premise and whether it is residential. Names mentioning
/// non-residential markers turn a residential label into non-residential.
/// </summary>
public sealed class PremiseUseClassifier
{
    /// <summary>
    /// Substrings of the object name that turn a residential label non-residential.
    /// </summary>
    private static readonly string[] NonResidentialNameMarkers =
        { "нежил", "кладов", "хранени", "гараж", "машино", "офис" };

    /// <summary>
    /// Blank labels are skipped, so IsPremise treats them as not a premise.
    /// </summary>
    public bool ShouldSkipObjectType(string? objectType)
    {
        if (TextChecks.IsBlank(objectType))
        {
            return true;
        }

        return objectType!.IndexOf("Здание", StringComparison.OrdinalIgnoreCase) >= 0
               || objectType.IndexOf("Земельный участок", StringComparison.OrdinalIgnoreCase) >= 0
               || objectType.IndexOf("Сооружение", StringComparison.OrdinalIgnoreCase) >= 0
               || objectType.IndexOf("незавершённого строительства", StringComparison.OrdinalIgnoreCase) >= 0
               || objectType.IndexOf("незавершенного строительства", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    public PremiseUse DeterminePremiseType(string? objectType)
    {
        if (TextChecks.IsBlank(objectType))
        {
            return PremiseUse.Unknown;
        }

        // Order matters: "Нежилое" must be tested before "Жилое", because "Нежилое помещение" also
        // contains "жилое" under a case-insensitive search.
        if (objectType!.IndexOf("Квартира", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return PremiseUse.Residential;
        }

        if (objectType.IndexOf("Машино", StringComparison.OrdinalIgnoreCase) >= 0
            || objectType.IndexOf("машиноместо", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return PremiseUse.NonResidential;
        }

        if (objectType.IndexOf("Гараж", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return PremiseUse.NonResidential;
        }

        if (objectType.IndexOf("Нежилое", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return PremiseUse.NonResidential;
        }

        if (objectType.IndexOf("Жилое", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return PremiseUse.Residential;
        }

        // A bare "Помещение" counts as residential; the non-residential form was already caught
        // above.
        if (objectType.IndexOf("Помещение", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return PremiseUse.Residential;
        }

        if (objectType.IndexOf("Комната", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return PremiseUse.Residential;
        }

        return PremiseUse.Unknown;
    }

    /// <summary>
    /// Residential label refined by the object name: a name carrying a
    /// non-residential marker makes the premise non-residential.
    /// Non-residential labels and residential names are unchanged.
    /// </summary>
    public PremiseUse DeterminePremiseType(string? objectType, string? objectName)
    {
        // Only a residential label is refined. Type "Помещение" with name "Кладовая №3" hits
        // "кладов" and becomes NonResidential, while Unknown and NonResidential pass through
        // unchanged.
        var byType = DeterminePremiseType(objectType);
        if (byType != PremiseUse.Residential || TextChecks.IsBlank(objectName))
        {
            return byType;
        }

        return NonResidentialNameMarkers.Any(
            marker => objectName!.IndexOf(marker, StringComparison.OrdinalIgnoreCase) >= 0)
            ? PremiseUse.NonResidential
            : PremiseUse.Residential;
    }

    public bool IsPremise(string? objectType) => !ShouldSkipObjectType(objectType);

    /// <summary>
    /// Unlike ShouldSkipObjectType, this treats a blank label as not a building.
    /// </summary>
    public bool IsBuilding(string? objectType)
    {
        if (TextChecks.IsBlank(objectType))
        {
            return false;
        }

        return objectType!.IndexOf("Здание", StringComparison.OrdinalIgnoreCase) >= 0;
    }
}

/*
 * Maps a purpose text to a residential or non-residential premise use, returning null when the
 * text is not recognized.
 */
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.Compatibility;

// Maps a premise purpose text to the residential/non-residential split.
public sealed class PremisePurposeTextRules
{
    /// <summary>
    /// Accepts only the exact words, after trimming and lowercasing; null text gives null.
    /// </summary>
    public PremiseUse? MapExactPurpose(string text)
        => text?.Trim().ToLowerInvariant() switch
        {
            "жилое" => PremiseUse.Residential,
            "нежилое" => PremiseUse.NonResidential,
            _ => null
        };

    private static string Normalize(string value)
        => TextChecks.IsBlank(value) ? "" : AddressTextFolding.FoldKnownText(value);

    /// <summary>
    /// Accepts the folded forms of the exact words plus a few synonyms, such as "квартира" or
    /// "машино-место". Blank input folds to an empty string and maps to null.
    /// </summary>
    public PremiseUse? MapPurpose(string purpose)
    {
        var normalized = Normalize(purpose);
        if (normalized == "жилое"
            || normalized == "квартира"
            || normalized == "комната"
            || normalized == "жилое помещение")
        {
            return PremiseUse.Residential;
        }

        if (normalized == "нежилое"
            || normalized == "нежилое помещение"
            || normalized == "машино-место")
        {
            return PremiseUse.NonResidential;
        }

        return null;
    }
}

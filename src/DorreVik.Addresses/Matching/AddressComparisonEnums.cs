namespace DorreVik.Addresses.Matching
{
    /// <summary>Итог сравнения двух адресов.</summary>
    public enum AddressComparisonVerdict
    {
        /// <summary>
        /// InsufficientData is the default (zero) value.
        /// </summary>
        InsufficientData,
        Different,
        ProbablySame,
        Equivalent,
    }

    /// <summary>Вид причины в итоге сравнения.</summary>
    public enum ComparisonReasonKind
    {
        Conflict,
        Missing,
        PartialMatch,
        OfficialIdentifier,
        NormalizedDifference,
        CompatibleDifference,
        External,
    }

    /// <summary>Строгое сравнение или допуск дробного продолжения номера дома.</summary>
    public enum AddressComparisonPolicy
    {
        Strict,
        AllowFractionSuffix,
    }

    /// <summary>Отношение наборов официальных идентификаторов.</summary>
    public enum AddressIdentityRelation
    {
        /// <summary>
        /// Unrelated is the default (zero) value.
        /// </summary>
        Unrelated,
        Matching,
        Conflicting,
    }
}

namespace DorreVik.Addresses.Compatibility
{
    /// <summary>
    /// Shared by the building candidate rules so that house and part numbers are normalized in one
    /// place.
    /// </summary>
    public sealed class BuildingEvidenceRules
    {
        private readonly HouseFieldComparison _houseFields = new HouseFieldComparison();

        /// <summary>Номер части или дома в нормальной форме («5-а» → «5а»), null для пустого.</summary>
        public string NormalizeHousePartValue(string value)
        {
            return PremiseCandidateRules.NormalizeNumber(value);
        }

        /// <summary>Номер дома источника без «литера X» совпадает с искомым.</summary>
        public bool HouseNumbersMatch(string srcHouse, string filterHouse)
        {
            string source = NormalizeHousePartValue(_houseFields.StripLetterSuffix(srcHouse));
            // A blank source number gives null, so it never matches, not even against a blank
            // filter.
            return source != null && source == NormalizeHousePartValue(filterHouse);
        }
    }
}

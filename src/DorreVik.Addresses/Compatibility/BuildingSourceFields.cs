/*
 * Immutable holder of a building's house, part and part-type strings. KnownPartType re-recognizes
 * PartType into a HousePartType on each read.
 */
namespace DorreVik.Addresses.Compatibility
{
    using DorreVik.Addresses.Model;

    public sealed class BuildingSourceFields
    {
        public BuildingSourceFields(string house, string part, string partType)
        {
            House = house;
            Part = part;
            PartType = partType;
        }

        public string House { get; }

        public string Part { get; }

        public string PartType { get; }

        public HousePartType KnownPartType => HousePartTerminology.Recognize(PartType);
    }
}

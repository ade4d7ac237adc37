/*
 * Checks whether a separately parsed house number, with an optional block and block type, matches
 * the house, building and structure numbers that PremiseCandidateRules extracts from a full
 * address. Both sides are rebuilt as "д N, корп B, стр S" text and compared with
 * PremiseCandidateRules.IsSameHouse, so both go through the same normalization. Matches is lenient
 * and treats a missing number on either side as a match, while MatchesStrict requires both numbers
 * to be present.
 */
using DorreVik.Addresses.Model;
using System;

namespace DorreVik.Addresses.Compatibility
{
    public sealed class ParsedHouseCandidateMatcher
    {
        private readonly PremiseCandidateRules _premiseCandidates = new PremiseCandidateRules();

        public bool Matches(string houseFullAddress, string parsedHouse, string blockType, string block)
        {
            var houseParts = _premiseCandidates.ExtractBuildingNumberParts(houseFullAddress);
            if (TextChecks.IsBlank(houseParts.HouseNumber))
            {
                // With no house number in the full address, any parsed house is accepted.
                return true;
            }

            // A blank parsed house also counts as a match here; SameNumbers runs only when both
            // numbers are present.
            return TextChecks.IsBlank(parsedHouse) || SameNumbers(
                houseParts.HouseNumber,
                houseParts.Building,
                houseParts.Structure,
                parsedHouse,
                blockType,
                block);
        }

        public bool MatchesStrict(string houseFullAddress, string parsedHouse, string blockType, string block)
        {
            var houseParts = _premiseCandidates.ExtractBuildingNumberParts(houseFullAddress);
            // Strict mode needs both house numbers to be present before the numbers are compared.
            return !TextChecks.IsBlank(houseParts.HouseNumber) &&
                   !TextChecks.IsBlank(parsedHouse) &&
                   SameNumbers(
                       houseParts.HouseNumber,
                       houseParts.Building,
                       houseParts.Structure,
                       parsedHouse,
                       blockType,
                       block);
        }

        private bool SameNumbers(
            string houseNumber,
            string building,
            string structure,
            string parsedHouse,
            string blockType,
            string block)
        {
            var parsedAddressPart = "д " + parsedHouse.Trim();
            if (!TextChecks.IsBlank(block))
            {
                // Any block type other than "стр", including null, is treated as a korpus; "стр"
                // is matched after trimming and ignoring case. Parsed house "12" with block type
                // "Стр" and block "2" becomes "д 12, стр 2".
                var markerText = string.Equals(blockType?.Trim(), "стр", StringComparison.OrdinalIgnoreCase) ? "стр" : "корп";
                parsedAddressPart = parsedAddressPart + ", " + markerText + " " + block.Trim();
            }

            // Building and structure are appended in a fixed order and omitted when blank,
            // matching the layout built for the parsed side.
            var housePart = "д " + houseNumber +
                (TextChecks.IsBlank(building) ? "" : ", корп " + building) +
                (TextChecks.IsBlank(structure) ? "" : ", стр " + structure);

            return _premiseCandidates.IsSameHouse(housePart, parsedAddressPart);
        }
    }
}

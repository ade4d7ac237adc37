/*
 * Filters search results down to premises of one house, using caller-supplied selectors for
 * cadastral number, object type and address. A result that passes the type, blank-number and
 * same-house checks and has no street or locality conflict is kept when its number lies in a house
 * quarter. It is also kept when it matches strictly by street, cadastral district and locality.
 * Later results repeating a kept number are dropped.
 */
using System;
using System.Collections.Generic;

namespace DorreVik.Addresses.Compatibility
{
    public sealed class HousePremiseCandidateSelector {
        private readonly PremiseUseClassifier _premiseUse = new PremiseUseClassifier();
        private readonly PremiseCandidateRules _premiseCandidates = new PremiseCandidateRules();
        private readonly CadastralQuarterRules _quarters = new CadastralQuarterRules();
        private readonly AddressTokenMatcher _tokens = new AddressTokenMatcher();
        private readonly LocalityTokenMatcher _localities = new LocalityTokenMatcher();

        /// <summary>Выбирает кандидатов по адресу, кварталу, типу объекта и кадастровому номеру.</summary>
        public List<T> Collect<T>(
            IReadOnlyList<T> results, string houseAddress, ISet<string> houseQuarters,
            Func<T, string> numberSelector, Func<T, string> typeSelector, Func<T, string> addressSelector) {
            List<T> candidates = new List<T>();
            if (results == null || results.Count == 0) {
                return candidates;
            }
            // Numbers are compared case-insensitively, and the first result carrying a number is
            // the one kept.
            HashSet<string> seenNumbers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (T room in results) {
                string number = numberSelector(room);
                string address = addressSelector(room);
                if (_premiseUse.ShouldSkipObjectType(typeSelector(room)) || TextChecks.IsBlank(number) ||
                    !_premiseCandidates.IsSameHouse(houseAddress, address)) {
                    continue;
                }
                bool inQuarter = houseQuarters != null && houseQuarters.Count > 0 &&
                    _quarters.BelongsToQuarters(number, houseQuarters);
                // A conflicting street or locality always rejects; an abbreviated street survives
                // only when the number lies in a house quarter.
                StreetTokenComparison streetComparison = _tokens.CompareStreets(houseAddress, address);
                if (streetComparison == StreetTokenComparison.Conflict ||
                    (streetComparison == StreetTokenComparison.Abbreviation && !inQuarter) ||
                    _localities.HaveConflict(houseAddress, address)) {
                    continue;
                }
                // Without quarter membership, a result still qualifies when the street is Same,
                // the cadastral district equals that of some house quarter and the localities
                // agree.
                bool strictSameBuilding = streetComparison == StreetTokenComparison.Same &&
                    SameCadastralDistrict(number, houseQuarters) &&
                    _localities.AreSame(houseAddress, address);
                if ((inQuarter || strictSameBuilding) && seenNumbers.Add(number)) {
                    candidates.Add(room);
                }
            }
            return candidates;
        }

        private static bool SameCadastralDistrict(string cadastralNumber, ISet<string> houseQuarters) {
            if (houseQuarters == null || houseQuarters.Count == 0) {
                return false;
            }
            string district = District(cadastralNumber);
            if (district == null) {
                return false;
            }
            foreach (string quarter in houseQuarters) {
                if (string.Equals(District(quarter), district, StringComparison.OrdinalIgnoreCase)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For example, «50:21:0010203:45» gives «50:21». Blank text or fewer than two groups gives
        /// null, which never matches.
        /// </summary>
        private static string District(string cadastral) {
            if (TextChecks.IsBlank(cadastral)) {
                return null;
            }
            string[] parts = cadastral.Split(':');
            return parts.Length >= 2 ? parts[0] + ":" + parts[1] : null;
        }
    }
}

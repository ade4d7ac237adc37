/*
 * Builds a display address and a premise number from hierarchical address fields supplied through
 * a lookup delegate. Read adapts a string-keyed lookup to ReadFields by mapping each field kind to
 * its source name. ReadFields formats region, city, street and three house levels into text and
 * takes the premise from its own field. In RecoverAndValidate mode it falls back to the free-text
 * note, where RecoverNumber finds the anchor house and reads the premise from the segments after
 * it, reporting a diagnostic before each throw.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.Compatibility
{
    /// <summary>
    /// ReadFields uses Text for region and note, Type with Name for city and street, and Type with
    /// Value for house levels and premise.
    /// </summary>
    public sealed class StructuredAddressField {
        public StructuredAddressField(string text, string type, string value, string name) { Text = text; Type = type; Value = value; Name = name; }
        public string Text { get; }
        public string Type { get; }
        public string Value { get; }
        public string Name { get; }
    }

    /// <summary>
    /// Expected house number, street and city; RecoverNumber checks a note against these before
    /// taking a premise number from it.
    /// </summary>
    public sealed class HouseAddressAnchor {
        public HouseAddressAnchor(string houseNumber, string street, string city) { HouseNumber = houseNumber; Street = street; City = city; }
        public string HouseNumber { get; }
        public string Street { get; }
        public string City { get; }
    }

    public sealed class FormattedPremiseAddress {
        public FormattedPremiseAddress(string text, string premiseNumber) { Text = text; PremiseNumber = premiseNumber; }
        public string Text { get; }
        public string PremiseNumber { get; }
    }

    public sealed class HierarchicalAddressNoteRules {
        // Grab the address note and extract the premises from it

        private static readonly Regex NotePremise = new Regex(@"(кв.|к.|ком.|пом.|офис|м-м|апарт.|Квартира|Комната|Помещение|Офис|Машиноместо|Апартаменты) (\d+)");

        /// <summary>
        /// Maps each field kind to the key expected by the string-keyed lookup given to Read; any
        /// other kind throws.
        /// </summary>
        public static string ToSourceName(HierarchicalAddressFieldKind field) {
            switch (field) {
                case HierarchicalAddressFieldKind.Region: return "region";
                case HierarchicalAddressFieldKind.City: return "city";
                case HierarchicalAddressFieldKind.Street: return "street";
                case HierarchicalAddressFieldKind.HouseLevel1: return "level1";
                case HierarchicalAddressFieldKind.HouseLevel2: return "level2";
                case HierarchicalAddressFieldKind.HouseLevel3: return "level3";
                case HierarchicalAddressFieldKind.Premise: return "apartment";
                case HierarchicalAddressFieldKind.Note: return "note";
                default: throw new ArgumentOutOfRangeException("field");
            }
        }

        public FormattedPremiseAddress Read(
            Func<string, StructuredAddressField> field, Func<string, string> resolveRegion,
            NotePremiseReading mode, HouseAddressAnchor anchor, string existingPremiseNumber,
            CultureInfo culture, Action<HierarchicalAddressDiagnostic> reportDiagnostic) {
            // A null lookup stays null, so ReadFields returns its empty result instead of failing
            // inside the adapter.
            return ReadFields(field == null ? null : kind => field(ToSourceName(kind)), resolveRegion,
                mode, anchor, existingPremiseNumber, culture, reportDiagnostic);
        }

        private readonly PermissivePremiseFieldRules _premiseFields = new PermissivePremiseFieldRules();

        /// <summary>Восстановление по компонентам сохраняет тип вместе со значением.</summary>
        public FormattedPremiseAddress ReadFields(
            Func<HierarchicalAddressFieldKind, StructuredAddressField> field, Func<string, string> resolveRegion,
            NotePremiseReading mode, HouseAddressAnchor anchor, string existingPremiseNumber,
            CultureInfo culture, Action<HierarchicalAddressDiagnostic> reportDiagnostic) {
            if (field == null) {
                return new FormattedPremiseAddress("", existingPremiseNumber);
            }
            // The region field is required and its absence ends the read with an exception; every
            // other field may be null.
            StructuredAddressField regionField = field(HierarchicalAddressFieldKind.Region);
            if (regionField == null) {
                throw new NullReferenceException();
            }
            string region = resolveRegion(regionField.Text);
            StructuredAddressField cityRecord = field(HierarchicalAddressFieldKind.City);
            StructuredAddressField streetRecord = field(HierarchicalAddressFieldKind.Street);
            StructuredAddressField level1 = field(HierarchicalAddressFieldKind.HouseLevel1);
            StructuredAddressField level2 = field(HierarchicalAddressFieldKind.HouseLevel2);
            StructuredAddressField level3 = field(HierarchicalAddressFieldKind.HouseLevel3);
            StructuredAddressField premiseRecord = field(HierarchicalAddressFieldKind.Premise);
            string premiseType = premiseRecord?.Type;
            string premiseValue = premiseRecord?.Value;
            string note = field(HierarchicalAddressFieldKind.Note)?.Text;

            // With no premise field, the first «label number» pair in the note supplies type and
            // value. If the note has no such pair, both groups are empty strings, the test below
            // fails and RecoverNumber runs instead.
            if (mode == NotePremiseReading.RecoverAndValidate && premiseRecord == null && note != null) {
                Match match = NotePremise.Match(note);
                premiseValue = match.Groups[2].Value;
                premiseType = match.Groups[1].Value;
            }
            StringBuilder text = new StringBuilder();
            // Each present part is written as «type. value ,». For example, region «Регион», city
            // «г»/«Казань» and street «ул»/«Мира» give «Регион ,г. Казань ,ул. Мира ,». A part
            // with an empty type or value is left out.
            if (!string.IsNullOrEmpty(region)) {
                text.Append(region).Append(" ,");
            }
            Append(text, cityRecord?.Type, cityRecord?.Name, true);
            Append(text, streetRecord?.Type, streetRecord?.Name, true);
            Append(text, level1?.Type, level1?.Value, true);
            Append(text, level2?.Type, level2?.Value, true);
            Append(text, level3?.Type, level3?.Value, true);

            // The caller's premise number is kept unless a typed premise is found or recovery from
            // the note replaces it.
            string premiseNumber = existingPremiseNumber;
            if (!string.IsNullOrEmpty(premiseType) && !string.IsNullOrEmpty(premiseValue)) {
                Append(text, premiseType, premiseValue, false);
                premiseNumber = premiseValue;
            } else if (mode == NotePremiseReading.RecoverAndValidate) {
                premiseNumber = RecoverNumber(note, streetRecord?.Name, cityRecord?.Name, anchor, culture, reportDiagnostic);
            }

            // A non-empty note takes precedence; the assembled text is returned only when there is
            // no note.
            string textOut =
                !string.IsNullOrEmpty(note) ? note : text.ToString();
            return new FormattedPremiseAddress(textOut, premiseNumber);
        }

        private static void Append(StringBuilder text, string type, string value, bool separator) {
            if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(value)) {
                return;
            }
            text.Append(type).Append(". ").Append(value);
            if (separator) {
                text.Append(" ,");
            }
        }

        private string RecoverNumber(string note, string street, string city, HouseAddressAnchor anchor,
            CultureInfo culture, Action<HierarchicalAddressDiagnostic> reportDiagnostic) {
            // Recovery needs both a note and an anchor; either one missing ends with an exception.
            if (note == null || anchor == null) {
                throw new NullReferenceException();
            }
            string[] segments = note.Split(',');
            string housePattern = "(д|Д| |д\\.|Д\\.)" + anchor.HouseNumber + "(?!\\w)";
            string houseText = null;
            int houseIndex = -1;
            // Every comma segment is searched for the anchor house number after a «д»/«Д» prefix
            // or a space. The last matching segment wins, and its index marks where the premise
            // segments start.
            for (int cursor = 0; cursor < segments.Length; cursor++) {
                Match houseMatch = Regex.Match(segments[cursor], housePattern);
                if (houseMatch != Match.Empty) {
                    houseText = houseMatch.Value;
                    houseIndex = cursor;
                }
            }
            // The street and city names must equal the anchor's exactly. The diagnostic is
            // reported before the throw, so a caller that catches the exception still receives it.
            if (string.IsNullOrWhiteSpace(houseText) || street != anchor.Street || city != anchor.City) {
                if (reportDiagnostic != null) {
                    reportDiagnostic(HierarchicalAddressDiagnostic.HouseAddressMismatch);
                }
                throw new FormatException("Не верный адрес дома");
            }

            string premise = null;
            PremiseKind? kind = null;
            // Every segment after the house is tried, and segments whose kind fails to parse are
            // ignored by the empty catch. The last one that parses sets kind and premise, with its
            // full or short label removed case-insensitively.
            for (int cursor = houseIndex + 1; cursor < segments.Length; cursor++) {
                try {
                    kind = _premiseFields.ParseKind(segments[cursor], culture);
                    (string fullLabel, string shortLabel) labels = Labels(kind.Value);
                    premise = Regex.Replace(segments[cursor],
                        labels.fullLabel + "|" + labels.shortLabel, "", RegexOptions.IgnoreCase);
                } catch (Exception) { }
            }
            // An unrecognised kind is an error only when segments follow the house. A note that
            // ends at the house only reports MissingPremiseNumber and goes on.
            if (kind == null) {
                if (houseIndex == segments.Length - 1) {
                    if (reportDiagnostic != null) {
                        reportDiagnostic(HierarchicalAddressDiagnostic.MissingPremiseNumber);
                    }
                } else {
                    if (reportDiagnostic != null) {
                        reportDiagnostic(HierarchicalAddressDiagnostic.UnrecognizedPremiseKind);
                    }
                    throw new FormatException("Не удалось распознать тип помещения");
                }
            }
            return _premiseFields.ParseNumber(premise).Trim();
        }

        /// <summary>
        /// Full and short labels per premise kind, stripped from a premise segment; any other kind
        /// throws.
        /// </summary>
        private static (string fullLabel, string shortLabel) Labels(PremiseKind kind) {
            switch (kind) {
                case PremiseKind.Apartment: return ("Квартира", "кв.");
                case PremiseKind.NonResidential: return ("Помещение", "пом.");
                case PremiseKind.Office: return ("Офис", "оф.");
                case PremiseKind.ParkingSpace: return ("Машино-место", "м-м");
                case PremiseKind.Room: return ("Комната", "ком.");
                case PremiseKind.Apartments: return ("Апартаменты", "апарт.");
                default: throw new ArgumentOutOfRangeException("kind");
            }
        }
    }
}

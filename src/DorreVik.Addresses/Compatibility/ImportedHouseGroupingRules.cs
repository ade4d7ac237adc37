/*
 * Derives grouping keys for imported addresses so that the premises of one house share a key.
 * HouseLevelAddress cuts an explicit premise tail, NormalizeAddressForKey builds its key on that
 * result, and HasHouseNumberForGrouping tells whether an address has a digit after «дом»/«д».
 */
using System.Text.RegularExpressions;

namespace DorreVik.Addresses.Compatibility
{
    public sealed class ImportedHouseGroupingRules {
        /// <summary>
        /// Removes everything from the separator before a premise label followed by a digit to the
        /// end. For example, «ул. Мира, д. 5, кв. 12» becomes «ул. Мира, д. 5».
        /// </summary>
        private static readonly Regex PremiseTailRegex =
            new Regex(@"[,\s]+(?:кв\.?|квартира|помещ\.?|помещение|пом\.?|оф\.?|офис)\s*№?\s*\d.*$",
                RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex WhitespaceRegex = new Regex(@"\s+", RegexOptions.Compiled);
        private static readonly Regex CommaSpacingRegex = new Regex(@"\s*,\s*", RegexOptions.Compiled);
        private static readonly Regex HousePrefixRegex =
            new Regex(@"(?<![\w-])(?:дом|д)\.?\s*№?\s*(\d)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>Группирует только адрес с цифрой после «дом»/«д».</summary>
        public bool HasHouseNumberForGrouping(string address) {
            return !TextChecks.IsBlank(address) && HousePrefixRegex.IsMatch(address);
        }

        /// <summary>Удаляет явные «, кв/офис/пом N», сохраняя литеры и дроби.</summary>
        public string HouseLevelAddress(string address) {
            return TextChecks.IsBlank(address)
                ? string.Empty
                : PremiseTailRegex.Replace(address.Trim(), string.Empty).Trim().TrimEnd(',', ' ');
        }

        /// <summary>Нормализует адрес дома для ключа группировки.</summary>
        public string NormalizeAddressForKey(string address) {
            string houseLevel = HouseLevelAddress(address);
            if (houseLevel.Length == 0) {
                return string.Empty;
            }
            string normalized = WhitespaceRegex.Replace(houseLevel.ToLowerInvariant(), " ");
            normalized = CommaSpacingRegex.Replace(normalized, ",");
            // House prefixes collapse to «д» plus the digit, so «ул. Мира,  Д. 5» and «ул. мира,
            // дом № 5» both give «ул. мира,д5».
            normalized = HousePrefixRegex.Replace(normalized, "д$1");
            return normalized.Trim();
        }

        /// <summary>Нормализует токен идентификатора: без пробелов, в верхнем регистре.</summary>
        public string NormalizeToken(string value) {
            return TextChecks.IsBlank(value) ? string.Empty : WhitespaceRegex.Replace(value.Trim(), string.Empty).ToUpperInvariant();
        }
    }
}

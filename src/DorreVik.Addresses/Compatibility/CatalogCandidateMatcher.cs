/*
 * Compares catalog street names and house numbers with spoken input. Street names are reduced to
 * their word set with street-kind words removed. House numbers compare ignoring case, with an
 * optional tolerance for a "/" suffix.
 */
namespace DorreVik.Addresses.Compatibility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public sealed class CatalogCandidateMatcher
    {
        /// <summary>
        /// Street-kind words and abbreviations, matched ordinally against lowercased words.
        /// </summary>
        private static readonly HashSet<string> StreetKinds = new HashSet<string>(StringComparer.Ordinal)
        {
            "район", "р-н", "улица", "ул", "аллея", "ал", "проспект", "пр-т", "пр-кт", "проезд",
            "пр-д", "пр", "переулок", "пер", "набережная", "наб", "площадь", "пл", "территория",
            "тер", "улус", "у", "микрорайон", "мкр", "бульвар", "б-р", "линия", "шоссе", "ш",
            "городок", "г-к", "гск", "дор", "кв-л", "км", "лн", "м", "тракт", "пл-ка", "спуск",
            "тупик", "туп",
        };

        public string StreetKey(string text)
        {
            return KeyOf(StreetWords(text));
        }

        public IEnumerable<string> StreetWords(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            // Lowercases the text, maps ё to е, and turns commas, dots and № into spaces before
            // splitting. Except removes the kind words and also any duplicate words, so "ул.
            // Ленина" gives just "ленина".
            return text.ToLowerInvariant()
                .Replace('ё', 'е')
                .Replace(',', ' ')
                .Replace('.', ' ')
                .Replace('№', ' ')
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Except(StreetKinds);
        }

        /// <summary>
        /// spokenKey is expected in StreetKey form. It matches on an identical key, or when every
        /// catalog word appears in it, so catalog "ленина" matches spoken "ленина проспект".
        /// </summary>
        public bool StreetMatchesNormalized(string catalogText, string spokenKey)
        {
            if (spokenKey == null)
            {
                throw new ArgumentNullException(nameof(spokenKey));
            }

            string[] words = StreetWords(catalogText).ToArray();
            if (KeyOf(words) == spokenKey)
            {
                return true;
            }

            // A catalog name with no words left matches only an empty key, through the equality
            // check above.
            if (words.Length == 0)
            {
                return false;
            }

            string[] spokenWords = spokenKey.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return words.All(word => spokenWords.Contains(word, StringComparer.Ordinal));
        }

        private static string KeyOf(IEnumerable<string> words)
        {
            // Sorting makes the key independent of word order: "ленина площадь" and "площадь
            // ленина" give the same key.
            return string.Join(" ", words.OrderBy(value => value, StringComparer.Ordinal));
        }

        public bool Matches(string catalogNumber, string spoken, bool tolerant)
        {
            if (catalogNumber == null)
            {
                throw new ArgumentNullException(nameof(catalogNumber));
            }

            if (spoken == null)
            {
                throw new ArgumentNullException(nameof(spoken));
            }

            string catalog = catalogNumber.Trim();
            string value = spoken.Trim();
            // In tolerant mode, spoken "12" also matches catalog "12/3", but not "123".
            return catalog.Equals(value, StringComparison.OrdinalIgnoreCase)
                || (tolerant && catalog.StartsWith(value + "/", StringComparison.OrdinalIgnoreCase));
        }
    }
}

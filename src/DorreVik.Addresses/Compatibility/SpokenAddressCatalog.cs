/*
 * Finds which catalog street a piece of free text names, and a house number that follows it if the
 * catalog lists one. The constructor lowercases each name, turns ё into е, drops street-kind words
 * and keeps the joined words as a phrase with its house set. TryMatch folds the text the same way
 * and looks for each phrase standing as whole words. The longest phrase wins only if no other
 * found phrase has the same length, and SpokenAddressParser then reads a number from the text
 * after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorreVik.Addresses.Compatibility
{
    public sealed class SpokenAddressCatalog
    {
        private static readonly string[] KindWords = { "улица", "ул", "проспект", "пр-т", "переулок", "пер", "шоссе", "бульвар", "набережная", "дом" };
        private readonly PreparedStreet[] _streets;
        private readonly SpokenAddressParser _spoken = new SpokenAddressParser();

        public SpokenAddressCatalog(IEnumerable<CatalogStreet> streets)
        {
            var list = new List<PreparedStreet>();
            foreach (var item in streets ?? Array.Empty<CatalogStreet>())
            {
                var words = Words(item.Name);
                // A name made only of kind words, such as "улица", has no phrase left, so it is
                // never matched.
                if (words.Length > 0) list.Add(new PreparedStreet(item.Name, string.Join(" ", words), item.Houses));
            }
            _streets = list.ToArray();
        }

        public bool TryMatch(string text, out string street, out string house, out string streetQuote, out string houseQuote)
        {
            if (text == null) throw new ArgumentNullException(nameof(text));
            street = ""; house = null; streetQuote = ""; houseQuote = null;
            var source = Fold(text);
            var hits = new List<StreetHit>();
            foreach (var item in _streets)
            {
                int first = source.IndexOf(item.Phrase, StringComparison.Ordinal);
                // A phrase that occurs twice in the text is ambiguous and is skipped. Searching
                // again from first + 1 also catches overlapping repeats.
                if (first < 0 || source.IndexOf(item.Phrase, first + 1, StringComparison.Ordinal) >= 0) continue;
                // A letter on either side means the phrase is inside a longer word, as "лес" is
                // inside "лесная".
                if (first > 0 && char.IsLetter(source[first - 1])) continue;
                int end = first + item.Phrase.Length;
                if (end < source.Length && char.IsLetter(source[end])) continue;
                hits.Add(new StreetHit(item, first));
            }
            if (hits.Count == 0) return false;
            int bestLength = hits.Max(item => item.Street.Phrase.Length);
            var best = hits.Where(item => item.Street.Phrase.Length == bestLength).ToArray();
            // Two found phrases of the same longest length give false, and every output keeps its
            // empty value from the line above.
            if (best.Length != 1) return false;
            var match = best[0];
            street = match.Street.Name;
            streetQuote = text.Substring(match.At, match.Street.Phrase.Length);
            // Separators are trimmed so the parser sees the number first: for "Ленина, 5а" the
            // tail is "5а".
            var tail = text.Substring(match.At + match.Street.Phrase.Length).TrimStart(' ', ',', '.', ';', ':', '—', '-');
            int length;
            // A number the catalog lacks leaves house null, but the street still counts as a
            // match.
            if (_spoken.TryLeadingNumber(tail, out var number, out length) && match.Street.Houses.Contains(number))
            {
                house = number;
                // Skips leading whitespace that the separator trim above does not cover, such as
                // tabs, so the quote lines up with the number.
                int offset = tail.Length - tail.TrimStart().Length;
                houseQuote = tail.Substring(offset, length).Trim();
            }
            return true;
        }

        private static string[] Words(string name)
        {
            return Fold(name).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Where(word => !KindWords.Contains(word)).ToArray();
        }

        private static string Fold(string text)
        {
            return text.ToLowerInvariant().Replace('ё', 'е');
        }

        private sealed class PreparedStreet
        {
            internal PreparedStreet(string name, string phrase, IEnumerable<string> houses)
            {
                Name = name;
                Phrase = phrase;
                // House numbers are trimmed and compared case-insensitively, so "5А" and "5а " are
                // the same entry.
                Houses = new HashSet<string>(houses.Select(item => item.Trim()), StringComparer.OrdinalIgnoreCase);
            }
            internal string Name { get; }
            internal string Phrase { get; }
            internal HashSet<string> Houses { get; }
        }

        private sealed class StreetHit
        {
            internal StreetHit(PreparedStreet street, int at) { Street = street; At = at; }
            internal PreparedStreet Street { get; }
            internal int At { get; }
        }
    }
}

/*
 * Text helpers that treat the control characters U+001C to U+001F as whitespace. Pattern rewrites
 * \s and \S in a regex source to include that range. It then compiles the pattern in ECMAScript
 * mode, case-insensitive by default, with a one-second match timeout.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.Compatibility {
    internal static class LabelText {
        internal static string Lower(string value) {
            return value.Replace("İ", "i̇").ToLowerInvariant();
        }

        internal static string Trim(string value) {
            int start = 0, end = value.Length;
            while (start < end && IsWhitespace(value[start])) { start++; }
            while (end > start && IsWhitespace(value[end - 1])) { end--; }
            return value.Substring(start, end - start);
        }

        private static bool IsWhitespace(char value) {
            return char.IsWhiteSpace(value) || value >= 0x001c && value <= 0x001f;
        }

        internal static Regex Pattern(string pattern, bool ignoreCase = true) {
            StringBuilder compiled = new StringBuilder();
            bool inClass = false;
            for (int cursor = 0; cursor < pattern.Length; cursor++) {
                char ch = pattern[cursor];
                if (ch == '\\' && cursor + 1 < pattern.Length) {
                    char next = pattern[++cursor];
                    if (next == 's') {
                        compiled.Append(inClass ? @"\s\u001c-\u001f" : @"[\s\u001c-\u001f]");
                    } else if (next == 'S' && !inClass) {
                        compiled.Append(@"[^\s\u001c-\u001f]");
                    } else {
                        compiled.Append('\\').Append(next);
                    }
                } else {
                    if (ch == '[') { inClass = true; } else if (ch == ']') { inClass = false; }
                    compiled.Append(ch);
                }
            }
            return new Regex(compiled.ToString(), RegexOptions.ECMAScript
                | (ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None), TimeSpan.FromSeconds(1));
        }
    }
}

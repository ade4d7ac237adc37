/*
 * Checks user-entered cadastral numbers against the strict four-group form. It first strips
 * whitespace and invisible characters, then applies the empty and dash rules chosen by
 * CadastralInputMode. It returns a CadastralInputValidation carrying either the cleaned text or a
 * Russian error message.
 */
namespace DorreVik.Addresses.Compatibility
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    public sealed class CadastralInputValidator
    {
        /// <summary>
        /// Shape of the first three groups: two digits, two digits, then six or seven digits.
        /// </summary>
        internal const string QuarterPattern = @"\d{2}:\d{2}:\d{6,7}";

        private static readonly Regex StrictPattern = new Regex(
            @"^\d{2}:\d{2}:\d{6,7}:\d+$",
            RegexOptions.Compiled);

        public CadastralInputValidation Validate(
            string value,
            CadastralInputMode mode = CadastralInputMode.Strict)
        {
            // Cleaning comes first, so " 77:01 :0001001:12" is validated as "77:01:0001001:12",
            // and whitespace-only input counts as empty.
            string text = Sanitize(value);
            if (text.Length == 0)
            {
                return mode == CadastralInputMode.AllowEmpty
                    || mode == CadastralInputMode.AllowEmptyOrDash
                    ? CadastralInputValidation.Valid(null)
                    : CadastralInputValidation.Invalid("Пустой кадастровый номер");
            }

            // Hyphen, em dash and en dash placeholders are accepted only in AllowEmptyOrDash mode,
            // and they yield a null value.
            if (IsDashPlaceholder(text))
            {
                if (mode != CadastralInputMode.AllowEmptyOrDash)
                {
                    return CadastralInputValidation.Invalid(
                        "Неверный формат кадастрового номера (ожидается XX:XX:XXXXXXX:XXXX)");
                }

                return CadastralInputValidation.Valid(null);
            }

            // Counting parts before the regex gives a more specific message: "77:01:0001001"
            // reports 3 parts found.
            string[] parts = text.Split(':');
            if (parts.Length != 4)
            {
                return CadastralInputValidation.Invalid(
                    $"Неверный формат: должно быть 4 части, найдено {parts.Length}");
            }

            if (!StrictPattern.IsMatch(text))
            {
                return CadastralInputValidation.Invalid(
                    "Неверный формат кадастрового номера (ожидается XX:XX:XXXXXXX:XXXX)");
            }

            return CadastralInputValidation.Valid(text);
        }

        /// <summary>
        /// Tests the raw string with no cleaning, so surrounding spaces make it fail.
        /// </summary>
        public bool IsLiteral(string value)
        {
            return StrictPattern.IsMatch(value);
        }

        /// <summary>
        /// Trims, uppercases and removes ASCII spaces only. Blank input becomes an empty string,
        /// not null.
        /// </summary>
        public string NormalizeCadastralNumber(string kn)
        {
            return TextChecks.IsBlank(kn) ? string.Empty
                : kn.Trim().ToUpperInvariant().Replace(" ", string.Empty);
        }

        /// <summary>
        /// Drops whitespace anywhere in the string, plus characters in the Control and Format
        /// Unicode categories, such as zero-width marks.
        /// </summary>
        private static string Sanitize(string value)
        {
            if (TextChecks.IsEmpty(value))
            {
                return string.Empty;
            }

            var builder = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                if (char.IsWhiteSpace(ch))
                {
                    continue;
                }

                UnicodeCategory category = CharUnicodeInfo.GetUnicodeCategory(ch);
                if (category == UnicodeCategory.Control
                    || category == UnicodeCategory.Format)
                {
                    continue;
                }

                builder.Append(ch);
            }

            return builder.ToString();
        }

        private static bool IsDashPlaceholder(string value)
        {
            return value == "-" || value == "—" || value == "–";
        }
    }
}

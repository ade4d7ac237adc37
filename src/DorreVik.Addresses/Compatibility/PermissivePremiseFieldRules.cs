/*
 * Validates and classifies premise fields. A premise number is checked against a length limit and
 * a pattern of letter and digit runs. A free-text premise kind is mapped to PremiseKind by the
 * first substring that matches. The first integer is read from a house number.
 */
using DorreVik.Addresses.Model;
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DorreVik.Addresses.Compatibility
{
    public sealed class PermissivePremiseFieldRules
    {
        /// <summary>
        /// Accepts runs of up to eight Latin or Cyrillic letters alternating with runs of digits,
        /// brackets, slashes, backslashes, dots, hyphens, underscores and spaces, such as "12",
        /// "12а" or "кв 5"; the match is case-sensitive to these ranges.
        /// </summary>
        private static readonly Regex Number = new Regex(
            @"^([\(\)\\\d\/\.\-_ ]+|[a-zа-яA-ZА-Я]{1,8}[\(\)\\\d\/\.\-_ ]+|[a-zа-яA-ZА-Я]{0,8}$)([a-zа-яA-ZА-Я]{1,8}[\(\)\\\d\/\.\-_ ]+|[\(\)\\\d\/\.\-_ ]+$|[a-zа-яA-ZА-Я]{0,8}$)+");
        private static readonly Regex Digits = new Regex(@"\d+", RegexOptions.Compiled);

        public static Regex FirstDigitsPattern => Digits;

        public bool IsNumber(string value)
        {
            // Null and strings longer than 20 characters are rejected before the regex runs.
            return value != null && value.Length <= 20 && Number.IsMatch(value);
        }

        public string ParseNumber(string value)
        {
            if (TextChecks.IsEmpty(value))
            {
                throw new FormatException("Поле номер квартиры пустое");
            }

            if (!IsNumber(value))
            {
                throw new FormatException("Недопустимый номер помещения «" + value + "»");
            }

            // Validation runs on the untrimmed text, and the returned value is trimmed.
            return value.Trim();
        }

        public PremiseKind ParseKind(string value, CultureInfo culture)
        {
            if (culture == null)
            {
                throw new ArgumentNullException(nameof(culture));
            }

            if (TextChecks.IsEmpty(value))
            {
                return PremiseKind.Apartment;
            }

            // The checks run in order and the first hit wins: "комната в кв" gives Room because
            // "ком" is tested before "кв", and "помещение кв" gives Apartment because "кв" comes
            // before "пом".
            value = value.ToLower(culture);
            if (value.Contains("оф"))
            {
                return PremiseKind.Office;
            }

            if (value.Contains("ком"))
            {
                return PremiseKind.Room;
            }

            if (value.Contains("кв"))
            {
                return PremiseKind.Apartment;
            }

            if (value.Contains("машино-место") ||
                value.Contains("машиноместо") ||
                value.Contains("м-м") ||
                value.Contains("м/м") ||
                value.Contains("м\\м"))
            {
                return PremiseKind.ParkingSpace;
            }

            if (value.Contains("пом"))
            {
                return PremiseKind.NonResidential;
            }

            if (value.Contains("апарт"))
            {
                return PremiseKind.Apartments;
            }

            throw new FormatException("Не удалось распознать тип помещения «" + value + "»");
        }

        public int ReadFirstHouseInteger(string houseNumber)
        {
            if (TextChecks.IsBlank(houseNumber))
            {
                return 0;
            }

            // Only the first run of digits is read, so "12к3" gives 12 and text without digits
            // gives 0.
            var match = Digits.Match(houseNumber);
            return match.Success ? int.Parse(match.Value, CultureInfo.CurrentCulture) : 0;
        }
    }
}

using System;
using System.Text.RegularExpressions;

namespace DorreVik.Addresses.Normalization;

/// <summary>
/// Приводит поисковую строку к единому виду: сокращение «кор» между номером дома и номером корпуса
/// раскрывается в «корп.».
/// </summary>
public sealed class AddressQueryNormalizer
{
    /// <summary>
    /// The lookahead leaves the digit unconsumed, and the optional letter stays in the group: "12а
    /// кор.3" becomes "12а корп. 3". "корп" is not rewritten because a digit must follow "кор". \d
    /// accepts any Unicode decimal digit.
    /// </summary>
    private static readonly Regex ShortCorpus = new Regex(@"(\d[а-яё]?)\s*кор\.?\s*(?=\d)",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1));
    /// <summary>
    /// An explicit character set used in place of \s, so this variant's notion of whitespace is
    /// fixed here.
    /// </summary>
    private const string AsciiQueryWhitespace = @"[\u0009-\u000d\u0020\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000\ufeff]";
    private static readonly Regex AsciiShortCorpus = new Regex(@"([0-9][а-яё]?)" + AsciiQueryWhitespace + @"*кор\.?" +
        AsciiQueryWhitespace + @"*(?=[0-9])",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1));

    /// <summary>Раскрывает «кор» после номера дома; для null возвращает пустую строку.</summary>
    public string Normalize(string query) => query == null
        ? string.Empty
        : ShortCorpus.Replace(query, "$1 корп. ");

    /// <summary>То же только для цифр ASCII; пробелом считается явно заданный набор символов,
    /// поэтому `1\n кор 2` становится `1 корп. 2`.</summary>
    public string NormalizeAsciiDigits(string query) => AsciiShortCorpus.Replace(query ?? string.Empty, "$1 корп. ");
}

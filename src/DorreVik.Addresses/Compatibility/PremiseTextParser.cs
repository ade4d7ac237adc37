/*
 * Reads premise labels out of free-text addresses. An ordered table of word-start regexes maps a
 * label such as "офис" or "кв." to a PremiseKind and captures what follows as the premise number.
 * Extract tries the segment after the last comma before the whole address, and DetectKind uses the
 * same table to name the kind alone. The other helpers clean label words out of numbers, and
 * ParseImported turns imported number text into an ImportedPremiseNumber with a residential flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.Compatibility;

/// <summary>
/// Result of Extract: the number text after the label and the kind that label maps to. An empty
/// number with a null kind means nothing was recognized.
/// </summary>
public sealed class PremiseTextReading
{
    public PremiseTextReading(string number, PremiseKind? kind)
    {
        Number = number;
        Kind = kind;
    }

    public string Number { get; }
    public PremiseKind? Kind { get; }
}

public sealed class PremiseTextParser
{
    /// <summary>
    /// Looser than the table below: there is no word-start guard, and it also accepts "мм" directly
    /// followed by a digit.
    /// </summary>
    private static readonly Regex ParkingSpaceLabelPattern = new(
        @"(?:машино[\s\-]?место|машиноместо|м{1,2}[/\\]место|м[\-/\\]м|мм\d)",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// Checked in order with the first hit winning, so parking labels beat "пом" and the bare "кв"
    /// rule comes last. The lazy capture is anchored at $, so it still takes everything to the end
    /// of the text.
    /// </summary>
    private static readonly (Regex Pattern, PremiseKind Kind)[] Patterns =
    {
        (new Regex(@"(?<!\p{L})(?:машино[\s-]?место|машиноместо|м[\-/\\]м)\.?\s*(.+?)$",
                 RegexOptions.Compiled | RegexOptions.IgnoreCase), PremiseKind.ParkingSpace),
        (new Regex(@"(?<!\p{L})офис\.?\s*(.+?)$", RegexOptions.Compiled | RegexOptions.IgnoreCase), PremiseKind.Office),
        (new Regex(@"(?<!\p{L})(?:помещение|помещ|пом)\.?\s*(.+?)$",
                 RegexOptions.Compiled | RegexOptions.IgnoreCase), PremiseKind.NonResidential),
        (new Regex(@"(?<!\p{L})(?:кладовая|кладовка|кладов)\.?\s*(.+?)$",
                 RegexOptions.Compiled | RegexOptions.IgnoreCase), PremiseKind.NonResidential),
        (new Regex(@"(?<!\p{L})апартамент\w*\.?\s*(.+?)$", RegexOptions.Compiled | RegexOptions.IgnoreCase),
         PremiseKind.Apartments),
        (new Regex(@"(?<!\p{L})комнат\w*\.?\s*(.+?)$", RegexOptions.Compiled | RegexOptions.IgnoreCase),
         PremiseKind.Room),
        (new Regex(@"(?<!\p{L})кв(?:артира)?(?!\p{L})\.?\s*(.+?)$", RegexOptions.Compiled | RegexOptions.IgnoreCase),
         PremiseKind.Apartment),
    };

    public bool ContainsParkingSpaceLabel(string? text)
    {
        return text is not null && ParkingSpaceLabelPattern.IsMatch(text);
    }

    /// <summary>
    /// Unlike Find, this accepts a match whose captured text is blank after trimming, so "офис "
    /// yields Office here.
    /// </summary>
    public PremiseKind? DetectKind(string? text)
    {
        if (TextChecks.IsBlank(text))
        {
            return null;
        }

        foreach (var (pattern, kind) in Patterns)
        {
            if (pattern.IsMatch(text!))
            {
                return kind;
            }
        }

        return null;
    }

    public PremiseTextReading Extract(string? address)
    {
        if (TextChecks.IsBlank(address))
        {
            return new PremiseTextReading("", null);
        }

        // The last comma-separated part usually holds the premise: "..., д. 1, кв. 5" gives
        // Apartment "5". Only when that part has no readable label is the whole address searched,
        // and there the capture may run on through later segments.
        var separatorIndex = address!.LastIndexOf(',');
        var segment = separatorIndex >= 0 ? address.Substring(separatorIndex + 1).Trim() : address.Trim();
        var knownSegment = Find(segment);
        if (knownSegment is not null)
        {
            return knownSegment;
        }

        var knownAddress = separatorIndex >= 0 ? Find(address) : null;
        return knownAddress ?? new PremiseTextReading("", null);
    }

    public string CleanNumber(string? number)
    {
        if (TextChecks.IsBlank(number))
        {
            return "";
        }

        var v = number!.Trim();
        // Removes a single leading "кв." in any case. "кв 12" without the dot is returned as is.
        if (v.StartsWith("КВ.", StringComparison.OrdinalIgnoreCase))
        {
            v = v.Substring(3).TrimStart();
        }

        return v;
    }

    /// <summary>
    /// Removes the labels anywhere in the lowercased text, not only at the start. Dotted forms go
    /// first, so "Пом. 3" leaves "3" with no stray dot.
    /// </summary>
    public string RemoveTypePrefixes(string premiseNumber)
    {
        return premiseNumber.ToLower()
            .Replace("кв.", "").Replace("кв", "")
            .Replace("пом.", "").Replace("пом", "")
            .Replace("ком.", "").Replace("ком", "")
            .Trim();
    }

    public ImportedPremiseNumber ParseImported(string? premiseNumber)
    {
        // Null input, or text that cleans to nothing, returns null despite the non-nullable return
        // type.
        if (premiseNumber is null)
        {
            return null!;
        }

        var isResidential = true;
        // Every "кв", dot, slash and whitespace is dropped up front, so "Кв. 7" becomes "7" and
        // stays residential.
        var cleaned = premiseNumber.ToLower().Replace("кв", "").Replace(".", "").Replace("/", "");
        cleaned = Whitespace.Replace(cleaned, "");
        // A leading non-residential label flags the premise and strips every listed label. The
        // array puts "помещение" before "помещ" and "пом", so "Пом. 12" becomes "пом12" and then
        // "12".
        if (NonResidentialPrefixes.Any(prefix => cleaned.StartsWith(prefix)))
        {
            isResidential = false;
            cleaned = NonResidentialPrefixes.Aggregate(cleaned, (address, prefix) => address.Replace(prefix, string.Empty));
        }
        else if (RoomParts.Any(part => cleaned.Contains(part)))
        {
            // Any remaining "к" means a room form. Only digits followed by "к" at the start are
            // accepted; anything else throws.
            if (!RoomPrefix.IsMatch(cleaned))
            {
                throw new InvalidOperationException("Как парсить?");
            }

            // Splits on each room separator in turn and keeps the first piece. Both "12к3" and "12
            // комн 3" (whose spaces are already gone) give "12".
            cleaned = RoomParts
                .Aggregate(
                    new List<string>(new[] { cleaned }),
                    (values, separator) => values.SelectMany(value => value.Split(new[] { separator }, StringSplitOptions.None)).ToList())[0];
        }

        return string.IsNullOrEmpty(cleaned)
            ? null!
            : new ImportedPremiseNumber(cleaned, isResidential);
    }

    /// <summary>
    /// The first pattern whose trimmed capture is non-empty wins. An empty capture moves on to the
    /// next pattern.
    /// </summary>
    private static PremiseTextReading? Find(string text)
    {
        foreach (var (pattern, kind) in Patterns)
        {
            var match = pattern.Match(text);
            if (!match.Success)
            {
                continue;
            }

            var number = match.Groups[1].Value.Trim();
            if (number.Length > 0)
            {
                return new PremiseTextReading(number, kind);
            }
        }

        return null;
    }

    private static readonly Regex RoomPrefix = new(@"^([0-9]+)к");
    private static readonly Regex Whitespace = new(@"\s");
    private static readonly string[] NonResidentialPrefixes = { "помещение", "помещ", "пом", "павильон", "офис", "оф", "бокс", "парк", "пав" };
    private static readonly string[] RoomParts = { "комн", "ком", "к" };
}

/*
 * Loads Russian number words from an embedded resource into a case-insensitive dictionary once, on
 * first use of RussianNumberLexicon. Each word is tagged with its value, a form and the grammars
 * it may serve. Find looks a word up and filters it by grammar flags, and SpokenNumber holds a
 * parsed result with an optional second part.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace DorreVik.Addresses.Parsing;

internal sealed class RussianNumberWord
{
    internal RussianNumberWord(int value, SpokenNumberForm form, SpokenNumberGrammar grammars)
    {
        Value = value;
        Form = form;
        Grammars = grammars;
    }

    internal int Value { get; }
    internal SpokenNumberForm Form { get; }
    internal SpokenNumberGrammar Grammars { get; }
}

internal static class RussianNumberLexicon
{
    /// <summary>
    /// Reads the resource by pattern rather than as YAML: each «"number": "words"» pair adds
    /// space-separated lowercase words, and all other text is ignored.
    /// </summary>
    private static readonly Regex EntryRegex = new(@"""(?<number>[0-9]+)""\s*:\s*""(?<words>[а-яё ]+)""", RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));
    /// <summary>
    /// A missing resource or a duplicate word throws here, which shows up as a
    /// TypeInitializationException on first use.
    /// </summary>
    private static readonly Dictionary<string, RussianNumberWord> Words = ReadWords();

    internal static RussianNumberWord? Find(string word, SpokenNumberGrammar grammar)
    {
        // Grammars are flags, so a known word is returned only if it shares a flag with the
        // requested grammar; otherwise the result is null.
        return Words.TryGetValue(word, out RussianNumberWord value) && (value.Grammars & grammar) != 0 ? value : null;
    }

    private static Dictionary<string, RussianNumberWord> ReadWords()
    {
        using Stream stream = typeof(RussianNumberLexicon).Assembly.GetManifestResourceStream("DorreVik.Addresses.Resources.russian-numbers.yaml")
            ?? throw new InvalidOperationException("Отсутствует словарь чисел.");
        using StreamReader reader = new(stream);
        Dictionary<string, RussianNumberWord> result = new(StringComparer.OrdinalIgnoreCase);
        foreach (Match entry in EntryRegex.Matches(reader.ReadToEnd()))
        {
            int number = int.Parse(entry.Groups["number"].Value, CultureInfo.InvariantCulture);
            foreach (string word in entry.Groups["words"].Value.Split(' '))
            {
                SpokenNumberForm form = ClassifyForm(word, number);
                SpokenNumberGrammar grammar = form == SpokenNumberForm.Ambiguous ? SpokenNumberGrammar.GenitiveNumberType : SpokenNumberGrammar.CompleteNumber;
                // Dictionary.Add throws on a repeated word, so no word may sit under two numbers,
                // and «ноль» and «одно» may not appear in the resource.
                result.Add(word, new RussianNumberWord(number, form, grammar));
            }
        }

        result.Add("ноль", new RussianNumberWord(0, SpokenNumberForm.Cardinal, SpokenNumberGrammar.CompleteNumber));
        result.Add("одно", new RussianNumberWord(1, SpokenNumberForm.Cardinal, SpokenNumberGrammar.CompleteNumber));
        return result;
    }

    private static SpokenNumberForm ClassifyForm(string word, int value)
    {
        // Values of 1000 and above are Scale whatever their ending. Below that, an adjective
        // ending marks an ordinal, so «пятый» is Ordinal and «пять» is Cardinal.
        if (value >= 1000)
            return SpokenNumberForm.Scale;
        return word.EndsWith("ый", StringComparison.Ordinal) || word.EndsWith("ий", StringComparison.Ordinal) || word.EndsWith("ой", StringComparison.Ordinal) ||
            word.EndsWith("ая", StringComparison.Ordinal) || word.EndsWith("ья", StringComparison.Ordinal)
                ? SpokenNumberForm.Ordinal
                : SpokenNumberForm.Cardinal;
    }
}

public sealed class SpokenNumber
{
    public SpokenNumber(int value, int? secondary, string sourceText)
    {
        Value = value;
        Secondary = secondary;
        SourceText = sourceText;
    }

    public int Value { get; }
    public int? Secondary { get; }
    public string SourceText { get; }
    public bool IsComposite => Secondary is not null;
    /// <summary>
    /// For example, Value 5 with Secondary 2 prints «5/2», and without Secondary it prints «5».
    /// </summary>
    public override string ToString() => Secondary is null ? Value.ToString(CultureInfo.InvariantCulture) : string.Format(CultureInfo.InvariantCulture, "{0}/{1}", Value, Secondary.Value);
}

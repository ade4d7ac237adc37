/*
 * Runs a line-based JSON service: each input line is one request, which is routed by its
 * "operation" value to one of the shared parsing, matching and normalization objects, and each
 * request yields exactly one JSON response line. Serve owns the read–respond loop, Execute maps
 * operation names to calls, OptionalText and ReadCandidates turn JSON fields into call arguments,
 * and NormalizeAddress and Compare chain parsing with a follow-up step. Failures of the caught
 * exception kinds become a fixed error line, so one bad request does not stop the loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text.Json;
using DorreVik.Addresses.Compatibility;
using DorreVik.Addresses.Parsing;
using DorreVik.Addresses.Matching;
using DorreVik.Addresses.Model;
using DorreVik.Addresses.Normalization;

namespace DorreVik.Addresses.Cli;

public static class Program
{
    /// <summary>
    /// Uses camelCase property names and writes enums as their names, so a status such as
    /// ParseStatus.Parsed appears as "Parsed" rather than a number.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
        { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() } };
    /// <summary>
    /// These service objects are created once, when the type is initialized, and every request
    /// reuses them.
    /// </summary>
    private static readonly HouseFieldComparison HouseFields = new();
    private static readonly CatalogSearchInputRules CatalogInput = new();
    private static readonly AddressLabelMatcher Labels = new();
    private static readonly StructuredAddressComparer Comparer = new();
    private static readonly RussianAddressParser AddressParser = new();
    private static readonly HouseDesignationParser HouseParser = new();
    private static readonly PremiseDesignationParser PremiseParser = new();
    private static readonly SpokenAddressParser SpokenParser = new();
    private static readonly CompactPremiseKey PremiseKeys = new();
    private static readonly AddressQueryNormalizer QueryNormalizer = new();
    private static readonly AddressNormalizer Normalizer = new();
    /// <summary>
    /// Limit in characters per line. It is checked before JSON parsing, so a line of 1,000,001
    /// characters gets the error response without being parsed.
    /// </summary>
    private const int MaximumLineLength = 1_000_000;

    public static void Main() => Serve(Console.In, Console.Out);

    /// <summary>
    /// Reads until ReadLine returns null at end of input. Every line, including a blank one,
    /// produces one response line: an empty string fails JsonDocument.Parse with a JsonException
    /// and gets the error line.
    /// </summary>
    public static void Serve(TextReader input, TextWriter output)
    {
        ArgumentNullException.ThrowIfNull(input);
        ArgumentNullException.ThrowIfNull(output);
        string? line;
        while ((line = input.ReadLine()) is not null)
        {
            try
            {
                // This exception is one of the caught kinds, so an oversized line receives the
                // same generic error as malformed JSON.
                if (line.Length > MaximumLineLength) throw new ArgumentException("request-too-large");
                // The document is disposed at the end of the try block. Serialization on the next
                // lines runs while it is still alive, so results that read from RootElement are
                // finished first.
                using var document = JsonDocument.Parse(line);
                var data = Execute(document.RootElement);
                output.WriteLine(JsonSerializer.Serialize(new { success = true, result = data }, JsonOptions));
            }
            catch (Exception exception) when (exception is JsonException or ArgumentException or InvalidOperationException or KeyNotFoundException or System.Text.RegularExpressions.RegexMatchTimeoutException)
            {
                // Any exception type outside the filter above propagates out of Serve and ends the
                // loop.
                output.WriteLine("{\"success\":false,\"error\":\"invalid-request\"}");
            }
            // Flushes after every response, so a caller reading through a pipe sees each reply
            // before it sends the next request.
            output.Flush();
        }
    }

    /// <summary>
    /// The request must be an object with an "operation" string. A missing property throws
    /// KeyNotFoundException, and a non-object root throws InvalidOperationException. Both are
    /// turned into the error line by Serve. An absent or null "text" becomes null. Some operations
    /// receive that null as is, while others substitute an empty string.
    /// </summary>
    public static object Execute(JsonElement request)
    {
        // Reads house, block and blockType from a nested object. Each value may be absent, which
        // gives null.
        static BuildingSourceFields Fields(JsonElement fields) => new(OptionalText(fields, "house"), OptionalText(fields, "block"), OptionalText(fields, "blockType"));
        string operation = request.GetProperty("operation").GetString();
        string? text = request.TryGetProperty("text", out var textValue) ? textValue.GetString() : null;
        // A name matching no case, including a null operation, reaches the default arm and throws
        // ArgumentException.
        return operation switch
        {
            "parse" => AddressParser.Parse(text),
            "mentions" => AddressParser.ExtractMentions(text),
            "house" => HouseParser.ParseDetailed(text),
            "premise" => PremiseParser.ParseDetailed(text),
            "premises" => PremiseParser.ParseList(text),
            "spoken" => SpokenParser.ParseNumber(text) ?? (object)new { kind = "NoAddress" },
            "premise-key" => PremiseKeys.Create(text),
            "house-field-match" => HouseFields.Matches(Fields(request.GetProperty("source")), Fields(request.GetProperty("candidate"))),
            "house-field-part" => HouseFields.PartOf(new(null, OptionalText(request, "block"), OptionalText(request, "blockType"))),
            "house-field-strip-letter" => HouseFields.StripLetterSuffix(text),
            "query-normalize" => QueryNormalizer.Normalize(text),
            "query-normalize-ascii" => QueryNormalizer.NormalizeAsciiDigits(text),
            "candidate-house-key" => CatalogInput.NormalizeHouse(text),
            "candidate-house-part-key" => CatalogInput.HouseWithPart(OptionalText(request, "house"), OptionalText(request, "partType"), OptionalText(request, "part")),
            "input-house-readings" => CatalogInput.ExtractHouseReadings(text ?? ""),
            "input-house-number" => CatalogInput.ExtractHouseNumber(text ?? ""),
            "input-building-qualifiers" => CatalogInput.ExtractQualifiers(text ?? ""),
            "input-building" => CatalogInput.ExtractBuilding(text ?? ""),
            "input-looks-structured" => CatalogInput.LooksStructured(text ?? ""),
            "input-map-parse" => CatalogInput.ParseMappedAddress(text ?? "", request.GetProperty("aliases").EnumerateArray().Select(item => item.GetString() ?? "")),
            "input-map-queries" => CatalogInput.BuildMappedQueries(request.GetProperty("city").GetString() ?? "", request.GetProperty("street").GetString() ?? "", OptionalText(request, "locality"), request.GetProperty("house").GetString() ?? "", OptionalText(request, "building"), OptionalText(request, "structure"), request.GetProperty("variants").EnumerateArray().Select(item => new AddressQuerySuffix(item.GetProperty("marker").GetString() ?? "", item.GetProperty("text").GetString() ?? "")).ToArray()),
            "input-text-queries" => CatalogInput.BuildTextQueries(text ?? "", request.GetProperty("city").GetString() ?? "", request.GetProperty("variants").EnumerateArray().Select(item => new AddressQuerySuffix(item.GetProperty("marker").GetString() ?? "", item.GetProperty("text").GetString() ?? "")).ToArray()),
            "candidate-house-filter" => CatalogInput.SameHouseCandidates(ReadCandidates(request), OptionalText(request, "house")),
            "input-select-reading" => CatalogInput.SelectReading(ReadCandidates(request), request.GetProperty("readings").EnumerateArray().Select(item => item.GetString() ?? "").ToArray(), request.GetProperty("candidates").EnumerateArray().Select(item => OptionalText(item, "identity")).ToArray()),
            "candidate-select" => CatalogInput.SelectCandidate(ReadCandidates(request), OptionalText(request, "building"), request.GetProperty("strict").GetBoolean(), OptionalText(request, "structure"), OptionalText(request, "letter"), OptionalText(request, "house")),
            "label-normalize" => Labels.Normalize(text),
            "label-tail" => Labels.TailText(text),
            "label-house" => Labels.HouseNumber(text),
            "label-parts" => Labels.HouseParts(text),
            "label-words" => Labels.StreetWords(text, request.TryGetProperty("houseRaw", out var house) ? house.GetString() : null, request.TryGetProperty("title", out var title) && title.GetBoolean(), request.TryGetProperty("cityOnly", out var city) && city.GetBoolean()),
            "label-settlement-prefix" => Labels.IsSettlementStreetPrefix(text),
            "label-number-match" => Labels.SameHouseNumber(request.GetProperty("left").GetString(), request.GetProperty("right").GetString()),
            "label-match" => Labels.Matches(request.GetProperty("left").GetString(), request.GetProperty("right").GetString()),
            "label-catalog-query" => Labels.ParseCatalogQuery(text),
            "normalize" => NormalizeAddress(text),
            "compare" => Compare(request.GetProperty("left").GetString(), request.GetProperty("right").GetString()),
            _ => throw new ArgumentException("unknown-operation")
        };
    }

    /// <summary>
    /// An absent property or a JSON null gives null. A present non-string value, such as a number,
    /// makes GetString throw InvalidOperationException.
    /// </summary>
    private static string? OptionalText(JsonElement request, string name) => request.TryGetProperty(name, out var value) ? value.GetString() : null;

    /// <summary>
    /// Every candidate must carry "text" and a string "priority". ToList builds the list eagerly,
    /// so a bad entry fails before the catalog method is called.
    /// </summary>
    private static IReadOnlyList<CatalogHouseCandidate> ReadCandidates(JsonElement request) =>
        request.GetProperty("candidates").EnumerateArray()
            .Select(item =>
            {
                // The priority is parsed as a BigInteger, so a value such as
                // "123456789012345678901234567890" is accepted without overflow.
                // NumberStyles.Integer allows a sign and surrounding whitespace, and the invariant
                // culture keeps the parse independent of locale. A JSON number here throws
                // InvalidOperationException from GetString, and unparsable text throws
                // ArgumentException.
                if (!BigInteger.TryParse(item.GetProperty("priority").GetString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var priority)) throw new ArgumentException("invalid-priority");
                return new CatalogHouseCandidate(item.GetProperty("text").GetString() ?? "", OptionalText(item, "house"), OptionalText(item, "partType"), OptionalText(item, "part"), priority);
            })
            .ToList();

    /// <summary>
    /// Always reports the parse status. The normalized address is filled only when parsing
    /// succeeded and is null otherwise.
    /// </summary>
    private static object NormalizeAddress(string? text)
    {
        var document = AddressParser.Parse(text);
        return new { status = document.Status, normalized = document.Status == ParseStatus.Parsed ? Normalizer.Normalize(document.Address) : null };
    }

    /// <summary>
    /// Both texts must parse fully. Otherwise the ArgumentException becomes the generic error line
    /// instead of a verdict.
    /// </summary>
    private static object Compare(string? leftText, string? rightText)
    {
        var left = AddressParser.Parse(leftText);
        var right = AddressParser.Parse(rightText);
        if (left.Status != ParseStatus.Parsed || right.Status != ParseStatus.Parsed) throw new ArgumentException("incomplete-address");
        var comparison = Comparer.Compare(left.Address, right.Address);
        // Only the verdict and its reasons are returned; the parsed addresses are not echoed back.
        return new { verdict = comparison.Verdict, reasons = comparison.Reasons };
    }
}

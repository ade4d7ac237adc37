/*
 * Each test constructs a compatibility rules object and checks its answers on short address
 * strings, cadastral numbers and tuples used as rows. Row-based methods take lambdas that read the
 * number, type or address from each tuple. Quarter is the only shared value; null! marks an
 * argument the caller leaves empty.
 */
using System.Globalization;
using DorreVik.Addresses.Compatibility;
using DorreVik.Addresses.Model;
using Xunit;

namespace DorreVik.Addresses.Tests;

// The compatibility rules, called as a caller calls them.
public class CompatibilityTests
{
    /// <summary>
    /// Numbers starting "50:10:0010101:" lie in this quarter, and those starting "50:10:0020202:"
    /// do not.
    /// </summary>
    private static readonly HashSet<string> Quarter = new() { "50:10:0010101" };

    /// <summary>
    /// After trimming, a number splits into quarter (first three parts), district code (first two)
    /// and object number. A two-digit third part is rejected where a seven-digit one is accepted.
    /// </summary>
    [Fact]
    public void CadastralNumbersAndQuarters()
    {
        Assert.True(CadastralNumber.TryParse(" 50:21:0010101:12 ", out var number));
        Assert.Equal(("50:21:0010101", "50:21", "12"), (number!.Quarter.Value, number.Quarter.DistrictCode, number.ObjectNumber));
        Assert.False(CadastralNumber.TryParse("50:21:01:12", out _));
        Assert.True(CadastralQuarter.TryParse("50:21:0010101", out _));

        var districts = new CadastralDistrictRules();
        Assert.Equal("50", districts.ExtractRegion("50:21:0010101:12"));
        Assert.Null(districts.ExtractRegion("12/3"));
        // Region 50 holds 2 of 3 numbers, about 0.67, which reaches the 0.6 share. With 1 of 2,
        // that is 0.5, so no region dominates.
        Assert.Equal("50", districts.DetermineDominantRegion(new[] { "50:1:1:1", "50:2:2:2", "77:1:1:1" }, 0.6));
        Assert.Null(districts.DetermineDominantRegion(new[] { "50:1:1:1", "77:1:1:1" }, 0.6));
        Assert.False(districts.Allows(new HashSet<string> { "77" }, "50:1:1:1"));

        var quarters = new CadastralQuarterRules();
        // Two apartments lie in 0010101 and two buildings in 0020202, and the apartments' quarter
        // is returned. A quarter one digit short does not contain the number. The filter keeps
        // only apartment rows inside a listed quarter.
        Assert.Equal("50:10:0010101", quarters.DetermineBuildingQuarter(new[] { ("50:10:0010101:1", "Квартира"), ("50:10:0010101:2", "Квартира"), ("50:10:0020202:3", "Здание"), ("50:10:0020202:4", "Здание") }, row => row.Item1, row => row.Item2));
        Assert.False(quarters.BelongsToQuarter("50:10:0010101:7", "50:10:001010"));
        Assert.Equal(new[] { "50:10:0010101:7" }, quarters.FilterPremisesInQuarters(new[] { ("50:10:0010101:7", "Квартира"), ("50:10:0010101:8", "Здание"), ("50:10:0020202:9", "Квартира") }, Quarter, row => row.Item1, row => row.Item2).Select(row => row.Item1));

        var records = new CadastralRecordMatchRules();
        // With 4 as the second argument, only the number with a two-digit last part is found, not
        // the one with six digits.
        Assert.Equal(new[] { "50:21:0010101:12" }, records.FindCandidates("кн 50:21:0010101:12 и 50:21:0010101:123456", 4));
        Assert.True(records.IsPositiveMatch(" 50:21:0010101:12 ", "50:21:0010101:12"));

        var source = new SourceCadastralFieldRules();
        // The quarter needs all four parts, and a comma works as the decimal mark. A letter suffix
        // keeps a flat number plain, while "-н" does not. Identity matches on the cadastral number
        // despite the leading space.
        Assert.Equal(("50:21:0010101", 12), (source.ExtractQuarter("50:21:0010101:12"), source.ExtractObjectNumber("50:21:0010101:12")));
        Assert.Null(source.ExtractQuarter("50:21:0010101"));
        Assert.Equal(45.6m, source.ParseArea("45,6"));
        Assert.True(source.IsPlainFlatNumber("12а"));
        Assert.False(source.IsPlainFlatNumber("12-н"));
        Assert.True(source.HouseIdentityMatches(new ExternalHouseReferences(null, "50:21:0010101:12"), "x", " 50:21:0010101:12"));
    }

    /// <summary>
    /// A space plus a zero-width space counts as empty. The em dash passes only under
    /// AllowEmptyOrDash.
    /// </summary>
    [Theory]
    [InlineData(CadastralInputMode.Strict, false, false)]
    [InlineData(CadastralInputMode.AllowEmpty, true, false)]
    [InlineData(CadastralInputMode.AllowEmptyOrDash, true, true)]
    public void CadastralInputModesOnEmptyAndDash(CadastralInputMode mode, bool emptyValid, bool dashValid)
    {
        var validator = new CadastralInputValidator();
        Assert.Equal(emptyValid, validator.Validate(" \u200b", mode).IsValid);
        Assert.Equal(dashValid, validator.Validate("—", mode).IsValid);
    }

    /// <summary>
    /// Spaces inside the number are removed, and the message gives the expected and found part
    /// counts.
    /// </summary>
    [Fact]
    public void CadastralInputValidatorReadsTheNumber()
    {
        var validator = new CadastralInputValidator();
        Assert.Equal("50:21:0010101:12", validator.Validate(" 50:21: 0010101:12").NormalizedValue);
        Assert.Equal("Неверный формат: должно быть 4 части, найдено 2", validator.Validate("50:21").ErrorMessage);
        Assert.False(validator.Validate("50:21:01:12").IsValid);
    }

    /// <summary>
    /// A letter in the last part, an empty last part, or only three parts all fail. Format rebuilds
    /// the same text from a parsed pair.
    /// </summary>
    [Theory]
    [InlineData("50:21:0010101:12", true)]
    [InlineData("50:21:0010101:12a", false)]
    [InlineData("50:21:0010101:", false)]
    [InlineData("50:21:0010101", false)]
    public void CadastralTailNeedsFourPartsAndDigits(string number, bool parsed)
    {
        var tails = new CadastralTailRules();
        Assert.Equal(parsed, tails.TryParse(number, out var quarter, out var tail));
        if (parsed) Assert.Equal("50:21:0010101:12", tails.Format(quarter, tail));
    }

    /// <summary>
    /// Машино-место stays non-residential even though the second argument says квартира. Помещение
    /// with кладовая is non-residential.
    /// </summary>
    [Fact]
    public void PremiseUseAndOrdering()
    {
        var classifier = new PremiseUseClassifier();
        Assert.Equal(PremiseUse.Residential, classifier.DeterminePremiseType("Квартира"));
        Assert.Equal(PremiseUse.NonResidential, classifier.DeterminePremiseType("Помещение", "кладовая"));
        Assert.Equal(PremiseUse.NonResidential, classifier.DeterminePremiseType("Машино-место", "квартира"));
        Assert.True(classifier.ShouldSkipObjectType("Объект незавершенного строительства"));
        Assert.True(classifier.IsPremise("Комната"));

        // Null sorts first, then bare numbers in numeric order (2 before 10), then "кв" numbers
        // with 9, 9а, 10.
        var numbers = new List<string?> { "кв 10", "10", "кв 9а", null, "2", "кв 9" };
        numbers.Sort(PremiseTextComparer.Instance);
        Assert.Equal(new[] { null, "2", "10", "кв 9", "кв 9а", "кв 10" }, numbers);
        Assert.Equal("290", PremiseTextComparer.NormalizeApartmentNumber("№ кв. 290"));
        // Parking gets 3, residential use 1, "пом." 2, a bare number of unknown use 4, and "кв" 1.
        Assert.Equal(new[] { 3, 1, 2, 4, 1 }, new[] { ("м/м 5", (PremiseUse?)null), ("5", PremiseUse.Residential), ("пом. 3", null), ("7", null), ("кв 2", null) }
            .Select(row => PremiseTextComparer.GetPremiseGroupOrder(row.Item2, row.Item1)));

        var purposes = new PremisePurposeTextRules();
        Assert.Equal(PremiseUse.Residential, purposes.MapPurpose(" Жилое помещение "));
        Assert.Equal(PremiseUse.NonResidential, purposes.MapExactPurpose("нежилое"));
        Assert.Null(purposes.MapPurpose("гараж"));
    }

    /// <summary>
    /// "квартал 5" gives no kind, so "кв" at the start of a longer word is not an apartment. "12к3"
    /// keeps only 12, and "к3" throws.
    /// </summary>
    [Fact]
    public void PremiseNumbersAndKindsFromText()
    {
        var parser = new PremiseTextParser();
        var reading = parser.Extract("г Москва, ул Тверская, д 1, офис 12");
        Assert.Equal(("12", PremiseKind.Office), (reading.Number, reading.Kind));
        Assert.Equal(PremiseKind.ParkingSpace, parser.DetectKind("машино-место 3"));
        Assert.Null(parser.Extract("г Москва, квартал 5").Kind);
        var imported = parser.ParseImported("пом. 5");
        Assert.Equal(("5", false), (imported.Number, imported.IsResidential));
        Assert.Equal("12", parser.ParseImported("12к3").Number);
        Assert.Throws<InvalidOperationException>(() => parser.ParseImported("к3"));

        // Apartment and room numbers join with a hyphen. Normalizing drops the leading zero and
        // the hyphen before the letter. The same house needs the building on both sides.
        var candidates = new PremiseCandidateRules();
        Assert.Equal("12-3", candidates.ExtractPremiseNumber("ул Ленина, д 5, кв. 12, ком. 3"));
        Assert.Equal(new[] { "22", "22а" }, candidates.ExtractAllPremiseNumbers("д 5, кв. 22, 22а"));
        Assert.Equal("5а", candidates.Normalize("кв. 05-а"));
        Assert.True(candidates.IsSameHouse("ул Ленина, д 5 корп 1", "Ленина ул, дом 5, к. 1"));
        Assert.False(candidates.IsSameHouse("ул Ленина, д 5 корп 1", "Ленина ул, дом 5"));

        // Kind parsing ignores case and throws FormatException for an unknown word; number parsing
        // does the same for a long run of letters.
        var fields = new PermissivePremiseFieldRules();
        Assert.Equal(PremiseKind.ParkingSpace, fields.ParseKind("М/М", CultureInfo.InvariantCulture));
        Assert.Throws<FormatException>(() => fields.ParseKind("чердак", CultureInfo.InvariantCulture));
        Assert.Throws<FormatException>(() => fields.ParseNumber("абвгдежзи"));
        Assert.Equal(15, fields.ReadFirstHouseInteger("д 15/2"));

        var numbers = new PremiseCandidateNumberRules();
        Assert.Equal(new[] { "7", "12" }, numbers.CandidateNumbers("д 5, кв. 7, машиноместо 12").OrderBy(item => item.Length));
        // "1" is not listed, because "01" has a cadastral number. 2 and 10 come in numeric order,
        // and the row with no number counts in WithoutNumberCount.
        var missing = numbers.ComputeMissing(new[] { ("01", "50:1:1:1", (PremiseUse?)PremiseUse.Residential), ("1", "", PremiseUse.Residential), ("10", "", PremiseUse.Residential), ("2", "", PremiseUse.Residential), ("", "", null) },
            row => row.Item1, row => row.Item2, row => row.Item3);
        Assert.Equal(new[] { "2", "10" }, missing.Numbers);
        Assert.Equal((1, 3), (missing.WithoutNumberCount, missing.Count));
    }

    [Fact]
    public void PremiseDetailColumnsAndGroupingKeys()
    {
        var details = new PremiseDetailFieldRules();
        // The fifth column reads as common property ("да") for non-residential use and as living
        // area (30,2) for residential use. A trimmed third argument overrides the number column,
        // and null leaves "3".
        var office = details.Read(PremiseUse.NonResidential, new PremiseDetailFields("3", "50:1:1:1", " ", "12,5", "да", "2", "1"), " 7 ");
        Assert.Equal(("7", 12.5m, (bool?)true, (string?)null, (decimal?)null), (office.Number, office.TotalArea, office.IsCommonProperty, office.RoomCount, office.LivingArea));
        var flat = details.Read(PremiseUse.Residential, new PremiseDetailFields("3", "", "", "40", "30,2", "2", "1"), null!);
        Assert.Equal(("3", 30.2m, "2", (bool?)null), (flat.Number, flat.LivingArea, flat.RoomCount, flat.IsCommonProperty));
        Assert.Null(details.Read(PremiseUse.Residential, new PremiseDetailFields("", "", "", "0", "", "", ""), ""));
        Assert.Throws<FormatException>(() => details.ReadReadable("ул Ленина, д 5", " ", null!));

        // A blank first value gives the cadastral number, trimmed, with "cad:". Reference keys are
        // lowercased, deduplicated and sorted ("B", "a", "A" become "a|b"). The address key drops
        // spaces, periods and commas. The caller folds ё itself.
        var grouping = new PremiseGroupingTextRules();
        Assert.Equal("cad:50:1:1:1", grouping.BuildHouseKey(" ", "50:1:1:1 ", "x"));
        Assert.Equal("г Химки, ул Ленина, д 5", grouping.BuildHouseAddress("г Химки, ул Ленина, д 5, кв 10", "кв", "10"));
        Assert.Equal("cn:a|b", grouping.BuildHouseReferenceKey(null!, new[] { "B", "a", "A" }, ""));
        Assert.Equal("addr:улленина5", grouping.BuildHouseReferenceKey(null!, null!, "Ул. Лёнина, 5".Replace("ё", "е")));

        // The key lowercases, closes up the spaces around commas, joins "Д." to its number and
        // drops the apartment.
        var imported = new ImportedHouseGroupingRules();
        Assert.True(imported.HasHouseNumberForGrouping("ул Ленина, д. 5"));
        Assert.Equal("ул ленина,д5", imported.NormalizeAddressForKey("Ул Ленина ,  Д. 5 , кв 7"));
    }

    /// <summary>
    /// The ordinal numbers keep 1-я and 2-я apart, and "Ак." equals "Академика". A side with no
    /// street gives null rather than false.
    /// </summary>
    [Fact]
    public void StreetNamesAndCores()
    {
        var names = new StreetNameRules();
        Assert.Equal("Ленина", names.ExtractStreetNameFromAddress("г Пермь, ул Ленина, д 5"));
        Assert.Equal("Пушкина", names.ExtractStreetNameFromSegment("Пушкина ул."));
        Assert.True(names.CompareStreetNames("г Пермь, ул Ленина, д 5", "Пермь, Ленина ул, 5"));
        Assert.False(names.CompareStreetNames("ул 1-я Пятигорская, д 5", "ул 2-я Пятигорская, д 5"));
        Assert.True(names.CompareStreetNames("пр-кт Ак. Сахарова, д 1", "проспект Академика Сахарова, д 1"));
        Assert.Null(names.CompareStreetNames("г Пермь", "ул Ленина"));
        Assert.Equal(("улица", "алексея толстого"), names.ExtractWholeStreetName("ул Алексея Толстого"));

        // Regions match in either word order, and a side without a region does not contradict one.
        // The core key keeps the ordinal number.
        var tokens = new AddressTokenMatcher();
        Assert.True(tokens.RegionsMatch("Московская обл, г Химки", "обл Московская, Химки"));
        Assert.True(tokens.RegionsContradict("Московская обл, г Химки", "Тверская обл, г Тверь"));
        Assert.False(tokens.RegionsContradict("Московская обл, г Химки", "Химки, ул Ленина"));
        Assert.True(tokens.IsSameStreetAndHouse("ул Ленина, д 5", "улица Ленина, дом 5"));
        Assert.Equal(new[] { "2", "пятигорская" }, tokens.StreetCoreKey("ул 2-я Пятигорская, д 5"));
    }

    /// <summary>
    /// Houses do not affect the result. An initial against a full first name, or a name against one
    /// with имени, gives Abbreviation, but an added first name alone gives Conflict. A missing
    /// street type, or two streets joined by a slash, gives Unknown.
    /// </summary>
    [Theory]
    [InlineData("ул Ленина, д 5", "улица Ленина, дом 7", StreetTokenComparison.Same)]
    [InlineData("ул Ю. Гагарина", "ул Юрия Гагарина", StreetTokenComparison.Abbreviation)]
    [InlineData("ул Гагарина", "ул имени Гагарина Юрия", StreetTokenComparison.Abbreviation)]
    [InlineData("ул Гагарина", "ул Юрия Гагарина", StreetTokenComparison.Conflict)]
    [InlineData("ул Ленина", "ул Мира", StreetTokenComparison.Conflict)]
    [InlineData("Ленина", "ул Мира", StreetTokenComparison.Unknown)]
    [InlineData("ул Строительная/ Уральская ул", "ул Строительная", StreetTokenComparison.Unknown)]
    public void CompareStreets(string first, string second, StreetTokenComparison expected)
    {
        Assert.Equal(expected, new AddressTokenMatcher().CompareStreets(first, second));
    }

    [Fact]
    public void LocalitiesAndSpecialHouseForms()
    {
        // Region text on one side does not stop a match. The core key drops region, type words and
        // street.
        var localities = new LocalityTokenMatcher();
        Assert.True(localities.AreSame("Московская обл, г Химки, ул Ленина", "г. Химки, ул Мира"));
        Assert.True(localities.HaveConflict("г Химки, ул Ленина", "г Москва, ул Ленина"));
        Assert.Equal(new[] { "полазна" }, localities.CoreKey("Пермский край, поселок городского типа Полазна, ул Ленина, д 1"));

        // A leading country and a missing "г" still give the same locality. A letter-only house
        // does not match one that has a house number.
        var special = new SpecialHouseFormMatcher();
        Assert.True(special.SameLocality("г Москва, ул Ленина, д 1", "Россия, Москва, ул Ленина"));
        Assert.False(special.SameLocality("г Химки, ул Ленина, д 1", "Москва, ул Ленина"));
        Assert.True(special.SameLetterOnlyHouse("ул Ленина, литера А", "Ленина ул, лит. А"));
        Assert.False(special.SameLetterOnlyHouse("ул Ленина, д 5 литера А", "Ленина ул, лит. А"));

        // The lenient match accepts an address with no house when no part is asked for, and
        // MatchesStrict refuses it.
        var parsed = new ParsedHouseCandidateMatcher();
        Assert.True(parsed.Matches("ул Ленина, д 5, корп 2", "5", "к", "2"));
        Assert.False(parsed.Matches("ул Ленина, д 5, стр 2", "5", "стр", "3"));
        Assert.True(parsed.Matches("ул Ленина", "5", null!, null!));
        Assert.False(parsed.MatchesStrict("ул Ленина", "5", null!, null!));
    }

    [Fact]
    public void StructuredAndTextSearchQueries()
    {
        // Variants shrink from the full query: the letter written as "лит. А", then no letter,
        // then no Зеленоград locality. The premise " 10 " is trimmed, and a house given alone is
        // Incomplete.
        var structured = new StructuredAddressQueries();
        var variants = structured.Build(new AddressQueryComponents("Москва", "город", null, "12", "литера", "А", "Москва", null, "Зеленоград", "ул Ленина"), " 10 ");
        Assert.False(variants.Incomplete);
        Assert.Equal(new[]
        {
            new StructuredAddressQuery("Москва", "", "Зеленоград", "ул Ленина", "12 лит. А", "10"),
            new StructuredAddressQuery("Москва", "", "Зеленоград", "ул Ленина", "12", "10"),
            new StructuredAddressQuery("Москва", "", "", "ул Ленина", "12 лит. А", "10"),
        }, variants.Queries);
        Assert.True(structured.Build(new AddressQueryComponents(null, null, "5", null, null, null, null, null, null, null), "").Incomplete);

        // The short query drops postal code, region and city. A two-word street also yields each
        // word alone, and a letter gets a hyphenated variant.
        var text = new AddressSearchQueries();
        Assert.Equal("ул Ленина, д 5", text.BuildShortSearchQuery("141400, Московская обл, г Химки, ул Ленина, д 5"));
        Assert.Equal(new[] { "ул Маршала Жукова, д 5", "ул Маршала, д 5", "ул Жукова, д 5" }, text.BuildHouseCandidates("Московская обл, г Химки, ул Маршала Жукова, д 5"));
        Assert.Equal(new[] { "г Химки, д 5а", "г Химки, д 5-а" }, text.BuildAlternativeHouseQueries("г Химки, д 5а"));
        Assert.Equal("Химки, ул Ленина, д 5, помещение 3", text.FormatForSearch("г Химки, ул Ленина, д. 5", "пом. 3"));
        // A fraction also tries its first part, and a parking space tries three kind words. "кв
        // 12-3" splits into room forms before the apartment alone.
        Assert.Equal(new[] { "Химки, д 5, кв 12/1", "Химки, д 5, кв 12" }, text.GetSearchFormats("г Химки, д. 5", "12/1"));
        Assert.Equal(new[] { "Химки, д 5, машиноместо 7", "Химки, д 5, помещение 7", "Химки, д 5, кв 7" }, text.GetSearchFormats("г Химки, д. 5", "7", PremiseKind.ParkingSpace));
        Assert.Equal(new[] { "Химки, д 5, кв 12, ком 3", "Химки, д 5, кв 12, комната 3", "Химки, д 5, кв 12" }, text.GetIndividualSearchFormats("г Химки, д. 5", "кв 12-3", null));
    }

    [Fact]
    public void CoordinatesRangesAndReferenceCandidates()
    {
        // Longitude comes first, and the dot is read as the decimal mark even under ru-RU.
        var coordinates = new PermissiveCoordinateParser();
        var point = coordinates.ParseLongitudeLatitude("37.6 55.75", CultureInfo.GetCultureInfo("ru-RU"));
        Assert.Equal((55.75, 37.6), (point.Latitude, point.Longitude));
        Assert.False(coordinates.TryReadInvariant("55.75", "в.д.", out _, out _));

        // Each number ±2: 2 gives 0..4 with 0 left out, 4 gives 2..6, and 20 gives 18..22. The
        // union 1..6 and 18..22 has 11 numbers.
        var ranges = new ProximityNumberRanges();
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 18, 19, 20, 21, 22 }, ranges.BuildProximityRange(new[] { 20, 2, 4 }, 2));
        Assert.Equal(11, ranges.CountProximityRange(new[] { 20, 2, 4 }, 2));

        // The house identifier matches across case through secondaryHouseFiasId. Differently
        // written addresses match unless allowAddressFallback is false.
        var references = new ReferenceCandidateMatcher();
        Assert.True(references.IsMatch("ABC", null, "x", null, null, null, secondaryHouseFiasId: "abc"));
        Assert.True(references.IsMatch(null, "50:1:1:1", null, new[] { "50:1:1:1" }, null, null));
        Assert.True(references.IsMatch(null, null, null, null, "г. Химки, ул. Ленина, д. 5", "Химки Ленина 5"));
        Assert.False(references.IsMatch(null, null, null, null, "г. Химки, ул. Ленина, д. 5", "Химки Ленина 5", allowAddressFallback: false));
    }

    [Fact]
    public void CatalogMatchingAndPatternLists()
    {
        // The key drops the type and lowercases, giving "жукова маршала", and a bare type matches
        // nothing. The last argument of Matches decides whether "5/1" counts as 5.
        var catalog = new CatalogCandidateMatcher();
        Assert.Equal("жукова маршала", catalog.StreetKey("ул. Маршала Жукова"));
        Assert.True(catalog.StreetMatchesNormalized("Жукова ул", "жукова маршала"));
        Assert.False(catalog.StreetMatchesNormalized("ул", "жукова"));
        Assert.True(catalog.Matches("5/1", "5", true));
        Assert.False(catalog.Matches("5/1", "5", false));

        // House 7 falls in the range "д.1-10" and 17 does not. A blank address matches no pattern,
        // not even an empty one.
        var patterns = new AddressPatternRules();
        Assert.True(patterns.MatchesAny("г Химки, улица Ленина, дом 7", new[] { "ул.мира", "ул.ленина, д.1-10" }));
        Assert.False(patterns.MatchesAny("г Химки, улица Ленина, дом 17", new[] { "ул.ленина, д.1-10" }));
        Assert.False(patterns.MatchesAny(" ", new[] { "" }));
    }

    [Fact]
    public void ForeignBuildingsAndHouseEvidence()
    {
        // House number parts drop the leading zero and split at the slash.
        var rules = new ForeignBuildingRules();
        Assert.True(rules.Check(new[] { "г Химки, ул Ленина, д 5" }, Quarter, "50:10:0020202:7", "г Химки, ул Ленина, д 7"));
        Assert.False(rules.Check(new[] { "г Химки, ул Ленина, д 5" }, Quarter, "50:10:0000000:7", "г Химки, ул Ленина, д 7"));
        Assert.Equal(new[] { "5", "2" }, rules.HouseNumberParts("ул Ленина, д 05/2"));

        // "5-А" equals "5а" and "К" equals "к", but the inner space of "5 1" is kept, so it
        // differs from "51".
        var evidence = new HouseReferenceEvidence();
        Assert.True(evidence.Matches("id1", null!, null!, new HouseReferenceFields("ID1", null!, null!, null!, null!, null!)));
        Assert.True(evidence.Matches(null!, new[] { "50:1:1:1" }, null!, new HouseReferenceFields(null!, null!, null!, null!, null!, " 50:1:1:1")));
        Assert.True(evidence.Matches(null!, null!, new HouseReferenceFields(null!, "s1", "5-А", "к", "1", null!), new HouseReferenceFields(null!, "S1", "5а", "К", "1", null!)));
        Assert.False(evidence.Matches(null!, null!, new HouseReferenceFields(null!, "s1", "5 1", null!, null!, null!), new HouseReferenceFields(null!, "s1", "51", null!, null!, null!)));

        // Apartments of д 5 are kept, with the repeated row kept once. The building and д 6 are
        // dropped, while кв 2 stays though it lies outside the quarter.
        var premises = new HousePremiseCandidateSelector();
        var rows = new[] { ("50:10:0010101:7", "Квартира", "г Химки, ул Ленина, д 5, кв 1"), ("50:10:0010101:8", "Здание", "г Химки, ул Ленина, д 5"), ("50:10:0010101:9", "Квартира", "г Химки, ул Ленина, д 6, кв 1"), ("50:10:0020202:10", "Квартира", "г Химки, ул Ленина, д 5, кв 2"), ("50:10:0010101:7", "Квартира", "г Химки, ул Ленина, д 5, кв 1") };
        Assert.Equal(new[] { "50:10:0010101:7", "50:10:0020202:10" }, premises.Collect(rows, "г Химки, ул Ленина, д 5", Quarter, row => row.Item1, row => row.Item2, row => row.Item3).Select(row => row.Item1));

        // A name that refers to the land plot does not name a building's cadastral number.
        var names = new AttributeNameRules();
        Assert.Equal("кадастровый номер", names.NormalizeName("  Кадастровый   Номер  "));
        Assert.True(names.MayContainBuildingCadastralNumber("Кадастровый номер"));
        Assert.True(names.NamesBuildingCadastralNumber("Кадастровый номер здания"));
        Assert.False(names.NamesBuildingCadastralNumber("Кадастровый номер участка"));
    }

    /// <summary>
    /// Each case differs from д 5 in Химки, quarter 0010101, in house, street, locality or quarter.
    /// </summary>
    [Theory]
    [InlineData("г Химки, ул Ленина, д 5", "50:10:0010101:7", BuildingIdentityResult.SameHouse)]
    [InlineData("г Химки, ул Ленина, д 6", "50:10:0010101:7", BuildingIdentityResult.ForeignHouse)]
    [InlineData("г Химки, ул Мира, д 5", "50:10:0010101:7", BuildingIdentityResult.ForeignStreet)]
    [InlineData("г Москва, ул Ленина, д 5", "50:10:0010101:7", BuildingIdentityResult.ForeignLocality)]
    [InlineData("г Химки, ул Ленина, д 5", "50:10:0020202:7", BuildingIdentityResult.ForeignQuarter)]
    [InlineData(" ", "50:10:0010101:7", BuildingIdentityResult.AddressUnknown)]
    public void ForeignBuildingEvaluation(string objectAddress, string cadastralNumber, BuildingIdentityResult expected)
    {
        Assert.Equal(expected, new ForeignBuildingRules().Evaluate("г Химки, ул Ленина, д 5", Quarter, objectAddress, cadastralNumber, false));
    }

    /// <summary>
    /// The wanted house is 5 корпус 2. A литера suffix is ignored, "05-а" reads as 5а and misses,
    /// "02" equals "2", and стр is not корпус.
    /// </summary>
    [Theory]
    [InlineData("5 литера А", "2", "к", true)]
    [InlineData("05-а", "2", "к", false)]
    [InlineData("5", "02", "к", true)]
    [InlineData("5", "2", "стр", false)]
    [InlineData("6", "2", "к", false)]
    public void BuildingSourceCandidates(string sourceHouse, string sourcePart, string sourcePartType, bool expected)
    {
        Assert.Equal(expected, new BuildingSourceCandidateRules().CandidateMatches(new BuildingSourceFields("5", "2", "корпус"), sourceHouse, sourcePart, sourcePartType));
    }

    /// <summary>
    /// " 0 5-А " loses its spaces and leading zero and becomes "5а". Two blank numbers do not
    /// match, since a null source never matches.
    /// </summary>
    [Fact]
    public void BuildingSourcePartsAndEvidence()
    {
        var rules = new BuildingSourceCandidateRules();
        Assert.True(rules.CandidateMatches(new BuildingSourceFields("5-а", "А", null!), "5а", null!, null!));
        Assert.Null(rules.PartOf(new BuildingSourceFields("5", "лит. А", "литера")));
        Assert.Equal(HousePartType.Structure, rules.DetectPartKind("ул Ленина, д 5 стр. 2", "2"));
        Assert.Equal("стр", rules.NormalizePartType("Строение."));
        var evidence = new BuildingEvidenceRules();
        Assert.Equal("5а", evidence.NormalizeHousePartValue(" 0 5-А "));
        Assert.Null(evidence.NormalizeHousePartValue(" "));
        Assert.False(evidence.HouseNumbersMatch(" ", " "));
    }
}

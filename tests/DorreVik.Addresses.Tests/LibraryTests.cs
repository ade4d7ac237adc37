/*
 * Exercises the address library's public entry points one area per test: spoken-address parsing
 * and catalog matching, house selectors and number ranges, formatting profiles and modes,
 * hierarchical field reading with note-based premise recovery, column and cadastral helpers,
 * geocode value checks, identifier parsing and identity comparison, premise range planning, text
 * keys and type terminology. Parsed inputs come from one shared static parser through the Address
 * helper. Every other object is built inside its own test, so no test depends on another or on run
 * order. Expected values are the library's observable output for each input.
 */
using System.Globalization;
using DorreVik.Addresses.Compatibility;
using DorreVik.Addresses.Formatting;
using DorreVik.Addresses.Geography;
using DorreVik.Addresses.Matching;
using DorreVik.Addresses.Model;
using DorreVik.Addresses.Normalization;
using DorreVik.Addresses.Parsing;
using DorreVik.Addresses.Resolution;
using Xunit;

namespace DorreVik.Addresses.Tests;

// The library's parsing, formatting, comparison and identifier calls, made as a caller makes them.
public class LibraryTests
{
    /// <summary>
    /// One parser instance serves every test through Address; being static readonly, it is shared
    /// instead of rebuilt per test.
    /// </summary>
    private static readonly RussianAddressParser Parser = new();
    /// <summary>
    /// Keeps only the Address from the parse result, so anything else the result carries is ignored
    /// by these tests.
    /// </summary>
    private static RussianAddress Address(string text) => Parser.Parse(text).Address;

    [Fact]
    public void SpokenAddressReadsStreetHouseAndApartment()
    {
        var spoken = new SpokenAddressParser();
        // Number words become digits: "двадцать пять" gives house "25" and "семь" gives apartment
        // "7".
        var parts = spoken.Parse("улица Ленина дом двадцать пять квартира семь");
        Assert.Equal(("Ленина", "25", "7"), (parts.Street, parts.House, parts.Apartment));
        // A spoken self-correction "не пять, а семь" keeps the second value, so the house reads
        // "7", not "5".
        var corrected = spoken.Parse("улица Ленина, дом не пять, а семь, квартира 3");
        Assert.Equal(("Ленина", "7", "3"), (corrected.Street, corrected.House, corrected.Apartment));
        // For an avenue the type word stays inside the street name, and the building part is
        // folded into House as "5 корпус 2".
        var avenue = spoken.Parse("Ленинский проспект, дом 5 корпус 2, квартира 12");
        Assert.Equal(("Ленинский проспект", "5 корпус 2", "12"), (avenue.Street, avenue.House, avenue.Apartment));
        // ScopedHouse drops the street name and keeps the house together with its part.
        Assert.Equal("25 корпус 2", spoken.ScopedHouse("Ленина 25 корпус 2"));
        // The short "к" and the full "корпус" count as the same house.
        Assert.True(spoken.SameHouse("5 к 2", "5 корпус 2"));
        // An inflected avenue in running speech comes back in base form, while the quote holds the
        // words as spoken, preposition included.
        Assert.True(spoken.TryInflectedAvenue("живу на Ленинском проспекте дом 5", out var street, out var quote));
        Assert.Equal(("Ленинский проспект", "на Ленинском проспекте"), (street, quote));
    }

    [Fact]
    public void SpokenAddressSeesSeveralAddressesAndNumberWords()
    {
        var spoken = new SpokenAddressParser();
        // Two houses joined by "или" count as several addresses; one street with one house and one
        // apartment does not.
        Assert.True(spoken.HasMultipleAddresses("дом 5 или дом 7"));
        Assert.False(spoken.HasMultipleAddresses("улица Ленина дом 5 квартира 3"));
        // BareStreet returns the text only for a single street word; an ordinal in front or a
        // trailing number gives null.
        Assert.Equal("Садовая", spoken.BareStreet("Садовая"));
        Assert.Null(spoken.BareStreet("Первая Садовая"));
        Assert.Null(spoken.BareStreet("Садовая 5"));
    }

    [Fact]
    public void SpokenCatalogFindsStreetAndKnownHouse()
    {
        // The catalog knows houses 5 and 7 on "улица Ленина" and only house 1 on "Садовая улица".
        var catalog = new SpokenAddressCatalog(new[] { new CatalogStreet("улица Ленина", new[] { "5", "7" }), new CatalogStreet("Садовая улица", new[] { "1" }) });
        // Spoken "пять" is matched to known house "5"; street and house come back in catalog form
        // while the quotes keep the caller's words.
        Assert.True(catalog.TryMatch("Ленина пять, кв 3", out var street, out var house, out var streetQuote, out var houseQuote));
        Assert.Equal(("улица Ленина", "5", "Ленина", "пять"), (street, house, streetQuote, houseQuote));
        // A street match still succeeds when its house is unknown; house 9 is not listed for
        // Садовая, so house is null.
        Assert.True(catalog.TryMatch("Садовая 9", out _, out house, out _, out _));
        Assert.Null(house);
        // A street absent from the catalog makes TryMatch return false.
        Assert.False(catalog.TryMatch("Мира 5", out _, out _, out _, out _));
    }

    [Fact]
    public void HouseSelectorsFormatAndRangesContain()
    {
        // Parsed parts print with dotted abbreviations, so "корп 1" appears as "корп. 1".
        Assert.Equal("д. 5 корп. 1 стр. 2", Address("г Химки, ул Ленина, д 5 корп 1 стр 2").HouseSelector.Format());
        // Odd houses 1 through 9, scoped to "Химки, Ленина".
        var range = new HouseNumberRange(1, 9, "Химки, Ленина", HouseNumberParity.Odd);
        // A range selector prints "дома" with an en dash between its bounds.
        Assert.Equal("дома 1–9", HouseSelector.ForRange(range).Format());
        // An uncertain selector prints its text unchanged.
        Assert.Equal("д 5, д 7", HouseSelector.Uncertain("д 5, д 7").Format());
        // The scope given is "Ленина, Химки", the reverse of the range's "Химки, Ленина", yet 5 is
        // accepted, so part order in the scope does not block containment here.
        Assert.True(range.Contains(new HouseDesignation(new AddressComponent<string>("5")), "Ленина, Химки"));
    }

    /// <summary>
    /// Each row breaks one condition: 6 is even, 11 lies above 9, "Химки" lacks the street, and
    /// "5а" carries a letter.
    /// </summary>
    [Theory]
    [InlineData("6", "Химки, Ленина")]
    [InlineData("11", "Химки, Ленина")]
    [InlineData("5", "Химки")]
    [InlineData("5а", "Химки, Ленина")]
    public void HouseNumberRangeRefusesOtherHouses(string number, string scope)
    {
        var range = new HouseNumberRange(1, 9, "Химки, Ленина", HouseNumberParity.Odd);
        Assert.False(range.Contains(new HouseDesignation(new AddressComponent<string>(number)), scope));
    }

    [Fact]
    public void ProfilesFormatOneAddress()
    {
        var address = Address("Московская обл, г Химки, ул Ленина, д 5 корп 1 стр 2, кв 10");
        // Region-level mode with all five flags turned on.
        var shown = AddressFormatOptions.Explicit(AddressFormatMode.FromRegion, true, true, true, true, true);
        // Each profile's expected text under explicit options and under LegacyMissing; in legacy
        // mode several profiles drop the region and city.
        var expected = new Dictionary<string, (string Explicit, string Legacy)>
        {
            ["full-address"] = ("Московская обл, Химки, ул Ленина, д 5 к 1 стр 2, кв. 10", "Московская обл, Химки, ул Ленина, д 5 к 1 стр 2, кв. 10"),
            ["compact-house-address"] = ("Московская обл, Химки, ул Ленина, д. 5 к 1 стр 2", "ул Ленина, д. 5 к 1 стр 2"),
            ["detailed-house-address"] = ("Химки, Ленина, д. 5 корп. 1 стр. 2", "Ленина, д. 5 корп. 1 стр. 2"),
            ["inverted-house-labels"] = ("Московская, Химки, Ленина, д 5, к. 1, строение 2, офис 10", "Ленина, д 5, к. 1, строение 2, офис 10"),
            ["inverted-default-house-labels"] = ("Московская, Химки, Ленина, дом 5, к. 1, строение 2, офис 10", "Ленина, дом 5, к. 1, строение 2, офис 10"),
            ["house-number-and-parts"] = ("5, к. 1, строение 2", "5, к. 1, строение 2"),
            ["city-locality-street"] = ("Химки, Ленина", "Ленина"),
        };
        // Catalog order must equal the dictionary's insertion order, not just hold the same ids.
        Assert.Equal(expected.Keys, FormattingProfileCatalog.All.Select(profile => profile.ProfileId));
        foreach (var profile in FormattingProfileCatalog.All)
        {
            Assert.Equal(expected[profile.ProfileId].Explicit, profile.Format(address, shown));
            Assert.Equal(expected[profile.ProfileId].Legacy, profile.Format(address, AddressFormatOptions.LegacyMissing));
        }
        // A street with only a building part and no house number.
        var building = new RussianAddress(street: new("Ленина"), house: new HouseDesignation(null, null, new[] { new HousePart(HousePartType.Building, "1") }));
        // Without a house number the part still prints as "к. 1", alone or after the street.
        Assert.Equal(("Ленина, к. 1", "к. 1"), (FormattingProfileCatalog.InvertedHouseLabels.Format(building, shown), FormattingProfileCatalog.HouseNumberAndParts.Format(building, shown)));
        // With no house at all the default-label profile prints only the street.
        Assert.Equal("Ленина", FormattingProfileCatalog.InvertedDefaultHouseLabels.Format(Address("г Химки, ул Ленина"), AddressFormatOptions.LegacyMissing));
        // Get returns the same catalog instance; for an unknown id Find returns null while Get
        // throws ArgumentException.
        Assert.Same(FormattingProfileCatalog.CompactHouseAddress, FormattingProfileCatalog.Get("compact-house-address"));
        Assert.Null(FormattingProfileCatalog.Find("unknown"));
        Assert.Throws<ArgumentException>(() => FormattingProfileCatalog.Get("unknown"));
    }

    [Fact]
    public void FullAddressFollowsExplicitModes()
    {
        var address = Address("Московская обл, г Химки, ул Ленина, д 5, кв 10");
        // Varies the mode and the last two flags while the first three stay fixed.
        string Format(AddressFormatMode mode, bool showHouse, bool residential) =>
            FormattingProfileCatalog.FullAddress.Format(address, AddressFormatOptions.Explicit(mode, true, true, false, showHouse, residential));
        // With the residential flag false, "кв 10" prints as "пом. 10"; FromCity drops the region.
        Assert.Equal("Химки, ул Ленина, д 5, пом. 10", Format(AddressFormatMode.FromCity, true, false));
        Assert.Equal("ул Ленина, д 5, кв. 10", Format(AddressFormatMode.FromStreet, true, true));
        // This mode stops before the street, so street, house and apartment all vanish.
        Assert.Equal("Московская обл, Химки", Format(AddressFormatMode.RegionAndCityAndLocalityOnly, true, true));
        // Hiding the house also hides the apartment that follows it.
        Assert.Equal("Московская обл, Химки, ул Ленина", Format(AddressFormatMode.FromRegion, false, true));
    }

    [Fact]
    public void LocalityTypesStandInForTheCity()
    {
        // Holds both a city "г Одинцово" and a village "д Грязь".
        var village = Address("Московская обл, г Одинцово, д Грязь, ул Садовая, д 3");
        var options = AddressFormatOptions.Explicit(AddressFormatMode.FromRegion, true, true, false, true, true);
        // The village takes the city's place in output; Одинцово does not appear.
        Assert.Equal("Московская обл, д Грязь, ул Садовая, д 3", FormattingProfileCatalog.FullAddress.Format(village, options));
        Assert.Equal("Московская обл, д Грязь, ул Садовая, д. 3", FormattingProfileCatalog.CompactHouseAddress.Format(village, options));
        var district = Address("Московская обл, г Химки, мкр Сходня, ул Садовая, д 3");
        // A microdistrict does not replace the city: Химки stays and "мкр Сходня" is dropped.
        Assert.Equal("Московская обл, Химки, ул Садовая, д. 3", FormattingProfileCatalog.CompactHouseAddress.Format(district, options));
        // The region keeps its "Респ" prefix while the city loses its "г".
        Assert.Equal("Респ Татарстан, Казань, ул Баумана, д. 7", FormattingProfileCatalog.CompactHouseAddress.Format(Address("Респ Татарстан, г Казань, ул Баумана, д 7"), options));
    }

    [Fact]
    public void ProfileRefusesHouseRangeWhenHouseShown()
    {
        // An address holding only a house range, with no single house.
        var address = new RussianAddress(houseSelector: HouseSelector.ForRange(new HouseNumberRange(1, 9, "Химки")));
        // A range cannot be printed while house display is on, so ArgumentException; with house
        // display off the result is the empty string.
        Assert.Throws<ArgumentException>(() => FormattingProfileCatalog.FullAddress.Format(address, AddressFormatOptions.Explicit(AddressFormatMode.FromRegion, true, true, true, true, true)));
        Assert.Equal("", FormattingProfileCatalog.FullAddress.Format(address, AddressFormatOptions.Explicit(AddressFormatMode.FromRegion, true, true, true, false, true)));
    }

    /// <summary>
    /// Reference house for note recovery: house 1 on Тверская in Москва.
    /// </summary>
    private static readonly HouseAddressAnchor Anchor = new("1", "Тверская", "Москва");

    /// <summary>
    /// Builds a field lookup by kind: fixed region, city, street and house fields, the given
    /// premise, a note only when note text is supplied, and null for every other kind.
    /// </summary>
    private static Func<HierarchicalAddressFieldKind, StructuredAddressField?> Fields(string? note, StructuredAddressField? premise = null) => kind => kind switch
    {
        HierarchicalAddressFieldKind.Region => new("77", null!, null!, null!),
        HierarchicalAddressFieldKind.City => new("Москва", "г", "Москва", "Москва"),
        HierarchicalAddressFieldKind.Street => new("Тверская", "ул", "Тверская", "Тверская"),
        HierarchicalAddressFieldKind.HouseLevel1 => new("1", "д", "1", null!),
        HierarchicalAddressFieldKind.Premise => premise,
        HierarchicalAddressFieldKind.Note => note is null ? null : new(note, null!, null!, null!),
        _ => null,
    };

    [Fact]
    public void HierarchicalFieldsGivePremiseAddress()
    {
        var rules = new HierarchicalAddressNoteRules();
        var fields = Fields(null, new("кв 5", "кв", "5", null!));
        // The region resolver maps code "77" to "г Москва" and passes other codes through; that
        // text heads the output ahead of the city.
        var read = rules.ReadFields(fields!, code => code == "77" ? "г Москва" : code, NotePremiseReading.None, null!, null!, CultureInfo.InvariantCulture, null!);
        // Parts are joined with " ," and written with dotted types; the premise number is the
        // premise field's value "5".
        Assert.Equal(("г Москва ,г. Москва ,ул. Тверская ,д. 1 ,кв. 5", "5"), (read.Text, read.PremiseNumber));
        // Read takes source field names; each name is mapped back to its kind through
        // ToSourceName, and Single throws if a name fits no kind or more than one.
        var byName = rules.Read(name => fields(Enum.GetValues<HierarchicalAddressFieldKind>().Single(kind => HierarchicalAddressNoteRules.ToSourceName(kind) == name))!,
            code => code, NotePremiseReading.None, null!, null!, CultureInfo.InvariantCulture, null!);
        Assert.Equal("5", byName.PremiseNumber);
    }

    [Fact]
    public void NoteRecoversPremiseNumber()
    {
        // With no premise field the number comes from the note's trailing "Квартира5", with or
        // without a space, and the note text is returned as given.
        var read = new HierarchicalAddressNoteRules().ReadFields(Fields("г Москва, ул Тверская, д 1, Квартира5")!, code => code,
            NotePremiseReading.RecoverAndValidate, Anchor, null!, CultureInfo.InvariantCulture, null!);
        Assert.Equal(("г Москва, ул Тверская, д 1, Квартира5", "5"), (read.Text, read.PremiseNumber));
        Assert.Equal("5", new HierarchicalAddressNoteRules().ReadFields(Fields("г Москва, ул Тверская, д 1, квартира 5")!, code => code,
            NotePremiseReading.RecoverAndValidate, Anchor, null!, CultureInfo.InvariantCulture, null!).PremiseNumber);
    }

    /// <summary>
    /// The first two notes name a house other than anchor house 1; the third names a premise word
    /// the rules do not know.
    /// </summary>
    [Theory]
    [InlineData("г Москва, ул Тверская, д 2", HierarchicalAddressDiagnostic.HouseAddressMismatch)]
    [InlineData("г Москва, ул Тверская, д 15, Квартира5", HierarchicalAddressDiagnostic.HouseAddressMismatch)]
    [InlineData("г Москва, ул Тверская, д 1, чердак", HierarchicalAddressDiagnostic.UnrecognizedPremiseKind)]
    public void NoteRecoveryReportsWhatItCannotRead(string note, HierarchicalAddressDiagnostic diagnostic)
    {
        var reported = new List<HierarchicalAddressDiagnostic>();
        // A failure surfaces both as FormatException and through the callback, which must receive
        // exactly one diagnostic.
        Assert.Throws<FormatException>(() => new HierarchicalAddressNoteRules().ReadFields(Fields(note)!, code => code,
            NotePremiseReading.RecoverAndValidate, Anchor, null!, CultureInfo.InvariantCulture, reported.Add));
        Assert.Equal(new[] { diagnostic }, reported);
    }

    [Fact]
    public void ColumnAddressesAndEmbeddedCadastralNumbers()
    {
        var columns = new ColumnAddressFormattingRules();
        Assert.Equal("Московская обл, г Химки, ул Ленина, д. 5, корп. 2",
            columns.BuildAddressFromContext(new AddressColumns("Московская обл", null!, "г Химки", null!, "ул Ленина", "5", "2"), CultureInfo.InvariantCulture));
        // The trailing apartment segment is removed along with its comma.
        Assert.Equal("г Химки, ул Ленина, д 5", columns.RemoveApartmentFromAddress("г Химки, ул Ленина, д 5, кв. 10"));
        // City and postal code follow street and house, each separated by a comma.
        Assert.Equal("ул Ленина, д 5, Химки, 141400", columns.FormatPostal("ул Ленина, д 5", null, "Химки", " ", null, "141400", null));
        var embedded = new EmbeddedCadastralRules();
        // A cadastral number followed by a bracketed number yields both; "(015)" gives hint "15"
        // without the leading zero.
        Assert.True(embedded.TryExtractEmbeddedCadastral("50:10:0010101:123 (015)", out var number, out var hint));
        Assert.Equal(("50:10:0010101:123", "15"), (number, hint));
        Assert.False(embedded.TryExtractEmbeddedCadastral("кв 15", out _, out _));
        // The tail is the last colon-separated segment read as a number, 123; three segments have
        // no tail, so null.
        Assert.Equal(123, embedded.ExtractCadastralTail("50:10:0010101:123"));
        Assert.Null(embedded.ExtractCadastralTail("50:10:0010101"));
    }

    [Fact]
    public void GeocodeAndTimeZoneResultsRefuseInvalidValues()
    {
        // Latitude above 90 and a NaN longitude are refused at construction.
        Assert.Throws<ArgumentOutOfRangeException>(() => new GeoPoint(91, 0));
        Assert.Throws<ArgumentOutOfRangeException>(() => new GeoPoint(0, double.NaN));
        Assert.Throws<ArgumentNullException>(() => new GeocodeCandidate(null!, GeocodeAccuracy.House));
        // A whitespace-only zone id is refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => new TimeZoneCandidate(" ", DateTimeOffset.UnixEpoch, TimeSpan.FromHours(3)));
        // A found result with one house-accurate candidate keeps the parsed address reachable
        // through that candidate.
        var result = new GeocodeResult(CatalogStatus.Found, new[] { new GeocodeCandidate(new GeoPoint(55.75, 37.62), GeocodeAccuracy.House, address: Address("г Москва, ул Тверская, д 1")) }, "catalog", DateTimeOffset.UnixEpoch);
        Assert.Equal("Тверская", result.Candidates.Single().Address.Street.Value);
    }

    [Fact]
    public void IdentityByOfficialIdentifiers()
    {
        var identifiers = new AddressIdentifierParser();
        // An all-zero GUID reads as Empty rather than as a value, while "12" reads as Invalid.
        Assert.Equal(AddressGuidStatus.Empty, identifiers.ReadGarGuid(Guid.Empty.ToString(), out _));
        Assert.Equal(AddressGuidStatus.Invalid, identifiers.ReadGarGuid("12", out _));
        // A negative object id is rejected.
        Assert.False(identifiers.TryParseGarObjectId("-5", out _));
        // Surrounding spaces are trimmed from the cadastral number.
        Assert.True(identifiers.TryParseCadastralNumber(" 50:10:0010101:123 ", out var cadastral));
        Assert.Equal("50:10:0010101:123", cadastral);
        // A Gars reference at Unknown level is not official.
        Assert.False(identifiers.IsOfficial(new AddressReference(AddressIdentifierSystem.Gars, AddressObjectLevel.Unknown, "12")));

        var guid = Guid.NewGuid().ToString();
        AddressReference[] Fias(string value) => new[] { new AddressReference(AddressIdentifierSystem.Fias, AddressObjectLevel.House, value) };
        var comparer = new StructuredAddressComparer();
        // FIAS GUIDs compare regardless of letter case, so the uppercase copy matches.
        Assert.Equal(AddressIdentityRelation.Matching, comparer.CompareIdentity(Fias(guid), Fias(guid.ToUpperInvariant())));
        Assert.Equal(AddressIdentityRelation.Conflicting, comparer.CompareIdentity(Fias(guid), Fias(Guid.NewGuid().ToString())));
        // References in different systems, or a FIAS value that is not a GUID, give Unrelated
        // rather than Conflicting.
        Assert.Equal(AddressIdentityRelation.Unrelated, comparer.CompareIdentity(Fias(guid), new[] { new AddressReference(AddressIdentifierSystem.Gars, AddressObjectLevel.House, "12") }));
        Assert.Equal(AddressIdentityRelation.Unrelated, comparer.CompareIdentity(Fias(guid), Fias("not-a-guid")));

        var house1 = Address("г Москва, ул Тверская, д 1");
        // The same FIAS id on two differently spelled forms of one address gives Equivalent, with
        // the identifier as the only reason.
        var result = comparer.Compare(house1, Address("город Москва, улица Тверская, дом 1"), leftReferences: Fias(guid), rightReferences: Fias(guid));
        Assert.Equal(AddressComparisonVerdict.Equivalent, result.Verdict);
        Assert.Equal(new[] { "official-identifier" }, result.Reasons);
        // A shared identifier does not override a different house number: house 2 against house 1
        // is Different.
        Assert.Equal(AddressComparisonVerdict.Different, comparer.Compare(house1, Address("г Москва, ул Тверская, д 2"), leftReferences: Fias(guid), rightReferences: Fias(guid)).Verdict);
        // Find looks up a reference by system and level and returns its stored value.
        Assert.Equal(guid, new AddressIdentitySet(Fias(guid), null).Find(AddressIdentifierSystem.Fias, AddressObjectLevel.House)!.Value);
    }

    [Fact]
    public void ComparerReadsHousePartsPremisesAndFractions()
    {
        var comparer = new StructuredAddressComparer();
        var left = Address("Московская обл, г Химки, ул Ленина, д 5, кв 10");
        // Adding "корп 1" yields one reason naming the Building part type.
        Assert.Equal(new[] { "house-part-Building" }, comparer.Compare(left, Address("Московская обл, г Химки, ул Ленина, д 5 корп 1, кв 10")).Reasons);
        // An apartment against an office gives the premise-kind reason.
        Assert.Equal(new[] { "premise-kind" }, comparer.Compare(left, Address("Московская обл, г Химки, ул Ленина, д 5, оф 10")).Reasons);
        // "пом" leaves the premise kind open, so the verdict is InsufficientData rather than
        // Different.
        var missingKind = comparer.Compare(left, Address("Московская обл, г Химки, ул Ленина, д 5, пом 10"));
        Assert.Equal((AddressComparisonVerdict.InsufficientData, "premise-kind"), (missingKind.Verdict, missingKind.Reasons.Single()));
        var fraction = Address("Московская обл, г Химки, ул Ленина, д 5/2, кв 10");
        // House 5/2 against 5 is Different by default; AllowFractionSuffix turns it into
        // InsufficientData with "partial-house-number".
        Assert.Equal(AddressComparisonVerdict.Different, comparer.Compare(left, fraction).Verdict);
        var partial = comparer.Compare(left, fraction, AddressComparisonPolicy.AllowFractionSuffix);
        Assert.Equal((AddressComparisonVerdict.InsufficientData, "partial-house-number"), (partial.Verdict, partial.Reasons.Single()));
    }

    [Fact]
    public void ComparisonReasonsFromLegacyCodes()
    {
        // Raw reason codes, which Details parses into structured reasons.
        var comparison = new AddressComparison(AddressComparisonVerdict.Different, new[] { "street", "house-part-Building", "official-identifier", "identifier-conflict", "custom" });
        // "house-part-Building" carries its part type; the unknown "custom" becomes External with
        // field Unknown, while Reasons keeps the raw string.
        Assert.Equal(new[]
        {
            (ComparisonReasonKind.NormalizedDifference, AddressField.Street, (HousePartType?)null),
            (ComparisonReasonKind.NormalizedDifference, AddressField.HousePart, HousePartType.Building),
            (ComparisonReasonKind.OfficialIdentifier, AddressField.Identifier, null),
            (ComparisonReasonKind.Conflict, AddressField.Identifier, null),
            (ComparisonReasonKind.External, AddressField.Unknown, null),
        }, comparison.Details.Select(reason => (reason.Kind, reason.Field, reason.PartType)));
        Assert.Equal("custom", comparison.Reasons[4]);
        // Under ProbablySame the code "premise" reads as CompatibleDifference.
        Assert.Equal(ComparisonReasonKind.CompatibleDifference, new AddressComparison(AddressComparisonVerdict.ProbablySame, new[] { "premise" }).Details.Single().Kind);
    }

    [Fact]
    public void PremiseNumberUpperBoundDropsOutliers()
    {
        var planner = new PremiseNumberRangePlanner();
        var constraints = new PremiseNumberRangeConstraints(1000, 5, 10, 1.5);
        // With a declared apartment count of 10 the planned upper bound is 10.
        var plan = planner.Plan(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 500, 2000 }, new[] { 9, 12, 600, 1200 }, constraints, declaredApartmentCount: 10);
        Assert.Equal(10, plan.UpperBound);
        // Known numbers without cadastral data above the bound: 12 and 600 are listed, while 9 is
        // within the bound and 1200 is absent.
        Assert.Equal(new[] { 12, 600 }, plan.KnownWithoutCadastralAbove);
        // The result comes back sorted ascending, and 500 is kept in this four-number list.
        Assert.Equal(new[] { 1, 2, 3, 500 }, planner.RemoveHighOutliers(new[] { 500, 1, 2, 3 }, constraints));
        // A NaN third constraint value is refused.
        Assert.Throws<ArgumentOutOfRangeException>(() => new PremiseNumberRangeConstraints(1000, 5, double.NaN, 1.5));
        // The search scope trims its values; a whitespace-only street becomes the empty string.
        var scope = new AddressSearchScope(" Московская обл ", "Химки", street: " ");
        Assert.Equal(("Московская обл", ""), (scope.Region, scope.Street));
    }

    [Fact]
    public void LegacyTextKeys()
    {
        var normalizer = new AddressTextNormalizer();
        // The loose key lowercases, turns ё into е, and collapses and trims spaces; dots stay.
        Assert.Equal("ул. елочная 5", normalizer.CreateLooseKey("  Ул.  Ёлочная  5 "));
        // Nulls and blanks are dropped, a tab counts as a space, and entries equal after
        // normalization collapse into one.
        Assert.Equal(new[] { "a b" }, normalizer.NormalizeAddressSet(new[] { " A  b", "a\tb", null, " " }));
        // With no id, texts are compared after normalization, so " x " duplicates "X"; with an id
        // and a different item id, equal text alone is not a duplicate.
        Assert.True(normalizer.ContainsDuplicate(new[] { "X" }, null, " x ", item => null, item => item));
        Assert.False(normalizer.ContainsDuplicate(new[] { "X" }, "id", "X", item => "other", item => item));
    }

    [Fact]
    public void TypeLabelsAndHousePartNames()
    {
        // Abbreviations expand to full type names; "д" means "деревня" for a locality and "дом"
        // for a house, so the field decides.
        Assert.Equal("улица", AddressTypeTerminology.Normalize(AddressField.StreetType, "Ул."));
        Assert.Equal("посёлок городского типа", AddressTypeTerminology.Normalize(AddressField.LocalityType, "пгт"));
        Assert.Equal("деревня", AddressTypeTerminology.Normalize(AddressField.LocalityType, "д"));
        Assert.Equal("дом", AddressTypeTerminology.Normalize(AddressField.HouseType, "д"));
        // An unknown label is returned lowercased.
        Assert.Equal("xyz", AddressTypeTerminology.Normalize(AddressField.StreetType, "XYZ"));
        // Recognize trims and accepts a dotted abbreviation; "соор" is not recognized.
        Assert.Equal(HousePartType.Building, HousePartTerminology.Recognize(" корп. "));
        Assert.Equal(HousePartType.Unknown, HousePartTerminology.Recognize("соор"));
        Assert.Equal(("строение", "лит"), (HousePartTerminology.GetFullName(HousePartType.Structure), HousePartTerminology.GetShortName(HousePartType.Letter)));
        // Unknown has no full name and gives null, while a value outside the enum throws.
        Assert.Null(HousePartTerminology.GetFullName(HousePartType.Unknown));
        // A label glued to its number still matches.
        Assert.True(HousePartTerminology.MatchesEmbeddedLabel("корп2", HousePartType.Building));
        Assert.Throws<ArgumentOutOfRangeException>(() => HousePartTerminology.GetFullName((HousePartType)42));
    }
}

/*
 * Each test sends JSON request lines to Program.Serve through an in-memory reader and writer and
 * reads every output line back as JSON. Most tests go through Result, which demands exactly one
 * successful answer and returns its result object. The last test calls Serve directly, so it can
 * see failed answers and check that serving goes on after them.
 */
using System.Text.Json;
using DorreVik.Addresses.Cli;
using Xunit;

namespace DorreVik.Addresses.Tests;

// The program's operations, each through Program.Serve as the program joins the library.
public class CliTests
{
    /// <summary>
    /// Requests are joined with newlines and answers are split on them, with empty entries dropped.
    /// An answer line that is not valid JSON makes JsonDocument.Parse throw.
    /// </summary>
    private static JsonElement[] Serve(params string[] requests)
    {
        var output = new StringWriter();
        Program.Serve(new StringReader(string.Join("\n", requests)), output);
        return output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Select(line => JsonDocument.Parse(line).RootElement).ToArray();
    }

    /// <summary>
    /// Single throws unless exactly one answer came back. The whole answer is the failure message,
    /// so an error body is shown when success is false.
    /// </summary>
    private static JsonElement Result(string request)
    {
        var answer = Serve(request).Single();
        Assert.True(answer.GetProperty("success").GetBoolean(), answer.ToString());
        return answer.GetProperty("result");
    }

    /// <summary>
    /// Walks the property names in order from the given element. GetProperty throws when a name is
    /// missing, so a missing field fails the test instead of giving null.
    /// </summary>
    private static string Text(JsonElement element, params string[] path) =>
        path.Aggregate(element, (current, name) => current.GetProperty(name)).GetString()!;

    private static string[] Strings(JsonElement array) => array.EnumerateArray().Select(item => item.GetString()!).ToArray();

    /// <summary>
    /// Components come back as objects with value and state, and enum members are written by name.
    /// </summary>
    [Fact]
    public void ParseReadsFreeTextAddress()
    {
        var document = Result("""{"operation":"parse","text":"г Москва, ул Тверская, д 1, кв 5"}""");
        Assert.Equal("Parsed", Text(document, "status"));
        var address = document.GetProperty("address");
        Assert.Equal("Тверская", Text(address, "street", "value"));
        Assert.Equal("Known", Text(address, "street", "state"));
        Assert.Equal("1", Text(address, "house", "number", "value"));
        Assert.Equal("5", Text(address, "premise", "number", "value"));
        Assert.Equal("Apartment", Text(address, "premise", "kind"));
    }

    /// <summary>
    /// The text between the semicolons holds no address and gives no mention. The second span keeps
    /// the space that follows the semicolon.
    /// </summary>
    [Fact]
    public void MentionsFindsEachAddressInText()
    {
        var mentions = Result("""{"operation":"mentions","text":"Московская обл, г Химки, ул Ленина, д 5; спасибо; г Москва, ул Тверская, д 1"}""")
            .EnumerateArray().ToArray();
        Assert.Equal(2, mentions.Length);
        Assert.Equal(0, mentions[0].GetProperty("span").GetProperty("start").GetInt32());
        Assert.Equal("Ленина", Text(mentions[0], "document", "address", "street", "value"));
        Assert.Equal(" г Москва, ул Тверская, д 1", Text(mentions[1], "span", "text"));
    }

    /// <summary>
    /// The house type comes back in lower case without its period. Each part keeps its label as
    /// written in sourceType, and parts are listed in text order.
    /// </summary>
    [Fact]
    public void HouseReadsNumberAndParts()
    {
        var house = Result("""{"operation":"house","text":"д. 5А корп. 2 стр. 1"}""");
        Assert.Equal("Parsed", Text(house, "status"));
        Assert.Equal("5А", Text(house, "value", "number", "value"));
        Assert.Equal("д", Text(house, "value", "houseType"));
        var parts = house.GetProperty("value").GetProperty("parts").EnumerateArray()
            .Select(part => Text(part, "type") + ":" + Text(part, "value") + ":" + Text(part, "sourceType"));
        Assert.Equal(new[] { "Building:2:корп", "Structure:1:стр" }, parts);
    }

    /// <summary>
    /// "5к2" is read whole, 3 characters. "д 5 корп 1 кв 3" stops after "д 5 корп 1", 10
    /// characters. Two building values, or a second "д", give Ambiguous. "корпус 5" starts without
    /// a number and is Invalid. In every case without a value, consumed is 0.
    /// </summary>
    [Theory]
    [InlineData("5к2", "Parsed", "5", 3)]
    [InlineData("д 5 корп 1 кв 3", "Partial", "5", 10)]
    [InlineData("д 5 к 1 к 2", "Ambiguous", null, 0)]
    [InlineData("д 5, д 7", "Ambiguous", null, 0)]
    [InlineData("корпус 5", "Invalid", null, 0)]
    [InlineData(" ", "NoAddress", null, 0)]
    public void HouseStatusFollowsWhatWasRead(string text, string status, string? number, int consumed)
    {
        var house = Result($$"""{"operation":"house","text":"{{text}}"}""");
        Assert.Equal(status, Text(house, "status"));
        Assert.Equal(consumed, house.GetProperty("consumedLength").GetInt32());
        if (number is null) Assert.Equal(JsonValueKind.Null, house.GetProperty("value").ValueKind);
        else Assert.Equal(number, Text(house, "value", "number", "value"));
    }

    /// <summary>
    /// A label with no kind word gives kind Premise, and the adjective sets the purpose. In the
    /// list, "ком. 4" joins the apartment before it as roomNumber, and the semicolon starts the
    /// second premise.
    /// </summary>
    [Fact]
    public void PremiseAndPremisesReadKindsAndRooms()
    {
        var premise = Result("""{"operation":"premise","text":"нежилое помещение 12"}""");
        Assert.Equal("Premise", Text(premise, "value", "kind"));
        Assert.Equal("NonLiving", Text(premise, "value", "purpose"));

        var list = Result("""{"operation":"premises","text":"кв 1/35, ком. 4; оф 3а"}""").EnumerateArray().ToArray();
        Assert.Equal(2, list.Length);
        Assert.Equal("1/35", Text(list[0], "value", "number", "value"));
        Assert.Equal("4", Text(list[0], "value", "roomNumber", "value"));
        Assert.Equal("Apartment", Text(list[0], "value", "kind"));
        Assert.Equal("Office", Text(list[1], "value", "kind"));
        Assert.Equal("3а", Text(list[1], "value", "number", "value"));
    }

    /// <summary>
    /// A slash fills secondary, and an ordinal ending still reads as its number (102). Two complete
    /// numbers in a row come back as kind NoAddress inside a successful answer.
    /// </summary>
    [Fact]
    public void SpokenReadsNumberWords()
    {
        Assert.Equal(25, Result("""{"operation":"spoken","text":"двадцать пять"}""").GetProperty("value").GetInt32());
        var composite = Result("""{"operation":"spoken","text":"сто двадцать три/пять"}""");
        Assert.Equal(123, composite.GetProperty("value").GetInt32());
        Assert.Equal(5, composite.GetProperty("secondary").GetInt32());
        Assert.Equal(102, Result("""{"operation":"spoken","text":"сто второй"}""").GetProperty("value").GetInt32());
        Assert.Equal("NoAddress", Text(Result("""{"operation":"spoken","text":"двадцать двадцать"}"""), "kind"));
    }

    /// <summary>
    /// The key drops the word and the № sign and gives the letter in upper case.
    /// </summary>
    [Fact]
    public void PremiseKeyDropsLabelAndSign()
    {
        Assert.Equal("12А", Result("""{"operation":"premise-key","text":"Квартира № 12а"}""").GetString());
    }

    /// <summary>
    /// A литера suffix on the source house and the period on "корп." do not stop a match, but a
    /// different block does. A part typed литера gives an empty string, and the letter phrase is
    /// stripped regardless of case.
    /// </summary>
    [Fact]
    public void HouseFieldsCompareSourceRecordWithSearchedHouse()
    {
        Assert.True(Result("""{"operation":"house-field-match","source":{"house":"5 литера А","block":"1","blockType":"корп."},"candidate":{"house":"5","block":"1","blockType":"корп"}}""").GetBoolean());
        Assert.False(Result("""{"operation":"house-field-match","source":{"house":"5","block":"1","blockType":"корп"},"candidate":{"house":"5","block":"2","blockType":"корп"}}""").GetBoolean());
        Assert.Equal("", Result("""{"operation":"house-field-part","block":"А","blockType":"литера"}""").GetString());
        Assert.Equal("12", Result("""{"operation":"house-field-strip-letter","text":"12 Литера Б"}""").GetString());
    }

    /// <summary>
    /// "кор" becomes "корп.". The ascii variant also turns the newline and the space after it into
    /// a single space.
    /// </summary>
    [Fact]
    public void QueryNormalizeExpandsShortBuilding()
    {
        Assert.Equal("Ленина 5 корп. 2", Result("""{"operation":"query-normalize","text":"Ленина 5 кор 2"}""").GetString());
        Assert.Equal("Ленина 5 корп. 2", Result("""{"operation":"query-normalize-ascii","text":"Ленина 5\n кор 2"}""").GetString());
    }

    /// <summary>
    /// The filter returns indexes into the candidate list. Only the first candidate has building 2,
    /// so the answer is [0].
    /// </summary>
    [Fact]
    public void CandidateHouseKeysAndFilter()
    {
        Assert.Equal("12а", Result("""{"operation":"candidate-house-key","text":"12 «А»"}""").GetString());
        Assert.Equal("12/2", Result("""{"operation":"candidate-house-part-key","house":"12","partType":"к","part":"2"}""").GetString());
        var found = Result("""{"operation":"candidate-house-filter","house":"12/2","candidates":[{"text":"ул Ленина, д 12 к 2","house":"12","partType":"к","part":"2","priority":"1"},{"text":"ул Ленина, д 12","house":"12","priority":"2"}]}""");
        Assert.Equal(new[] { 0 }, found.EnumerateArray().Select(item => item.GetInt32()));
    }

    /// <summary>
    /// A letter standing apart after the number gives two readings, the bare number first. Text
    /// with city and street type words counts as structured, while a bare street and number does
    /// not.
    /// </summary>
    [Fact]
    public void InputHouseAndBuildingFromFreeText()
    {
        Assert.Equal(new[] { "40", "40а" }, Strings(Result("""{"operation":"input-house-readings","text":"с. Останино ул. Новая д 40 а"}""")));
        Assert.Equal("40", Result("""{"operation":"input-house-number","text":"ул. Новая, 40"}""").GetString());
        var qualifiers = Result("""{"operation":"input-building-qualifiers","text":"ул. Новая д 40 корп 2 стр 3 лит А"}""");
        Assert.Equal(("2", "3", "А"), (Text(qualifiers, "building"), Text(qualifiers, "structure"), Text(qualifiers, "letter")));
        Assert.Equal("2", Result("""{"operation":"input-building","text":"ул. Новая д 40 к. 2"}""").GetString());
        Assert.True(Result("""{"operation":"input-looks-structured","text":"г. Пермь ул. Ленина 5"}""").GetBoolean());
        Assert.False(Result("""{"operation":"input-looks-structured","text":"Ленина 5"}""").GetBoolean());
    }

    /// <summary>
    /// A marked number ending in a hyphen gives no readings, not even "40".
    /// </summary>
    [Fact]
    public void InputHouseReadingsRefuseIncompleteMarkedHouse()
    {
        Assert.Empty(Result("""{"operation":"input-house-readings","text":"ул. Новая д 40-"}""").EnumerateArray());
    }

    /// <summary>
    /// The alias list names the street found in the text, and a bracketed "к. 2" becomes the
    /// building. Map queries run from most to least specific. In text queries the "лит" variant is
    /// left out because the text already has "лит", while "стр 1" is appended.
    /// </summary>
    [Fact]
    public void StreetAliasInputAndQueries()
    {
        var mapped = Result("""{"operation":"input-map-parse","text":"Ленина д. 5 (к. 2)","aliases":["Мира","Ленина"]}""");
        Assert.Equal(("Ленина", "5", "2"), (Text(mapped, "streetAlias"), Text(mapped, "house"), Text(mapped, "building")));
        var queries = Strings(Result("""{"operation":"input-map-queries","city":"Пермь","street":"ул Ленина","house":"5","building":"2","variants":[{"marker":"лит","text":"лит А"}]}"""));
        Assert.Equal(new[] { "Пермь, ул Ленина, д 5, к 2, лит А", "Пермь, ул Ленина, д 5, к 2", "Пермь, ул Ленина, д 5, лит А", "Пермь, ул Ленина, д 5" }, queries);
        var text = Strings(Result("""{"operation":"input-text-queries","text":"Ленина 5 лит Б","city":"г Пермь","variants":[{"marker":"лит","text":"лит А"},{"marker":"стр","text":"стр 1"}]}"""));
        Assert.Equal(new[] { "г Пермь, Ленина 5 лит Б", "г Пермь, Ленина 5 лит Б стр 1" }, text);
    }

    /// <summary>
    /// The only candidate is found by "40а", so that reading is chosen without ambiguity. Strict
    /// selection picks the second candidate, the one with к 2, though it is listed after к 1.
    /// </summary>
    [Fact]
    public void SelectReadingAndCandidate()
    {
        var reading = Result("""{"operation":"input-select-reading","readings":["40","40а"],"candidates":[{"text":"ул Новая, д 40а","house":"40а","priority":"1","identity":"x"}]}""");
        Assert.Equal("40а", Text(reading, "selectedReading"));
        Assert.False(reading.GetProperty("ambiguous").GetBoolean());
        var selection = Result("""{"operation":"candidate-select","building":"2","strict":true,"house":"12","candidates":[{"text":"ул Ленина, д 12 к 1","house":"12","priority":"5"},{"text":"ул Ленина, д 12 к 2","house":"12","priority":"1"}]}""");
        Assert.Equal(1, selection.GetProperty("index").GetInt32());
    }

    /// <summary>
    /// Each reading finds a candidate with a different identity, so no reading is chosen.
    /// </summary>
    [Fact]
    public void SelectReadingReportsReadingsThatFindDifferentHouses()
    {
        var reading = Result("""{"operation":"input-select-reading","readings":["40","40а"],"candidates":[{"text":"д 40","house":"40","priority":"1","identity":"a"},{"text":"д 40а","house":"40а","priority":"1","identity":"b"}]}""");
        Assert.True(reading.GetProperty("ambiguous").GetBoolean());
        Assert.Equal(JsonValueKind.Null, reading.GetProperty("selectedReading").ValueKind);
    }

    /// <summary>
    /// Strict selection gives a null index when no candidate has the requested building, even
    /// though the same house is present.
    /// </summary>
    [Fact]
    public void CandidateSelectStrictRefusesMissingBuilding()
    {
        var selection = Result("""{"operation":"candidate-select","building":"3","strict":true,"house":"12","candidates":[{"text":"ул Ленина, д 12 к 1","house":"12","priority":"5"}]}""");
        Assert.Equal(JsonValueKind.Null, selection.GetProperty("index").ValueKind);
    }

    /// <summary>
    /// Normalization lowercases, turns ё into е, drops periods and commas, and puts a space after
    /// "д". The tail drops the leading city and the bracketed list, and "5к1" and "5/1" count as
    /// one number.
    /// </summary>
    [Fact]
    public void LabelsNormalizeAndMatch()
    {
        Assert.Equal("ул елочная д 5/1", Result("""{"operation":"label-normalize","text":"Ул. Ёлочная, д.5/1"}""").GetString());
        Assert.Equal(", ул Ленина, д 5", Result("""{"operation":"label-tail","text":"г Пермь, ул Ленина, д 5 (корп 1, 2)"}""").GetString());
        Assert.Equal("5к2", Result("""{"operation":"label-house","text":"ул Ленина, д 5 корп 2"}""").GetString());
        Assert.Equal("5 корп 2", Text(Result("""{"operation":"label-parts","text":"ул Ленина, д 5 корп 2"}"""), "raw"));
        Assert.Equal(new[] { "ленина" }, Strings(Result("""{"operation":"label-words","text":"г Пермь, ул Ленина, д 5","houseRaw":"5"}""")));
        Assert.True(Result("""{"operation":"label-settlement-prefix","text":"пгт"}""").GetBoolean());
        Assert.True(Result("""{"operation":"label-number-match","left":"5к1","right":"5/1"}""").GetBoolean());
        Assert.True(Result("""{"operation":"label-match","left":"ул Ленина, д 5","right":"Пермь, Ленина улица, дом 5"}""").GetBoolean());
    }

    /// <summary>
    /// A different house, a different street or a missing house each give false.
    /// </summary>
    [Theory]
    [InlineData("ул Ленина, д 5", "Пермь, Ленина улица, дом 6")]
    [InlineData("ул Ленина, д 5", "Пермь, Мира улица, дом 5")]
    [InlineData("ул Ленина", "Пермь, Ленина улица, дом 5")]
    public void LabelMatchNeedsHouseAndStreet(string left, string right)
    {
        Assert.False(Result($$"""{"operation":"label-match","left":"{{left}}","right":"{{right}}"}""").GetBoolean());
    }

    /// <summary>
    /// A microdistrict gives type "mkr" and puts its name under "microdistrict" instead of keyword.
    /// </summary>
    [Fact]
    public void LabelCatalogQuery()
    {
        var query = Result("""{"operation":"label-catalog-query","text":"г. Пермь, ул. Ленина, д. 5, корп. 2"}""");
        Assert.Equal(("street", "Ленина", "5", "2"), (Text(query, "type"), Text(query, "keyword"), Text(query, "house"), Text(query, "building")));
        var microdistrict = Result("""{"operation":"label-catalog-query","text":"мкр. Юбилейный, д. 3"}""");
        Assert.Equal(("mkr", "Юбилейный"), (Text(microdistrict, "type"), Text(microdistrict, "microdistrict")));
    }

    /// <summary>
    /// Each entry reads name=length:value: "улица" has 5 letters, "ленина" 6, and state 1 is
    /// ComponentState.Known. Short and full spellings give the same key.
    /// </summary>
    [Fact]
    public void NormalizeGivesOneKeyForTwoSpellings()
    {
        var first = Result("""{"operation":"normalize","text":"Московская обл, г Химки, ул Ленина, д 5 корп 1, кв 10"}""");
        var second = Result("""{"operation":"normalize","text":"Московская обл, город Химки, улица Ленина, дом 5 корпус 1, квартира 10"}""");
        Assert.Equal("Parsed", Text(first, "status"));
        Assert.Contains("street.state=1:1;street.type=5:улица;street=6:ленина;", Text(first, "normalized"));
        Assert.Equal(Text(first, "normalized"), Text(second, "normalized"));
    }

    /// <summary>
    /// Reasons are field names, joined here with commas: none for the reordered full spelling,
    /// "street" for another street, and "premise" when the apartment is missing.
    /// </summary>
    [Theory]
    [InlineData("обл Московская, город Химки, улица Ленина, дом 5, квартира 10", "ProbablySame", "")]
    [InlineData("Московская обл, г Химки, ул Мира, д 5, кв 10", "Different", "street")]
    [InlineData("Московская обл, г Химки, ул Ленина, д 5", "InsufficientData", "premise")]
    public void CompareGivesVerdictAndReasons(string right, string verdict, string reasons)
    {
        var comparison = Result($$"""{"operation":"compare","left":"Московская обл, г Химки, ул Ленина, д 5, кв 10","right":"{{right}}"}""");
        Assert.Equal(verdict, Text(comparison, "verdict"));
        Assert.Equal(reasons, string.Join(",", Strings(comparison.GetProperty("reasons"))));
    }

    /// <summary>
    /// Malformed JSON, an unknown operation, a compare without right, and a left address naming two
    /// houses all get the same fixed body, compared as raw text. The fifth request is still
    /// answered.
    /// </summary>
    [Fact]
    public void BadRequestsAnswerInvalidAndTheNextLineIsServed()
    {
        var answers = Serve("{not json", """{"operation":"unknown"}""", """{"operation":"compare","left":"г Химки"}""",
            """{"operation":"compare","left":"г Химки, ул Ленина, д 5, д 7","right":"г Химки, ул Ленина, д 5"}""",
            """{"operation":"premise-key","text":"кв 7"}""");
        Assert.All(answers.Take(4), answer => Assert.Equal("""{"success":false,"error":"invalid-request"}""", answer.GetRawText()));
        Assert.Equal("7", answers[4].GetProperty("result").GetString());
    }
}

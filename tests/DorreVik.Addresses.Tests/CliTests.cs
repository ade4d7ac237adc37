using System.Text.Json;
using DorreVik.Addresses.Cli;
using Xunit;

namespace DorreVik.Addresses.Tests;

public class CliTests
{
    private static JsonElement[] Serve(params string[] requests)
    {
        var output = new StringWriter();
        Program.Serve(new StringReader(string.Join("\n", requests)), output);
        return output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Select(line => JsonDocument.Parse(line).RootElement).ToArray();
    }

    private static JsonElement Result(string request)
    {
        var answer = Serve(request).Single();
        Assert.True(answer.GetProperty("success").GetBoolean(), answer.ToString());
        return answer.GetProperty("result");
    }

    [Fact]
    public void ParseReadsFreeTextAddress()
    {
        var address = Result("""{"operation":"parse","text":"г Москва, ул Тверская, д 1, кв 5"}""");
        Assert.Equal("Parsed", address.GetProperty("status").GetString());
        Assert.Equal("Тверская", address.GetProperty("address").GetProperty("street").GetProperty("value").GetString());
        Assert.Equal("1", address.GetProperty("address").GetProperty("house").GetProperty("number").GetProperty("value").GetString());
        var premise = address.GetProperty("address").GetProperty("premise");
        Assert.Equal("5", premise.GetProperty("number").GetProperty("value").GetString());
        Assert.Equal("Apartment", premise.GetProperty("kind").GetString());
    }
}

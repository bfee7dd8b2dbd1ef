/*
 * Checks the JSON helpers: FastMessageEncoder's exact text layout, JsonDecoder reading an array
 * into records, and JsonData.decode reading the encoder's output back as a tree, including
 * escapes, nulls, nested values and an error on malformed text.
 */
using System;
using BELROREL.DICOMSDK.ServiceBusMessage;
using BELROREL.DICOMSDK.ServiceBusMessage.Json;
using Xunit;

public class JsonTests
{
    private static FastMessageEncoder Sample()
    {
        var encoder = new FastMessageEncoder();
        encoder["i"] = -5;
        encoder["u"] = 7u;
        encoder["b"] = true;
        encoder["s"] = "a\\b/c\"d";
        encoder["a"] = new[] { "x", "y/z" };
        encoder["d"] = 1.5; // not a supported type: left out
        return encoder;
    }

    [Fact]
    public void EncoderWritesEachValueAsJsonText()
    {
        // An empty encoder gives an empty string, not "{}".
        Assert.Equal("", new FastMessageEncoder().ToString());
        // The layout puts CRLF before the brace and before each pair, escapes backslash, quote and
        // slash (as \/), and breaks the line between array items.
        Assert.Equal("\r\n{\r\n" +
            "\r\n  \"i\" : -5," +
            "\r\n  \"u\" : 7," +
            "\r\n  \"b\" : true," +
            "\r\n  \"s\" : \"a\\\\b\\/c\\\"d\"," +
            "\r\n  \"a\" :  [  \"x\"  , \r\n \"y\\/z\"  ] " +
            "\r\n}\r\n", Sample().ToString());
    }

    [Fact]
    public void DecoderReadsAJsonArrayIntoTypedObjects()
    {
        var decoder = new JsonDecoder<Item>("[{\"Name\":\"a\",\"Id\":1},{\"Name\":\"b\",\"Id\":2}]");
        Assert.Equal(2, decoder.Count);
        Assert.Equal(new Item("b", 2), decoder.GetJsonValue(1));
    }

    [Fact]
    public void ParserReadsTheEncodersTextBackAsATree()
    {
        // A round trip through the encoder; the asserts expect the number 7 written from a uint to
        // come back as an int.
        var data = (JsonValue)JsonData.decode(Sample().ToString());
        Assert.Equal(-5, data["i"]);
        Assert.Equal(7, data["u"]);
        Assert.Equal(true, data["b"]);
        Assert.Equal("a\\b/c\"d", data["s"]);
        var array = (JsonValue)data["a"];
        Assert.Equal("x", array[0]);
        Assert.Equal("y/z", array[1]);
        // The test expects a missing key to give an empty string rather than null or an exception.
        Assert.Equal("", data["missing"]);
        Assert.Equal("a\nb\tc\u00e9\"", ((JsonValue)JsonData.decode("{\"e\":\"a\\nb\\tc\\u00e9\\\"\"}"))["e"]);

        // Here null becomes a C# null, and an empty nested array becomes an empty JsonArray.
        var nested = (JsonValue)((JsonValue)JsonData.decode("{\"o\":{\"n\":null,\"l\":[-12,false,[]]}}"))["o"];
        Assert.Null(nested["n"]);
        var list = (JsonValue)nested["l"];
        Assert.Equal(-12, list[0]);
        Assert.Equal(false, list[1]);
        Assert.Empty((JsonArray)list[2]);
    }

    [Fact]
    public void ParserRejectsMalformedText()
    {
        var error = Assert.Throws<Exception>(() => JsonData.decode("{\"a\" 1}"));
        // Only the start of the message is checked.
        Assert.StartsWith("Should be : , but found 1", error.Message);
    }

    /// <summary>
    /// A record compares by value, so Assert.Equal matches on Name and Id.
    /// </summary>
    public record Item(string Name, int Id);
}

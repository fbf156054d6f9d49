/*
 * Checks that JSON written by JsonObject parses back to the same strings, numbers, booleans and
 * nested values, and that malformed text makes Parse throw FormatException.
 */
using Boomlagoon.Json;
using Xunit;

namespace Game.Tests
{
    public class JsonTests
    {
        [Fact]
        public void saveTextRoundTripsThroughJsonObject()
        {
            JsonObject slot = new JsonObject();
            // The quotes and the newline must be escaped on write and restored on parse.
            slot.Add("name", "slot \"1\"\n");
            slot.Add("time", 12.5);
            slot.Add("done", true);
            JsonArray quests = new JsonArray();
            quests.Add(3);
            // An empty object nested inside the array must keep its Object type after the round
            // trip.
            quests.Add(new JsonObject());
            slot.Add("quests", quests);

            JsonObject read = JsonObject.Parse(slot.ToString());

            Assert.Equal("slot \"1\"\n", read.GetString("name"));
            Assert.Equal(12.5, read.GetNumber("time"));
            Assert.True(read["done"].Boolean);
            Assert.Equal(2, read["quests"].Array.Count);
            Assert.Equal(JsonValueType.Object, read["quests"].Array[1].Type);
        }

        [Fact]
        public void brokenTextIsRefused()
        {
            // The array is closed with a brace instead of a bracket, so parsing fails.
            Assert.Throws<System.FormatException>(() => JsonObject.Parse("{\"a\": [1, 2}"));
        }
    }
}

/*
 * Checks JsonParser against the app's model classes. Encoded values parse back with their fields,
 * a reply shaped like the service's fills nested objects, and the screen-size object encodes to an
 * exact text. Null, empty or cut-off JSON gives null instead of throwing. Both call forms are
 * used: the static Parse and the string extension.
 */
using System.Collections.Generic;
using DorreTor.Api;
using DorreTor.Module;
using DorreTor.OAuth;
using Xunit;

namespace DorreTor.Tests
{
    public class JsonParserTests
    {
        [Fact]
        public void StoredApiClassesRoundTrip()
        {
            var history = new List<ApiItem>
            {
                new ApiItem { key = "k1", detail = "http://d/1", image = new ApiImage { small = @"C:\pics\k1.jpg", original = "http://o/1" } }
            };
            // The backslashed local path in image.small must come back unchanged through JSON
            // escaping.
            var historyBack = JsonParser.Parse<List<ApiItem>>(JsonParser.Encode(history));
            Assert.Equal("k1", historyBack[0].key);
            Assert.Equal(@"C:\pics\k1.jpg", historyBack[0].image.small);
            Assert.Equal("http://o/1", historyBack[0].image.original);

            var source = new ApiSources();
            source.loved.open = true;
            source.category.data = new[] { 3, 7 };
            var sourceBack = JsonParser.Encode(source).Parse<ApiSources>();
            // local.open is never set here yet reads true, so a new ApiSources is expected to
            // start with it on, and that default must survive the round trip.
            Assert.True(sourceBack.local.open);
            Assert.True(sourceBack.loved.open);
            Assert.Equal(new[] { 3, 7 }, sourceBack.category.data);

            var apps = new Dictionary<string, ApiExchangeApp> { { "a", new ApiExchangeApp { name = "n", image = "http://i/1.jpg" } } };
            var appsBack = JsonParser.Parse<Dictionary<string, ApiExchangeApp>>(JsonParser.Encode(apps));
            Assert.Equal("n", appsBack["a"].name);
            // key is compared with the original's value rather than a literal, so whatever it
            // holds after construction must be the same after parsing.
            Assert.Equal(apps["a"].key, appsBack["a"].key);
        }

        [Fact]
        public void ParsesAServiceReply()
        {
            var json = "{\"data\":[{\"key\":\"a\",\"image\":{\"small\":\"http://s/a.jpg\"},\"counts\":{\"loved\":\"12\"}}],"
                + "\"special\":[{\"name\":\"s\",\"detail\":\"http://d\"}],\"link\":{\"next\":\"http://n\"}}";
            var home = json.Parse<ApiHome>();
            Assert.Equal("http://s/a.jpg", home.data[0].image.small);
            // counts.loved from the reply is expected to surface through the Loved property as the
            // string "12".
            Assert.Equal("12", home.data[0].Loved);
            Assert.Equal("http://d", home.special[0].detail);
            Assert.Equal("http://n", home.link.next);
        }

        [Fact]
        public void EncodesTheScreenSizeForTheLoginPage()
        {
            // The exact text is checked, with height written before width, not in the order of the
            // constructor's arguments.
            Assert.Equal("{\"height\":1080,\"width\":1920}", JsonParser.Encode(new ScriptNotify.ScreenSize(1920, 1080)));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("{\"name\":")]
        public void NullEmptyOrMalformedGivesDefault(string json)
        {
            // The third case stops mid-object, and Parse's catch turns the serializer's failure
            // into null for both a class and a list type.
            Assert.Null(JsonParser.Parse<ApiList>(json));
            Assert.Null(json.Parse<List<ApiItem>>());
        }
    }
}

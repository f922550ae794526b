/*
 * Tests JsonConfigurationParser. It flattens a JSON stream into colon-joined keys under a context
 * prefix, rejects keys that differ only by case, and reports syntax errors with the failing line
 * and the line before it.
 */
using System.Text;
using QuasaRio.Aliyun.Configuration;
using Xunit;

namespace QuasaRio.Aliyun.Tests
{
    public class JsonConfigurationParserTests
    {
        private static IDictionary<string, string> Parse(string json, string context = "")
            => new JsonConfigurationParser().Parse(new MemoryStream(Encoding.UTF8.GetBytes(json)), context);

        [Fact]
        public void NestedObjectsAndArraysBecomeColonKeys()
        {
            var data = Parse("{\"A\":{\"B\":[5,{\"C\":true}]},\"D\":null}", "Root");

            Assert.Equal("5", data["Root:A:B:0"]);
            // The lower-case lookup still hits, so the returned dictionary ignores key case. Array
            // items become indices 0 and 1, and the boolean is stored as "True".
            Assert.Equal("True", data["root:a:b:1:c"]);
            // JSON null becomes an empty string rather than a missing key, which is why Count is
            // 3.
            Assert.Equal("", data["Root:D"]);
            Assert.Equal(3, data.Count);
        }

        [Fact]
        public void KeysDifferingOnlyByCaseAreDuplicates()
        {
            var error = Assert.Throws<FormatException>(() => Parse("{\"Name\":1,\"name\":2}"));
            Assert.Contains("duplicate key 'name'", error.Message);
        }

        [Fact]
        public void ASyntaxErrorQuotesTheLineBeforeAndTheFailingLine()
        {
            var error = Assert.Throws<FormatException>(() => Parse("{\n  \"A\": 1,\n  \"B\": ]\n}"));
            Assert.Contains("line number '3'", error.Message);
            Assert.Contains("\"A\": 1," + Environment.NewLine + "\"B\": ]", error.Message);
        }
    }
}

/*
 * Exercises the SDK's JSON layer: a Company parsed from a server-shaped object under its data key
 * and written back, null from the parser on malformed text, the UtilJson typed getters with their
 * defaults, and dates written in UTC. The Company test runs the same assertions on the parsed
 * object and on the result of a write-then-read round trip, so a field that ToJson drops or alters
 * fails it.
 */
using System;
using System.Collections.Generic;
using Rainbow;
using Rainbow.Model;
using Rainbow.SimpleJSON;
using Xunit;

namespace Norsalor.Tests
{
    public class JsonTests
    {
        // A company as the server gives it after login (branding reads its customData).
        private const string CompanyJson = @"{ ""data"": {
            ""id"": ""c1"", ""name"": ""Acme \""Alerts\"" \u00e9\n"", ""numberUsers"": 12, ""isBP"": true,
            ""visibility"": null, ""creationDate"": ""2024-03-01T12:20:30.000+02:00"",
            ""userSelfRegisterAllowedDomains"": [""acme.com"", ""acme.fr""],
            ""customData"": { ""mainColor"": ""#FF0000"", ""mainLogoUrl"": ""https://localhost/logo.png"",
                              ""sizes"": [1, 2.5], ""nested"": { ""on"": false } } } }";

        [Fact]
        public void CompanyReadFromServerJsonIsWrittenBackAndReadAgain()
        {
            foreach (var company in new[] { Company.FromJson(CompanyJson, "data"), Company.FromJson(Company.ToJson(Company.FromJson(CompanyJson, "data"))) })
            {
                Assert.Equal("c1", company.Id);
                Assert.Equal("Acme \"Alerts\" \u00e9\n", company.Name);
                Assert.Equal(12, company.NumberUsers);
                Assert.True(company.IsBP);
                // A null visibility is read as an empty string, not as null.
                Assert.Equal("", company.Visibility);
                // The +02:00 offset is applied, so 12:20:30 at that offset becomes 10:20:30 UTC;
                // Kind is checked on its own because DateTime equality ignores Kind.
                Assert.Equal(new DateTime(2024, 3, 1, 10, 20, 30, DateTimeKind.Utc), company.CreationDate);
                Assert.Equal(DateTimeKind.Utc, company.CreationDate.Kind);
                Assert.Equal(new[] { "acme.com", "acme.fr" }, company.UserSelfRegisterAllowedDomains);
                Assert.Equal("#FF0000", company.CustomData["mainColor"]);
                Assert.Equal("https://localhost/logo.png", company.CustomData["mainLogoUrl"]);
                // Integers in customData come back as long and fractions as double; an int 1 would
                // not equal the boxed 1L inside the list.
                Assert.Equal(new List<object> { 1L, 2.5 }, company.CustomData["sizes"]);
                Assert.Equal(false, ((Dictionary<string, object>)company.CustomData["nested"])["on"]);
            }
            Assert.Contains(@"""name"":""Acme \""Alerts\"" é\n""", Company.ToJson(Company.FromJson(CompanyJson, "data")));
        }

        [Theory]
        [InlineData("")]
        [InlineData("{")]
        [InlineData("{\"a\":}")]
        [InlineData("[1,]")]
        [InlineData("{\"a\" 1}")]
        [InlineData("tru")]
        [InlineData("{} x")]
        [InlineData("\"\\u12\"")]
        [InlineData("<html></html>")]
        public void MalformedJsonGivesNull(string text)
        {
            Assert.Null(JSON.Parse(text));
        }

        [Fact]
        public void UtilJsonGivesDefaultsForMissingNullOrOtherKinds()
        {
            var node = JSON.Parse(@"{ ""s"": ""x"", ""i"": 7, ""n"": ""42"", ""b"": ""True"", ""nul"": null, ""o"": {},
                ""big"": 9007199254740993, ""d"": ""not a date"" }");

            // The getters convert between kinds: a number asked for as a string gives its text, a
            // numeric string asked for as an int gives the number, and "True" reads as true; a
            // missing key, a null or an object falls back to the default.
            Assert.Equal("7", node.AsString("i"));
            Assert.Equal("def", node.AsString("missing", "def"));
            Assert.Equal("def", node.AsString("nul", "def"));
            Assert.Equal("def", node.AsString("o", "def"));
            Assert.Equal(42, node.AsInt("n"));
            Assert.Equal(5, node.AsInt("s", 5));
            Assert.Equal(0, node.AsInt("missing"));
            Assert.True(node.AsBoolean("b"));
            Assert.True(node.AsBoolean("missing", true));
            // 9007199254740993 is 2^53 + 1, which a double cannot hold exactly, so this fails if
            // AsLong rounds the value through a double.
            Assert.Equal(9007199254740993L, node.AsLong("big"));
            // An unparsable date and a missing key both give DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, node.AsDateTime("d"));
            Assert.Equal(DateTime.MinValue, node.AsDateTime("missing"));
            Assert.Empty(node.AsStringList("missing"));
            Assert.Null(node.AsDictionaryOfStringAndObject("s"));
            // Asking an array for a key also gives the default.
            Assert.Equal("", JSON.Parse("[1]").AsString("x", ""));
        }

        [Fact]
        public void DatesAreWrittenInUtcAndReadBack()
        {
            var local = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Local);
            var obj = new JSONObject();
            UtilJson.AddNode(obj, "date", local);

            // The expected text is built from the same local time converted to UTC, so the
            // assertion holds in any time zone; milliseconds are written as .000 and the suffix is
            // Z.
            Assert.Equal($"{{\"date\":\"{local.ToUniversalTime():yyyy-MM-dd'T'HH:mm:ss}.000Z\"}}", obj.ToString());
            Assert.Equal(local.ToUniversalTime(), JSON.Parse(obj.ToString()).AsDateTime("date"));
        }
    }
}

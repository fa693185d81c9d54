/*
 * xUnit tests check how GetValue resolves paths against one shared parsed document and converts
 * what it finds. They cover paths with or without a leading $, indexes and [*], text, numbers,
 * booleans, dates and records, and the default results when a path or conversion fails.
 */
using System;
using System.Text.Json;
using SelvoNix.Extensions.Json;
using Xunit;

namespace SelvoNix.Extensions.Tests
{
    public class JsonValueExtensionsTests
    {
        private static readonly JsonDocument Doc = JsonDocument.Parse(
            """
            {"a":{"b":"x"},"list":[{"id":1},{"id":2,"name":"two"}],"grid":[[1,2],[3,4]],"big":3000000000,
             "yes":true,"no":false,"none":null,"obj":{"id":7,"NAME":"seven"},"pi":3.5,
             "day":"05/03/2024","iso":"2024-03-05","at":"2024-03-05T12:00:00+02:00"}
            """);

        public record Item(int Id, string Name);

        [Fact]
        public void FindsElementByPath()
        {
            Assert.Equal("x", Doc.GetValue<string>("$.a.b"));
            Assert.Equal("x", Doc.GetValue<string>("a.b"));
            Assert.Equal("two", Doc.GetValue<string>("$.list[1].name"));
            Assert.Equal(3, Doc.GetValue<int>("grid[1][0]"));
            Assert.Equal(2, JsonDocument.Parse("[1,2]").GetValue<int>("$[1]"));
            // list[0] has no name, so [*] yields the first element where the rest of the path
            // resolves, while grid[*][1] already matches on the first row.
            Assert.Equal("two", Doc.GetValue<string>("list[*].name"));
            Assert.Equal(2, Doc.GetValue<int>("grid[*][1]"));
        }

        /// <summary>
        /// Blank paths, missing keys, out-of-range or non-numeric indexes and a wildcard with no
        /// match all give null for string.
        /// </summary>
        [Theory]
        [InlineData(" ")]
        [InlineData("$.missing")]
        [InlineData("list[2].id")]
        [InlineData("list[x].id")]
        [InlineData("list[*].nope")]
        public void UnfoundPathGivesDefault(string path)
        {
            Assert.Null(Doc.GetValue<string>(path));
        }

        [Fact]
        public void ReadsTextUnquotedOrRaw()
        {
            Assert.Equal("two", Doc.GetValue<string>("list[1].name"));
            // A non-string element comes back as its raw JSON text.
            Assert.Equal("""{"id":7,"NAME":"seven"}""", Doc.GetValue<string>("obj"));
        }

        [Fact]
        public void ReadsWholeNumbers()
        {
            Assert.Equal(7, Doc.GetValue<int>("obj.id"));
            // 3000000000 overflows int, so reading it as int gives 0 rather than throwing, while
            // long holds it.
            Assert.Equal(0, Doc.GetValue<int>("big"));
            Assert.Equal(3000000000L, Doc.GetValue<long>("big"));
        }

        [Fact]
        public void NonNumberGivesDefaultNumber()
        {
            Assert.Equal(0, Doc.GetValue<int>("a.b"));
            Assert.Equal(0L, Doc.GetValue<long>("a.b"));
        }

        [Fact]
        public void ReadsBooleans()
        {
            Assert.True(Doc.GetValue<bool>("yes"));
            Assert.False(Doc.GetValue<bool?>("no"));
            Assert.Null(Doc.GetValue<bool?>("none"));
        }

        [Fact]
        public void ReadsDates()
        {
            var formats = new[] { "dd/MM/yyyy" };
            Assert.Equal(new DateTime(2024, 3, 5), Doc.GetValue<DateTime>("day", formats));
            // Without formats the test expects "05/03/2024" to read month first, as May 3; with
            // dd/MM/yyyy it is March 5, and ISO text still parses when those formats are given.
            Assert.Equal(new DateTime(2024, 5, 3), Doc.GetValue<DateTime?>("day"));
            Assert.Equal(new DateTime(2024, 3, 5), Doc.GetValue<DateTime>("iso", formats));
            // An offset time is converted to UTC: 12:00 at +02:00 becomes 10:00Z.
            Assert.Equal("2024-03-05T10:00:00.0000000Z", Doc.GetValue<DateTime>("at").ToString("o"));
            Assert.Equal(default, Doc.GetValue<DateTime>("pi"));
        }

        [Fact]
        public void DeserializesOtherTypes()
        {
            // NAME fills the Name parameter, so the test expects property names to match
            // regardless of case.
            Assert.Equal(new Item(7, "seven"), Doc.GetValue<Item>("obj"));
            Assert.Equal(0, Doc.GetValue<double>("a.b"));
        }
    }
}

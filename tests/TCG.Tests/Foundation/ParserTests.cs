/*
 * Tests the two property text parsers. The plain parser builds one flat key-value map. The
 * validating parser groups keys into blocks split at the first dot and reports problems as engine
 * log warnings, which the second test collects through logMessageReceived.
 */
using System.Collections.Generic;
using TCG.Properties;
using UnityEngine;
using Xunit;

namespace TCG.Tests.Foundation
{
    public class ParserTests : GameTest
    {
        [Fact]
        public void PropertyFileSkipsCommentsAndSplitsAtTheFirstEquals()
        {
            var properties = Parser.ParsePropertyFileFormat(
                "# a.comment = 1\r\n" +
                "a.url = http://x?q=1\r\n" +
                "  # b.indented = 2\n" +
                "no equals sign\n" +
                "a.url = later\n");

            // A line counts as a comment only when it begins with '#'. The indented line keeps "#
            // b.indented" as its key, and the line without '=' is dropped, which leaves two keys.
            Assert.False(properties.ContainsKey("# a.comment"));
            Assert.Equal("2", properties["# b.indented"]);
            // In the plain parser the later of two duplicate keys wins.
            Assert.Equal("later", properties["a.url"]);
            Assert.Equal(2, properties.Count);
            // Only the first '=' splits key from value, so "a.x = b=1" gives the value "b=1".
            Assert.Equal("b=1", Parser.ParsePropertyFileFormat("a.x = b=1")["a.x"]);
        }

        [Fact]
        public void ValidationReportsDuplicatesSpacesAndEmptyBlocksAndKeepsTheFirstValue()
        {
            var warnings = new List<string>();
            Application.LogCallback onLog = (message, stackTrace, type) =>
            {
                if (type == LogType.Warning)
                {
                    warnings.Add(message);
                }
            };
            Application.logMessageReceived += onLog;

            var blocks = Parser.ParsePropertiesForValidation(
                "card.attack = 1\n" +
                "card.attack = 2\n" +
                "my card.health = 3\n" +
                " .x = 4\n" +
                "# card.attack = 5\n" +
                "card.fire.level = 6\n");
            Application.logMessageReceived -= onLog;

            // Unlike the plain parser, validation keeps the first value of a duplicate.
            // "card.fire.level" splits at its first dot only, into block "card" and key
            // "fire.level".
            Assert.Equal("1", blocks["card"]["attack"]);
            Assert.Equal("6", blocks["card"]["fire.level"]);
            Assert.Equal("3", blocks["my card"]["health"]);
            var report = string.Join("\n", warnings);
            Assert.Contains("Duplicate entry at line 2: card.attack = 1 -> 2", report);
            Assert.Contains("Entry contains spaces at line 3", report);
            Assert.Contains("Empty entry at line 4", report);
            Assert.DoesNotContain("line 5", report);
        }
    }
}

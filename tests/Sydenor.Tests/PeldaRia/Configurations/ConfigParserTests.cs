/*
 * Checks the INI-style parser. Lines starting with ; or #, lines without = and lines without a key
 * are skipped. Keys match whatever their case, a later ParseString overrides an earlier one, and
 * typed getters fall back when a value is absent or does not parse.
 */
using PeldaRia.Configurations;
using Sydenor.Backend.Feature;
using Xunit;

namespace Sydenor.Tests.PeldaRia.Configurations
{
    public class ConfigParserTests
    {
        [Fact]
        public void SkipsCommentsAndLinesWithoutKeyAndLetsLaterValuesWinWhateverTheCase()
        {
            var parser = new ConfigParser();
            parser.ParseString("; comment\n# comment\nno equals sign\n= no key\nUrl = a=b\n", "First");
            parser.ParseString("url = c", "Second");

            // "Url" from the first source is replaced by "url = c" from the second, and "URL"
            // finds it.
            Assert.Equal("c", parser.GetValue("URL"));
            Assert.Null(parser.GetValue("no equals sign"));
            Assert.Equal("fallback", parser.GetValue("Missing", "fallback"));
        }

        [Fact]
        public void TypedValuesFallBackWhenMissingOrMalformed()
        {
            var parser = new ConfigParser();
            parser.ParseString("Flag = TRUE\nOther = yes\nCount = x\nFeatureFlags = brazeIntegration;nonsense NewActivityUploadV2", "Tests");

            Assert.True(parser.GetBoolValue("Flag"));
            // Only a true value counts; "yes" reads as false.
            Assert.False(parser.GetBoolValue("Other"));
            Assert.Equal(7, parser.GetIntValue("Count", 7));
            // A double that does not parse gives NaN when no default is passed.
            Assert.True(double.IsNaN(parser.GetDoubleValue("Count")));
            // The list is split on ; and whitespace, an unknown name maps to the fallback, and the
            // set comes back sorted with Unknown first.
            Assert.Equal(new[] { FeatureFlag.Unknown, FeatureFlag.BrazeIntegration, FeatureFlag.NewActivityUploadV2 },
                parser.GetSortedSet("FeatureFlags", FeatureFlag.Unknown));
            // An absent key gives null, not an empty set.
            Assert.Null(parser.GetSortedSet<FeatureFlag>("Absent"));
        }
    }
}

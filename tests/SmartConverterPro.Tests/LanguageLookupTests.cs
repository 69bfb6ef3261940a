/*
 * Checks LanguageLookup both ways: both German three-letter codes give the English name, the name
 * gives deu, an upper-case code still finds the two-letter code, and an unknown code gives null.
 */
using Xunit;

namespace SmartConverterPro.Tests
{
    public class LanguageLookupTests
    {
        [Fact]
        public void CodeToNameAndBack()
        {
            LanguageLookup lookup = new LanguageLookup();
            Assert.Equal("German", lookup.FindName("deu"));
            Assert.Equal("German", lookup.FindName("ger"));
            Assert.Equal("deu", lookup.FindCode("German"));
        }

        [Fact]
        public void FindersGetTheTwoLetterCode()
        {
            Assert.Equal("fr", new LanguageLookup().FindISO6391Code("FRA"));
        }

        [Fact]
        public void UnknownCodeGivesNull()
        {
            LanguageLookup lookup = new LanguageLookup();
            Assert.Null(lookup.FindName("qqq"));
            Assert.Null(lookup.FindISO6391Code("qqq"));
        }
    }
}

/*
 * Checks that Localization.Format fills every %(name)s placeholder, repeated ones included, from
 * an anonymous object's matching properties.
 */
using Xunit;

namespace Desktop.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void FormatPutsEachNamedValue()
        {
            Assert.Equal("Version 1.2 (2026), 1.2",
                Localization.Format(Localization._("Version %(version)s (%(year)s), %(version)s"), new { year = 2026, version = "1.2" }));
        }
    }
}

/*
 * Checks Build's packing of a version into one number, the recreation of its data folder, and the
 * shape of both user agents.
 */
using System;
using System.IO;
using Xunit;

namespace Desktop.Tests
{
    public class BuildTests
    {
        [Fact]
        public void BuildNumberPacksTwoDigitsAPart()
        {
            Assert.Equal(1020304, Build.GetBuildNumber(new Version(1, 2, 3, 4)));
            Assert.Throws<InvalidOperationException>(() => Build.GetBuildNumber(new Version(1, 100, 3, 4)));
        }

        [Fact]
        public void BaseDataPathIsCreated()
        {
            var path = Build.GetBaseDataPath();
            Directory.Delete(path, true);
            Assert.Equal(path, Build.GetBaseDataPath());
            Assert.True(Directory.Exists(path));
        }

        [Fact]
        public void UserAgentsCarryTheVersion()
        {
            Assert.StartsWith($"Jaltetra-Debug/Windows v{Build.GetVersion()} (Windows ", Build.GetApiUserAgent());
            Assert.EndsWith("; API)", Build.GetApiUserAgent());
            Assert.EndsWith("; Misc)", Build.GetMiscUserAgent());
        }
    }
}

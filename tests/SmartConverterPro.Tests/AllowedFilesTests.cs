/*
 * Checks that AllowedFiles.CheckExtension accepts an upper-case extension with its leading dot,
 * and refuses one without the dot or null.
 */
using Xunit;

namespace SmartConverterPro.Tests
{
    public class AllowedFilesTests
    {
        [Fact]
        public void CheckExtensionAcceptsAnyCaseWithDotOnly()
        {
            Assert.True(AllowedFiles.CheckExtension(".MP4"));
            Assert.False(AllowedFiles.CheckExtension("mp4"));
            Assert.False(AllowedFiles.CheckExtension(null));
        }
    }
}

/*
 * Checks that ImageHelper.handle takes a file's format from its first bytes, giving Unknown for
 * heads it does not match, and null for a path where no file exists.
 */
using System.IO;
using DorreTor.Module;
using Xunit;

namespace DorreTor.Tests
{
    public class ImageHelperTests
    {
        /// <summary>
        /// Each row's bytes become the whole of a fresh temp file. The third and fourth rows share
        /// their first eight bytes, so the bytes after them decide the result, and a two-byte file
        /// is expected to give Unknown.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10 }, ImageType.Jpeg)]
        [InlineData(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0 }, ImageType.Png)]
        [InlineData(new byte[] { 0x52, 0x49, 0x46, 0x46, 4, 0, 0, 0, 0x57, 0x45, 0x42, 0x50 }, ImageType.Webp)]
        [InlineData(new byte[] { 0x52, 0x49, 0x46, 0x46, 4, 0, 0, 0, 0x57, 0x41, 0x56, 0x45 }, ImageType.Unknown)]
        [InlineData(new byte[] { 0xFF, 0xD8 }, ImageType.Unknown)]
        public void FormatComesFromTheFirstBytes(byte[] head, ImageType expected)
        {
            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, head);
                Assert.Equal(expected, ImageHelper.handle(file).format);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void MissingFileGivesNull()
        {
            Assert.Null(ImageHelper.handle(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())));
        }
    }
}

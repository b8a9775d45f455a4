using System.IO;
using DorreTor.Module;
using DorreTor.Module.AutoDesk;
using Xunit;

namespace DorreTor.Tests
{
    public class WallpaperTests
    {
        [Fact]
        public void RandomWallpaperIsNeverTheCurrentOne()
        {
            var old = RegistryHelper.Get("SaveFolder", string.Empty);
            var folder = Path.Combine(Path.GetTempPath(), "dorretor-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                RegistryHelper.Set("SaveFolder", folder);
                var current = Path.Combine(folder, "a.jpg");
                var other = Path.Combine(Common.ImageIncFolder, "b.jpg");
                File.WriteAllText(current, "a");
                File.WriteAllText(other, "b");
                for (int i = 0; i < 20; i++)
                {
                    Assert.Equal(other, Wallpaper.GetRandomWallpaper(current));
                }

                File.Delete(other);
                Assert.Null(Wallpaper.GetRandomWallpaper(current));
            }
            finally
            {
                RegistryHelper.Set("SaveFolder", old);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void WallpaperOptionsHaveTheShellsSizeAndStyle()
        {
            Assert.Equal(8, WALLPAPEROPT.SizeOf);
        }
    }
}

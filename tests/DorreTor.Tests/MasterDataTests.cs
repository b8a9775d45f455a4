/*
 * Checks that a MasterData instance, once loaded with RequestLocal, follows a save-folder change
 * made through Common.ImageFolder instead of through itself. It expects the new folder to show in
 * SaveFolder and change notifications for both SaveFolder and HasSaveFolder.
 */
using System.Collections.Generic;
using System.IO;
using DorreTor.Data;
using DorreTor.Module;
using Xunit;

namespace DorreTor.Tests
{
    public class MasterDataTests
    {
        [Fact]
        public void SaveFolderFollowsAChangeMadeElsewhere()
        {
            // The stored folder is kept so the finally block can put the registry back as it was.
            var old = RegistryHelper.Get("SaveFolder", string.Empty);
            var root = Path.Combine(Path.GetTempPath(), "dorretor-tests", Path.GetRandomFileName());
            var first = Path.Combine(root, "a");
            var second = Path.Combine(root, "b");
            Directory.CreateDirectory(first);
            File.WriteAllText(Path.Combine(first, "a.jpg"), "a");
            try
            {
                RegistryHelper.Set("SaveFolder", first);
                var data = new MasterData();
                data.RequestLocal();
                var changed = new List<string>();
                // The handler is attached only after RequestLocal, so notifications raised while
                // loading are not counted.
                data.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

                // As the settings page does: the folder is set on Common, not through MasterData.
                Common.ImageFolder = second;
                Assert.Equal(second, data.SaveFolder);
                Assert.Contains("SaveFolder", changed);
                Assert.Contains("HasSaveFolder", changed);
            }
            finally
            {
                RegistryHelper.Set("SaveFolder", old);
                // Deleting the root recursively removes both subfolders and the image file.
                Directory.Delete(root, true);
            }
        }
    }
}

using System.IO;
using DorreTor.Module;
using Xunit;

namespace DorreTor.Tests
{
    public class ShortcutTests
    {
        [Fact]
        public void ShortcutScriptIsMarkedAsUtf16()
        {
            var script = Path.Combine(Common.TempFolder, "temp.vbs");
            File.Delete(script);
            try
            {
                // The script host only reads the file as UTF-16 when it starts with the byte-order
                // mark. Under Mono the script is written but cannot run; on Windows this makes the
                // desktop shortcut.
                Common.CreateShortCut(true);
                var bytes = File.ReadAllBytes(script);
                Assert.Equal(new byte[] { 0xFF, 0xFE }, new[] { bytes[0], bytes[1] });
                Assert.StartsWith("set WshShell", System.Text.Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2));
            }
            finally
            {
                File.Delete(script);
            }
        }
    }
}

/*
 * Checks that an error report written to "error.report" in Common.TempFolder reads back field by
 * field, and that with no such file FromTempFile gives null.
 */
using System.IO;
using DorreTor.Module;
using Xunit;

namespace DorreTor.Tests
{
    public class ErrorInfomationTests
    {
        [Fact]
        public void SavedReportRoundTrips()
        {
            File.Delete(Path.Combine(Common.TempFolder, "error.report"));
            Assert.Null(ErrorInfomation.FromTempFile());

            // Two writes come in a row, and the read that follows is expected to return the second
            // report's content, not the first's multi-line text.
            ErrorInfomation.WriteToTempFile("http://feedback/?a=error", "0123abcd", "2.1.5", "4.0.30319\r\nSystem.Exception: 出错");
            ErrorInfomation.WriteToTempFile("http://feedback/?a=error", "0123abcd", "2.1.5", "System.Exception: 出错了");
            var report = ErrorInfomation.FromTempFile();
            Assert.Equal("http://feedback/?a=error", report.url);
            Assert.Equal("0123abcd", report.uuid);
            Assert.Equal("2.1.5", report.version);
            Assert.Equal("System.Exception: 出错了", report.content);

            // The file is deleted again so later tests start with no report.
            File.Delete(Path.Combine(Common.TempFolder, "error.report"));
        }
    }
}

using System;
using System.IO;
using System.Net;
using System.Text;

namespace DorreTor.Module
{
    /// <summary>
    /// A crash report: saved to the temp folder when the app fails, and posted to its url on the
    /// next run (or by the error process).
    /// </summary>
    public class ErrorInfomation
    {
        private const string FileName = "error.report";

        public string url { get; set; }
        public string uuid { get; set; }
        public string version { get; set; }
        public string content { get; set; }

        private static string FilePath
        {
            get { return Path.Combine(Common.TempFolder, FileName); }
        }

        /// <summary>
        /// Saves the report, replacing any report saved before.
        /// </summary>
        public static void WriteToTempFile(string url, string uuid, string version, string text)
        {
            ErrorInfomation info = new ErrorInfomation
            {
                url = url,
                uuid = uuid,
                version = version,
                content = text
            };
            File.WriteAllText(FilePath, JsonParser.Encode(info), Encoding.UTF8);
        }

        /// <summary>
        /// The saved report, or null when none is saved (or it cannot be read).
        /// </summary>
        public static ErrorInfomation FromTempFile()
        {
            string path = FilePath;
            if (!File.Exists(path))
                return null;
            return JsonParser.Parse<ErrorInfomation>(File.ReadAllText(path, Encoding.UTF8));
        }

        /// <summary>
        /// Posts the report as a form (uuid, version, content) to url. The saved file is removed
        /// once the post succeeds, so a failed post is sent again next time. complated, if given,
        /// runs on the caller's thread context when the post ends.
        /// </summary>
        public void SendMessageAsync(UploadStringCompletedEventHandler complated)
        {
            string form = "uuid=" + Uri.EscapeDataString(uuid ?? string.Empty);
            form += "&version=" + Uri.EscapeDataString(version ?? string.Empty);
            form += "&content=" + Uri.EscapeDataString(content ?? string.Empty);

            WebClient client = Http.Create(false);
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            client.UploadStringCompleted += (s, e) =>
            {
                if (e.Error == null && !e.Cancelled)
                {
                    try
                    {
                        File.Delete(FilePath);
                    }
                    catch
                    {
                    }
                }
                if (complated != null)
                    complated(s, e);
            };
            client.UploadStringAsync(new Uri(url), "POST", form);
        }
    }
}

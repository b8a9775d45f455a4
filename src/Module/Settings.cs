/*
 * Keeps each setting as its own gzip-compressed JSON file in a "settings" folder under
 * Common.SettingsFolder. The file name is the key's hash code in lowercase hex, so Get, Set and
 * Clear all compute the same path the same way. Set writes and overwrites the file, Get reads it
 * back or falls back to a default, and Clear deletes it.
 */
using System.IO;
using System.IO.Compression;

namespace DorreTor.Module
{
    /// <summary>
    /// 设置存储
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// 设置文件的存储路径
        /// </summary>
        public static string SettingPath
        {
            get
            {
                // Each read of this property creates the folder if it is missing, so Get, Set and
                // Clear never have to check for it.
                var result = Path.Combine(Common.SettingsFolder, "settings");
                if (!Directory.Exists(result))
                {
                    Directory.CreateDirectory(result);
                }
                return result;
            }
        }

        /// <summary>
        /// 获取某个设置
        /// </summary>
        /// <typeparam name="T">返回值类型</typeparam>
        /// <param name="key">设置项</param>
        /// <param name="def">默认值</param>
        /// <returns>设置值</returns>
        public static T Get<T>(string key, T def = default(T))
        {
            // 读取设置文件
            var path = Path.Combine(SettingPath, key.GetHashCode().ToString("x"));
            // With no file yet, the caller's default is returned; for example, Get("x", 5) gives
            // 5.
            if (File.Exists(path))
            {
                using (var stmInput = new FileStream(path, FileMode.Open, FileAccess.Read))
                using (var stmCompressed = new GZipStream(stmInput, CompressionMode.Decompress))
                {
                    return JsonParser.Parse<T>(stmCompressed);
                }
            }
            return def;
        }

        /// <summary>
        /// 保存某个设置
        /// </summary>
        /// <typeparam name="T">设置值类型</typeparam>
        /// <param name="key">设置项</param>
        /// <param name="value">设置值</param>
        public static void Set<T>(string key, T value)
        {
            // FileMode.Create truncates an existing file, so a shorter new value fully replaces
            // the old one.
            var path = Path.Combine(SettingPath, key.GetHashCode().ToString("x"));
            // The nested usings dispose the GZipStream before the FileStream, so the compressed
            // data is finished before the file closes.
            using (var stmOutput = new FileStream(path, FileMode.Create, FileAccess.Write))
            using (var stmCompressed = new GZipStream(stmOutput, CompressionMode.Compress))
            {
                JsonParser.Encode(stmCompressed, value);
            }
        }

        /// <summary>
        /// 清除设置
        /// </summary>
        /// <param name="key">设置项</param>
        public static void Clear(string key)
        {
            var path = Path.Combine(SettingPath, key.GetHashCode().ToString("x"));
            // Clearing a key that was never saved does nothing.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}

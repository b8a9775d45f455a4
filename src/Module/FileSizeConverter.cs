/*
 * WPF value converter that turns an int byte count into short display text such as "512B", "3KB",
 * "5MB" or "2GB". Any other value type yields null, and converting back throws
 * NotImplementedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DorreTor.Module
{
    /// <summary>
    /// 文件大小的转换器
    /// 为了让用户可以直接看出文件的大小，将文件大小从字节转化为KB、MB或GB
    /// </summary>
    public class FileSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
            {
                var size = (int) value;
                if (size < 1024)
                    return size + "B";
                // Each unit is rounded by adding 0.4 and truncating. For example, 1700 bytes gives
                // 1.66 + 0.4 = 2.06 and shows as 2KB, while 1600 gives 1.96 and shows as 1KB.
                if (size < 1024 * 1024)
                    return (int) (size/1024f + 0.4) + "KB";
                // Dividing first keeps the next comparison in KB. For example, 5,242,880 bytes
                // becomes 5120 KB, which is below 1024*1024, and shows as 5MB.
                size /= 1024;
                if (size < 1024 * 1024)
                    return (int) (size/1024f + 0.4) + "MB";
                size /= 1024;
                if (size < 1024*1024)
                    return (int) (size/1024f + 0.4) + "GB";
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

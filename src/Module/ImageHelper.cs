using System.IO;

namespace DorreTor.Module
{
    /// <summary>
    /// What ImageHelper.handle learns about a picture file.
    /// </summary>
    public class ImageInfo
    {
        public ImageType format;
    }

    /// <summary>
    /// Tells a picture's format from the first bytes of the file, whatever its extension says.
    /// </summary>
    public class ImageHelper
    {
        /// <summary>
        /// JPEG starts FF D8 FF, PNG starts 89 "PNG" 0D 0A 1A 0A, and WebP is "RIFF", a 4-byte
        /// size, then "WEBP". Anything else, or a file too short for these, is Unknown. Returns
        /// null when the file cannot be read.
        /// </summary>
        public static ImageInfo handle(string path)
        {
            byte[] head = new byte[12];
            int count = 0;
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    int read;
                    while (count < head.Length && (read = stream.Read(head, count, head.Length - count)) > 0)
                    {
                        count += read;
                    }
                }
            }
            catch
            {
                return null;
            }

            ImageInfo info = new ImageInfo();
            if (count >= 3 && head[0] == 0xFF && head[1] == 0xD8 && head[2] == 0xFF)
            {
                info.format = ImageType.Jpeg;
            }
            else if (count >= 8 && head[0] == 0x89 && head[1] == 0x50 && head[2] == 0x4E && head[3] == 0x47
                && head[4] == 0x0D && head[5] == 0x0A && head[6] == 0x1A && head[7] == 0x0A)
            {
                info.format = ImageType.Png;
            }
            else if (count >= 12 && head[0] == 'R' && head[1] == 'I' && head[2] == 'F' && head[3] == 'F'
                && head[8] == 'W' && head[9] == 'E' && head[10] == 'B' && head[11] == 'P')
            {
                info.format = ImageType.Webp;
            }
            return info;
        }
    }
}

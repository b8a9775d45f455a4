using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace DorreTor.Module
{
    /// <summary>
    /// Writes the Windows 7 logon background files for one picture: backgroundDefault.jpg at the
    /// primary screen size and one background{W}x{H}.jpg per row of imgResolutions.
    /// </summary>
    public class ImagesCreation
    {
        /// <summary>
        /// The sizes the logon screen looks for, as rows of [width, height], from the tallest
        /// ratio (0.6) to the widest (1.77).
        /// </summary>
        public static int[,] imgResolutions = new int[,]
        {
            { 768, 1280 },
            { 900, 1440 },
            { 960, 1280 },
            { 1024, 1280 },
            { 1280, 1024 },
            { 1024, 768 },
            { 1280, 960 },
            { 1600, 1200 },
            { 1440, 900 },
            { 1920, 1200 },
            { 1280, 768 },
            { 1360, 768 }
        };

        /// <summary>
        /// The logon screen ignores a file of 256 KB or more; 256,000 bytes keeps every file
        /// below the limit however the kilobyte is counted.
        /// </summary>
        private const int MaxFileSize = 256000;

        private string file;

        public ImagesCreation(string file)
        {
            this.file = file;
        }

        /// <summary>
        /// DoWork handler of a BackgroundWorker with WorkerReportsProgress set. Progress stays
        /// below 100 while files are written and reaches exactly 100 once all are written; an
        /// error stops the run before that and ends up in RunWorkerCompleted's Error.
        /// </summary>
        public void run(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;

            // Redirection is per thread, and this runs on the worker thread, so the caller's
            // setting does not apply here.
            Win32Api.Wow64DisableWow64FsRedirection();
            try
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"oobe\info\backgrounds");
                int count = imgResolutions.GetLength(0) + 1;

                using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(file)))
                using (Image source = Image.FromStream(stream))
                {
                    var screen = Common.GetDisplaySize();
                    Write(source, (int)screen.Width, (int)screen.Height, Path.Combine(folder, "backgroundDefault.jpg"));
                    worker.ReportProgress(99 / count);

                    for (int i = 0; i < imgResolutions.GetLength(0); i++)
                    {
                        int width = imgResolutions[i, 0];
                        int height = imgResolutions[i, 1];
                        Write(source, width, height, Path.Combine(folder, "background" + width + "x" + height + ".jpg"));
                        worker.ReportProgress(99 * (i + 2) / count);
                    }
                }
            }
            finally
            {
                Win32Api.Wow64RevertWow64FsRedirection();
            }
            worker.ReportProgress(100);
        }

        /// <summary>
        /// Scales the picture to cover width x height, crops the overflow evenly from both
        /// sides, and writes it as JPEG, lowering the quality until the file fits MaxFileSize.
        /// </summary>
        private static void Write(Image source, int width, int height, string path)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                using (ImageAttributes attributes = new ImageAttributes())
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    // Mirrored edges keep the bicubic filter from blending a dark border in.
                    attributes.SetWrapMode(WrapMode.TileFlipXY);

                    double scale = Math.Max((double)width / source.Width, (double)height / source.Height);
                    float cropWidth = (float)(width / scale);
                    float cropHeight = (float)(height / scale);
                    float left = (source.Width - cropWidth) / 2;
                    float top = (source.Height - cropHeight) / 2;

                    g.DrawImage(source, new Rectangle(0, 0, width, height), left, top, cropWidth, cropHeight, GraphicsUnit.Pixel, attributes);
                }

                ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                byte[] data = null;
                for (long quality = 90; quality > 0; quality -= 5)
                {
                    using (MemoryStream stream = new MemoryStream())
                    using (EncoderParameters parameters = new EncoderParameters(1))
                    {
                        parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                        bitmap.Save(stream, codec, parameters);
                        data = stream.ToArray();
                    }
                    if (data.Length < MaxFileSize)
                    {
                        break;
                    }
                }
                File.WriteAllBytes(path, data);
            }
        }
    }
}

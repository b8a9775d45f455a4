using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace DorreTor.Module
{
    /// <summary>
    /// Loads pictures one at a time on a background thread, in the order they were queued, and
    /// hands each frozen bitmap to OnComplate on the UI thread. It never sets Image.Source
    /// itself; a picture that fails to load raises nothing.
    /// </summary>
    public static class ImageQueue
    {
        private class QueueItem
        {
            public Image image;
            public string url;
            public int width;
        }

        public delegate void ComplateDelegate(Image img, string url, BitmapSource bitmap);

        /// <summary>
        /// Raised for every finished picture, whoever queued it, so handlers compare the url.
        /// </summary>
        public static event ComplateDelegate OnComplate;

        private static readonly Queue<QueueItem> items = new Queue<QueueItem>();
        private static readonly AutoResetEvent signal = new AutoResetEvent(false);
        private static Thread worker;

        /// <summary>
        /// url is an http address or a local file path. A width above 0 decodes the picture at
        /// that pixel width (WebP pictures keep their own size).
        /// </summary>
        public static void Queue(Image img, string url, int width = 0)
        {
            lock (items)
            {
                items.Enqueue(new QueueItem() { image = img, url = url, width = width });
                // One background thread serves the queue for the life of the process.
                if (worker == null)
                {
                    worker = new Thread(Run);
                    worker.IsBackground = true;
                    worker.Start();
                }
            }
            signal.Set();
        }

        /// <summary>
        /// Drops the pictures not started yet. One already loading still finishes.
        /// </summary>
        public static void ClearQueue()
        {
            lock (items)
            {
                items.Clear();
            }
        }

        private static void Run()
        {
            while (true)
            {
                QueueItem item = null;
                lock (items)
                {
                    if (items.Count > 0)
                    {
                        item = items.Dequeue();
                    }
                }
                if (item == null)
                {
                    signal.WaitOne();
                    continue;
                }

                BitmapSource bitmap = Load(item.url, item.width);
                Application app = Application.Current;
                if (bitmap != null && app != null)
                {
                    app.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var handler = OnComplate;
                        if (handler != null)
                        {
                            handler(item.image, item.url, bitmap);
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Returns null when the picture cannot be read or decoded. The bitmap is frozen so the UI
        /// thread can use it.
        /// </summary>
        private static BitmapSource Load(string url, int width)
        {
            try
            {
                byte[] data;
                Uri uri = new Uri(url);
                if (uri.IsFile)
                {
                    data = File.ReadAllBytes(uri.LocalPath);
                }
                else
                {
                    // The cached client lets pictures fetched ahead of time come from the cache.
                    using (WebClient client = Http.Create(true))
                    {
                        data = client.DownloadData(uri);
                    }
                }

                BitmapSource bitmap;
                if (WebP.IsWebP(url))
                {
                    bitmap = WebP.Get(data);
                }
                else
                {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = new MemoryStream(data);
                    if (width > 0)
                    {
                        image.DecodePixelWidth = width;
                    }
                    image.EndInit();
                    bitmap = image;
                }

                if (bitmap != null)
                {
                    bitmap.Freeze();
                }
                return bitmap;
            }
            catch
            {
            }
            return null;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;

namespace DorreTor.Module
{
    /// <summary>
    /// The download queue: at most two downloads run at once, the rest wait. Each download is
    /// written to a partial file in the temp folder and moved to its target when complete, so a
    /// download left unfinished at close resumes (HTTP Range) after the next Load.
    /// </summary>
    public class HttpDownloader
    {
        private const string SettingKey = "downloader.queue";
        private const int MaxTasking = 2;

        private static HttpDownloader mCurrent;

        public static HttpDownloader Current
        {
            get
            {
                if (mCurrent == null)
                {
                    mCurrent = new HttpDownloader();
                }
                return mCurrent;
            }
        }

        public HttpDownloader()
        {
            Operations = new ObservableCollection<HttpOperation>();
        }

        /// <summary>
        /// The queue, in the order added. Changed on the UI thread only.
        /// </summary>
        public ObservableCollection<HttpOperation> Operations { get; private set; }

        /// <summary>
        /// True while any download waits or runs.
        /// </summary>
        public bool IsTasking
        {
            get
            {
                return Operations.Any(o => o.State == HttpOperation.HttpOperationState.Waiting
                    || o.State == HttpOperation.HttpOperationState.Downloading);
            }
        }

        /// <summary>
        /// Queues a download of uri to file. A file already waiting or downloading is not queued
        /// twice.
        /// </summary>
        public void Create(Uri uri, string file, HttpOperation.HttpOperationType type)
        {
            if (Operations.Any(o => string.Equals(o.File, file, StringComparison.OrdinalIgnoreCase)
                && (o.State == HttpOperation.HttpOperationState.Waiting || o.State == HttpOperation.HttpOperationState.Downloading)))
            {
                return;
            }
            Operations.Add(new HttpOperation
            {
                Url = uri.AbsoluteUri,
                File = file,
                Type = type
            });
            Next();
        }

        /// <summary>
        /// Removes the item from the queue. A running download stops; its partial file is deleted.
        /// </summary>
        public void Cancel(HttpOperation operation)
        {
            if (operation == null)
                return;
            operation.IsCanceled = true;
            Operations.Remove(operation);
            if (operation.State != HttpOperation.HttpOperationState.Downloading)
            {
                try
                {
                    File.Delete(PartFile(operation));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Restores the downloads saved at the last close and starts them.
        /// </summary>
        public void Load()
        {
            List<HttpOperation> list = Settings.Get<List<HttpOperation>>(SettingKey, null);
            if (list == null)
                return;
            foreach (HttpOperation operation in list)
            {
                operation.State = HttpOperation.HttpOperationState.Waiting;
                Operations.Add(operation);
            }
            Next();
        }

        /// <summary>
        /// Saves every download not yet completed (waiting, running or failed).
        /// </summary>
        public void Save()
        {
            Settings.Set(SettingKey, Operations.Where(o => o.State != HttpOperation.HttpOperationState.Completed).ToList());
        }

        /// <summary>
        /// Starts waiting downloads while fewer than MaxTasking run.
        /// </summary>
        private void Next()
        {
            int running = Operations.Count(o => o.State == HttpOperation.HttpOperationState.Downloading);
            foreach (HttpOperation operation in Operations.Where(o => o.State == HttpOperation.HttpOperationState.Waiting)
                .Take(MaxTasking - running).ToList())
            {
                Start(operation);
            }
        }

        private void Start(HttpOperation operation)
        {
            operation.State = HttpOperation.HttpOperationState.Downloading;
            ThreadPool.QueueUserWorkItem((obj) =>
            {
                bool done = false;
                try
                {
                    done = Download(operation);
                }
                catch
                {
                }
                Invoke(() =>
                {
                    if (!operation.IsCanceled)
                    {
                        if (done)
                            operation.Progress = 100;
                        operation.State = done ? HttpOperation.HttpOperationState.Completed : HttpOperation.HttpOperationState.Failed;
                    }
                    Next();
                });
            });
        }

        /// <summary>
        /// Runs on a pool thread. Appends to the partial file from where it ends (the server may
        /// answer the range with the whole file, which then starts over), and moves it to the
        /// target when all bytes arrived. Returns false when cancelled.
        /// </summary>
        private bool Download(HttpOperation operation)
        {
            string part = PartFile(operation);
            long current = File.Exists(part) ? new FileInfo(part).Length : 0;

            HttpWebRequest request = Http.Create(operation.Url);
            if (current > 0)
            {
                request.AddRange(current);
            }
            long length;
            long total;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                if (response.StatusCode != HttpStatusCode.PartialContent)
                {
                    current = 0;
                }
                total = response.ContentLength > 0 ? response.ContentLength + current : 0;
                length = current;
                using (Stream input = response.GetResponseStream())
                using (FileStream output = new FileStream(part, current == 0 ? FileMode.Create : FileMode.Append, FileAccess.Write))
                {
                    byte[] buffer = new byte[8192];
                    int read;
                    int percent = -1;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (operation.IsCanceled)
                            break;
                        output.Write(buffer, 0, read);
                        length += read;
                        if (total > 0 && (int)(length * 100 / total) != percent)
                        {
                            percent = (int)(length * 100 / total);
                            int value = percent;
                            Invoke(() => operation.Progress = value);
                        }
                    }
                }
            }
            if (operation.IsCanceled)
            {
                File.Delete(part);
                return false;
            }
            if (total > 0 && length < total)
            {
                throw new IOException("下载未完成");
            }
            if (File.Exists(operation.File))
            {
                File.Delete(operation.File);
            }
            File.Move(part, operation.File);
            return true;
        }

        private static string PartFile(HttpOperation operation)
        {
            return Path.Combine(Common.TempFolder, Common.UserMd5(operation.File) + ".part");
        }

        /// <summary>
        /// Queue and item changes happen on the UI thread, where the bindings read them.
        /// </summary>
        private static void Invoke(Action action)
        {
            Application.Current.Dispatcher.BeginInvoke(action);
        }
    }
}

using System.IO;
using DorreTor.Data;

namespace DorreTor.Module
{
    /// <summary>
    /// One download in HttpDownloader's queue. Url, File and Type are saved across restarts;
    /// Progress and State are shown on the Downloader page and change on the UI thread.
    /// </summary>
    public class HttpOperation : NotifyBaseClass
    {
        public enum HttpOperationType
        {
            Wallpaper
        }

        public enum HttpOperationState
        {
            Waiting,
            Downloading,
            Completed,
            Failed
        }

        /// <summary>
        /// The address downloaded.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// The full path the download is saved to.
        /// </summary>
        public string File { get; set; }

        public HttpOperationType Type { get; set; }

        /// <summary>
        /// The file name shown in the list.
        /// </summary>
        public string Name
        {
            get { return Path.GetFileName(File); }
        }

        private int progress;
        /// <summary>
        /// Percent done, 0 to 100.
        /// </summary>
        public int Progress
        {
            get { return progress; }
            internal set
            {
                if (progress != value)
                {
                    progress = value;
                    this.NotifyPropertyChanged(p => p.Progress);
                }
            }
        }

        private HttpOperationState state;
        public HttpOperationState State
        {
            get { return state; }
            internal set
            {
                state = value;
                this.NotifyPropertyChanged(p => p.State);
                this.NotifyPropertyChanged(p => p.StateText);
            }
        }

        /// <summary>
        /// The state as shown in the list.
        /// </summary>
        public string StateText
        {
            get
            {
                switch (state)
                {
                    case HttpOperationState.Waiting:
                        return "等待中";
                    case HttpOperationState.Downloading:
                        return "下载中";
                    case HttpOperationState.Completed:
                        return "已完成";
                    default:
                        return "下载失败";
                }
            }
        }

        private volatile bool canceled;
        /// <summary>
        /// Set when the item is removed from the queue; a running download stops at its next read.
        /// </summary>
        public bool IsCanceled
        {
            get { return canceled; }
            internal set { canceled = value; }
        }
    }
}

using System.Collections.Generic;
using DorreTor.Module;

namespace DorreTor.Data
{
    /// <summary>
    /// View model of the Downloader page: the download queue, bound while the page is loaded.
    /// </summary>
    public class DownloaderData : NotifyBaseClass
    {
        private IList<HttpOperation> data;
        /// <summary>
        /// HttpDownloader's queue; null while the page is unloaded.
        /// </summary>
        public IList<HttpOperation> Data
        {
            get { return data; }
            private set
            {
                data = value;
                this.NotifyPropertyChanged(p => p.Data);
            }
        }

        /// <summary>
        /// Shows the queue.
        /// </summary>
        public void Load()
        {
            Data = HttpDownloader.Current.Operations;
        }

        /// <summary>
        /// Lets go of the queue, so the page stops following it.
        /// </summary>
        public void Unload()
        {
            Data = null;
        }
    }
}
